/*
 * Builds the packages the FinalInterview tests use and writes them to disk. Create fills one page
 * with the shared blocks and one variant and id pair per row, gives full data only to rows 01 and
 * 02, and then stores the MD5 of Body as the package CRC. Block lets a test change a value after
 * Create; the stored CRC is not recomputed, and this is how tests get a mismatch. Write chooses
 * the serializer by extension and returns a new path in a temporary folder.
 */
using MFtcPck;
using MFtcPck.FtcXml;
using System;
using System.IO;
using System.Linq;

namespace TalleLio.Tests
{
    /// <summary>
    /// Builds a one-page package with all 20 rows named and participants in rows 01 and 02,
    /// and writes it into a temporary folder
    /// </summary>
    internal static class PackageFiles
    {
        public static readonly Guid PackageGuid = Guid.Parse("6f1c2a8e-3b4d-4e5f-9a0b-1c2d3e4f5a6b");
        public static readonly Guid FirstId = Guid.Parse("11111111-2222-3333-4444-555555555555");
        /// <summary>
        /// The folder is created once, on first use of the class, and nothing here deletes it.
        /// </summary>
        static readonly string Folder = Directory.CreateTempSubdirectory("TalleLio").FullName;

        public static HwPackage Create(int condition = 19)
        {
            HwPackage package = new HwPackage { Version = "1.0.0.0", Condition = condition, Header = new FtcHeader() };
            package.Header.versions.AddRange(new[] { "1.2.0.0", "1.0.0.0" });
            FtcPage page = new FtcPage { CRC = PackageGuid.ToString() };
            package.pages.Add(page);
            void Add(string name, string value) => page.blocks.Add(new FtcBlock { BlockName = name, Value = value });
            Add("Регион", "77");
            Add("Код_предмета", "29");
            Add("Название_предмета", "Русский язык");
            Add("Код_ППЭ", "1234");
            Add("Код_МСУ", "5");
            Add("Дата", "13-02-19");
            // This block repeats the attribute value, so both places agree.
            Add("condition", condition.ToString());
            for (int i = 1; i <= FinalInterview.PARTICIPANTS_IN_PAGE; i++)
            {
                string row = i.ToString("00");
                bool filled = i <= 2;
                Add("Номер_варианта" + row, filled ? "3" : "0");
                // Row 01 uses FirstId so a test can find it; rows 03 to 20 get an empty id.
                Add("Код_в_базе" + row, i == 1 ? FirstId.ToString() : filled ? Guid.NewGuid().ToString() : "");
                if (!filled)
                    continue;
                Add("Фамилия" + row, "Иванов");
                Add("Имя" + row, "Пётр");
                Add("Итоговый_Балл" + row, "15");
                // Row 01 gets "22", which the tests expect to give Property 7.
                Add("РезервI" + row, i == 1 ? "22" : "3");
                // For row 01 the name is "С_" + "01" + "14" = "С_0114".
                Add("С_" + row + "14", "2");
                Add("D_" + row + "05", "ответ");
            }
            package.CRC = FinalInterview.CreateMD5(Body(package));
            return package;
        }

        public static FtcBlock Block(HwPackage package, string name)
        {
            // Single throws if the name is absent or repeated; row names stay unique through their
            // two-digit suffix.
            return package.pages[0].blocks.Single(b => b.BlockName == name);
        }

        /// <summary>
        /// Condition, version and every block value: the text that the checksums cover
        /// </summary>
        public static string Body(HwPackage package)
        {
            return package.Condition + package.Version + string.Concat(package.pages.SelectMany(p => p.blocks).Select(b => b.Value));
        }

        /// <summary>
        /// Writes the package as .xml (HwPackage.Save) or .b2p (Packager.Write)
        /// </summary>
        public static string Write(HwPackage package, string extension)
        {
            string path = Path.Combine(Folder, Guid.NewGuid() + extension);
            // Every other extension, .txt included, goes through Save as XML.
            if (extension == ".b2p")
            {
                using (Stream file = File.Create(path))
                {
                    Packager<HwPackage>.Write(package, file);
                }
            }
            else
            {
                package.FileName = path;
                package.Save();
            }
            return path;
        }
    }
}
