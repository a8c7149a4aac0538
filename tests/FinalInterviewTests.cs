/*
 * These xUnit tests cover FinalInterview using packages built by PackageFiles and written as .xml
 * or as windows-1251 .b2p. They check parsing, error messages, the mapping from condition to
 * status, the version and date checks, the two checksums and the condition update. Every test
 * writes fresh files and creates its own FinalInterview, so tests share only the fixed guids.
 */
using MFtcPck.FtcXml;
using System;
using System.IO;
using System.Linq;
using Xunit;
using static TalleLio.Tests.PackageFiles;

namespace TalleLio.Tests
{
    public class FinalInterviewTests
    {
        [Fact]
        public void ParseFile_ReadsXmlPackage()
        {
            FinalInterview interview = new FinalInterview();
            // Create defaults to condition 19, which is why ConditionCode 19 is expected below.
            FinalInterviewPackage package = interview.ParseFile(Write(Create(), ".xml"));

            CommonData common = package.GetCommonData();
            Assert.Equal(77, common.Region);
            Assert.Equal(29, common.SubjectCode);
            Assert.Equal("Русский язык", common.SubjectName);
            Assert.Equal(1234, common.SchoolCode);
            Assert.Equal(5, common.GovernmentCode);
            // The block holds "13-02-19", and it must read as 13 February 2019.
            Assert.Equal(new DateTime(2019, 2, 13), common.ExamDate);
            Assert.Equal(PackageGuid, common.PackageId);
            Assert.Equal("1.0.0.0", common.Version);
            Assert.Equal(19, common.ConditionCode);
            // Single also asserts that there is one page, because Create builds exactly one
            // FtcPage.
            ParticipantData first = package.GetParticipantDatas().Single()[0];
            Assert.Equal(FirstId, first.ParticipantId);
            Assert.Equal("Иванов", first.Surname);
            Assert.Equal(3, first.VariantCode);
            Assert.Equal("15", first.FinalMark);
            Assert.Equal(new Version(1, 0, 0, 0), package.GetHeaderData().SupportedVersions.Min());
            Assert.Empty(interview.GetErrors());
        }

        [Fact]
        public void ParseFile_ReadsBinaryPackageInWindows1251()
        {
            // Packager.Write encodes the file in windows-1251, so reading the Cyrillic text back
            // shows the parser decodes .b2p in that encoding.
            FinalInterviewPackage package = new FinalInterview().ParseFile(Write(Create(), ".b2p"));

            Assert.Equal("Русский язык", package.GetCommonData().SubjectName);
            Assert.Equal("Иванов", package.GetParticipantDatas()[0][0].Surname);
        }

        [Fact]
        public void ParseFile_DropsRowsWithoutParticipantId()
        {
            ParticipantData[] page = new FinalInterview().ParseFile(Write(Create(), ".xml")).GetParticipantDatas()[0];

            // All 20 rows exist, but only rows 01 and 02 have a Код_в_базе value; rows 03 to 20
            // have empty ids and must be dropped.
            Assert.Equal(2, page.Length);
        }

        [Fact]
        public void ParseFile_FillsCriteriaAndSemiAnswers()
        {
            ParticipantData first = new FinalInterview().ParseFile(Write(Create(), ".xml")).GetParticipantDatas()[0][0];

            // Block С_0114 lands in Cval[13] and D_0105 lands in Dval[4]: the last two digits of
            // the name count from 1, while the arrays count from 0.
            Assert.Equal("2", first.Cval[13]);
            Assert.Equal("ответ", first.Dval[4]);
        }

        [Fact]
        public void ParseFile_ReserveTwentyTwoGivesPropertySeven()
        {
            ParticipantData[] page = new FinalInterview().ParseFile(Write(Create(), ".xml")).GetParticipantDatas()[0];

            // Row 01 has РезервI "22" and must give 7, while row 02 has "3" and must give 0.
            Assert.Equal(7, page[0].Property);
            Assert.Equal(0, page[1].Property);
        }

        [Theory]
        [InlineData("Регион", "Регион заполнен не верно: x")]
        [InlineData("Код_предмета", "Код предмета заполнен не верно: x")]
        [InlineData("Код_ППЭ", "Код школы заполнен не верно: x")]
        [InlineData("Код_МСУ", "Код МСУ заполнен не верно: x")]
        [InlineData("Дата", "Дата экзамена заполнена не верно: x")]
        [InlineData("condition", "Код состояния заполнен не верно: x")]
        [InlineData("Номер_варианта01", "Вариант заполнен не верно: x")]
        public void GetErrors_ReportsBadValue(string blockName, string error)
        {
            HwPackage source = Create();
            // Only this block becomes "x", so exactly two errors are expected: the package guid
            // line first, then the message for that block. Код_ППЭ is reported as the school code.
            Block(source, blockName).Value = "x";
            FinalInterview interview = new FinalInterview();

            // A bad value still yields a package, and the problem shows up only in GetErrors.
            Assert.NotNull(interview.ParseFile(Write(source, ".xml")));

            Assert.Equal(new[] { "Guid пакета: " + PackageGuid, error }, interview.GetErrors());
        }

