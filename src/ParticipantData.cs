/*
 * Holds one participant's name, exam status flags, document and sheet identifiers, and the string
 * values for each assessment criterion and partial answer. The two value arrays are sized from
 * shared static counts at construction.
 */
using System;

namespace TalleLio
{
    /// <summary>
    /// Вспомогательный класс для хранения информации об участнике (для ФЭ)
    /// </summary>
    public class ParticipantData
    {
        public string Surname { get; set; }
        public string Name { get; set; }
        public string Secondname { get; set; }

        /// <summary>
        /// The constructor reads these counts, so changing them affects only the arrays of
        /// instances created afterwards. Existing instances keep their old array lengths.
        /// </summary>
        public static int CRITERIES_COUNT = 14;
        public static int SEMIANSWERS_COUNT = 5;
        public string Pclass { get; set; }
        public string AuditoryCode { get; set; }
        public bool Absent { get; set; }
        public bool HasnotFinished { get; set; }
        public bool EliminatedFromExam { get; set; }

        public string DocumentSeries { get; set; }
        public string DocumentNumber { get; set; }
        public bool Sex { get; set; }
        public int VariantCode { get; set; }
        public string[] Cval { get; set; }
        public string[] Dval { get; set; }
        public string FinalMark { get; set; }
        public string CheckMark { get; set; }
        public string ExpertSurname { get; set; }
        public Guid SheetId { get; set; }
        public Guid ParticipantId { get; set; }
        public string Barcode { get; set; }
        public string KIMCode { get; set; }
        public string ParticipantCode { get; set; }
        public int Property { get; set; }

        /// <summary>
        /// Создаёт пустые массивы значений критериев оценивания и частичных ответов
        /// </summary>
        public ParticipantData()
        {
            // Each element starts as null. For example, Cval holds 14 null entries until they are
            // filled.
            this.Cval = new string[CRITERIES_COUNT];
            this.Dval = new string[SEMIANSWERS_COUNT];
        }
    }
}
