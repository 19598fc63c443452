/*
 * Drives frmRecog end to end against a folder-based scanner. Each test builds a SCANNER_DIR whose
 * subfolders become the listed sources, picks one and clicks OK once to acquire pages. Once OK is
 * enabled again, the test clicks OK to recognize and upload, or Cancel to save or drop the pages.
 * Ui.Run opens the form, answers each dialog through its second argument and returns the dialogs
 * it saw, which the assertions compare by type name. Uploading tests start a Server and call
 * RecogTests.Prepare first, and pdfinfo checks the page count of any saved PDF.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ExamManager.Tests
{
    /// <summary>
    /// Scanning through the scanner stand-in (sources are the folders under SCANNER_DIR).
    /// </summary>
    public class ScanTests
    {
        /// <summary>
        /// Builds the recognition text of one scanned side for pupilno and page. The whole-page
        /// image it names, wholeMat_&lt;pupilno&gt;_&lt;page&gt;_0_a.jpg, is what the PDF tests
        /// count in CGlobal.TempPathRects.
        /// </summary>
        private static string NewSide(string pupilno, int page)
        {
            return "new\n1\n1*T100*N5*P9*1#1,1,9,9#" + pupilno + "#" + page + "#wholeMat_" + pupilno + "_" + page + "_0_a.jpg#2|0|1|p|A|r|-1|7";
        }

        /// <summary>
        /// Creates a fresh SCANNER_DIR with an empty source A_empty and a source B_feeder holding
        /// pages images. Even i get pupil "2024000"+i on page 1 and odd i get "-" on page 2, so
        /// Scanner(2) yields 0.jpg (20240000, page 1) and 1.jpg (-, page 2). The tests pick A_empty
        /// as index 0 and B_feeder as index 1.
        /// </summary>
        private static string Scanner(int pages)
        {
            string root = Env.NewDir();
            Directory.CreateDirectory(Path.Combine(root, "A_empty"));
            string feeder = Directory.CreateDirectory(Path.Combine(root, "B_feeder")).FullName;
            for (int i = 0; i < pages; i++)
                Env.Page(feeder, i + ".jpg", NewSide(i % 2 == 0 ? "2024000" + i : "-", i % 2 + 1));
            Environment.SetEnvironmentVariable("SCANNER_DIR", root);
            // Reset on every call because CGlobal is static state shared by all tests.
            CGlobal.bScanModePDF = 0;
            return root;
        }

        [Fact]
        public void ChosenSourceIsAcquiredPageByPageThenRecognizedAndUploaded()
        {
            using (var server = new Server())
            {
                RecogTests.Prepare(server);
                Scanner(2);
                int sources = 0;
                string progress = null;

                // The first OK click only acquires pages. OK comes back enabled when acquisition
                // ends, and the progress label is read then, before the second click starts
                // recognition and upload.
                var seen = Ui.Run(() => new frmRecog(), f => DialogResult.OK, main =>
                {
                    var list = Ui.Field<ListBox>(main, "lstSource");
                    var ok = Ui.Field<Button>(main, "btnOK");
                    sources = list.Items.Count;
                    list.SelectedIndex = 1;
                    Ui.Click(main, "btnOK_Click");
                    Ui.When(() => ok.Enabled, () =>
                    {
                        progress = Ui.Field<Label>(main, "lblProgress").Text;
                        Ui.Click(main, "btnOK_Click");
                    });
                });

                // Both source folders are listed, the label reports the two acquired pages, the
                // only dialog is frmUploadSuccess, and one server record arrives per page.
                Assert.Equal(2, sources);
                Assert.Contains("2张", progress);
                Assert.Equal(new[] { "frmUploadSuccess" }, seen.Select(f => f.GetType().Name));
                Assert.Equal(2, server.Records().Count);
            }
        }

        [Fact]
        public void NoSourceDisablesTheButtonsAndAnEmptySourceEndsWithZeroPages()
        {
            // With SCANNER_DIR unset no source is found, so btnOK starts disabled and the form is
            // simply closed.
            Environment.SetEnvironmentVariable("SCANNER_DIR", null);
            CGlobal.bScanModePDF = 0;
            bool okEnabled = true;
            Ui.Run(() => new frmRecog(), f => DialogResult.OK, main =>
            {
                okEnabled = Ui.Field<Button>(main, "btnOK").Enabled;
                Ui.Click(main, "btnClose_Click");
            });
            Assert.False(okEnabled);

            // Both sources now exist but are empty; index 0 is A_empty, so acquisition finishes
            // with zero pages.
            Scanner(0);
            string progress = null;
            DialogResult result = DialogResult.None;
            Ui.Run(() => new frmRecog(), f => DialogResult.OK, main =>
            {
                var ok = Ui.Field<Button>(main, "btnOK");
                Ui.Field<ListBox>(main, "lstSource").SelectedIndex = 0;
                Ui.Click(main, "btnOK_Click");
                Ui.When(() => ok.Enabled, () =>
                {
                    progress = Ui.Field<Label>(main, "lblProgress").Text;
                    // The handler is attached before Cancel so the form's DialogResult is captured
                    // as it closes.
                    main.FormClosed += (s, e) => result = main.DialogResult;
                    Ui.Click(main, "btnCancel_Click");
                });
            });
            Assert.Contains("0张", progress);
            Assert.Equal(DialogResult.Cancel, result);
        }

        /// <summary>
        /// Answers "save the scanned pages?" with Yes and the save dialog (its file name already
        /// filled in) with Save; saving is called back first.
        /// </summary>
        private static DialogResult? SaveAnswer(Form f, Action saving)
        {
            // The save dialog is recognized by type name. The callback runs before its accept
            // button is pressed, so it sees the temporary files as they stand when saving starts.
            // Returning null leaves closing to that button.
            string name = f.GetType().Name;
            if (name == "DialogForm")
            {
                saving();
                f.AcceptButton.PerformClick();
                return null;
            }
            // A message box showing a Yes button, labelled in English or Chinese, gets Yes; every
            // other form, frmUploadSuccess included, gets OK.
            return name == "MessageBoxForm" && f.Controls.Cast<Control>().Any(c => c.Text == "Yes" || c.Text == "是") ? DialogResult.Yes : DialogResult.OK;
        }

        [Fact]
        public void CancelAfterScanningSavesTheWholePageImagesAsPdf()
        {
            using (var server = new Server())
            {
                RecogTests.Prepare(server);
                Scanner(4);
                // The PDF path is put into saveDialog's FileName beforehand, so the dialog only
                // needs its accept button pressed.
                string pdf = Path.Combine(Env.NewDir(), "scan.pdf");
                int wholePages = 0;

                // wholePages is counted at the moment the save dialog opens, giving the number of
                // whole-page images the PDF must hold.
                var seen = Ui.Run(() => new frmRecog(), f => SaveAnswer(f, () => wholePages = Directory.GetFiles(CGlobal.TempPathRects, "wholeMat_*").Length), main =>
                {
                    var ok = Ui.Field<Button>(main, "btnOK");
                    Ui.Field<SaveFileDialog>(main, "saveDialog").FileName = pdf;
                    Ui.Field<ListBox>(main, "lstSource").SelectedIndex = 1;
                    Ui.Click(main, "btnOK_Click");
                    Ui.When(() => ok.Enabled, () =>
                    {
                        Ui.Click(main, "btnOK_Click");
                        // While the second pair still waits, the first pair's whole pages are there.
                        Ui.When(() => Directory.GetFiles(CGlobal.TempPathRects, "wholeMat_*").Length >= 2, () => Ui.Click(main, "btnCancel_Click"));
                    });
                });

                // The Yes/No prompt must have appeared. If fewer than two pages were ready, the
                // failure message lists every dialog seen with its title.
                Assert.Contains("MessageBoxForm", seen.Select(f => f.GetType().Name));
                Assert.True(wholePages >= 2, string.Join(",", seen.Select(f => f.GetType().FullName + ":" + f.Text)));
                // pdfinfo pads its Pages field with spaces, so this exact text checks that the PDF
                // holds exactly wholePages pages.
                Assert.Contains("Pages:           " + wholePages, Env.Run("pdfinfo", "\"" + pdf + "\""));
            }
        }

        [Fact]
        public void CancelBeforeRecognitionSavesTheScannedPagesAsPdf()
        {
            // No Server is started because Cancel comes right after acquisition, so nothing is
            // uploaded and all three scanned images go into the PDF.
            Scanner(3);
            string pdf = Path.Combine(Env.NewDir(), "scan.pdf");

            Ui.Run(() => new frmRecog(), f => SaveAnswer(f, () => { }), main =>
            {
                var ok = Ui.Field<Button>(main, "btnOK");
                Ui.Field<SaveFileDialog>(main, "saveDialog").FileName = pdf;
                Ui.Field<ListBox>(main, "lstSource").SelectedIndex = 1;
                Ui.Click(main, "btnOK_Click");
                Ui.When(() => ok.Enabled, () => Ui.Click(main, "btnCancel_Click"));
            });

            Assert.Contains("Pages:           3", Env.Run("pdfinfo", "\"" + pdf + "\""));
        }
    

        [Fact]
        public void ErrorsDialogOkScansAgainFromTheSameSource()
        {
            using (var server = new Server())
            {
                RecogTests.Prepare(server);
                // The feeder is filled by hand: 0.jpg is a good side and 1.jpg carries a -1
                // result, which makes recognition show frmShowErrors.
                string feeder = Path.Combine(Scanner(0), "B_feeder");
                Env.Page(feeder, "0.jpg", NewSide("20240001", 1));
                Env.Page(feeder, "1.jpg", "new\n-1\nx#x#x#2#bad.jpg#6");
                Form recog = null;

                // recog is kept so the dialog answerer, which only receives the error dialog, can
                // reach the main form.
                var seen = Ui.Run(() => recog = new frmRecog(), f =>
                {
                    if (!(f is frmShowErrors))
                        return DialogResult.OK;
                    // The user puts in the sheet again, rescanned, and scans again.
                    File.Delete(Path.Combine(feeder, "0.jpg"));
                    File.Delete(Path.Combine(feeder, "1.jpg"));
                    Env.Page(feeder, "0.jpg", NewSide("20240002", 1));
                    Env.Page(feeder, "1.jpg", NewSide("-", 2));
                    var ok = Ui.Field<Button>(recog, "btnOK");
                    // The click is deferred until btnOK is enabled again. Returning OK closes
                    // frmShowErrors, after which the form acquires again from B_feeder.
                    Ui.When(() => ok.Enabled, () => Ui.Click(recog, "btnOK_Click"));
                    return DialogResult.OK;
                }, main =>
                {
                    var ok = Ui.Field<Button>(main, "btnOK");
                    Ui.Field<ListBox>(main, "lstSource").SelectedIndex = 1;
                    Ui.Click(main, "btnOK_Click");
                    Ui.When(() => ok.Enabled, () => Ui.Click(main, "btnOK_Click"));
                });

                Assert.Equal(new[] { "frmShowErrors", "frmUploadSuccess" }, seen.Select(f => f.GetType().Name));
                // The first scan's good side and both sides of the second scan.
                Assert.Equal(3, server.Records().Count);
            }
        }
    }
}
