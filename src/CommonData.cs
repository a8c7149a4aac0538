using System;

namespace TalleLio
{
    /// <summary>
    /// Common Data 보관용 구조체
    /// </summary>
    public class CommonData
    {
        // Package Code(GUID, GUID Type)
        public Guid PackageId { get; set; }

        // 지역 Code - 시도교육청 코드 (4 Digit) : PC3(시도교육청 코드) I VaChar 4
        public int Region { get; set; }

        // 검정과목 코드 : PC3(검정과목 코드) I VaChar 6
        public int SubjectCode { get; set; }

        // 학교 Code :  PC7(학교코드) I Char 6 (기본 : 000000)
        public int SchoolCode { get; set; }

        // 정부 Code : PC8(정부과제코드) I Char 6 (기본 : 000000)
        public int GovernmentCode { get; set; }

        // 검정과목 이름
        public string SubjectName { get; set; }

        // 실기 시험일자 : PC2(시험일자) I Date Char 8
        public DateTime ExamDate { get; set; }

        // 제출상태 : PC17(제출상태) I Num 1 (1 : 제거상태, 2 : 미확정상태, 3 : 확정제출상태)
        public int ConditionCode { get; set; }

        /// <summary>
        /// 감독자 업무 프로그램의 버전
        /// </summary>
        public string Version { get; set; }

        // CRC
        public string CRC { get; set; }
    }
}
