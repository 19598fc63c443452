/*
 * Runs ExamManagerSonProcess.exe under mono in a folder made by Env.RunDir, passing one argument
 * of the form rects|end|image|image.... Each test checks the program's trimmed standard output and
 * what the test Server recorded. An output of 0 means every page uploaded. Otherwise the line
 * holds entries such as 2|page|code|file for pages that failed recognition and
 * 3|no|page|response|file for uploads that were refused or never answered. A malformed argument
 * gives output starting with 1, and the page files are written with the recognition text each side
 * should produce.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace ExamManager.Tests
{
    /// <summary>
    /// ExamManagerSonProcess run as ExamManager runs it: one argument, from a folder holding
    /// setting.ini and the engine stand-in.
    /// </summary>
    public class SonProcessTests
    {
        /// <summary>
        /// Barcode used by the single-sheet tests; uploads carry it as barCode, and the first test
        /// reads taskId T100 from it.
        /// </summary>
        private const string Barcode = "1*T100*N5*P9*1";

        private static string Son(string runDir, string rects, int end, params string[] images)
        {
            // The whole argument is quoted so it reaches the program as one argv entry, with the
            // images joined after rects and end by '|'.
            return Env.Run("mono", "ExamManagerSonProcess.exe \"" + rects + "|" + end + "|" + string.Join("|", images) + "\"", runDir).Trim();
        }

        [Fact]
        public void TwoSidesAreMergedGroupedAndUploadedOneRecordPerPage()
        {
            using (var server = new Server())
            {
                string run = Env.RunDir(server.Port), pages = Env.NewDir(), rects = Env.NewDir() + "/";
                // Side a carries pupil 20240001 on page 1 with three fields, two in group 7 and
                // one in group 8; side b has pupil x on page 2 and one field.
                string a = Env.Page(pages, "a.jpg", "new\n1\n" + Barcode + "#1,1,9,9#20240001#1#s1a.jpg#2|0|1|p|A|r|s1a_f1.jpg|7#2|0|2|p|B|r|s1a_f2.jpg|7#4|0|3|p|C|r|-1|8");
                string b = Env.Page(pages, "b.jpg", "new\n1\n" + Barcode + "#1,1,9,9#x#2#s1b.jpg#5|0|4|p|D|r|s1b_f1.jpg|9");

                // Output 0 means both sides uploaded and nothing was reported.
                Assert.Equal("0", Son(run, rects, 1, a, b));

                var records = server.Records();
                Assert.Equal(2, records.Count);
                // Side b's own pupil x is replaced by side a's 20240001, which shows the two sides
                // were merged.
                Assert.All(records, r => Assert.Equal("20240001", (string)r.Key["pupilno"]));
                Assert.All(records, r => Assert.Equal(Barcode, (string)r.Key["barCode"]));
                Assert.Equal("T100", (string)records[0].Key["taskId"]);
                Assert.True(File.Exists(Path.Combine(records[0].Value, "s1a.jpg")));
                Assert.True(File.Exists(Path.Combine(records[1].Value, "s1b.jpg")));
                // Fields 1 and 2 share group 7 and form one PROBLEM; field 3 (group 8) its own.
                var zhu = records[0].Key["zhuAry"];
                Assert.Equal(2, zhu.Count());
                Assert.Equal(new[] { "A", "B" }, zhu[0]["answer"].Select(x => (string)x));
                Assert.Equal(1, (int)zhu[1]["fieldType"]);
                // Only the last successful record of an end batch carries isEnd.
                Assert.Equal("false", (string)records[0].Key["isEnd"]);
                Assert.Equal("true", (string)records[1].Key["isEnd"]);
                // Running the program also writes a log file under Log in the run folder.
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(run, "Log")));
            }
        }

        [Fact]
        public void BlankPageAndShortBarcodeAreReportedNotUploaded()
        {
            using (var server = new Server())
            {
                string run = Env.RunDir(server.Port), pages = Env.NewDir();
                // blank has no content at all, while short carries a barcode with fewer '*' parts
                // than Barcode.
                string blank = Env.Page(pages, "blank.jpg", null);
                string shortCode = Env.Page(pages, "short.jpg", "new\n1\n1*T1#1,1,9,9#20240001#7#s7.jpg");

                // Only the short barcode produces an entry, page 7 with code 3; the blank page
                // adds none and nothing is uploaded.
                Assert.Equal("2|7|3|s7.jpg", Son(run, Env.NewDir() + "/", 0, blank, shortCode));
                Assert.Empty(server.Records());
            }
        }

        [Fact]
        public void EngineFailureReportsItsCode()
        {
            using (var server = new Server())
            {
                string run = Env.RunDir(server.Port), pages = Env.NewDir();
                string failed = Env.Page(pages, "f.jpg", "new\n-1\nx#x#x#5#f5.jpg#6");

                // The code 6 is the last value of the -1 result line, and page 5 and file f5.jpg
                // come from the same line.
                Assert.Equal("2|5|6|f5.jpg", Son(run, Env.NewDir() + "/", 0, failed));
            }
        }

        [Fact]
        public void ModeThreePageWithTwoStudentsGivesTwoRecords()
        {
            using (var server = new Server())
            {
                string run = Env.RunDir(server.Port), pages = Env.NewDir();
                string group = "3*G1*N1*P1*1";
                // One page holds a group barcode with no pupil and two student blocks, each with
                // its own barcode, rectangle and one field.
                string page = Env.Page(pages, "m3.jpg", "new\n1\n" + group + "#0,0,5,5#-#1#m3.jpg#" +
                    "1*A*1*1*1#1,1,2,2#2|0|1|p|A|r|m3_1.jpg|1#" +
                    "1*B*1*1*1#3,3,4,4#2|0|1|p|C|r|m3_2.jpg|1");

                Assert.Equal("0", Son(run, Env.NewDir() + "/", 1, page));

                var records = server.Records().Select(r => r.Key).ToList();
                // Each block becomes its own record in page order, and both are tagged with the
                // shared group barcode.
                Assert.Equal(new[] { "1*A*1*1*1", "1*B*1*1*1" }, records.Select(r => (string)r["barCode"]));
                Assert.All(records, r => Assert.Equal(group, (string)r["groupBarCode"]));
                Assert.Equal("C", (string)records[1]["zhuAry"][0]["answer"][0]);
            }
        }

        [Fact]
        public void ServerRefusalReachesTheReportLine()
        {
            using (var server = new Server())
            {
                string run = Env.RunDir(server.Port), pages = Env.NewDir();
                string a = Env.Page(pages, "a.jpg", "new\n1\n" + Barcode + "#1,1,9,9#20240001#1#s1a.jpg");

                Assert.Equal("0", Son(run, Env.NewDir() + "/", 1, a));
                // The same sheet again: NO2 becomes nResponse 2 in the "3|no|page|response|file" entry.
                Assert.Equal("3|20240001|1|2|s1a.jpg", Son(run, Env.NewDir() + "/", 1, a));
            }
        }

        [Fact]
        public void NoServerAnswerIsReportedAs300()
        {
            // Port 1 with no Server running, so the upload gets no answer and response code 300 is
            // reported.
            string run = Env.RunDir(1), pages = Env.NewDir();
            string a = Env.Page(pages, "a.jpg", "new\n1\n" + Barcode + "#1,1,9,9#20240001#1#s1a.jpg");

            Assert.Equal("3|20240001|1|300|s1a.jpg", Son(run, Env.NewDir() + "/", 1, a));
        }

        [Fact]
        public void WrongArgumentsStopWithCode1()
        {
            string run = Env.RunDir(1);
            // Two separate arguments fail with output starting "1 "; an argument with too few
            // parts, or one naming an image that does not exist, fails with "1|".
            Assert.StartsWith("1 ", Env.Run("mono", "ExamManagerSonProcess.exe a b", run));
            Assert.StartsWith("1|", Env.Run("mono", "ExamManagerSonProcess.exe \"x|1\"", run));
            Assert.StartsWith("1|", Env.Run("mono", "ExamManagerSonProcess.exe \"x|1|/nonexistent.jpg\"", run));
        }
    }
}