        [Theory]
        [InlineData(".txt", null)]
        [InlineData(".xml", "<HwPackage")]
        [InlineData(".b2p", "<HwPackage")]
        public void ParseFile_UnknownOrUnreadableFileGivesNull(string extension, string content)
        {
            string file = Write(Create(), extension);
            // The .txt case keeps a valid package, so it fails on its extension alone; the .xml
            // and .b2p cases are cut down to an unclosed root element.
            if (content != null)
                File.WriteAllText(file, content);

            Assert.Null(new FinalInterview().ParseFile(file));
            Assert.False(new FinalInterview().TryDeserializePackage(file));
        }

        [Theory]
        [InlineData(10, FinalInterview.FileStatus.ConditionExported)]
        [InlineData(11, FinalInterview.FileStatus.ConditionReexport)]
        [InlineData(12, FinalInterview.FileStatus.ConditionSavedNotChecked)]
        [InlineData(13, FinalInterview.FileStatus.ConditionSavedWithErrors)]
        [InlineData(19, FinalInterview.FileStatus.ConditionSavedNoErrors)]
        [InlineData(20, FinalInterview.FileStatus.AlreadyLoaded)]
        [InlineData(3, FinalInterview.FileStatus.NotValidXML)]
        public void GetFileStatus_MapsCondition(int condition, FinalInterview.FileStatus status)
        {
            // Create writes the condition both to the attribute and to the "condition" block.
            // Condition 3 has no status of its own and is expected as NotValidXML.
            Assert.Equal(status, new FinalInterview().GetFileStatus(Write(Create(condition), ".xml")));
        }

        [Fact]
        public void GetFileStatus_FileThatDoesNotLoadIsNotValid()
        {
            // A file that does not exist gives NotValidXML rather than an exception.
            Assert.Equal(FinalInterview.FileStatus.NotValidXML, new FinalInterview().GetFileStatus("absent.xml"));
        }

        [Theory]
        [InlineData(".xml", "1.0.0.0", true)]
        [InlineData(".xml", "1.2.0.0", false)]
        [InlineData(".b2p", "1.0.0.0", true)]
        [InlineData(".b2p", "1.2.0.0", false)]
        public void CheckFileVersion_ComparesWithPackage(string extension, string version, bool expected)
        {
            Assert.Equal(expected, new FinalInterview().CheckFileVersion(Write(Create(), extension), version));
        }

        [Fact]
        public void TryCheckFileNameDate_ComparesWithPackageDate()
        {
            string file = Write(Create(), ".xml");
            HwPackage undated = Create();
            // The same date written as "2019-02-13" instead of "13-02-19" must fail even with a
            // matching argument.
            Block(undated, "Дата").Value = "2019-02-13";

            // The date argument uses the form yyyyMMdd.
            Assert.True(new FinalInterview().TryCheckFileNameDate(file, "20190213"));
            Assert.False(new FinalInterview().TryCheckFileNameDate(file, "20190214"));
            Assert.False(new FinalInterview().TryCheckFileNameDate(Write(undated, ".xml"), "20190213"));
        }

        [Fact]
        public void CheckCRC_IsByteSumOfBody()
        {
            HwPackage source = Create();
            // Create stored an MD5 here, so this replaces it with CreateCRC32 of the same body
            // before writing.
            source.CRC = FinalInterview.CreateCRC32(Body(source));
            string signed = Write(source, ".xml");
            // The first file is already written. The second file gets the changed body with the
            // old CRC, so it must fail.
            Block(source, "Фамилия01").Value = "Петров";

            Assert.True(new FinalInterview().CheckCRC(signed));
            Assert.False(new FinalInterview().CheckCRC(Write(source, ".xml")));
        }

        [Theory]
        [InlineData(".xml")]
        [InlineData(".b2p")]
        public void CheckCRC2_IsMD5OfBlocks(string extension)
        {
            HwPackage source = Create();
            // The written file carries the MD5 that Create stored over the body.
            string signed = Write(source, extension);
            Block(source, "Фамилия01").Value = "Петров";

            Assert.True(new FinalInterview().CheckCRC2(signed));
            Assert.False(new FinalInterview().CheckCRC2(Write(source, extension)));
        }

        [Theory]
        [InlineData(".xml")]
        [InlineData(".b2p")]
        public void UpdateFileConditionToSuccess_MarksFileLoaded(string extension)
        {
            string file = Write(Create(), extension);
            FinalInterview interview = new FinalInterview();
            interview.ParseFile(file);

            // The earlier ParseFile supplies the file that gets updated.
            interview.UpdateFileConditionToSuccess();

            Assert.Equal(FinalInterview.FileStatus.AlreadyLoaded, new FinalInterview().GetFileStatus(file));
            // The file must still pass CheckCRC2 after its condition changes.
            Assert.True(new FinalInterview().CheckCRC2(file));
        }

        [Fact]
        public void DeserializeXMLStreamToObject_ReadsStream()
        {
            FinalInterview interview = new FinalInterview();
            using (Stream stream = File.OpenRead(Write(Create(), ".xml")))
            {
                // The page CRC attribute carries the package guid.
                Assert.Equal(PackageGuid.ToString(), interview.DeserializeXMLStreamToObject<HwPackage>(stream).pages[0].CRC);
            }
            // A null stream must give null rather than throw.
            Assert.Null(interview.DeserializeXMLStreamToObject<HwPackage>(null));
        }
    }
}
