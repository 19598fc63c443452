/*
 * Starts ExamManager.exe under mono as a separate process from a run folder made by Env.RunDir.
 * The first two tests judge it from outside: whether it exits, what its Log folder holds and which
 * files it leaves behind. The last test instead creates frmStart inside the test process and
 * checks the CGlobal fields it changes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ExamManager.Tests
{
    /// <summary>
    /// ExamManager started as a user starts it (settings, update check) and its main window.
    /// </summary>
    public class AppTests
    {
        private static Process Start(string runDir)
        {
            var info = new ProcessStartInfo("mono", "ExamManager.exe") { UseShellExecute = false, WorkingDirectory = runDir };
            return Process.Start(info);
        }

        private static string Log(string runDir)
        {
            string dir = Path.Combine(runDir, "Log");
            // All .log files are joined, so an assertion finds a line in whichever file it went
            // to; a missing Log folder gives an empty string.
            return Directory.Exists(dir) ? string.Join("\n", Directory.GetFiles(dir, "*.log").Select(f => File.ReadAllText(f))) : "";
        }

        [Fact]
        public void ShortSettingsFileStopsWithAMessage()
        {
            string run = Env.RunDir(1, lines: 3);
            using (Process app = Start(run))
            {
                // After six seconds the process must still be running, waiting on its message, and
                // the log must hold the first entry but not the second.
                Thread.Sleep(6000);
                Assert.False(app.HasExited);
                Assert.Contains("程序启动", Log(run));
                Assert.DoesNotContain("检查升级", Log(run));
                // OK on the message ends the program.
                Env.Run("xdotool", "key Return");
                Assert.True(app.WaitForExit(15000));
            }
        }

        [Fact]
        public void ForcedUpdateDownloadsStartsTheNewVersionAndEnds()
        {
            string name = "setup_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dir = Env.NewDir(), marker = Path.Combine(dir, "started.txt");
            string setup = Path.Combine(dir, name + ".exe");
            Env.Compile(setup, "class P { static void Main() { System.IO.File.WriteAllText(@\"" + marker + "\", \"started\"); } }");

            using (var server = new Server("--latest 2.0.0 --strategy 2 --download \"" + setup + "\""))
            using (Process app = Start(Env.RunDir(server.Port, version: "1.0.0")))
            {
                Assert.True(app.WaitForExit(60000));
                Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), name + ".exe")));
                // The started program may write its marker after the app has exited, so the test
                // polls for it up to 50 times at 200 ms, about 10 s.
                for (int i = 0; i < 50 && !File.Exists(marker); i++)
                    Thread.Sleep(200);
                Assert.True(File.Exists(marker));
            }
        }

        [Fact]
        public void MainWindowOpensTestModeAndComingBackLeavesIt()
        {
            bool inTestMode = false;
            Ui.Run(() => new frmStart(), f =>
            {
                inTestMode = CGlobal.bTestMode;
                Ui.Click(f, "btnCancel_Click");
                return null;
            }, main =>
            {
                Ui.Click(main, "btnStartTest_Click");
                main.Close();
            });

            // inTestMode is captured inside the callback, before btnCancel_Click is invoked on
            // that form. True there and false afterwards shows that btnStartTest_Click clears the
            // flag once the dialog returns.
            Assert.True(inTestMode);
            Assert.False(CGlobal.bTestMode);
            Assert.True(Directory.Exists(CGlobal.TempPathCompleted));
        }
    }
}
