using MFtcPck.Interfaces;
using System.Collections.Generic;

namespace TalleLio
{
    /// <summary>
    /// 실기시험 Package
    /// </summary>
    public class FinalInterviewPackage
    {
        // Header
        private IHeader HeaderData;

        // Common
        private CommonData CData;

        // Page 번호 + Param 각각의 시험장 별 색출
        private List<ParticipantData[]> ParticipantPages;

        // GetCommonData
        public CommonData GetCommonData()
        {
            // Returns null until SetCommonData has been called.
            return CData;
        }

        // Set HeaderData
        public void SetHeaderData(IHeader header)
        {
            HeaderData = header;
        }

        // Get HeaderData
        public IHeader GetHeaderData()
        {
            return HeaderData;
        }

        // Set CommonData
        public void SetCommonData(CommonData cData)
        {
            CData = cData;
        }

        // Get ParticipantData
        public List<ParticipantData[]> GetParticipantDatas()
        {
            // Returns the stored list itself, so adding or replacing pages through it changes this
            // package; null until SetParticipantDatas is called.
            return ParticipantPages;
        }

        // Set ParticipantData
        public void SetParticipantDatas(List<ParticipantData[]> participantPages)
        {
            // Keeps the caller's list without copying, so later changes to it are seen by
            // GetParticipantDatas.
            ParticipantPages = participantPages;
        }
    }
}
