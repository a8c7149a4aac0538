/*
 * A command-line example that runs a FinalInterview's file checks on one package file and prints
 * each result, then parses the file. It prints the common data, every participant page by page,
 * and any collected errors. The date and version checks and the two checksum checks run before
 * ParseFile on the same instance. UpdateFileConditionToSuccess comes last and only with --mark;
 * the tests likewise call it after ParseFile on the same instance.
 */
using System;
using System.Linq;

namespace TalleLio.Example
{
    /// <summary>
    /// Пример: проверка и чтение пакета устного собеседования
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// FILE VERSION DATE [--mark]
        /// </summary>
        public static int Main(string[] args)
        {
            // The three positional arguments are file, expected version and date. With fewer than
            // three, the program prints usage and exits with 1.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: FILE VERSION DATE [--mark]");
                return 1;
            }
            string file = args[0];
            FinalInterview interview = new FinalInterview();
            // The date check takes args[2] and the version check args[1], so the call order
            // differs from the argument order.
            Console.WriteLine("TryCheckFileNameDate: " + interview.TryCheckFileNameDate(file, args[2]));
            Console.WriteLine("GetFileStatus: " + interview.GetFileStatus(file));
            Console.WriteLine("CheckFileVersion: " + interview.CheckFileVersion(file, args[1]));
            Console.WriteLine("CheckCRC2: " + interview.CheckCRC2(file));
            Console.WriteLine("CheckCRC: " + interview.CheckCRC(file));

            // The tests show that ParseFile gives null for an unknown extension or a truncated
            // package, so this path exits with 1.
            FinalInterviewPackage package = interview.ParseFile(file);
            if (package == null)
            {
                Console.WriteLine("ParseFile: null");
                return 1;
            }
            CommonData common = package.GetCommonData();
            Console.WriteLine($"Package {common.PackageId}: region {common.Region}, subject {common.SubjectCode} {common.SubjectName}, " +
                $"school {common.SchoolCode}, government {common.GovernmentCode}, date {common.ExamDate:yyyy-MM-dd}, " +
                $"version {common.Version}, condition {common.ConditionCode}");
            int pageNumber = 0;
            // Each item is one page's array of participants, and pageNumber counts pages from 1.
            foreach (ParticipantData[] page in package.GetParticipantDatas())
            {
                pageNumber++;
                foreach (ParticipantData p in page)
                {
                    Console.WriteLine($"{pageNumber}: {p.Surname} {p.Name}, variant {p.VariantCode}, mark {p.FinalMark}, " +
                        "criteria " + string.Join(" ", p.Cval.Select(c => c ?? "-")));
                }
            }
            foreach (string error in interview.GetErrors())
            {
                Console.WriteLine(error);
            }
            // The flag is matched at any position among the arguments.
            if (args.Contains("--mark"))
            {
                // This runs after ParseFile, which gave the instance the file to update.
                interview.UpdateFileConditionToSuccess();
            }
            return 0;
        }
    }
}
