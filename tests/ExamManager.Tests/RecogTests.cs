/*
 * End-to-end tests of frmRecog. Each test sets the CGlobal fields that frmStart would set, makes
 * pages with Env.Page from a text that begins "new" or "old", and starts frmRecog. It then checks
 * the form types of the dialogs seen, the records the Server received and, where needed, the lines
 * of a dialog's list. Prepare points both upload URLs at the server and empties the completed
 * folder, so every test that uploads calls it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ExamManager.Tests
{
    /// <summary>
    /// frmRecog driven as the main window drives it, with the engine stand-in, the helper process
    /// and the server stand-in; the dialogs it opens are answered as a user would.
    /// </summary>
    public class RecogTests
    {
        /// <summary>
        /// Every new-format side carries this same barcode, and NewSide embeds it unchanged.
        /// </summary>
        private const string Barcode = "1*T100*N5*P9*1";

        private static string NewSide(string pupilno, int page, string answer)
        {
            // NewSide("20240001", 1, "A") gives the lines new and 1, then
            // "1*T100*N5*P9*1#1,1,9,9#20240001#1#s20240001_1.jpg#2|0|1|p|A|r|-1|7". The answer
            // letter lets tests tell sheets apart, and second pages pass "-" as the pupil number.
            return "new\n1\n" + Barcode + "#1,1,9,9#" + pupilno + "#" + page + "#s" + pupilno + "_" + page + ".jpg#2|0|1|p|" + answer + "|r|-1|7";
        }

        internal static void Prepare(Server server, bool testMode = false)
        {
            CGlobal.url = server.Url("upload");
            CGlobal.url_old = server.Url("upload_old");
            CGlobal.bTestMode = testMode;
            // As the main window does at load.
            Directory.CreateDirectory(CGlobal.TempPathCompleted);
            foreach (string file in Directory.GetFiles(CGlobal.TempPathCompleted))
                File.Delete(file);
            // frmRecog then runs with the run folder as its current directory; one test later
            // compiles a program into it through this path.
            Environment.CurrentDirectory = Env.RunDir(server.Port);
        }

        private static void Files(params string[] images)
        {
            // Mode 2 is the image-file path, as frmStart sets it for non-PDF picks. Unlike
            // frmStart, this does not sort the names, so callers pass them in the order they want.
            CGlobal.bScanModePDF = 2;
            CGlobal.ImageNames = images;
        }

        private static List<string> Names(IEnumerable<Form> forms)
        {
            // Only type names are kept; a suffix such as _old in frmUploadSuccess_old tells the
            // old-format dialogs apart.
            return forms.Select(f => f.GetType().Name).ToList();
        }

        [Fact]
        public void PdfOfNewFormatSheetsIsRenderedRecognizedAndUploaded()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                var pages = new List<string>
                {
                    Env.Page(dir, "1.jpg", NewSide("20240001", 1, "A")), Env.Page(dir, "2.jpg", NewSide("-", 2, "B")),
                    Env.Page(dir, "3.jpg", NewSide("20240002", 1, "C")), Env.Page(dir, "4.jpg", NewSide("-", 2, "D"))
                };
                CGlobal.PDFName = Path.Combine(dir, "sheets.pdf");
                // The four images are packed into one PDF, and mode 1 makes frmRecog read that PDF
                // instead of the images.
                GlobalFunction.ConvertJPG2PDF(pages, CGlobal.PDFName);
                CGlobal.bScanModePDF = 1;

                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK);

                Assert.Equal(new[] { "frmUploadSuccess" }, Names(seen));
                // Records are not in a fixed order, so they are sorted by their first answer, A to
                // D, before the pupil numbers are compared. Each second page, sent with "-", is
                // expected to carry the pupil number of the page before it.
                var records = server.Records().Select(r => r.Key).OrderBy(r => (string)r["zhuAry"][0]["answer"][0]).ToList();
                Assert.Equal(new[] { "20240001", "20240001", "20240002", "20240002" }, records.Select(r => (string)r["pupilno"]));
            }
        }

        [Fact]
        public void ImageFilesAreCopiedInOrderAndAnOddLastPageGoesAlone()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                Files(Env.Page(dir, "a.jpg", NewSide("20240001", 1, "A")), Env.Page(dir, "b.jpg", NewSide("-", 2, "B")),
                    Env.Page(dir, "c.jpg", NewSide("20240003", 1, "C")));

                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK);

                Assert.Equal(new[] { "frmUploadSuccess" }, Names(seen));
                // Three images form the pair a+b and c alone. The lone c still becomes its own
                // record, so three records are expected.
                Assert.Equal(new[] { "20240001", "20240001", "20240003" }, server.Records().Select(r => (string)r.Key["pupilno"]).OrderBy(x => x));
            }
        }

        private const string OldFirst = "old\n1\n0#0#4#whole.jpg#0#T1*N1*P1#r#0#1#20240009#r#0#4#2#x#x#q1.jpg#0#1#0010001#0#2#0000#5#1#x#x#q2.jpg#0#3#0100000010";
        private const string OldNext = "old\n1\n0#1#2#whole.jpg#3#1#x#x#q3.jpg#1#4#N#z#5#0#x#x#q4.jpg";

        [Fact]
        public void OldFormatPagesBuildOneStudentUploadedToTheOldRoute()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                Files(Env.Page(dir, "o1.jpg", OldFirst), Env.Page(dir, "o2.jpg", OldNext));

                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK);

                Assert.Equal(new[] { "frmUploadSuccess_old" }, Names(seen));
                var record = server.Records().Single();
                // record.Value must end in upload_old, and it is also used below as the folder
                // where the uploaded outfilename files must exist.
                Assert.EndsWith("upload_old", record.Value);
                var json = record.Key;
                Assert.Equal(new[] { "T1", "N1", "P1", "20240009" }, new[] { "taskId", "taskNo", "userIdPrefix", "pupilno" }.Select(k => (string)json[k]));
                Assert.Equal(2, json["fileNames"].Count());
                var zhu = json["zhuAry"];
                // Type 4 marks: index 2 and the last position give 2.5; no mark gives null.
                Assert.Equal(new[] { "2.5", "null" }, zhu[0]["answer"].Select(x => (string)x));
                // Type 5: index 1 gives 20, index 8 gives 2; the empty type-5 field adds its image to it.
                Assert.Equal("22", (string)zhu[1]["answer"][0]);
                Assert.Equal(2, zhu[1]["outfilename"].Count());
                Assert.Equal("null", (string)zhu[2]["answer"][0]);
                Assert.True(File.Exists(Path.Combine(record.Value, (string)zhu[1]["outfilename"][1])));
                // TempPathCompleted is joined as a plain prefix, not with Path.Combine, so it must
                // end with a separator for this file to be found.
                Assert.True(File.Exists(CGlobal.TempPathCompleted + (string)json["fileNames"][1]));
            }
        }

        [Fact]
        public void OldFormatBlankAndOrphanPagesReachTheServerAsErrorRecords()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                // o1 is the blank page and o2 is a follow-on page with no first page before it.
                Files(Env.Page(dir, "o1.jpg", null), Env.Page(dir, "o2.jpg", OldNext));
                ListBox list = null;

                var seen = Ui.Run(() => new frmRecog(), f =>
                {
                    // list is overwritten for each dialog and set to null for any dialog other
                    // than frmShowErrors.
                    list = f is frmShowErrors ? Ui.Field<ListBox>(f, "lstResults") : null;
                    return DialogResult.Cancel;
                });

                Assert.Equal(new[] { "frmShowErrors_old" }, Names(seen));
                var records = server.Records().Select(r => r.Key).ToList();
                Assert.Equal(new[] { CGlobal.ERROR_BARCODE, CGlobal.ERROR_BARCODE }, records.Select(r => (int)r["errorcode"]));
                // The blank page stays in testAry and is listed; the orphan page was gathered away.
                Assert.Single(list.Items);
                // The one listed line must contain the first file name of one of the records,
                // which ties the list entry to what was sent.
                Assert.Contains(records, r => ((string)list.Items[0]).Contains((string)r["fileNames"][0]));
            }
        }

        [Fact]
        public void ClassificationSendsAMostlyOldBatchTheOldWay()
        {
            using (var server = new Server())
            {
                // In test mode nothing is uploaded: the server stays empty and frmTestCompleted is
                // the only dialog.
                Prepare(server, testMode: true);
                string dir = Env.NewDir();
                // One new page against three old ones: 1 > 3 / 3 is false, so all go the old way.
                Files(Env.Page(dir, "a.jpg", NewSide("20240001", 1, "A")), Env.Page(dir, "b.jpg", OldFirst),
                    Env.Page(dir, "c.jpg", OldFirst), Env.Page(dir, "d.jpg", OldFirst));

                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK);

                Assert.Equal(new[] { "frmTestCompleted" }, Names(seen));
                Assert.Empty(server.Records());
            }
        }

        [Fact]
        public void NewFormatErrorsAreListedWithTheirReasons()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                string side = NewSide("20240001", 1, "A");
                // The repeated side a/b must give one entry naming 20240001 and NO2, and c and d
                // must each give one entry naming its own image, three entries in all.
                Files(Env.Page(dir, "a.jpg", side), Env.Page(dir, "b.jpg", side),
                    Env.Page(dir, "c.jpg", "new\n1\n1*T1#r#20240001#3#c3.jpg"), Env.Page(dir, "d.jpg", "new\n-1\nx#x#x#4#d4.jpg#6"));
                ListBox list = null;

                var seen = Ui.Run(() => new frmRecog(), f =>
                {
                    list = Ui.Field<ListBox>(f, "lstResults");
                    return DialogResult.Cancel;
                });

                Assert.Equal(new[] { "frmShowErrors" }, Names(seen));
                var items = list.Items.Cast<string>().ToList();
                Assert.Equal(3, items.Count);
                Assert.Contains(items, i => i.Contains("c3.jpg") && i.Contains("二维码"));
                Assert.Contains(items, i => i.Contains("d4.jpg") && i.Contains("6"));
                Assert.Contains(items, i => i.Contains("20240001") && i.Contains("NO2"));
            }
        }

        [Fact]
        public void OldUploadRetriesThreeTimesThenRetryFromTheDialogCompletes()
        {
            using (var server = new Server())
            {
                Prepare(server);
                // Nothing is expected to answer on port 1 of loopback, so every old-format upload
                // fails until the callback restores the server's URL.
                CGlobal.url_old = "http://127.0.0.1:1/upload_old";
                string dir = Env.NewDir();
                Files(Env.Page(dir, "o1.jpg", OldFirst), Env.Page(dir, "o2.jpg", OldNext), Env.Page(dir, "o3.jpg", null));

                var seen = Ui.Run(() => new frmRecog(), f =>
                {
                    // The URL is restored at the first dialog, which is the failure dialog, so
                    // pressing OK there retries against the server.
                    CGlobal.url_old = server.Url("upload_old");
                    return f is frmShowErrors ? DialogResult.Cancel : DialogResult.OK;
                });

                // The retry uploads the rest once; the blank page is listed afterwards.
                Assert.Equal(new[] { "frmUploadFail_old", "frmShowErrors_old" }, Names(seen));
                var records = server.Records();
                Assert.Equal(2, records.Count);
                Assert.All(records, r => Assert.EndsWith("upload_old", r.Value));
                // The codes are sorted before comparison: one success for o1+o2 and one barcode
                // error for the blank o3.
                Assert.Equal(new[] { CGlobal.ERROR_SUCCESS, CGlobal.ERROR_BARCODE }, records.Select(r => (int)r.Key["errorcode"]).OrderBy(x => x));
            }
        }

        [Fact]
        public void ClosingWhileThePdfIsReadWaitsForTheWorkerAndCloses()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                // Long enough that the close comes while pages are still rendered.
                var pages = Enumerable.Repeat(Env.Page(dir, "1.jpg", NewSide("20240001", 1, "A")), 60).ToList();
                CGlobal.PDFName = Path.Combine(dir, "sheets.pdf");
                // The page list is sixty copies of one image path, so the PDF has sixty pages.
                GlobalFunction.ConvertJPG2PDF(pages, CGlobal.PDFName);
                CGlobal.bScanModePDF = 1;
                DialogResult result = DialogResult.None;

                // FormClosed is hooked right after the click; the window's result must be Abort,
                // with no dialog seen and no record uploaded.
                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK,
                    main => { Ui.Field<ImageButton>(main, "btnClose").PerformClick(); main.FormClosed += (s, e) => result = main.DialogResult; });

                Assert.Empty(seen);
                Assert.Equal(DialogResult.Abort, result);
                Assert.Empty(server.Records());
            }
        }

        [Fact]
        public void ClosingWhileTheHelpersRecognizeWaitsForThemAndClosesWithoutAResult()
        {
            using (var server = new Server())
            {
                Prepare(server);
                string dir = Env.NewDir();
                Files(Env.Page(dir, "a.jpg", NewSide("20240001", 1, "A")), Env.Page(dir, "b.jpg", NewSide("-", 2, "B")));
                DialogResult result = DialogResult.None;

                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK, main =>
                {
                    main.FormClosed += (s, e) => result = main.DialogResult;
                    // The close is pressed once this label shows that text, during the wait before
                    // the first helper runs.
                    var progress = Ui.Field<Label>(main, "lblProgress");
                    // The first pair waits about five seconds before its helper starts.
                    Ui.When(() => progress.Text == "开始识别", () => Ui.Field<ImageButton>(main, "btnClose").PerformClick());
                });

                Assert.Empty(seen);
                Assert.Equal(DialogResult.Abort, result);
            }
        }

        [Fact]
        public void AHelperThatEndsWithoutAReportStillReachesTheResult()
        {
            using (var server = new Server())
            {
                Prepare(server);
                // In place of the helper, a program that ends as a crash does: no line written.
                Env.Compile(Path.Combine(Environment.CurrentDirectory, "ExamManagerSonProcess.exe"), "class P { static int Main() { return 1; } }");
                string dir = Env.NewDir();
                Files(Env.Page(dir, "a.jpg", NewSide("20240001", 1, "A")), Env.Page(dir, "b.jpg", NewSide("-", 2, "B")));

                // The replacement helper exits with code 1 and writes nothing, yet exactly one
                // dialog is still expected.
                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK);

                Assert.Single(seen);
            }
        }

        [Fact]
        public void AnUnreadablePdfIsReportedAndStillLetsTheWindowBeClosed()
        {
            // No Prepare and no server here, because nothing should be uploaded.
            CGlobal.PDFName = Path.Combine(Env.NewDir(), "broken.pdf");
            File.WriteAllText(CGlobal.PDFName, "no pdf");
            CGlobal.bScanModePDF = 1;
            DialogResult result = DialogResult.None;

            var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK, main =>
            {
                main.FormClosed += (s, e) => result = main.DialogResult;
                Ui.Click(main, "btnCancel_Click");
            }, 20000);

            // The only dialog expected is a form named MessageBoxForm, and after btnCancel_Click
            // the window's result must be Cancel.
            Assert.Equal(new[] { "MessageBoxForm" }, Names(seen));
            Assert.Equal(DialogResult.Cancel, result);
        }
    }
}
