/*
 * Loads a package file, either XML or the .b2p binary format, into the shared Package property and
 * turns its pages of named blocks into exam-wide common data plus per-page participant records. It
 * can also report the package's stored condition, check its version, exam date and control sum,
 * and mark it as successfully processed. TryDeserializePackage sets Package and FileType.
 * ParsePackage, GetFileStatus, CheckFileVersion, TryCheckFileNameDate and both CRC checks reuse an
 * already loaded Package and only read the file when none is loaded. ParsePackage routes each
 * block to ParseCommonData or to the Match methods, which take a two-digit slot number from the
 * block name. Parse problems go into the Errors list instead of being thrown, and
 * UpdateFileConditionToSuccess writes the changed package back to FileName in the format chosen by
 * FileType.
 */
using MFtcPck;
using MFtcPck.FtcXml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TalleLio
{
    /// <summary>
    /// Файл устного собеседования
    /// </summary>
    public class FinalInterview
    {
        /// <summary>
        /// Size of each page's participant array in ParsePackage. Slot NN in a block name is stored
        /// at index NN-1, so only 01 up to this value are usable: 00 or anything above it makes the
        /// array access throw. The field is public, static and writable, so changing it affects
        /// every instance.
        /// </summary>
        public static int PARTICIPANTS_IN_PAGE = 20;

        /// <summary>
        /// статус файла
        /// </summary>
        public enum FileStatus
        {
            /// <summary>
            /// Values 1 to 5 describe load results. Values 10 to 13, 19 and 20 equal the numeric
            /// condition codes that GetFileStatus compares with Package.Condition, so renumbering
            /// them changes which stored conditions are recognised.
            /// </summary>
            WrongName = 1,
            NotValidXML = 2,
            NotFinished = 3,
            AlreadyLoaded = 4,
            WrongVersion = 5,
            ConditionExported = 10,
            ConditionReexport = 11,
            ConditionSavedNotChecked = 12,
            ConditionSavedWithErrors = 13,
            ConditionSavedNoErrors = 19,
            Success = 20

        }
        /// <summary>
        /// типы файлов устного собеседования
        /// </summary>
        public enum FinalInterviewFileType
        {
            ///<summary>
            /// xml-тип
            ///</summary>
            XmlType = 0,
            ///<summary>
            /// бинарный тип
            ///</summary>
            BinaryType = 1
        }
        /// <summary>
        /// название файла
        /// </summary>
        string FileName;
        /// <summary>
        /// Format of the currently loaded Package. Only a successful TryDeserializePackage sets it;
        /// otherwise it stays at the default XmlType. It selects the version rule in
        /// CheckFileVersion and the write path in UpdateFileConditionToSuccess.
        /// </summary>
        FinalInterviewFileType FileType;
        /// <summary>
        /// пакет данных
        /// </summary>
        public HwPackage Package { get; set; }
        /// <summary>
        /// список ошибок
        /// </summary>
        readonly List<string> Errors = new List<string>();

        /// <summary>
        /// Registers the code-page provider so that Encoding.GetEncoding(1251) in
        /// TryDeserializeHWPackageBinary can resolve; on .NET Core that code page is not available
        /// without it.
        /// </summary>
        public FinalInterview()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Remembers the name for a later write-back and clears errors left from earlier runs.
        /// Returns null only when the extension is neither .xml nor .b2p or the load fails. A
        /// package is still returned when ParsePackage recorded errors, so callers need GetErrors
        /// to tell a clean parse from a partial one.
        /// </summary>
        public FinalInterviewPackage ParseFile(string fileName)
        {
            FileName = fileName;
            Errors.Clear();
            if (!TryDeserializePackage(fileName)) return null;
            return ParsePackage();
        }

        /// <summary>
        /// Needs Package to be loaded already, either through TryDeserializePackage or the public
        /// property. CRC and ConditionCode are seeded from the package, and a later "condition"
        /// block overrides ConditionCode. Each page gets its own array of slots, so slot 03 on the
        /// first page and slot 03 on the second page are different participants.
        /// </summary>
        public FinalInterviewPackage ParsePackage()
        {
            CommonData common = new CommonData();
            common.CRC = Package.CRC;
            common.ConditionCode = Package.Condition;
            List<ParticipantData[]> participantDataList = new List<ParticipantData[]>();
            foreach (FtcPage page in Package.pages)
            {
                ParticipantData[] participants = new ParticipantData[PARTICIPANTS_IN_PAGE];
                foreach (FtcBlock block in page.blocks)
                {
                    // A block is skipped here only when ParseCommonData reports a parse error.
                    // Well-formed common blocks fall through to the matchers, which ignore them
                    // because no participant pattern matches those names.
                    if (ParseCommonData(block, page, ref common))
                        continue;
                    // Each block name fits at most one of these patterns, so the call order does
                    // not decide which field gets the value. The first matching block for a slot
                    // creates its ParticipantData, and later blocks for the same slot overwrite
                    // that field. Variant and РезервI blocks are handled differently when they
                    // create a slot than when they update one, so their result depends on whether
                    // an earlier block on the page already created it.
                    MatchPClass(participants, block);
                    MatchAuditoriumCode(participants, block);
                    MatchHasNotFinished(participants, block);
                    MatchAbsent(participants, block);
                    MatchEliminatedFromExam(participants, block);
                    // False only when a variant block created the slot and its value failed to
                    // parse. The error is already in Errors, and the remaining matchers are
                    // skipped for this block.
                    if (!MatchVariantCode(participants, block, common))
                        continue;
                    MatchExpertSurname(participants, block);
                    MatchParticipantID(participants, block);
                    MatchSheetID(participants, block);
                    MatchBarcode(participants, block);
                    MatchKIMCode(participants, block);
                    MatchParticipantCode(participants, block);
                    MatchLimitPotential(participants, block);
                    MatchFinalMark(participants, block);
                    MatchCheckMark(participants, block);
                    MatchCriteries(participants, block);
                    MatchSemiAnswers(participants, block);
                    MatchSurname(participants, block);
                    MatchName(participants, block);
                    MatchSecondName(participants, block);
                    MatchDocumentSeries(participants, block);
                    MatchDocumentNumber(participants, block);
                }
                // Slots whose ParticipantId equals Guid.Empty are dropped, and that is what
                // MatchParticipantID stores for an unparsable Код_в_базе value. As a result, a
                // page's array can be shorter than PARTICIPANTS_IN_PAGE, and positions in it no
                // longer equal slot numbers.
                participantDataList.Add(participants.Where(p => !p.ParticipantId.Equals(Guid.Empty)).ToArray());
            }

            // Entries of participantDataList follow the order of Package.pages.
            FinalInterviewPackage package = new FinalInterviewPackage();
            package.SetCommonData(common);
            package.SetParticipantDatas(participantDataList);
            package.SetHeaderData(Package.Header);
            return package;
        }

        /// <summary>
        /// Загрузка пакета по расширению файла (xml или бинарный)
        /// </summary>
        public bool TryDeserializePackage(string fileName)
        {
            // Only the extension picks the reader, compared without regard to case, so "DATA.XML"
            // goes through XmlSerializer and "x.B2P" through Packager. FileType changes only on
            // success, so after a failed load it still describes the earlier package.
            if (Path.GetExtension(fileName).Equals(".xml", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!TryDeserializeHWPackage(fileName))
                    return false;
                FileType = FinalInterviewFileType.XmlType;
            }
            else if (Path.GetExtension(fileName).Equals(".b2p", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!TryDeserializeHWPackageBinary(fileName))
                    return false;
                FileType = FinalInterviewFileType.BinaryType;
            }
            else
            {
                // Any other extension, including none, returns false without touching Package,
                // FileType or Errors.
                return false;
            }
            return true;
        }

        private void MatchSemiAnswers(ParticipantData[] participants, FtcBlock block)
        {
            // The name is D_ followed by four digits: the first two are the slot and the last two
            // the answer number. The digits 0312 store the value in Dval[11] of slot 3 (index 2).
            // The answer number must be at least 01 and fit inside Dval, whose length comes from
            // ParticipantData.
            var matchSemiAnswers = Regex.Match(block.BlockName, @"^[D]_(\d{2})(\d{2})$");
            if (matchSemiAnswers.Success)
            {
                int participantIndex = int.Parse(matchSemiAnswers.Groups[1].Value);
                int answerIndex = int.Parse(matchSemiAnswers.Groups[2].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Dval[answerIndex - 1] = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Dval[answerIndex - 1] = block.Value;
                }
            }
        }

        private bool MatchVariantCode(ParticipantData[] participants, FtcBlock block, CommonData commonData)
        {
            bool isValid = true;
            // When the block creates the slot, a value rejected by int.TryParse is logged and the
            // method returns false, leaving VariantCode at its default. When the slot already
            // exists, any value containing a digit goes to int.Parse: "12" gives 12, "1a" throws
            // FormatException, and a null or digit-free value such as "" or "-" gives -1.
            var matchVariantCode = Regex.Match(block.BlockName, @"^Номер_варианта(\d{2})$");
            if (matchVariantCode.Success)
            {
                int participantIndex = int.Parse(matchVariantCode.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    int res = 0;
                    if (int.TryParse(block.Value, out res))
                    {
                        participant.VariantCode = res;
                    }
                    else
                    {
                        // PackageId was set by ParseCommonData for this same block: the current
                        // page's CRC parsed as a Guid, or Guid.Empty when it does not parse.
                        Errors.Add("Guid пакета: " + commonData.PackageId.ToString());
                        Errors.Add("Вариант заполнен не верно: " + block.Value);
                        isValid = false;
                    }
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    if (block.Value != null && Regex.Match(block.Value, @"\d").Success)
                        participants[participantIndex - 1].VariantCode = (string.IsNullOrEmpty(block.Value)) ? 0 : int.Parse(block.Value);
                    else
                        participants[participantIndex - 1].VariantCode = -1;
                }
            }
            return isValid;
        }

        private void MatchExpertSurname(ParticipantData[] participants, FtcBlock block)
        {
            // Stored as read, including null or empty text.
            var matchExpertSurname = Regex.Match(block.BlockName, @"^ФИО Эксперта(\d{2})$");
            if (matchExpertSurname.Success)
            {
                int participantIndex = int.Parse(matchExpertSurname.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.ExpertSurname = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].ExpertSurname = block.Value;
                }
            }
        }

        private void MatchHasNotFinished(ParticipantData[] participants, FtcBlock block)
        {
            // True only for the exact text "1"; "0", "", "01" and " 1" all give false. Value must
            // not be null, because Equals is called on it.
            var matchHasNotFinished = Regex.Match(block.BlockName, @"^Не_закончил(\d{2})$");
            if (matchHasNotFinished.Success)
            {
                int participantIndex = int.Parse(matchHasNotFinished.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.HasnotFinished = block.Value.Equals("1");
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].HasnotFinished = block.Value.Equals("1");
                }
            }
        }

        private void MatchAbsent(ParticipantData[] participants, FtcBlock block)
        {
            // Same rule as MatchHasNotFinished: only "1" sets the flag, and Value must not be
            // null.
            var matchAbsent = Regex.Match(block.BlockName, @"^Неявка(\d{2})$");
            if (matchAbsent.Success)
            {
                int participantIndex = int.Parse(matchAbsent.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Absent = block.Value.Equals("1");
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Absent = block.Value.Equals("1");
                }
            }
        }

        private void MatchEliminatedFromExam(ParticipantData[] participants, FtcBlock block)
        {
            // Same rule: only "1" sets the flag, and Value must not be null.
            var matchEliminatedFromExam = Regex.Match(block.BlockName, @"^Удален(\d{2})$");
            if (matchEliminatedFromExam.Success)
            {
                int participantIndex = int.Parse(matchEliminatedFromExam.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.EliminatedFromExam = block.Value.Equals("1");
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].EliminatedFromExam = block.Value.Equals("1");
                }
            }
        }

        private void MatchAuditoriumCode(ParticipantData[] participants, FtcBlock block)
        {
            // The auditorium text is kept as is; no numeric check is made.
            var matchAuditoriumCode = Regex.Match(block.BlockName, @"^Аудитория(\d{2})$");
            if (matchAuditoriumCode.Success)
            {
                int participantIndex = int.Parse(matchAuditoriumCode.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.AuditoryCode = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].AuditoryCode = block.Value;
                }
            }
        }

        private void MatchPClass(ParticipantData[] participants, FtcBlock block)
        {
            // The class text is kept as is.
            var matchPClass = Regex.Match(block.BlockName, @"^Класс(\d{2})$");
            if (matchPClass.Success)
            {
                int participantIndex = int.Parse(matchPClass.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Pclass = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Pclass = block.Value;
                }
            }
        }

        private void MatchParticipantID(ParticipantData[] participants, FtcBlock block)
        {
            // A missing or non-Guid Код_в_базе value stores Guid.Empty. ParsePackage then drops
            // the whole slot from the page result, even when other blocks filled it.
            var matchParticipantID = Regex.Match(block.BlockName, @"^Код_в_базе(\d{2})$");
            if (matchParticipantID.Success)
            {
                int participantIndex = int.Parse(matchParticipantID.Groups[1].Value);
                Guid id = Guid.Empty;
                Guid.TryParse(block.Value, out id);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.ParticipantId = id;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].ParticipantId = id;
                }
            }
        }

        private void MatchSheetID(ParticipantData[] participants, FtcBlock block)
        {
            // Unlike ParticipantId, a Guid.Empty SheetId does not keep the participant out of the
            // result.
            var matchSheetID = Regex.Match(block.BlockName, @"^Локальный_ID(\d{2})$");
            if (matchSheetID.Success)
            {
                int participantIndex = int.Parse(matchSheetID.Groups[1].Value);
                Guid lid = Guid.Empty;
                Guid.TryParse(block.Value, out lid);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.SheetId = lid;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].SheetId = lid;
                }
            }
        }

        private void MatchBarcode(ParticipantData[] participants, FtcBlock block)
        {
            // The barcode text is kept as is, without any format check.
            var matchBarcode = Regex.Match(block.BlockName, @"^Штрих_код(\d{2})$");
            if (matchBarcode.Success)
            {
                int participantIndex = int.Parse(matchBarcode.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Barcode = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Barcode = block.Value;
                }
            }
        }

        private void MatchKIMCode(ParticipantData[] participants, FtcBlock block)
        {
            // The pattern needs an underscore between Номер_КИМ_ and the slot digits, unlike most
            // other names.
            var matchKIMCode = Regex.Match(block.BlockName, @"^Номер_КИМ_(\d{2})$");
            if (matchKIMCode.Success)
            {
                int participantIndex = int.Parse(matchKIMCode.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.KIMCode = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].KIMCode = block.Value;
                }
            }
        }

        private void MatchParticipantCode(ParticipantData[] participants, FtcBlock block)
        {
            // The participant code is kept as text, so leading zeros survive.
            var matchParticipantCode = Regex.Match(block.BlockName, @"^Код_участника(\d{2})$");
            if (matchParticipantCode.Success)
            {
                int participantIndex = int.Parse(matchParticipantCode.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.ParticipantCode = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].ParticipantCode = block.Value;
                }
            }
        }

        private void MatchLimitPotential(ParticipantData[] participants, FtcBlock block)
        {
            // Values go through CheckLimit, which gives 22 → Property 7 and anything else → 0. On
            // an existing slot, a value without a digit sets 0 directly, which is the same outcome
            // CheckLimit would give, so "22" yields 7 and "" yields 0 in both paths.
            var matchLimitPotential = Regex.Match(block.BlockName, @"^РезервI(\d{2})$");
            if (matchLimitPotential.Success)
            {
                int participantIndex = int.Parse(matchLimitPotential.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    CheckLimit(block, participant);
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    if (block.Value != null && Regex.Match(block.Value, @"\d").Success)
                        CheckLimit(block, participants[participantIndex - 1]);
                    else
                        participants[participantIndex - 1].Property = 0;
                }
            }
        }

        private void MatchFinalMark(ParticipantData[] participants, FtcBlock block)
        {

            // Marks are stored as text; no numeric parse or range check is applied.
            var matchFinalMark = Regex.Match(block.BlockName, @"^Итоговый_Балл(\d{2})$");
            if (matchFinalMark.Success)
            {
                int participantIndex = int.Parse(matchFinalMark.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.FinalMark = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].FinalMark = block.Value;
                }
            }
        }

        private void MatchCheckMark(ParticipantData[] participants, FtcBlock block)
        {
            // The check mark is stored as text.
            var matchCheckMark = Regex.Match(block.BlockName, @"^Зачёт(\d{2})$");
            if (matchCheckMark.Success)
            {
                int participantIndex = int.Parse(matchCheckMark.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.CheckMark = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].CheckMark = block.Value;
                }
            }
        }

        private void MatchDocumentNumber(ParticipantData[] participants, FtcBlock block)
        {
            // Number and series (handled by MatchDocumentSeries) are kept as separate strings,
            // exactly as read.
            var matchDocumentNumber = Regex.Match(block.BlockName, @"^Документ_номер(\d{2})$");
            if (matchDocumentNumber.Success)
            {
                int participantIndex = int.Parse(matchDocumentNumber.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.DocumentNumber = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].DocumentNumber = block.Value;
                }
            }
        }

        private void MatchDocumentSeries(ParticipantData[] participants, FtcBlock block)
        {
            // The series is stored as text.
            var matchDocumentSeries = Regex.Match(block.BlockName, @"^Документ_серия(\d{2})$");
            if (matchDocumentSeries.Success)
            {
                int participantIndex = int.Parse(matchDocumentSeries.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.DocumentSeries = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].DocumentSeries = block.Value;
                }
            }
        }

        private void MatchSecondName(ParticipantData[] participants, FtcBlock block)
        {
            // The patronymic text is stored as read.
            var matchSecondname = Regex.Match(block.BlockName, @"^Отчество(\d{2})$");
            if (matchSecondname.Success)
            {
                int participantIndex = int.Parse(matchSecondname.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Secondname = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Secondname = block.Value;
                }
            }
        }
        private void MatchName(ParticipantData[] participants, FtcBlock block)
        {
            // The first name is stored as read.
            var matchName = Regex.Match(block.BlockName, @"^Имя(\d{2})$");
            if (matchName.Success)
            {
                int participantIndex = int.Parse(matchName.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Name = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Name = block.Value;
                }
            }
        }
        private void MatchSurname(ParticipantData[] participants, FtcBlock block)
        {
            // The surname is stored as read.
            var matchSurname = Regex.Match(block.BlockName, @"^Фамилия(\d{2})$");
            if (matchSurname.Success)
            {
                int participantIndex = int.Parse(matchSurname.Groups[1].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Surname = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Surname = block.Value;
                }
            }
        }

        private void MatchCriteries(ParticipantData[] participants, FtcBlock block)
        {
            // Uses the same two-part scheme as MatchSemiAnswers but writes into Cval. The digits
            // 0204 put the value into Cval[3] of index 1. Both numbers must be at least 01, and
            // the criterion number must fit inside Cval.
            var matchCriteries = Regex.Match(block.BlockName, @"^[С]_(\d{2})(\d{2})$");
            if (matchCriteries.Success)
            {
                int participantIndex = int.Parse(matchCriteries.Groups[1].Value);
                int criteryIndex = int.Parse(matchCriteries.Groups[2].Value);
                if (participants[participantIndex - 1] == null)
                {
                    ParticipantData participant = new ParticipantData();
                    participant.Cval[criteryIndex - 1] = block.Value;
                    participants[participantIndex - 1] = participant;
                }
                else
                {
                    participants[participantIndex - 1].Cval[criteryIndex - 1] = block.Value;
                }
            }
        }

        /// <summary>
        /// Runs for every block, so PackageId and Version are refreshed from the current page's CRC
        /// and the package version even for blocks that are not common fields. Numeric fields and
        /// the date are set only when they parse. A failed parse adds two lines to Errors, leaves
        /// the earlier value in place and returns true. Subject names, unknown names and parsed
        /// fields return false.
        /// </summary>
        private bool ParseCommonData(FtcBlock block, FtcPage page, ref CommonData commonData)
        {
            bool hasErrors = false;
            Guid packageId = Guid.Empty;
            // A page CRC that is not a Guid leaves Guid.Empty, which then appears in any error
            // lines.
            Guid.TryParse(page.CRC, out packageId);
            commonData.PackageId = packageId;
            commonData.Version = Package.Version;
            switch (block.BlockName)
            {
                case "Регион":
                    int region = 0;
                    if (int.TryParse(block.Value, out region))
                    {
                        commonData.Region = region;
                    }
                    else
                    {
                        Errors.Add("Guid пакета: " + packageId.ToString());
                        Errors.Add("Регион заполнен не верно: " + block.Value);
                        hasErrors = true;
                    }
                    break;
                case "Код_предмета":
                    int subjcode = 0;
                    if (int.TryParse(block.Value, out subjcode))
                    {
                        commonData.SubjectCode = subjcode;
                    }
                    else
                    {
                        Errors.Add("Guid пакета: " + packageId.ToString());
                        Errors.Add("Код предмета заполнен не верно: " + block.Value);
                        hasErrors = true;
                    }
                    break;
                case "Название_предмета":
                    commonData.SubjectName = block.Value;
                    break;
                case "Код_ППЭ":
                    int schoolCode = 0;
                    if (int.TryParse(block.Value, out schoolCode))
                    {
                        commonData.SchoolCode = schoolCode;
                    }
                    else
                    {
                        Errors.Add("Guid пакета: " + packageId.ToString());
                        Errors.Add("Код школы заполнен не верно: " + block.Value);
                        hasErrors = true;
                    }
                    break;
                case "Код_МСУ":
                    int mcuCode = 0;
                    if (int.TryParse(block.Value, out mcuCode))
                    {
                        commonData.GovernmentCode = mcuCode;
                    }
                    else
                    {
                        Errors.Add("Guid пакета: " + packageId.ToString());
                        Errors.Add("Код МСУ заполнен не верно: " + block.Value);
                        hasErrors = true;
                    }
                    break;
                case "Дата":
                    DateTime examDate;
                    // Requires exactly two digits each for day, month and year, separated by
                    // hyphens, under the invariant culture. Single-digit parts, four-digit years
                    // or other separators fail. The century for the two-digit year comes from the
                    // calendar's two-digit-year window.
                    if (DateTime.TryParseExact(block.Value, "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out examDate))
                    {
                        commonData.ExamDate = examDate;
                    }
                    else
                    {
                        Errors.Add("Guid пакета: " + packageId.ToString());
                        Errors.Add("Дата экзамена заполнена не верно: " + block.Value);
                        hasErrors = true;
                    }
                    break;
                // Overrides the ConditionCode that ParsePackage seeded from Package.Condition.
                case "condition":
                    int cond = 0;
                    if (int.TryParse(block.Value, out cond))
                    {
                        commonData.ConditionCode = cond;
                    }
                    else
                    {
                        Errors.Add("Guid пакета: " + packageId.ToString());
                        Errors.Add("Код состояния заполнен не верно: " + block.Value);
                        hasErrors = true;
                    }
                    break;
                default:
                    break;
            }
            return hasErrors;
        }

        public List<string> GetErrors()
        {
            // Returns the list itself, not a copy, so the caller also sees later additions and the
            // Clear in the next ParseFile.
            return Errors;
        }
        /// <summary>
        /// получить статус прогружаемого файла
        /// </summary>
        public FileStatus GetFileStatus(string fileName)
        {
            // If a package is already loaded, it is used and fileName only updates FileName.
            // Package.Condition is mapped to the FileStatus member with the same number. Code 20
            // is reported as AlreadyLoaded, and any other unknown code, like a failed load, gives
            // NotValidXML. Exceptions that reach the catch are rethrown, not turned into a status.
            FileName = fileName;
            FileStatus result = FileStatus.NotValidXML;
            try
            {
                if ((Package != null) || TryDeserializePackage(fileName))
                {
                    switch (Package.Condition)
                    {
                        case (int)FileStatus.ConditionExported: result = FileStatus.ConditionExported; break;
                        case (int)FileStatus.ConditionReexport: result = FileStatus.ConditionReexport; break;
                        case (int)FileStatus.ConditionSavedNotChecked: result = FileStatus.ConditionSavedNotChecked; break;
                        case (int)FileStatus.ConditionSavedWithErrors: result = FileStatus.ConditionSavedWithErrors; break;
                        case (int)FileStatus.ConditionSavedNoErrors: result = FileStatus.ConditionSavedNoErrors; break;
                        case (int)FileStatus.Success: result = FileStatus.AlreadyLoaded; break;
                        default: result = FileStatus.NotValidXML; break;
                    }
                }
                else
                {
                    result = FileStatus.NotValidXML;
                }
            }
            catch (Exception ex)
            {
                result = FileStatus.NotValidXML;
                throw ex;
            }
            return result;
        }

        bool TryDeserializeHWPackage(string fileName)
        {
            FileName = fileName;
            bool deserialized = false;
            try
            {
                // If the serializer throws, Package keeps its earlier value. A null result
                // replaces it with null.
                Package = DeserializeXMLFileToObject<HwPackage>(FileName);
            }
            catch (System.Exception)
            {
                return deserialized;
            }

            if (Package == null)
                deserialized = false;
            else
                deserialized = true;
            return deserialized;
        }

        bool TryDeserializeHWPackageBinary(string fileName)
        {
            FileName = fileName;
            string errorMessage = "";
            bool deserialized = false;
            try
            {
                // The binary reader decodes text with code page 1251, which the constructor made
                // available. The return value only depends on whether FromFile returned a non-null
                // package without throwing.
                Package = Packager<HwPackage>.FromFile(fileName, Encoding.GetEncoding(1251),ref errorMessage);
                if (string.IsNullOrEmpty(errorMessage))
                {
                    deserialized = true;
                }
            }
            catch (System.Exception)
            {
                return deserialized;
            }
            if (Package == null)
                deserialized = false;
            else
                deserialized = true;
            return deserialized;
        }
       
        /// <summary>
        /// Сверка версии файла с текущей
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="version">Номер версии системы</param>
        public bool CheckFileVersion(string fileName, string version)
        {
            // A loaded Package is reused, so fileName matters only when nothing is loaded yet.
            bool versionCorrect = false;
            Version fileVersion;
            try
            {
                if ((Package != null) || this.TryDeserializePackage(fileName))
                {
                    // Binary files compare the lowest of Header.SupportedVersions with version.
                    // The check passes when that minimum is equal to or above the current version.
                    fileVersion = Package.Header.SupportedVersions.Min();
                    // version is parsed even for XML files, so an unparsable value throws there
                    // too and is rethrown by the catch.
                    Version currentVersion = Version.Parse(version);
                    if(FileType == FinalInterviewFileType.BinaryType)
                    {
                        if(fileVersion.CompareTo(currentVersion) < 0)
                        {
                            versionCorrect = false;
                        }
                        else
                        {
                            versionCorrect = true;
                        }
                    }
                    if(FileType == FinalInterviewFileType.XmlType)
                    {
                        // XML files need Package.Version to equal the given string exactly, so
                        // "2.0" and "2.0.0" do not match, and a missing version fails.
                        if (Package.Version == null || (Package.Version != null && !Package.Version.Equals(version)))
                        {
                            versionCorrect = false;
                        }
                        else
                        {
                            versionCorrect = true;
                        }
                    }
                    
                }
                else
                {
                    versionCorrect = false;
                }
            }
            catch (System.Exception)
            {
                versionCorrect = false;
                throw;
            }
            return versionCorrect;
        }

        /// <summary>
        /// Проверка фаила на соответствие даты проекту
        /// </summary>
        public bool TryCheckFileNameDate(string file, string examdate)
        {
            // examdate must be yyyyMMdd text, because each parsed Дата block is reformatted that
            // way before comparing.
            bool success = false;
            try
            {
                if ((Package != null) || this.TryDeserializePackage(file))
                {
                    // break leaves only the inner block loop, so later pages are still scanned. A
                    // matching date sets true, an unparsable Дата on a later page resets it to
                    // false, and a parsable date that differs leaves the result unchanged. Without
                    // any Дата block, the result stays false.
                    foreach (MFtcPck.Interfaces.IPage item in Package.Pages)
                    {
                        foreach (MFtcPck.Interfaces.IBlock b in item.Blocks)
                        {
                            if (b.BlockName == "Дата")
                            {
                                DateTime examDate;
                                if (DateTime.TryParseExact(b.Value, "dd-MM-yy", CultureInfo.InvariantCulture, DateTimeStyles.None, out examDate))
                                {
                                    if (examDate.ToString("yyyyMMdd") == examdate)
                                    {
                                        success = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    success = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                success = false;
                throw;
            }
            return success;
        }

        /// <summary>
        /// установка статуса успешной проверки файла с обновлением контрольной суммы
        /// </summary>
        public void UpdateFileConditionToSuccess()
        {
            try
            {
                // The condition is set before the control string is built, so the hash covers the
                // new code 20.
                Package.Condition = Convert.ToInt32(FileStatus.Success);
                StringBuilder sb = new StringBuilder();
                // Condition, version text and every block value, page by page, are joined without
                // separators. Condition 20, version text v and block values "77" and "A" give
                // "20v77A" before hashing.
                sb.Append(Package.Condition).Append(Package.Version);
                foreach (MFtcPck.Interfaces.IPage item in Package.Pages)
                {
                    foreach (MFtcPck.Interfaces.IBlock block in item.Blocks)
                    {
                        sb.Append(block.Value);
                    }
                }
                Package.CRC = CreateMD5(sb.ToString());
                // FileName must come from an earlier load; it is the path that gets overwritten.
                Package.FileName = FileName;
                if(FileType == FinalInterviewFileType.BinaryType)
                {
                    // File.Create truncates an existing file, and Packager then writes the whole
                    // package again. XML packages are written by Package.Save instead.
                    using (Stream file = File.Create(FileName))
                    {
                        Packager<HwPackage>.Write(Package, file);
                    }
                }
                if(FileType == FinalInterviewFileType.XmlType)
                {
                    Package.Save();
                }
                
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the integer 22 maps to Property 7. Every other integer, and text rejected by
        /// int.TryParse such as "" or "22a", gives 0.
        /// </summary>
        private static void CheckLimit(FtcBlock block, ParticipantData p)
        {
            int limit;
            if (int.TryParse(block.Value, out limit))
            {
                switch (limit)
                {
                    case 22:
                        p.Property = 7;
                        break;
                    default:
                        p.Property = 0;
                        break;
                }
            }
            else
            {
                p.Property = 0;
            }
        }

        private T DeserializeXMLFileToObject<T>(string xmlFileName)
        {
            T returnObject = default(T);
            // A null or empty name returns default without touching the disk.
            if (string.IsNullOrEmpty(xmlFileName)) return default(T);

            Stream xmlStream = null;
            StreamReader xmlReader = null;
            try
            {
                // The finally block closes the reader and the stream even when Deserialize throws,
                // so the file is not left open; the exception still reaches the caller.
                xmlStream = File.OpenRead(xmlFileName);
                xmlReader = new System.IO.StreamReader(xmlStream);
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                returnObject = (T)serializer.Deserialize(xmlReader);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
                if (xmlStream != null)
                    xmlStream.Close();
            }
            return returnObject;
        }

        public T DeserializeXMLStreamToObject<T>(Stream xmlFileStream)
        {
            // The stream stays owned by the caller: it is read from its current position and is
            // not closed here. A null stream gives default(T).
            if (xmlFileStream == null) return default(T);
            T returnObject;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                returnObject = (T)serializer.Deserialize(xmlFileStream);
            }
            catch (Exception)
            {
                throw;
            }
            return returnObject;
        }
        /// <summary>
        /// Верифицирует цифровую подпись на теле пакета
        /// </summary>
        /// <param name="fileName">Файл для проверки</param>
        public bool CheckCRC(string fileName)
        {
            // Rebuilds the condition, version and block-value string in the same order as
            // UpdateFileConditionToSuccess, passes it to CreateCRC32 and compares the decimal
            // result with Package.CRC, ignoring case. A failed load returns false.
            bool crcIsCorrect = false;
            try
            {
                if ((Package != null) || this.TryDeserializePackage(fileName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Package.Condition).Append(Package.Version);
                    foreach (MFtcPck.Interfaces.IPage item in Package.Pages)
                    {
                        foreach (MFtcPck.Interfaces.IBlock block in item.Blocks)
                        {
                            sb.Append(block.Value);
                        }
                    }
                    string controlSum = CreateCRC32(sb.ToString());
                    if (Package.CRC.Equals(controlSum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        crcIsCorrect = true;
                    }
                }
            }
            catch (System.Exception)
            {
                crcIsCorrect = false;
                throw;
            }

            return crcIsCorrect;
        }
        /// <summary>
        /// Верифицирует цифровую подпись на теле пакета
        /// </summary>
        /// <param name="fileName">Файл для проверки</param>
        public bool CheckCRC2(string fileName)
        {
            // Block values come from the Block elements of the raw file, read by XmlByElements in
            // document order, not from the deserialized pages. They are hashed with CreateMD5.
            // Condition, Version and CRC still come from Package, and an already loaded Package is
            // kept, so the two sources describe the same package only when fileName names the
            // loaded file.
            bool crcIsCorrect = false;
            try
            {
                if ((Package != null) || this.TryDeserializePackage(fileName))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Package.Condition).Append(Package.Version);
                    // The file is parsed as XML here whatever its extension.
                    var blocks = XmlByElements(fileName, "Block");
                    foreach (XElement block in blocks)
                    {
                        sb.Append(block.Value);
                    }
                    string controlSum = CreateMD5(sb.ToString());
                    if (Package.CRC.Equals(controlSum, StringComparison.InvariantCultureIgnoreCase))
                    {
                        crcIsCorrect = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                crcIsCorrect = false;
                throw ex;
            }

            return crcIsCorrect;
        }

        /// <summary>
        /// Подсчитывает MD5 заданной строки
        /// </summary>
        /// <param name="input">Входная строка</param>
        public static string CreateMD5(string input)
        {
            // Hashes the UTF-8 bytes of input and writes each of the 16 digest bytes as two
            // lowercase hex digits, giving 32 characters. An empty input still yields a
            // full-length string.
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2").ToLower());
                return sb.ToString();
            }
        }

        /// <summary>
        /// Streams the file instead of loading it whole and yields every element named elementName
        /// in document order. The method is lazy: the file opens when enumeration starts and closes
        /// when enumeration ends or is disposed.
        /// </summary>
        public IEnumerable<XElement> XmlByElements(string inputUrl, string elementName)
        {
            using (XmlReader reader = XmlReader.Create(inputUrl))
            {
                reader.MoveToContent();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                        if (reader.Name == elementName)
                        {
                            // ReadFrom consumes the element with its whole subtree, so a matching
                            // element nested inside another one is not yielded on its own.
                            if (XNode.ReadFrom(reader) is XElement el)
                            {
                                yield return el;
                            }
                            // ReadFrom has already moved the reader to the next node. Calling Read
                            // here as well would step over that node, which could be an adjacent
                            // matching element.
                            continue;
                        }
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Returns the decimal text of the sum that BigAddition forms over the input's UTF-8 bytes.
        /// "AB" gives 65 + 66 = "131", and an empty input gives "0".
        /// </summary>
        public static string CreateCRC32(string input)
        {
            BigInteger bigAll = new BigInteger();
            byte[] array = Encoding.UTF8.GetBytes(input);
            bigAll = BigAddition(bigAll, array);
            return bigAll.ToString();
        }

        private static BigInteger BigAddition(BigInteger bigAll, byte[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // A one-byte array is read as signed two's complement. Bytes below 0x80 add their
                // value, and bytes from 0x80 up add their value minus 256, so 0x41 adds 65 and
                // 0xD0 adds -48. Cyrillic text encodes entirely to bytes in that upper range, so
                // it lowers the sum.
                BigInteger byteValue = new BigInteger(new byte[] { array[i] });
                bigAll = BigInteger.Add(bigAll, byteValue);
            }
            return bigAll;
        }
    }
}
