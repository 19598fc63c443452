/*
 * Runs one scan, recognise and upload session in a borderless window. Pages come either from a
 * TWAIN source, whose transfer handler saves each page as a numbered JPEG, or from a chosen PDF or
 * set of image files, which Thread_ReadPDF writes into the same scanned folder. A per-file check
 * then picks one of two pipelines: Thread_RecogUpload runs a helper process for each pair of
 * pages, and Thread_RecogUpload_old calls the native RecogDigits_old and uploads through
 * Thread_Upload_old. Both pipelines fill the shared CGlobal.testAry and pupilAry lists and end in
 * a result dialog. bStopThread asks the worker loops to stop, and bThreadStopped tells the close
 * timer that it may close the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using Newtonsoft.Json;
using System.Net;
using Saraff.Twain;
using log4net;
using System.Drawing;

namespace ExamManager
{
    public partial class frmRecog : Form
    {
        private int nSaoMiaoCount;
        /// <summary>
        /// Pages received in the current scan session. It is reset when a new scan starts, and a
        /// value above zero makes Cancel offer to save the pages as a PDF first.
        /// </summary>
        private int nCurPageCount;
        /// <summary>
        /// False while the scanner list is shown. btnOK_Click uses it to choose between opening the
        /// chosen source and starting recognition.
        /// </summary>
        private bool bScannerSelected;
        /// <summary>
        /// Set by Cancel and Close, and cleared before each worker starts. The worker loops check
        /// it between pages or records and return early when it is set.
        /// </summary>
        private bool bStopThread;
        /// <summary>
        /// Result that OnTimedEvent assigns to DialogResult once the worker has stopped.
        /// btnCancel_Click sets Cancel and btnClose_Click sets Abort.
        /// </summary>
        private DialogResult res;
        /// <summary>
        /// Mouse position inside panelHeadBar at the moment of a left-button press. It is the
        /// anchor used to drag the borderless form.
        /// </summary>
        private Point ptTitleBar;
        /// <summary>
        /// Number of scanned files in the current run of Thread_RecogUpload. It is the divisor for
        /// the progress of the helper jobs.
        /// </summary>
        private int g_nTotalImageCount;
        /// <summary>
        /// Pages accounted for by finished helper jobs. Each job raises it by two through
        /// Interlocked.Add, so jobs that end at the same moment do not lose counts.
        /// </summary>
        private int g_nProcessedImageCount;
        /// <summary>
        /// Set when one record's upload gets no response three times without a success in between.
        /// The finish handlers then show the upload-failed dialog with its retry choice.
        /// </summary>
        private bool buploadfailed;
        private bool bforceupload;

        /// <summary>
        /// Starts true, so a Cancel or Close before any worker has started closes the form on the
        /// first timer tick. Each worker sets it false when it starts and true on every exit path,
        /// and OnTimedEvent waits for it.
        /// </summary>
        private bool bThreadStopped = true;
        /// <summary>
        /// Counter for total processor time, read by IsCpuFree. The first NextValue of a new
        /// PerformanceCounter returns 0, so the first check passes.
        /// </summary>
        PerformanceCounter pc = new PerformanceCounter("Processor", "% Processor Time", "_Total");
        ILog logger = LogManager.GetLogger(typeof(frmRecog));
        /// <summary>
        /// Last seen state of the DSEnabled flag. It starts true, so the first change to a disabled
        /// source re-enables the buttons once.
        /// </summary>
        bool _isEnable = true;
        /// <summary>
        /// Upload progress percentage shared by the upload loops and their Invoke lambdas.
        /// Thread_RecogUpload_old resets it to 0 before its upload starts.
        /// </summary>
        int currentProgress = 50;

        public frmRecog()
        {
            // The designer code must run first, because the lines below change controls it
            // creates.
            InitializeComponent();
            
            // Gives Cancel a one-pixel grey border; the designer sets its flat style but not its
            // border.
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.FlatAppearance.BorderColor = Color.FromArgb(117, 117, 117);
            btnCancel.FlatAppearance.BorderSize = 1;

            // Starts a session with no pages and clears the shared CGlobal page count and
            // bAllFailed flag.
            nCurPageCount = 0;
            CGlobal.nNormalPageNum = 0;
            currentProgress = 50;

            bforceupload = false;
            CGlobal.bAllFailed = false;

        }

        /// <summary>
        /// Builds a PDF from the whole-page images in the rects folder. Only names with five '_'
        /// parts whose first part is "wholeMat" are used, sorted by file name. Before recognition
        /// there are none, and the scanned pages are used. If there is no image either it returns
        /// without a message.
        /// </summary>
        private void SaveScannedImages2PDF()
        {
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                String strPDFFilename = saveDialog.FileName;
                        
                // The rects folder is filtered by bare file name, but the full paths are kept
                // because the converter needs them.
                string [] fileNames = Directory.GetFiles(CGlobal.TempPathRects);

                List<string> filenames = fileNames.ToList();
                // Walking backwards keeps RemoveAt from shifting the entries that are still to be
                // checked. For example, wholeMat_a_b_c_d.jpg splits into five parts and stays,
                // while a name whose first part differs, or one with any other number of '_'
                // separators, is removed.
                for (int i = (filenames.Count - 1); i >= 0 ; i--)
                {
                    string fileName = Path.GetFileName(filenames[i]);
                    List<string> tokens = fileName.Split('_').ToList();
                    if (tokens.Count != 5 || tokens[0] != "wholeMat")
                        filenames.RemoveAt(i);
                }
                if (filenames.Count == 0)
                    filenames = Directory.GetFiles(CGlobal.TempPathScanned).ToList();

                // Sorting by bare file name lets the zero-padded page numbers set the PDF page
                // order, so 00002.jpg comes before 00010.jpg.
                filenames.Sort((string x, string y) => 
                    {
                        return (Path.GetFileName(x)).CompareTo(Path.GetFileName(y));
                    });

                if (filenames.Count == 0)
                    return;

                // A converter error is shown in a message box and is not rethrown. The caller then
                // goes on with its close sequence either way.
                try
                {
                    GlobalFunction.ConvertJPG2PDF(filenames, strPDFFilename);
                    MessageBox.Show("保存成功");
                }
                catch (Exception ex)

                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
        /// <summary>
        /// Offers to save the scanned pages first; pressing Cancel in that prompt keeps the form
        /// open. Otherwise the method records Cancel as the result, asks the workers to stop, and
        /// starts a 100 ms timer whose handler closes the form once bThreadStopped is true.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (nCurPageCount > 0)
            {
                DialogResult result = MessageBox.Show("是否保存扫描好的文件？", "提示", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Cancel)
                    return;

                if (result == DialogResult.Yes)
                {
                    SaveScannedImages2PDF();
                }
            }

            // Setting DialogResult to a value other than None would close a modal form at once.
            // Holding it at None leaves the closing to OnTimedEvent, which runs after the worker
            // has returned.
            DialogResult = DialogResult.None;
            res = DialogResult.Cancel;
            bStopThread = true;

            // The timer is not kept in a field. OnTimedEvent gets it back from its sender to stop
            // it.
            System.Timers.Timer myTimer = new System.Timers.Timer(100);
            myTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            myTimer.Enabled = true;
        }

        /// <summary>
        /// Same delayed close as btnCancel_Click, but without the save prompt and with Abort as the
        /// result.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.None;
            res = DialogResult.Abort;
            bStopThread = true;

            System.Timers.Timer myTimer = new System.Timers.Timer(100);
            myTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            myTimer.Enabled = true;
        }

        private void btnMinimize_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void panelHeadBar_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left-button press sets the drag anchor, and MouseMove only drags while that
            // button is held.
            if (e.Button == MouseButtons.Left)
            {
                ptTitleBar = e.Location;
            }
        }

        /// <summary>
        /// Moves the form by the cursor's offset from the press point. The point is in panel
        /// coordinates and the panel moves with the form, so the offset stays relative. A press at
        /// (100, 20) followed by a move to (110, 25) shifts the form by 10 and 5 pixels.
        /// </summary>
        private void panelHeadBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point ptForm = this.Location;

                ptForm.X += e.Location.X - ptTitleBar.X;
                ptForm.Y += e.Location.Y - ptTitleBar.Y;

                this.Location = ptForm;
            }
        }

        /// <summary>
        /// Has the same signature as OnTimedEvent, so the timer thread can pass the call to the UI
        /// thread.
        /// </summary>
        private delegate void SetTimerCallback(Object source, ElapsedEventArgs e);
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread every 100 ms. Ticks return
        /// without doing anything while a worker is still running, and the timer keeps firing. The
        /// first tick after bThreadStopped turns true runs the close on the UI thread.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if (bThreadStopped == false)
                return;
            // Invoke blocks the timer thread until the UI thread has run this same method, which
            // then takes the else branch.
            if (this.InvokeRequired)
            {
                SetTimerCallback stc = new SetTimerCallback(OnTimedEvent);
                this.Invoke(stc, new object[] { source, e });
            }
            else
            {
                // The TWAIN component is released only in scanner mode. Errors from Dispose are
                // ignored so that the close still happens.
                if (this.Twain != null && CGlobal.bScanModePDF == 0)
                {
                    try
                    {
                        Twain.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                DialogResult = res;

                // The sender is the timer that was started in the button handler, so stopping it
                // ends the ticks once the form closes.
                System.Timers.Timer myTimer = (System.Timers.Timer)source;
                myTimer.Stop();
                this.Close();
            }
        }

        private void SetProgress(int pro, string strMsg)
        {
            // Maps a percentage to a bar width out of 236 pixels and centres the 11-pixel point on
            // the right end of the bar. For pro = 50 the width is 118 and the point's X is 219 +
            // 118 - 5 = 332. Integer division truncates, so 33 gives 77 pixels. The method changes
            // controls, so worker threads call it through Invoke.
            pctProgressBar.Size = new Size(236 * pro / 100, 2);
            pctProgressPoint.Location = new Point(pctProgressBar.Location.X + pctProgressBar.Size.Width - pctProgressPoint.Size.Width / 2, pctProgressPoint.Location.Y);
            lblProgress.Text = strMsg;
        }

        private void _twain_AcquireCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles one transferred page. btnOK_Click and the two finish handlers attach it each
        /// time they start a scan. It reports 0 percent and only updates the page count in the
        /// text.
        /// </summary>
        private void _twain_EndXfer(object sender, Saraff.Twain.Twain32.EndXferEventArgs e)
        {
            try
            {
                // Each transferred page is saved as a JPEG under the shared 5-digit counter,
                // and the bitmap is disposed right away. The image codec takes the path as it
                // is, so it gets this system's separators.
                using (Bitmap image = (Bitmap)e.Image)
                {
                    // The post-increment uses the current index, so with pageidx at 7 this page is
                    // saved as 00007.jpg and the next one as 00008.jpg.
                    image.Save((CGlobal.TempPathScanned + (CGlobal.pageidx++).ToString("D5") + ".jpg").Replace('\\', Path.DirectorySeparatorChar));
                    // The count rises only after a successful save, so a page whose save throws is
                    // reported but not counted.
                    nCurPageCount++;
                    SetProgress(0, "正在扫描中，已扫描" + nCurPageCount + "张答题卡");
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Runs on every TWAIN state change. The block runs only when DSEnabled goes from set to
        /// clear; it restores the buttons and fills the bar. The designer and btnOK_Click both
        /// subscribe this handler, so one change can call it twice, and the _isEnable latch limits
        /// the button update to the first call.
        /// </summary>
        private void _twain_TwainStateChanged(object sender, Saraff.Twain.Twain32.TwainStateEventArgs e)
        {
            try
            {
                if ((e.TwainState & Twain32.TwainStateFlag.DSEnabled) == 0 && _isEnable)
                {
                    _isEnable = false;
                    SetProgress(100, "已扫描" + nCurPageCount + "张答题卡，请开始识别");
                    btnOK.Enabled = true;
                    btnClose.Enabled = true;
                    btnOK.ForeColor = Color.FromArgb(66, 161, 219);
                    btnOK.BackColor = Color.White;
                    btnCancel.Enabled = true;
                    btnCancel.ForeColor = Color.FromArgb(117, 117, 117);
                    btnCancel.BackColor = Color.White;
                }
                // Records the current flag, so another cleared state counts as a new transition
                // only after the source has been enabled again.
                _isEnable = ((e.TwainState & Twain32.TwainStateFlag.DSEnabled) != 0);
            }
            catch (Exception ex)
            {                    
                MessageBox.Show(ex.ToString());
            }
        }

        private void _twain_AcquireError(object sender, Saraff.Twain.Twain32.AcquireErrorEventArgs e)
        {
            // Only a Cancel return code is handled. The component is disposed and set to null, so
            // later Dispose calls that check for null skip it. The buttons come back with the bar
            // at half. Any other error leaves the form unchanged.
            if (this.Twain != null && e.Exception.ReturnCode == TwRC.Cancel)
            {
                Twain.Dispose();
                Twain = null;
                
                SetProgress(50, "扫描结束，已扫描" + nCurPageCount + "张答题卡");
                btnOK.Enabled = true;
                btnClose.Enabled = true;
                btnOK.ForeColor = Color.FromArgb(66, 161, 219);
                btnOK.BackColor = Color.White;
                btnCancel.Enabled = true;
                btnCancel.ForeColor = Color.FromArgb(117, 117, 117);
                btnCancel.BackColor = Color.White;
            }
        }

        
        /// <summary>
        /// Turns one token list into a PUPIL and appends it to CGlobal.pupilAry. Positions 0 to 4
        /// are fixed: a '*'-separated code, its rectangle, pupilno, pagenum and a file name. Each
        /// later token with exactly eight '|' fields adds one item, and other tokens are ignored.
        /// </summary>
        void ProcessDaTiKaMode1AndMode2(List<string> tokens)
        {
            PUPIL pupil = new PUPIL();
            List<PROBLEM> zhuAry = new List<PROBLEM>();

            for (int k = 0; k < tokens.Count; k++)
            {

                if (k == 0)
                {
                    // A lead part of "1" fills taskId, taskNo, userIdPrefix and subjectNo from
                    // parts 1 to 4, as far as they exist. A lead part of "2" takes only subjectNo
                    // from part 4. The full string is kept as barCode in both cases.
                    string barcode = tokens[k];
                    string[] barCodes = barcode.Split('*');
                    pupil.barCode = barcode;
                    if (barCodes.Length > 0 )
                    {
                        if (barCodes[0] == "1")
                        {
                            if (barCodes.Length > 1)                                
                                pupil.taskId = barCodes[1];
                            if (barCodes.Length > 2)
                                pupil.taskNo = barCodes[2];
                            if (barCodes.Length > 3)
                                pupil.userIdPrefix = barCodes[3];
                            if (barCodes.Length > 4)
                                pupil.subjectNo = barCodes[4];
                        }
                        else if (barCodes[0] == "2")
                        {
                            if (barCodes.Length > 4)
                                pupil.subjectNo = barCodes[4];
                        }
                    }

                }
                else if (k == 1)
                {
                    pupil.barCodeRect = tokens[k];
                }
                else if (k == 2)
                {
                    pupil.pupilno = tokens[k];
                }
                else if (k == 3)
                {
                    pupil.pagenum = tokens[k];
                }
                else if (k == 4)
                {
                    pupil.fileNameAry.Add(tokens[k]);
                }
                else
                {
                    string zhukati = tokens[k];
                    string[] zhukatis = zhukati.Split('|');
                    // Fields 2 to 6 go into the lists noAry, position, answer, rect and
                    // outfilename, one entry each, so the lists keep equal lengths. Field 7 must
                    // be an integer, because int.Parse throws on anything else.
                    if (zhukatis.Length == 8)
                    {
                        int topContourNumber = int.Parse(zhukatis[7]);
                        // When subjectNo is not "2", only field 7 decides the grouping. An item
                        // joins the last PROBLEM if field 7 matches that PROBLEM's
                        // m_nTopContoursNumber. Items with field 7 values of 3, 3 and 4 give two
                        // PROBLEMs, and the first one holds two items.
                        if (pupil.subjectNo != "2")
                        {
                            if (zhuAry.Count > 0 && topContourNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                            {
                                zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                            }
                            else
                            {
                                PROBLEM problem = new PROBLEM();
                                zhuAry.Add(problem);

                                zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                                zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = topContourNumber;
                                // Field 0 sets fieldType only when a PROBLEM is created. 2 or 3
                                // give 0, 4 gives 1, 5 gives 2 and 6 gives 3. Any other value
                                // leaves fieldType at whatever a new PROBLEM starts with.
                                if (zhukatis[0] == "2" || zhukatis[0] == "3")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 0;
                                }
                                if (zhukatis[0] == "4")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 1;
                                }
                                if (zhukatis[0] == "5")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 2;
                                }
                                if (zhukatis[0] == "6")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 3;
                                }

                            }
                        }
                        else if((zhukatis[0] != "2" && zhukatis[0] != "3" && zhukatis[0] != "4") 
                            && zhuAry.Count > 0 
                            && topContourNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                        {
                            zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                            zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                            zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                            zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                            zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                        }
                        else
                        {
                            PROBLEM problem = new PROBLEM();
                            zhuAry.Add(problem);

                            zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                            zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                            zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                            zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                            zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                            zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = topContourNumber;
                            if (zhukatis[0] == "2" || zhukatis[0] == "3")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 0;
                            }
                            if (zhukatis[0] == "4")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 1;
                            }
                            if (zhukatis[0] == "5")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 2;
                            }
                            if (zhukatis[0] == "6")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 3;
                            }

                        }

                    }
                }
            }

            // The PROBLEMs are added in token order, and only after the whole list has been read.
            pupil.zhuAry.AddRange(zhuAry);

            CGlobal.pupilAry.Add(pupil);
        }

        /// <summary>
        /// Removes the first entry of the list, then dispatches on the entry that follows. A code
        /// that splits into exactly four '*' parts goes to the mode 1 and 2 parser, even "3*a*b*c".
        /// A code starting with '3' goes to ProcessDaTiKaMode3, and any other code also goes to the
        /// mode 1 and 2 parser. The removal changes the caller's list, and the character checks
        /// need a code that is not empty.
        /// </summary>
        void ProcessDaTiKa(List<string> listResult)
        {

            listResult.RemoveAt(0);
            if (listResult.Count < 1)
                return;
            string barcode = listResult[0];
            string[] barCodes = barcode.Split('*');
            if (barCodes.Length == 4)
            {
                ProcessDaTiKaMode1AndMode2(listResult);
                return;
            }

            if (listResult[0][0] == '1' || listResult[0][0] == '2')
            {
                ProcessDaTiKaMode1AndMode2(listResult);
                return;
            }
            if (listResult[0][0] == '3')
            {
                ProcessDaTiKaMode3(listResult);
                return;
            }

            ProcessDaTiKaMode1AndMode2(listResult);
        }



        /// <summary>
        /// Works like the mode 1 and 2 parser, but with seven fixed positions. Positions 0 and 1
        /// are a group code and its rectangle, 2 to 4 are as before, and 5 and 6 are a record code
        /// and its rectangle. A "-1" at position 0, 1, 5 or 6 leaves that field unset.
        /// </summary>
        void ProcessDaTiKaMode3Son(List<string> listString)
        {
            PUPIL pupil = new PUPIL();
            string[] tokens = listString.ToArray();
            List<PROBLEM> zhuAry = new List<PROBLEM>();
            for (int k = 0; k < tokens.Length; k++)
            {
                if (k == 0)
                {
                    if (tokens[k] != "-1")
                    {
                        pupil.groupBarCode = tokens[k];
                        string barcode = tokens[k];
                        string[] barCodes = barcode.Split('*');
                        // subjectNo comes from part 4 of the group code when that code has at
                        // least five '*' parts. Otherwise it stays unset, and that affects the
                        // grouping rule below.
                        if (barCodes.Length > 0 && barCodes.Length > 4)
                        {
                            pupil.subjectNo = barCodes[4];
                        }
                    }
                }
                else if (k == 1)
                {
                    if (tokens[k] != "-1")
                    {
                        pupil.groupBarCodeRect = tokens[k];
                    }
                }
                else if (k == 2)
                {
                    pupil.pupilno = tokens[k];
                }
                else if (k == 3)
                {
                    pupil.pagenum = tokens[k];
                }
                else if (k == 4)
                {
                    pupil.fileNameAry.Add(tokens[k]);
                }
                else if (k == 5)
                {
                    string barCode = tokens[k];
                    if (barCode != "-1")
                        pupil.barCode = barCode;
                }
                else if (k == 6)
                {
                    if (tokens[k] != "-1")
                        pupil.barCodeRect = tokens[k];
                }
                else
                {
                    // Items from position 7 on are grouped exactly as in
                    // ProcessDaTiKaMode1AndMode2, using field 7 and the subjectNo test.
                    string zhukati = tokens[k];
                    string[] zhukatis = zhukati.Split('|');
                    if (zhukatis.Length == 8)
                    {
                        int topContourNumber = int.Parse(zhukatis[7]);
                        if (pupil.subjectNo != "2")
                        {
                            if (zhuAry.Count > 0 && topContourNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                            {
                                zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                            }
                            else
                            {
                                PROBLEM problem = new PROBLEM();
                                zhuAry.Add(problem);

                                zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                                zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = topContourNumber;
                                if (zhukatis[0] == "2" || zhukatis[0] == "3")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 0;
                                }
                                if (zhukatis[0] == "4")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 1;
                                }
                                if (zhukatis[0] == "5")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 2;
                                }
                                if (zhukatis[0] == "6")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 3;
                                }

                            }
                        }
                        else if ((zhukatis[0] != "2" && zhukatis[0] != "3" && zhukatis[0] != "4")
                            && zhuAry.Count > 0
                            && topContourNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                        {
                            zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                            zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                            zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                            zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                            zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                        }
                        else
                        {
                            PROBLEM problem = new PROBLEM();
                            zhuAry.Add(problem);

                            zhuAry[zhuAry.Count - 1].noAry.Add(zhukatis[2]);
                            zhuAry[zhuAry.Count - 1].position.Add(zhukatis[3]);
                            zhuAry[zhuAry.Count - 1].answer.Add(zhukatis[4]);
                            zhuAry[zhuAry.Count - 1].rect.Add(zhukatis[5]);
                            zhuAry[zhuAry.Count - 1].outfilename.Add(zhukatis[6]);
                            zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = topContourNumber;
                            if (zhukatis[0] == "2" || zhukatis[0] == "3")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 0;
                            }
                            if (zhukatis[0] == "4")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 1;
                            }
                            if (zhukatis[0] == "5")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 2;
                            }
                            if (zhukatis[0] == "6")
                            {
                                zhuAry[zhuAry.Count - 1].fieldType = 3;
                            }

                        }

                    }
                }
            }

            pupil.zhuAry.AddRange(zhuAry);

            CGlobal.pupilAry.Add(pupil);
        }

        /// <summary>
        /// Splits one list that can hold several records into segments, each with positions 0 to 4
        /// in common. Every segment is parsed by ProcessDaTiKaMode3Son. A list with fewer than six
        /// tokens is passed on whole.
        /// </summary>
        void ProcessDaTiKaMode3(List<string> tokens)
        {
            int k;
            if (tokens.Count < 6)
            {
                ProcessDaTiKaMode3Son(tokens);
                return;
            }
            string[] barCodes = tokens[5].Split('*');
            // When position 5 has fewer than three '*' parts, two "-1" placeholders are inserted
            // in front of it. The first segment then starts with an empty code and rectangle, and
            // the token that was at 5 moves to 7.
            if (barCodes.Length < 3)
            {
                tokens.Insert(5, "-1");
                tokens.Insert(5, "-1");
            }
            // Records the index of each token from position 5 on that is not an eight-field item,
            // unless that index follows the last recorded one directly. With a code and rectangle
            // at 5 and 6, items at 7 to 9, and the next code and rectangle at 10 and 11, splitList
            // is [5, 10].
            List<int> splitList = new List<int>();
            for (k = 0; k < tokens.Count; k++)
            {
                if (k > 4)
                {
                    string[] zhukatis = tokens[k].Split('|');
                    if (zhukatis.Length != 8)
                    {
                        if (splitList.Count == 0)
                        {
                            splitList.Add(k);
                        }
                        else
                        {
                            if ((k - splitList[splitList.Count - 1]) > 1)
                            {
                                splitList.Add(k);
                            }
                        }
                    }
                }
            }

            int m;
            List<string> newTokens;
            int n;
            // Each segment from one recorded index up to the next gets the five shared tokens in
            // front of it. With [5, 10] the first segment is positions 0 to 4 followed by 5 to 9.
            for (m = 0; m < splitList.Count; m++)
            {
                if (m > 0)
                {
                    newTokens = new List<string>();
                    newTokens.Add(tokens[0]);
                    newTokens.Add(tokens[1]);
                    newTokens.Add(tokens[2]);
                    newTokens.Add(tokens[3]);
                    newTokens.Add(tokens[4]);
                    for (n = splitList[m - 1]; n < splitList[m]; n++)
                    {
                        newTokens.Add(tokens[n]);
                    }

                    ProcessDaTiKaMode3Son(newTokens);
                }
            }

            // The last segment runs from the final recorded index to the end of the list. It needs
            // splitList to hold at least one index, which means a token that is not an item at
            // position 5 or later.
            List<string> lastTokens = new List<string>();
            lastTokens.Add(tokens[0]);
            lastTokens.Add(tokens[1]);
            lastTokens.Add(tokens[2]);
            lastTokens.Add(tokens[3]);
            lastTokens.Add(tokens[4]);
            int lastone = splitList[splitList.Count - 1];
            for (int j = lastone; j < tokens.Count; j++)
            {
                lastTokens.Add(tokens[j]);
            }

            ProcessDaTiKaMode3Son(lastTokens);
            
        }

        bool IsCpuFree()
        {
            // Waits half a second, then samples total CPU use, and below 75 percent counts as
            // free. Each call takes at least 500 ms, which also spaces out the job launches in
            // Thread_RecogUpload.
            System.Threading.Thread.Sleep(500);
            float cpu = pc.NextValue();
            if (cpu < 75) return true;
            else return false;
        }
        void Thread_StartOneProcess(Object objThreadParam)
        {
            // Runs one helper job on its own thread. The quoted parameter becomes the whole
            // command line of ExamManagerSonProcess.exe.
            string str = objThreadParam.ToString();

            ProcessStartInfo info = new ProcessStartInfo("ExamManagerSonProcess.exe", str);
            // Redirecting standard output requires UseShellExecute to be false.
            info.RedirectStandardOutput = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.UseShellExecute = false;


            System.Diagnostics.Process process = System.Diagnostics.Process.Start(info);
            StreamReader reader = process.StandardOutput;
            // Polls once a second until the helper exits, and reads the output only after that.
            do
            {
                System.Threading.Thread.Sleep(1000);
            } while (process.HasExited == false);

            // A helper that crashed writes no line; its pages then add no record.
            string strOutput = (reader.ReadLine() ?? "").Trim();
            logger.Info(str + "\r\n返回：" + strOutput);
            // Output starting with "0" or "1" is only logged. Anything else is split on '#' into
            // entries, and each entry is split on '|' with a type in field 0.
            if (strOutput.StartsWith("0"))
            {
                logger.Info(str + "成功");
            }
            else if (strOutput.StartsWith("1"))
            {
                logger.Info(str + "启动参数错误");
            }
            else
            {
                string[] splittokens = strOutput.Split('#');
                foreach (string token in splittokens)
                {
                    string[] sub_tokens = token.Split('|');
                    // A type 2 entry becomes a TEST with page number, result code and image path
                    // from fields 1 to 3. A type 3 entry becomes a PUPIL with fields 1 to 4, where
                    // field 3 is nResponse. Entries of any other type are skipped.
                    if (sub_tokens[0] == "2")
                    {
                        TEST test = new TEST();
                        test.pageNumber = sub_tokens[1];
                        test.testResult = int.Parse(sub_tokens[2]);
                        test.imgpath = sub_tokens[3];

                        // Jobs finish on their own threads, so the shared lists are locked.
                        lock (CGlobal.testAry)
                            CGlobal.testAry.Add(test);
                    }
                    else if (sub_tokens[0] == "3")
                    {
                        PUPIL pupil = new PUPIL();
                        pupil.pupilno = sub_tokens[1];
                        pupil.pagenum = sub_tokens[2];
                        pupil.nResponse = int.Parse(sub_tokens[3]);
                        pupil.fileNameAry.Add(sub_tokens[4]);

                        lock (CGlobal.pupilAry)
                            CGlobal.pupilAry.Add(pupil);

                    }
                }
            }

            // Each job counts as two pages, including a final single-page job. The test uses >= so
            // an odd total still reaches the finish call. The count is added atomically, so only the
            // last job to finish sees the total.
            int nProcessed = Interlocked.Add(ref g_nProcessedImageCount, 2);
            // With 7 files, the four jobs reach 2, 4, 6 and 8, so the percentages are 28, 57, 85
            // and 114. Only the last value passes the >= test below.
            int nPos = (nProcessed * 100 / g_nTotalImageCount);
            // nPos is a new local for each job, so each lambda shows its own percentage. Invoke
            // waits until the UI thread has run it.
            this.Invoke(new MethodInvoker(() => { SetProgress(nPos, "已完成 " + nPos.ToString() + "%"); }));
        
            if (nProcessed >= g_nTotalImageCount)
            {
                // Recognition is over. After a cancel or close the timer closes the form instead.
                bThreadStopped = true;
                if (bStopThread)
                    return;
                this.Invoke(new MethodInvoker(() => { OnRecogUploadFinished(); }));
            }

        }
        /// <summary>
        /// Starts helper jobs over the scanned pages two at a time and returns without waiting for
        /// them. The job that completes the count calls OnRecogUploadFinished. The shared lists are
        /// cleared before any job starts.
        /// </summary>
        void Thread_RecogUpload()
        {

            // The scanner is released before recognition, in scanner mode only, and Dispose errors
            // are ignored.
            if (this.Twain != null && CGlobal.bScanModePDF == 0)
            {
                try
                {
                    Twain.Dispose();
                }
                catch (Exception)
                {
                }
            }
            CGlobal.testAry.Clear();
            CGlobal.pupilAry.Clear();
            CGlobal.listListResult.Clear();

            // From here the close timer waits until the last job sets this flag back to true.
            bThreadStopped = false;

            string[] files = Directory.GetFiles(CGlobal.TempPathScanned);
            // Pairs and consecutive pages need name order, which not every file system lists in.
            Array.Sort(files);
            int total = files.Count();
            // Both counters are set before the first job starts, so no job can divide by a stale
            // total.
            g_nTotalImageCount = files.Count();
            g_nProcessedImageCount = 0;

            this.Invoke(new MethodInvoker(() => { SetProgress(0, "开始识别"); }));
            // Only even indexes start a job, and file k is paired with file k+1. With 5 files the
            // jobs are (0,1) and (2,3) with flag 0, then file 4 alone with flag 1. With 6 files
            // the last pair, (4,5), gets flag 1.
            for (int k = 0; k < total; k++)
            {
                if ((k % 2) == 0)
                {
                    // A lone last page is sent as its own job with flag 1 after a five-second
                    // pause, and the loop ends there. This branch skips the CPU check.
                    if (k == total - 1)
                    {
                        System.Threading.Thread.Sleep(5000);
                        string strParam = "\"" + CGlobal.TempPathRects + "|1" + "|" + files[k] + "\"";

                        System.Threading.Thread _thread1 = new System.Threading.Thread(Thread_StartOneProcess);
                        _thread1.Start(strParam);
                        break;

                    }

                    // Waits until IsCpuFree reports less than 75 percent. Each failed pass takes
                    // at least a second, counting both sleeps.
                    while (IsCpuFree() == false)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                    string strParam2 = null;
                    // The last pair gets flag 1 and a five-second pause, and every other pair gets
                    // flag 0. The parameter is one quoted string made of the rects folder, the
                    // flag and the two file paths, joined by '|'.
                    if (k == total - 2)
                    {
                        System.Threading.Thread.Sleep(5000);
                        strParam2 = "\"" + CGlobal.TempPathRects + "|1" + "|" + files[k] + "|" + files[k + 1] + "\"";
                    }

                    else
                        strParam2 = "\"" + CGlobal.TempPathRects + "|0" + "|" + files[k] + "|" + files[k + 1] + "\"";

                    System.Threading.Thread _thread2 = new System.Threading.Thread(Thread_StartOneProcess);
                    _thread2.Start(strParam2);

                }
            }
            
        }

        /// <summary>
        /// Uploads the records in CGlobal.pupilAry in order and removes each one the server
        /// accepts. It runs on its own thread, which OnRecogUploadFinished starts when the user
        /// chooses to retry, and it ends by calling that method again.
        /// </summary>
        void Thread_Upload()
        {

            this.Invoke(new MethodInvoker(() => { SetProgress(0, "上传中 0%"); }));
            // A stop request that arrives before the upload begins ends the thread at once and
            // leaves the close to the timer.
            if (bStopThread)
            {
                bThreadStopped = true;
                return;

            }

            int total = CGlobal.pupilAry.Count;

            // After this loop, bAllFailed is true only when the list is empty. lastsuccess holds
            // the index of the last record whose errorcode is ERROR_SUCCESS, or -1 if there is
            // none.
            CGlobal.bAllFailed = true;
            int lastsuccess = -1;
            for (int i = 0; i < total; i++)
            {
                if (CGlobal.pupilAry[i].errorcode == CGlobal.ERROR_SUCCESS)
                    lastsuccess = i;

                CGlobal.bAllFailed = false;
            }

            int failcount = 0;
            buploadfailed = false;
            int totalcount = total;
            int successcount = 0;
            // total shrinks and i steps back after each removal, so i always points at the next
            // record that has not been handled.
            for (int i = 0; i < total; i++)
            {
                Thread.Sleep(10);
                logger.Info("\r\n\r\n上传答题卡，学号:" + CGlobal.pupilAry[i].pupilno);
                // Only the record at lastsuccess is sent with isEnd true. lastsuccess drops by one
                // only when the removed record itself has ERROR_SUCCESS. With three successful
                // records, lastsuccess starts at 2, then falls to 1 and 0 as the first two are
                // removed, so it keeps pointing at the third record.
                if (UploadPupil(CGlobal.pupilAry[i], i == lastsuccess))
                {
                    logger.Info("上传成功\r\n\r\n");
                    failcount = 0;
                    // successcount++ yields the value before the increment, so with 4 records the
                    // successes show 0, 25, 50 and 75 percent.
                    currentProgress = (successcount++) * 100 / totalcount;

                    if (CGlobal.pupilAry[i].errorcode == CGlobal.ERROR_SUCCESS)
                        lastsuccess--;

                    CGlobal.pupilAry.RemoveAt(i);
                    this.Invoke(new MethodInvoker(() => { SetProgress(currentProgress, "上传中 " + currentProgress + "%"); }));

                    i--;
                    total--;
                }
                else
                {
                    // nResponse 300 means that UploadPupil got no response. Stepping i back
                    // retries the same record. The third such miss without a success in between
                    // stops the loop with buploadfailed set.
                    if (CGlobal.pupilAry[i].nResponse == 300)
                    {
                        failcount++;
                        if (failcount >= 3)
                        {
                            logger.Info("上传失败，重试还是失败");

                            buploadfailed = true;
                            failcount = 0;

                            break;
                        }
                        else
                        {
                            logger.Info("上传失败，重试");
                        }
                        i--;
                    }
                    else
                    {
                        // Any other refusal moves the bar by a share of the distance left. At 40
                        // percent with total 4 and i 1 it adds 60 / 3 = 20. The record stays in
                        // pupilAry only if its errorcode is ERROR_SUCCESS, and a list that is not
                        // empty keeps OnRecogUploadFinished away from the success dialog.
                        currentProgress = currentProgress + (100 - currentProgress) / (total - i);
                        this.Invoke(new MethodInvoker(() => { SetProgress(currentProgress, "上传中 " + currentProgress + "%"); }));

                        if (CGlobal.pupilAry[i].errorcode != CGlobal.ERROR_SUCCESS)
                        {
                            CGlobal.pupilAry.RemoveAt(i);

                            i--;
                            total--;
                        }
                    }
                }
                // A stop request is checked after each record. The method then returns without the
                // finish call and leaves the close to the timer.
                if (bStopThread)
                {
                    bThreadStopped = true;
                    return;
                }

            }

            bThreadStopped = true;
            // Invoke runs the finish handler on the UI thread. An exception thrown there comes
            // back to this thread and is shown here.
            try
            {
                this.Invoke(new MethodInvoker(() => { OnRecogUploadFinished(); }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }


        /// <summary>
        /// Old-format counterpart of OnRecogUploadFinished with the _old dialogs. A retry restarts
        /// Thread_Upload_old.
        /// </summary>
        void OnRecogUploadFinished_old()
        {
            // Nothing left in either list and bAllFailed false counts as success. A success dialog
            // is shown, then the scanner is released and the form closes with Cancel.
            if (CGlobal.pupilAry.Count == 0 && CGlobal.testAry.Count == 0 && !CGlobal.bAllFailed)
            {
                this.Hide();
                frmUploadSuccess_old dlg = new frmUploadSuccess_old();
                dlg.ShowDialog();

                if (this.Twain != null && CGlobal.bScanModePDF == 0)
                {
                    try
                    {
                        Twain.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();
                return;
            }

            if (buploadfailed)
            {
                this.Hide();
                frmUploadFail_old dlg = new frmUploadFail_old();
                // Cancel in the failure dialog closes the form. OK shows the form again and starts
                // Thread_Upload_old over the records that remain.
                DialogResult ret = dlg.ShowDialog();
                if (ret == DialogResult.Cancel)
                {
                    if (this.Twain != null && CGlobal.bScanModePDF == 0)
                    {
                        try
                        {
                            Twain.Dispose();
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show(exp.ToString());
                        }
                    }
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    this.Close();
                    return;
                }

                if (ret == DialogResult.OK)
                {
                    this.Show();
                    this.DialogResult = System.Windows.Forms.DialogResult.None;

                    // Both flags are reset before the thread starts, so the close timer waits for
                    // the new upload to finish.
                    bThreadStopped = false;
                    bStopThread = false;
                    Thread th = new Thread(Thread_Upload_old);
                    th.Start();
                }
            }
            else
            {
                this.Hide();
                // Any other outcome shows the _old error list. OK there starts a new round of
                // input, and Cancel closes the form.
                frmShowErrors_old dlg = new frmShowErrors_old();
                DialogResult dialogResult = dlg.ShowDialog();
                this.Show();

                if (dialogResult == DialogResult.OK)
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    if (CGlobal.bScanModePDF > 0)
                    {
                    
                        // In file mode a new choice reloads the form through frmRecog_Load.
                        // Closing the file dialog without a choice closes the form with Cancel.
                        if (openDialog.ShowDialog() == DialogResult.OK)
                        {
                        
                            CGlobal.PDFName = openDialog.FileName;
                            if (Path.GetExtension(CGlobal.PDFName).ToLower() == ".pdf")
                                CGlobal.bScanModePDF = 1;
                            else
                            {
                                CGlobal.bScanModePDF = 2;
                                CGlobal.ImageNames = openDialog.FileNames;
                                Array.Sort(CGlobal.ImageNames);
                            }
                            this.Show();
                             frmRecog_Load(null, null);
                            return;
                        }
                        if (this.Twain != null && CGlobal.bScanModePDF == 0)
                        {
                            try
                            {
                                Twain.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                    // In scanner mode the new scan starts at once with the source still selected
                    // in lstSource, and every button is greyed until the scan ends.
                    lblSelectScanner.Visible = false;
                    lstSource.Visible = false;
                    bScannerSelected = true;

                    btnOK.Text = "开始识别";
                    btnOK.Visible = true;

                    btnCancel.Enabled = false;
                    btnClose.Enabled = false;
                    btnCancel.BackColor = Color.FromArgb(160, 160, 160);
                    btnCancel.ForeColor = Color.FromArgb(117, 117, 117);
                    btnOK.Enabled = false;
                    btnOK.BackColor = Color.FromArgb(160, 160, 160);
                    btnOK.ForeColor = Color.FromArgb(117, 117, 117);
                    // A scan cancelled in the scanner's window has already disposed it.
                    if (this.Twain != null)
                        Twain.Dispose();

                    // The four temp folders are emptied or created again, as in frmRecog_Load, so
                    // pages from the last round are gone before the new scan begins.
                    CGlobal.TempPath = Path.GetTempPath() + "datika";
                    if (Directory.Exists(CGlobal.TempPath))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPath);
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPath);
                    }
                    CGlobal.TempPath += "\\";
                    CGlobal.TempPathCompleted += "\\";

                    CGlobal.TempPathScanned = Path.GetTempPath() + "datika\\scanned";
                    if (Directory.Exists(CGlobal.TempPathScanned))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPathScanned);
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPathScanned);
                    }
                    CGlobal.TempPathScanned += "\\";

                    CGlobal.TempPathRects = Path.GetTempPath() + "datika\\rects";

                    if (Directory.Exists(CGlobal.TempPathRects))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPathRects);
                        foreach (string file in files)
                        {
                            if (File.Exists(file) )
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPathRects);
                    }
                    CGlobal.TempPathRects += "\\";

                    CGlobal.TempPathError = Path.GetTempPath() + "datika\\error";
                    if (Directory.Exists(CGlobal.TempPathError))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPathError);
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPathError);
                    }
                    CGlobal.TempPathError += "\\";


                    CGlobal.pupilAry.RemoveRange(0, CGlobal.pupilAry.Count);
                    CGlobal.testAry.Clear();
                    GC.Collect();
                    SetProgress(0, "正在扫描中，已扫描0张答题卡");
                    // A new Twain32 replaces the disposed one. Only TwainStateChanged and EndXfer
                    // are attached to it below, not the designer's AcquireError and
                    // AcquireCompleted handlers.
                    this.Twain = new Twain32(this.components);
                    this.Twain.AppProductName = "Saraff.Twain, Version=1.0.0.0";
                    this.Twain.Parent = this;
                    nCurPageCount = 0;
                    // OpenDSM has to come before the source index is set and the source is opened.
                    // Acquire then shows the source's own window, because ShowUI is true.
                    Twain.OpenDSM();
                    Twain.SourceIndex = lstSource.SelectedIndex;
                    Twain.OpenDataSource();
                    try
                    {
                        Twain.ShowUI = true;
                        Twain.DisableAfterAcquire = false;

                        Twain.TwainStateChanged += new EventHandler<Twain32.TwainStateEventArgs>(
                                   _twain_TwainStateChanged);
                        Twain.EndXfer += new EventHandler<Twain32.EndXferEventArgs>(_twain_EndXfer);
                        Twain.Acquire();

                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    return;
                }
                if (dialogResult == DialogResult.Cancel)
                {
                    // Cancel closes the form in both branches. When testAry holds results, the
                    // form is also hidden and the scanner released first.
                    if (CGlobal.testAry.Count == 0)
                    {
                        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                    this.Hide();
                    if (this.Twain != null && CGlobal.bScanModePDF == 0)
                    {
                        try
                        {
                            Twain.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after recognition or an upload pass, and picks one of three
        /// outcomes. Empty pupilAry and testAry with bAllFailed false lead to the success dialog
        /// and the close. A failed upload leads to the retry dialog. Any other outcome shows the
        /// error dialog, where OK starts a new round of input.
        /// </summary>
        void OnRecogUploadFinished()
        {
            if (CGlobal.pupilAry.Count == 0 && CGlobal.testAry.Count == 0 && !CGlobal.bAllFailed)
            {
                this.Hide();
                frmUploadSuccess dlg = new frmUploadSuccess();
                dlg.ShowDialog();

                if (this.Twain != null && CGlobal.bScanModePDF == 0)
                {
                    try
                    {
                        Twain.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();
                return;
            }

            if (buploadfailed)
            {
                this.Hide();
                frmUploadFail dlg = new frmUploadFail();
                DialogResult ret = dlg.ShowDialog();
                // Cancel gives up: the scanner is released, a Dispose error is shown instead of
                // ignored, and the form closes with Cancel.
                if (ret == DialogResult.Cancel)
                {
                    if (this.Twain != null && CGlobal.bScanModePDF == 0)
                    {
                        try
                        {
                            Twain.Dispose();
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show(exp.ToString());
                        }
                    }
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    this.Close();
                    return;
                }

                if (ret == DialogResult.OK)
                {
                    this.Show();
                    // Returns the form to a running state and restarts Thread_Upload on a new
                    // thread with the records that failed. The flags are reset first, so the close
                    // timer waits for that thread.
                    this.DialogResult = System.Windows.Forms.DialogResult.None;

                    bThreadStopped = false;
                    bStopThread = false;
                    Thread th = new Thread(Thread_Upload);
                    th.Start();
                }
            }
            else
            {
                this.Hide();
                frmShowErrors dlg = new frmShowErrors();
                DialogResult dialogResult = dlg.ShowDialog();
                this.Show();

                // OK starts over. In PDF or image mode the user picks new files and frmRecog_Load
                // runs again with null arguments; in scanner mode a new scan begins with the
                // current source.
                if (dialogResult == DialogResult.OK)
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.None;
                    if (CGlobal.bScanModePDF > 0)
                    {
                    
                        if (openDialog.ShowDialog() == DialogResult.OK)
                        {
                        
                            CGlobal.PDFName = openDialog.FileName;
                            // A .pdf extension, in any case, selects mode 1, and only FileName is
                            // used. Any other extension selects mode 2 with all the selected
                            // names, sorted by full path.
                            if (Path.GetExtension(CGlobal.PDFName).ToLower() == ".pdf")
                                CGlobal.bScanModePDF = 1;
                            else
                            {
                                CGlobal.bScanModePDF = 2;
                                CGlobal.ImageNames = openDialog.FileNames;
                                Array.Sort(CGlobal.ImageNames);
                            }
                            this.Show();
                            frmRecog_Load(null, null);
                            return;
                        }
                        if (this.Twain != null && CGlobal.bScanModePDF == 0)
                        {
                            try
                            {
                                Twain.Dispose();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                    // The scanner list stays hidden and bScannerSelected stays true, so the next
                    // OK press starts recognition and not source selection.
                    lblSelectScanner.Visible = false;
                    lstSource.Visible = false;
                    bScannerSelected = true;

                    btnOK.Text = "开始识别";
                    btnOK.Visible = true;

                    btnCancel.Enabled = false;
                    btnClose.Enabled = false;
                    btnCancel.BackColor = Color.FromArgb(160, 160, 160);
                    btnCancel.ForeColor = Color.FromArgb(117, 117, 117);
                    btnOK.Enabled = false;
                    btnOK.BackColor = Color.FromArgb(160, 160, 160);
                    btnOK.ForeColor = Color.FromArgb(117, 117, 117);
                    // A scan cancelled in the scanner's window has already disposed it.
                    if (this.Twain != null)
                        Twain.Dispose();

                    // The temp folders are emptied or created again, as in frmRecog_Load, so the
                    // new scan starts in empty folders and its page files are the only ones that
                    // recognition sees.
                    CGlobal.TempPath = Path.GetTempPath() + "datika";
                    if (Directory.Exists(CGlobal.TempPath))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPath);
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPath);
                    }
                    CGlobal.TempPath += "\\";
                    CGlobal.TempPathCompleted += "\\";

                    CGlobal.TempPathScanned = Path.GetTempPath() + "datika\\scanned";
                    if (Directory.Exists(CGlobal.TempPathScanned))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPathScanned);
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPathScanned);
                    }
                    CGlobal.TempPathScanned += "\\";

                    CGlobal.TempPathRects = Path.GetTempPath() + "datika\\rects";

                    if (Directory.Exists(CGlobal.TempPathRects))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPathRects);
                        foreach (string file in files)
                        {
                            if (File.Exists(file) )
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPathRects);
                    }
                    CGlobal.TempPathRects += "\\";

                    CGlobal.TempPathError = Path.GetTempPath() + "datika\\error";
                    if (Directory.Exists(CGlobal.TempPathError))
                    {
                        string[] files = Directory.GetFiles(CGlobal.TempPathError);
                        foreach (string file in files)
                        {
                            if (File.Exists(file))
                            {
                                try
                                {
                                    File.Delete(file);
                                }
                                catch (Exception) { }
                            }
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(CGlobal.TempPathError);
                    }
                    CGlobal.TempPathError += "\\";


                    // The result lists are emptied before the new scan adds pages, so the next
                    // finish check counts only this round.
                    CGlobal.pupilAry.RemoveRange(0, CGlobal.pupilAry.Count);
                    CGlobal.testAry.Clear();
                    GC.Collect();
                    SetProgress(0, "正在扫描中，已扫描0张答题卡");
                    // A new Twain32 is needed because the old one was disposed above. It receives
                    // only the TwainStateChanged and EndXfer handlers attached below.
                    this.Twain = new Twain32(this.components);
                    this.Twain.AppProductName = "Saraff.Twain, Version=1.0.0.0";
                    this.Twain.Parent = this;
                    nCurPageCount = 0;
                    // Opens the source manager, selects the source chosen earlier and opens it.
                    // Acquire then shows the source's window because ShowUI is true, and
                    // DisableAfterAcquire false keeps the source enabled between batches.
                    Twain.OpenDSM();
                    Twain.SourceIndex = lstSource.SelectedIndex;
                    Twain.OpenDataSource();
                    try
                    {
                        Twain.ShowUI = true;
                        Twain.DisableAfterAcquire = false;

                        Twain.TwainStateChanged += new EventHandler<Twain32.TwainStateEventArgs>(
                                   _twain_TwainStateChanged);
                        Twain.EndXfer += new EventHandler<Twain32.EndXferEventArgs>(_twain_EndXfer);

                        Twain.Acquire();

                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    return;
                }
                if (dialogResult == DialogResult.Cancel)
                {
                    // With no TEST results the form just closes. Otherwise it is hidden and the
                    // scanner released first. Both branches end with Cancel.
                    if (CGlobal.testAry.Count == 0)
                    {
                        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                    this.Hide();
                    if (this.Twain != null && CGlobal.bScanModePDF == 0)
                    {
                        try
                        {
                            Twain.Dispose();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs after a test-mode run of the _old pipeline: a completion dialog, then the scanner
        /// is released and the form closes with Cancel.
        /// </summary>
        void OnTestFinished()
        {
            this.Hide();
            frmTestCompleted dlg = new frmTestCompleted();
            dlg.ShowDialog();

            if (this.Twain != null && CGlobal.bScanModePDF == 0)
            {
                try
                {
                    Twain.Dispose();
                }
                catch (Exception)
                {
                }
            }
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// OpenPDF loads the file and returns its page count. Thread_ReadPDF treats 0 as a read
        /// failure.
        /// </summary>
        [DllImport("TestDll.dll", EntryPoint = "OpenPDF", CallingConvention = CallingConvention.Cdecl)]
        static extern int OpenPDF([MarshalAs(UnmanagedType.LPWStr)]string szFileName);

        /// <summary>
        /// SavePDFPage writes one zero-based page at the given DPI to the named file. A return of 0
        /// is treated as a failure.
        /// </summary>
        [DllImport("TestDll.dll", EntryPoint = "SavePDFPage", CallingConvention = CallingConvention.Cdecl)]
        static extern int SavePDFPage(Int32 nPage, Int32 nDpi, [MarshalAs(UnmanagedType.LPWStr)]string szFileName);

        /// <summary>
        /// Uses stdcall, unlike the Cdecl imports around it. The result text is written into the
        /// StringBuilder, and len is passed by reference.
        /// </summary>
        [DllImport("TestDll.dll", EntryPoint = "RecogDigits", CallingConvention = CallingConvention.StdCall)]
        static extern int RecogDigits([MarshalAs(UnmanagedType.LPWStr)]string szFileName, [MarshalAs(UnmanagedType.LPWStr)]string savePath, 
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder result, ref int len);

        /// <summary>
        /// Imported from a separate TestDll_old.dll. Thread_RecogUpload_old passes a
        /// 50000-character buffer and reads back text separated by '#'.
        /// </summary>
        [DllImport("TestDll_old.dll", EntryPoint = "RecogDigits_old", CallingConvention = CallingConvention.StdCall)]
        static extern int RecogDigits_old([MarshalAs(UnmanagedType.LPWStr)]string szFileName, [MarshalAs(UnmanagedType.LPWStr)]string savePath, 
            [MarshalAs(UnmanagedType.LPWStr)]StringBuilder result, ref int len);

        [DllImport("TestDll.dll", EntryPoint = "MergeTIF", CallingConvention = CallingConvention.Cdecl)]
        static extern bool MergeTIF([MarshalAs(UnmanagedType.LPWStr)]string szFileName, [MarshalAs(UnmanagedType.LPWStr)]string szFileName1);

        /// <summary>
        /// Returns a byte for each file. Both callers treat exactly 1 as the Thread_RecogUpload
        /// kind and any other value as the _old kind.
        /// </summary>
        [DllImport("TestDll.dll", EntryPoint = "IsNewDaTiKa", CallingConvention = CallingConvention.Cdecl)]
        static extern byte IsNewDaTiKa([MarshalAs(UnmanagedType.LPWStr)]string szFileName);

        /// <summary>
        /// Worker for PDF and image mode. It writes the input into the scanned folder as numbered
        /// files, classifies them, and starts the matching recognition thread.
        /// </summary>
        void Thread_ReadPDF()
        {
            bThreadStopped = false;
            
            if (CGlobal.bScanModePDF == 1)
            {
                // Mode 1 renders each PDF page at 200 DPI to a numbered JPEG.
                int pagecount = OpenPDF(CGlobal.PDFName);
                // On a read failure the thread returns with bThreadStopped true and the form stays
                // open, so Cancel or Close can still end it.
                if (pagecount == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Error occured while reading PDF");
                    bThreadStopped = true;
                    return;
                }
                for (int i = 0; i < pagecount; i++)
                {
                    if (SavePDFPage(i, 200, CGlobal.TempPathScanned + (CGlobal.pageidx++).ToString("D5") + ".jpg") == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("Error occured while reading PDF");
                        bThreadStopped = true;
                        return;
                    }
                    // The lambda reads i when the UI thread runs it, and Invoke blocks until then,
                    // so page 3 of 8 shows 37 percent.
                    this.Invoke(new MethodInvoker(() => { SetProgress(100 * i / pagecount, "文件解析中 " + 100 * i / pagecount + "%"); }));
                    if (bStopThread)
                    {
                        bThreadStopped = true;
                        return;
                    }
                }

            }
            else
            {
                // Mode 2 copies the chosen images with their own extensions. With no images the
                // thread ends without starting recognition.
                int pagecount = CGlobal.ImageNames.Length;
                if (pagecount == 0)
                {
                    bThreadStopped = true;
                    return;
                }
                for (int i = 0; i < pagecount; i++)
                {
                    string ext = Path.GetExtension(CGlobal.ImageNames[i]);
                    // Copy overwrites a file of the same name. Numbering continues from
                    // CGlobal.pageidx, as in the scanner path.
                    File.Copy(CGlobal.ImageNames[i], CGlobal.TempPathScanned + (CGlobal.pageidx++).ToString("D5") + ext, true);
                    this.Invoke(new MethodInvoker(() => { SetProgress(100 * i / pagecount, "文件解析中 " + 100 * i / pagecount + "%"); }));
                    if (bStopThread)
                    {
                        bThreadStopped = true;
                        return;
                    }
                }
            }
            GC.Collect();

            int newcount = 0;
            int oldcount = 0;
            string[] files = Directory.GetFiles(CGlobal.TempPathScanned);
            foreach (string file in files)
            {
                byte bNewEra = IsNewDaTiKa(file);
                if (bNewEra == 1)
                {
                    logger.Info(file + " 被认定为新版答题卡");
                     newcount++;
                }
                else
                {
                    logger.Info(file + " 被认定为旧版答题卡");
                     oldcount++;
                }
               
            }

            // The integer division sets the rule. With 2 files of each kind, 2 > 0 picks
            // Thread_RecogUpload. With 1 of the first kind and 3 of the other, 1 > 1 fails and the
            // _old path is used. With no files at all, 0 > 0 also picks the _old path.
            if (newcount > oldcount / 3)
            {
                logger.Info("此次任务全部按照新版处理");
                Thread th = new Thread(Thread_RecogUpload);
                th.Start();

            }
            else
            {
                logger.Info("此次任务全部按照旧版处理");
                Thread th = new Thread(Thread_RecogUpload_old);
                th.Start();

            }
        }

        /// <summary>
        /// Sends one PUPIL as a multipart form: its JSON under jsonStr, plus each listed file from
        /// the rects folder under its own name. A null response sets nResponse to 300, which the
        /// upload loop retries. The result is true only for an OK reply.
        /// </summary>
        bool UploadPupil(PUPIL pupil, bool bEnd)
        {

            PUPILJSON pupiljson = new PUPILJSON();
            pupiljson.fromPupil(pupil);
            if (bEnd)
                pupiljson.isEnd = "true";
            else
                pupiljson.isEnd = "false";

            string postString = JsonConvert.SerializeObject(pupiljson);
            logger.Info("json:" + postString);

            HttpForm hf = new HttpForm(CGlobal.url);
            logger.Info("url:" + CGlobal.url);
            for (int i = 0; i < pupiljson.fileNames.Count; i++)
            {
                hf = hf.AttachFile(pupiljson.fileNames[i], CGlobal.TempPathRects + pupiljson.fileNames[i]);
            }
            for (int i = 0; i < pupiljson.zhuAry.Count; i++)
            {
                foreach (string filename in pupiljson.zhuAry[i].outfilename)
                {
                    // An outfilename of "-1" has no image, so it is skipped here, unlike in
                    // UploadPupil_old.
                    if (filename == "-1")
                        continue;
                    hf = hf.AttachFile(filename, CGlobal.TempPathRects + filename);
                }
            }

            hf = hf.SetValue("jsonStr", postString);

            HttpWebResponse response = hf.Submit();
            if (response == null)
            {
                logger.Info("response为空");
                pupil.nResponse = 300;
                return false;
            }
            Stream stream = response.GetResponseStream();
            StreamReader sr = new StreamReader(stream);
            string responseString = sr.ReadToEnd();
            response.Close();
            // Quotes are stripped before the split on '@'. The first part maps OK to 0, NO1 to NO7
            // to 1 to 7, and anything else to 400.
            responseString = responseString.Replace("\"", "");

            string[] strResponse = responseString.Split('@');
            
            logger.Info("responseString:" + responseString);
            if (strResponse[0] == "OK")

                pupil.nResponse = 0;
            else if (strResponse[0] == "NO1")
                pupil.nResponse = 1;
            else if (strResponse[0] == "NO2")
                pupil.nResponse = 2;
            else if (strResponse[0] == "NO3")
                pupil.nResponse = 3;
            else if (strResponse[0] == "NO4")
                pupil.nResponse = 4;
            else if (strResponse[0] == "NO5")
                pupil.nResponse = 5;
            else if (strResponse[0] == "NO6")
                pupil.nResponse = 6;
            else if (strResponse[0] == "NO7")
                pupil.nResponse = 7;
            else
                pupil.nResponse = 400;

            // returnInfo is replaced only when the reply has a part after '@'. "NO2@x@y" sets
            // nResponse to 2 and returnInfo to x and y, while a plain "OK" leaves the previous
            // returnInfo in place.
            if (strResponse.Length >= 2)
            {

                CGlobal.returnInfo = new string[strResponse.Length - 1];
                for (int j = 0; j < strResponse.Length - 1; j++)
                {
                    CGlobal.returnInfo[j] = strResponse[j + 1];
                }

            }

            return (pupil.nResponse == 0);

        }

        /// <summary>
        /// Prepares the temp folders, then either starts reading the chosen PDF or images, or lists
        /// the TWAIN sources. The finish handlers also call it with null arguments after the user
        /// picks new files.
        /// </summary>
        private void frmRecog_Load(object sender, EventArgs e)
        {
            // Each of the datika, scanned, rects and error folders under the user's temp path is
            // emptied of files or created. Its path is stored in CGlobal with a trailing
            // backslash, because later code appends file names directly. Files that cannot be
            // deleted are left in place, and subfolders are not touched.
            CGlobal.TempPath = Path.GetTempPath() + "datika";
            if (Directory.Exists(CGlobal.TempPath))
            {
                string[] files = Directory.GetFiles(CGlobal.TempPath);
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception) { }
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(CGlobal.TempPath);
            }
            CGlobal.TempPath += "\\";

            CGlobal.TempPathCompleted += "\\";
            CGlobal.TempPathScanned = Path.GetTempPath() + "datika\\scanned";
            if (Directory.Exists(CGlobal.TempPathScanned))
            {
                string[] files = Directory.GetFiles(CGlobal.TempPathScanned);
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception) { }
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(CGlobal.TempPathScanned);
            }
            CGlobal.TempPathScanned += "\\";

            CGlobal.TempPathRects = Path.GetTempPath() + "datika\\rects";
            if (Directory.Exists(CGlobal.TempPathRects))
            {
                string[] files = Directory.GetFiles(CGlobal.TempPathRects);
                foreach (string file in files)
                {
                    if (File.Exists(file) )
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception) { }
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(CGlobal.TempPathRects);
            }
            CGlobal.TempPathRects += "\\";

            CGlobal.TempPathError = Path.GetTempPath() + "datika\\error";
            if (Directory.Exists(CGlobal.TempPathError))
            {
                string[] files = Directory.GetFiles(CGlobal.TempPathError);
                foreach (string file in files)
                {
                    if (File.Exists(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch (Exception) { }
                    }
                }
            }
            else
            {
                Directory.CreateDirectory(CGlobal.TempPathError);
            }
            CGlobal.TempPathError += "\\";

            // The result lists and returnInfo are cleared, so a reload starts without earlier
            // results.
            CGlobal.pupilAry.RemoveRange(0, CGlobal.pupilAry.Count);
            CGlobal.testAry.RemoveRange(0, CGlobal.testAry.Count);
            CGlobal.returnInfo = null;
            GC.Collect();

            // In file mode the scanner list and OK are hidden, Cancel moves to OK's place, and
            // Thread_ReadPDF starts at once. Both flags are reset first so that the close timer
            // waits for it.
            if (CGlobal.bScanModePDF > 0)
            {
                btnCancel.Location = btnOK.Location;
                btnOK.Visible = false;
                lblSelectScanner.Visible = false;
                lstSource.Visible = false;

                bThreadStopped = false;
                bStopThread = false;

                SetProgress(0, "文件解析中 0%");
                Thread th = new Thread(Thread_ReadPDF);
                th.Start();
                return;
            }
            
            try
            {
                // Any exception while opening the source manager or listing the sources ends up in
                // the catch, which disables OK and leaves Cancel enabled.
                this.Twain.OpenDSM();
                lstSource.Items.Clear();
                if (this.Twain != null && this.Twain.SourcesCount > 0)
                {
                    for (int i = 0; i < this.Twain.SourcesCount; i++)
                    {
                        lstSource.Items.Add(this.Twain.GetSourceProductName(i));
                    }
                    // Preselects the component's current source index in the list.
                    lstSource.SelectedIndex = this.Twain.SourceIndex;
                }
                else 
                {
                    // With no sources, OK, Cancel and Close are all disabled and shown grey.
                    btnOK.Enabled = false;
                    btnClose.Enabled = false;
                    btnOK.BackColor = Color.FromArgb(160, 160, 160);
                    btnOK.ForeColor = Color.FromArgb(117, 117, 117);
                    btnCancel.Enabled = false;
                    btnCancel.BackColor = Color.FromArgb(160, 160, 160);
                    btnCancel.ForeColor = Color.FromArgb(117, 117, 117);
                }

            }

            catch (Exception)
            {
                btnCancel.Enabled = true;
                btnOK.Enabled = false;
                btnOK.BackColor = Color.FromArgb(160, 160, 160);
                btnOK.ForeColor = Color.FromArgb(117, 117, 117);
            }
            // The bar starts empty, and bScannerSelected false makes the first OK press open the
            // chosen source.
            SetProgress(0, "正在扫描中，已扫描0张答题卡");
            bScannerSelected = false;
        }

        /// <summary>
        /// Has two roles, chosen by bScannerSelected. The first press opens the selected source and
        /// starts scanning. Once the source has been selected, a press starts recognition on the
        /// files in the scanned folder.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (bScannerSelected == false)
            {
                if (lstSource.SelectedIndex < 0)
                    return;

                try
                {
                    // The source that is open now is closed before the chosen index is set. If
                    // OpenDataSource returns false, the list stays visible for another choice.
                    Twain.CloseDataSource();
                    Twain.SourceIndex = lstSource.SelectedIndex;
                    bool ok = Twain.OpenDataSource();
                    if (ok == true)
                    {
                        lblSelectScanner.Visible = false;
                        lstSource.Visible = false;
                        bScannerSelected = true;
                        btnOK.Text = "开始识别";
                        // Every button is greyed while the source's window is open.
                        // _twain_TwainStateChanged or _twain_AcquireError enables them again.
                        btnOK.Enabled = false;
                        btnClose.Enabled = false;
                        btnOK.BackColor = Color.FromArgb(160, 160, 160);

                        btnOK.ForeColor = Color.FromArgb(117, 117, 117);
                        btnCancel.Enabled = false;
                        btnCancel.BackColor = Color.FromArgb(160, 160, 160);
                        btnCancel.ForeColor = Color.FromArgb(117, 117, 117);

                        Twain.ShowUI = true;
                        // DisableAfterAcquire false keeps the source enabled after each
                        // acquisition, so more pages can follow before the state change enables
                        // the buttons.
                        Twain.DisableAfterAcquire = false;

                        Twain.TwainStateChanged += new EventHandler<Twain32.TwainStateEventArgs>(
                                   _twain_TwainStateChanged);
                        Twain.EndXfer += new EventHandler<Twain32.EndXferEventArgs>(_twain_EndXfer);

                        Twain.Acquire();
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            else
            {
                // Recognition no longer needs the scanner, so it is released first, in scanner
                // mode only.
                if (this.Twain != null && CGlobal.bScanModePDF == 0)
                {
                    try
                    {
                        Twain.Dispose();
                    }
                    catch (Exception) 
                    {
                    }
                }

                string[] names = Directory.GetFiles(CGlobal.TempPathScanned);
                // An empty scanned folder stops here with a message, and OK stays enabled.
                if (names.Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show("您还没扫描答题卡或者扫描的图片还没导入了");
                    return;
                }


                btnOK.Enabled = false;
                btnOK.BackColor = Color.FromArgb(160, 160, 160);
                btnOK.ForeColor = Color.FromArgb(117, 117, 117);
                // Both flags are reset before the worker starts, so a later Cancel waits for it to
                // finish.
                bThreadStopped = false;
                bStopThread = false;

                int newcount = 0;
                int oldcount = 0;
                foreach (string file in names)
                {
                    byte bNewEra = IsNewDaTiKa(file);
                    if (bNewEra == 1)
                    {
                        logger.Info(file + " 被认定为新版答题卡");
                        newcount++;
                    }
                    else
                    {
                        logger.Info(file + " 被认定为旧版答题卡");
                        oldcount++;
                    }

                }

                // Same rule as in Thread_ReadPDF: more than a third of the other count picks
                // Thread_RecogUpload, and anything else picks the _old pipeline.
                if (newcount > oldcount / 3)
                {
                    logger.Info("此次任务全部按照新版处理");
                    Thread th = new Thread(Thread_RecogUpload);
                    th.Start();
                   
                }
                else
                {
                    logger.Info("此次任务全部按照旧版处理");
                    Thread th = new Thread(Thread_RecogUpload_old);
                    th.Start();
                    
                }

            }
        }

        /// <summary>
        /// True for any string longer than ten characters. The characters themselves are not
        /// checked.
        /// </summary>
        bool IsErWeiMa(string strErWeiMa)
        {
            if (strErWeiMa.Length > 10)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for lengths 8, 10 and 11. The characters are not checked.
        /// </summary>
        bool IsXueHao(string strXueHao)
        {
            if (strXueHao.Length == 8 || strXueHao.Length == 10 || strXueHao.Length == 11)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Post-processes CGlobal.listListResult, whose entries pair up as (0,1), (2,3) and so on.
        /// It fills a missing value in one entry of a pair from the other. It then removes invalid
        /// entries, turning some of them into TEST records, and parses each remaining entry with
        /// ProcessDaTiKa.
        /// </summary>
        void MergeListListResult()
        {
            this.Invoke(new MethodInvoker(() => { SetProgress(0, "合并二维码和学号"); }));
            
            for (int i = 0; i < CGlobal.listListResult.Count; i++)
            {
                // Odd i is the second entry of a pair. Any entry whose first value is "-2" is left
                // out of the exchange. With an odd count, the last entry has no partner and stays
                // as it is.
                if (i % 2 == 0)
                    continue;
                if (CGlobal.listListResult[i - 1][0] == "-2")
                    continue;

                if (CGlobal.listListResult[i][0] == "-2")
                    continue;

                // When the second entry's code starts with '1', a number of valid length at
                // position 3 is copied to the entry that lacks one. If both are valid or both
                // invalid, nothing changes.
                if (CGlobal.listListResult[i][1][0] == '1')
                {
                    if (IsXueHao(CGlobal.listListResult[i][3]))
                    {
                        if (!IsXueHao(CGlobal.listListResult[i - 1][3]))
                            CGlobal.listListResult[i - 1][3] = CGlobal.listListResult[i][3];
                    }
                    else
                    {
                        if (IsXueHao(CGlobal.listListResult[i - 1][3]))
                            CGlobal.listListResult[i][3] = CGlobal.listListResult[i - 1][3];
                    }
                }


                // The same exchange for the code at position 1, using the length test in
                // IsErWeiMa.
                if (IsErWeiMa(CGlobal.listListResult[i][1]))
                {
                    if (!IsErWeiMa(CGlobal.listListResult[i - 1][1]))
                        CGlobal.listListResult[i - 1][1] = CGlobal.listListResult[i][1];
                }
                else
                {
                    if (IsErWeiMa(CGlobal.listListResult[i - 1][1]))
                        CGlobal.listListResult[i][1] = CGlobal.listListResult[i - 1][1];
                }

            }

            this.Invoke(new MethodInvoker(() => { SetProgress(0, "删除无效页"); }));
            // Walking backwards keeps RemoveAt from shifting entries that are still to be checked.
            // A "-2" entry is dropped. A "-1" entry becomes a TEST with the result code at
            // position 6. A "1" entry becomes TEST result 3 when its code is too short, or result
            // 4 when its code starts with '1' and its number has a wrong length.
            for (int j = CGlobal.listListResult.Count - 1; j >= 0; j--)
            {
                if (CGlobal.listListResult[j][0] == "-2")
                {
                    CGlobal.listListResult.RemoveAt(j);
                    continue;
                }
                if (CGlobal.listListResult[j][0] == "-1")
                {
                    TEST test = new TEST();
                    test.imgpath = CGlobal.listListResult[j][5];
                    test.pageNumber = CGlobal.listListResult[j][4];
                    test.testResult = int.Parse(CGlobal.listListResult[j][6]);

                    CGlobal.testAry.Add(test);

                    CGlobal.listListResult.RemoveAt(j);
                    continue;
                }
                if (CGlobal.listListResult[j][0] == "1")
                {
                    if (!IsErWeiMa(CGlobal.listListResult[j][1]))
                    {
                        TEST test = new TEST();
                        test.imgpath = CGlobal.listListResult[j][5];
                        test.pageNumber = CGlobal.listListResult[j][4];
                        test.testResult = 3;

                        CGlobal.testAry.Add(test);

                        CGlobal.listListResult.RemoveAt(j);
                        continue;
                    }
                    else if ((CGlobal.listListResult[j][1][0] == '1') && !IsXueHao(CGlobal.listListResult[j][3]))
                    {
                        TEST test = new TEST();
                        test.imgpath = CGlobal.listListResult[j][5];
                        test.pageNumber = CGlobal.listListResult[j][4];
                        test.testResult = 4;

                        CGlobal.testAry.Add(test);

                        CGlobal.listListResult.RemoveAt(j);
                        continue;
                    }
                }


            }
            this.Invoke(new MethodInvoker(() => { SetProgress(0, "转成json "); }));
            
            //这里转成json
            for (int i = 0; i < CGlobal.listListResult.Count; i++)
            {
                // The percentages run from 0 up to just below 100, for example 0, 25, 50 and 75
                // for four entries. ProcessDaTiKa removes each entry's first value before parsing
                // it.
                int nProgress = (i) * 100 / CGlobal.listListResult.Count;
                this.Invoke(new MethodInvoker(() => { SetProgress(nProgress, "转成json " + nProgress + "%"); }));
                
                ProcessDaTiKa(CGlobal.listListResult[i]);
            }

        }

        /// <summary>
        /// Recognises the scanned pages one by one with RecogDigits_old and builds PUPIL records
        /// across pages. It then uploads through Thread_Upload_old on this same thread, unless
        /// CGlobal.bTestMode is set.
        /// </summary>
        void Thread_RecogUpload_old()
        {
            string[] files = Directory.GetFiles(CGlobal.TempPathScanned);
            Array.Sort(files);
            int total = files.Count();
            // One 50000-character buffer is reused for every page, and the native call writes its
            // result text into it.
            StringBuilder str = new StringBuilder(50000);
            PUPIL curPupil = null;
            bThreadStopped = false;

            this.Invoke(new MethodInvoker(() => { SetProgress(0, "文件识别中 0%"); }));
            
            for (int k = 0; k < total; k++)
            {
                Thread.Sleep(10);
                string file = files[k];

                string fileStem = Path.GetFileNameWithoutExtension(file);
                int resultFlag = 0;
                logger.Info("文件识别:" + fileStem);
                int nResult = RecogDigits_old(file, CGlobal.TempPathRects, str, ref resultFlag);
                logger.Info("识别结果:" + str);
                this.Invoke(new MethodInvoker(() => { SetProgress(100 * (k + 1) / total, "文件识别中 " + 100 * (k + 1) / total + "%"); }));
                

                // testResult is set to 1 when the call did not return 1 and wrote nothing, or when
                // the text has fewer than three '#' parts. It is set to 2 when the call returned
                // -2 with text, or when the first part is "1". Otherwise it stays 0. A return of
                // -2 with empty text therefore gives 1.
                TEST test = new TEST();
                test.imgpath = Path.GetFileName(file);
                test.testResult = 0;
                if (nResult != 1 && str.ToString().Length == 0)
                {
                    test.testResult = 1;
                }
                else if (nResult == -2)
                {
                    test.testResult = 2;
                }
                else
                {
                    string[] rects = str.ToString().Split('#');
                    if (rects.Length < 3)
                    {
                        test.testResult = 1;
                    }
                    else if (rects[0] == "1" )
                    {
                        test.testResult = 2;
                    }
                }

                // In test mode every page only becomes a TEST. Otherwise a page with a code above
                // zero also becomes a TEST, unless nResult is -1. Outside test mode a -1 page is
                // dropped entirely.
                if (CGlobal.bTestMode || (test.testResult > 0 && nResult != -1))
                {
                    CGlobal.testAry.Add(test);
                    continue;
                }

                if (!CGlobal.bTestMode && nResult != -1)
                {
                    int ret = test.testResult;

                    // Only pages with return 1 and some text reach the parser. A page with return
                    // 0, text and code 0 adds nothing.
                    if (nResult == 1 && str.ToString().Length != 0)
                    {
                        string[] tokens = str.ToString().Split('#');
                        if (tokens.Length >= 3)
                        {
                            // Part 1 equal to "0" starts a new record: the pending record is
                            // stored and this page becomes page 1 of the next. Any other value
                            // adds the page to the pending record. A follow-on page with no
                            // pending record becomes TEST result 3.
                            if (tokens[1] == "0")
                            {
                                if (curPupil != null)
                                {
                                    CGlobal.pupilAry.Add(curPupil);
                                    curPupil = null;
                                }
                                curPupil = new PUPIL();
                                curPupil.fileNameAry.Add(Path.GetFileName(file));
                                curPupil.pagenum = "1";
                            }
                            else
                            {
                                if (curPupil == null)
                                {
                                    test.testResult = 3;
                                    CGlobal.testAry.Add(test);
                                    continue;
                                }
                                curPupil.fileNameAry.Add(Path.GetFileName(file));
                            }

                            // Part 2 is the field count, and part 3 names a file that the native
                            // call wrote into the rects folder. It is renamed with the page's stem
                            // as a prefix so that names from different pages stay apart; x from
                            // page 00003 becomes 00003_x.
                            int nzhu = int.Parse(tokens[2]);
                            File.Move(CGlobal.TempPathRects + tokens[3], CGlobal.TempPathRects + fileStem + "_" + tokens[3]);

                            curPupil.fileNameTifAry.Add(fileStem + "_" + tokens[3]);
                            int skip = 0;
                            // Fields are read from part 4 on, with i as a cursor, and each field
                            // begins with its type. Types 0 and 1 carry a value, one skipped part
                            // and a length, followed by that many skipped parts.
                            int i = 4;
                            for (; skip < nzhu; skip++)
                            {
                                string zhukatype = tokens[i++];

                                if (zhukatype == "0")
                                {
                                    curPupil.barCode = tokens[i++];
                                    string[] barCodes = curPupil.barCode.Split('*');
                                    // Part 0 is always present because Split returns at least one
                                    // element. taskNo and userIdPrefix are set only when their
                                    // parts exist.
                                    curPupil.taskId = barCodes[0];
                                    if (barCodes.Length > 1)
                                        curPupil.taskNo = barCodes[1];
                                    if (barCodes.Length > 2)
                                        curPupil.userIdPrefix = barCodes[2];

                                    i++;
                                    int len = int.Parse(tokens[i++]);
                                    for (int j = 0; j < len; j++)
                                    {
                                        i++;
                                    }
                                }
                                else if (zhukatype == "1")
                                {
                                    curPupil.pupilno = tokens[i++];

                                    i++;
                                    int len = int.Parse(tokens[i++]);
                                    for (int j = 0; j < len; j++)
                                    {
                                        i++;
                                    }
                                }
                                else
                                {
                                    // Any other type becomes a PROBLEM whose fieldType is the type
                                    // minus 2, so type 3 gives 1. The field carries an item count,
                                    // two skipped parts and an image file that is renamed like the
                                    // one above. Each item then carries a length, a number, an
                                    // answer and that many extra parts.
                                    PROBLEM zhu = new PROBLEM();
                                    zhu.fieldType = int.Parse(zhukatype) - 2;


                                    int noLen = int.Parse(tokens[i++]);
                                    i++;
                                    i++;
                                    File.Move(CGlobal.TempPathRects + tokens[i], CGlobal.TempPathRects + fileStem + "_" + tokens[i]);
                                    string filename = fileStem + "_" + tokens[i];
                                    zhu.outfilename.Add(filename);
                                    i++;

                                    for (int j = 0; j < noLen; j++)
                                    {
                                        int position_len = int.Parse(tokens[i++]);
                                        int no = int.Parse(tokens[i++]);
                                        zhu.noAry.Add(no.ToString());
                                        string ans = tokens[i++];
                                        if (zhukatype == "3")
                                        {
                                            // A type 3 answer of "N" becomes "null"; other type 3
                                            // answers are kept as they are.
                                            if (ans == "N")
                                                ans = "null";
                                        }
                                        else if (zhukatype == "4")
                                        {
                                            // Type 4 adds up the indexes of the '1' marks, and a
                                            // mark in the last place counts 0.5. "0101" gives 1 +
                                            // 0.5 = 1.5. With no mark the answer is "null".
                                            float ansValue = 0;
                                            bool bFind = false;
                                            for (int l = 0; l < ans.Length; l++)
                                            {
                                                if (ans[l] == '1')
                                                {
                                                    bFind = true;
                                                    if (l < ans.Length - 1)
                                                        ansValue += l;
                                                    else
                                                        ansValue += 0.5f;
                                                }
                                            }
                                            if (bFind)
                                                ans = ansValue.ToString();
                                            else
                                                ans = "null";
                                        }
                                        else if (zhukatype == "5")
                                        {
                                            // Type 5 ignores the last character. A '1' at index l
                                            // below 7 adds l*10+10, and one at 7 or above adds
                                            // l-6. "0100000010" gives 20 + 2 = 22.
                                            int ansValue = 0;
                                            bool bFind = false;
                                            for (int l = 0; l < ans.Length - 1; l++)
                                            {
                                                if (ans[l] == '1')
                                                {
                                                    bFind = true;

                                                    if (l < 7)
                                                        ansValue += l * 10 + 10;
                                                    else
                                                        ansValue += l - 6;

                                                }
                                            }
                                            if (bFind)
                                                ans = ansValue.ToString();
                                            else
                                                ans = "null";
                                        }

                                        zhu.answer.Add(ans);

                                        // The cursor jumps over the extra parts whose count the
                                        // item's length gave.
                                        i = i + position_len;
                                    }

                                    // A type 5 field with no items does not form a PROBLEM. Its
                                    // image is added to the nearest earlier PROBLEM of fieldType 3
                                    // in the pending record, and it is not recorded if there is no
                                    // such PROBLEM.
                                    if (zhukatype == "5" && noLen == 0)
                                    {
                                        for (int l = curPupil.zhuAry.Count - 1; l >= 0; l--)
                                        {
                                            PROBLEM peizhu = curPupil.zhuAry[l];
                                            if (peizhu.fieldType == 3)
                                            {
                                                peizhu.outfilename.Add(zhu.outfilename[0]);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                        curPupil.zhuAry.Add(zhu);

                                }

                            }
                            // A stop request is checked only after a page has been parsed. Pages
                            // that end as TEST records go on to the next page without this check.
                            if (bStopThread)
                            {
                                bThreadStopped = true;
                                return;
                            }

                        }

                    }

                }

            }

            // Test mode ends here without an upload. OnTestFinished shows its dialog and closes
            // the form.
            if (CGlobal.bTestMode)
            {
                bThreadStopped = true;
                try
                {
                    this.Invoke(new MethodInvoker(() => { OnTestFinished(); }));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }

                return;
            }

            this.Invoke(new MethodInvoker(() => { SetProgress(0, "上传中 0%"); }));
            // The last pending record is stored here, because only a following first page would
            // store it otherwise.
            if (curPupil != null)
            {
                CGlobal.pupilAry.Add(curPupil);
                curPupil = null;
            }

            // The upload continues on this thread, with progress starting again at 0.
            currentProgress = 0;
            Thread_Upload_old();
        }

        /// <summary>
        /// Turns the TEST pages into error records, then uploads every PUPIL to CGlobal.url_old in
        /// the same way as Thread_Upload. A successful record's pages are moved to the completed
        /// folder and its cut images deleted. The method ends by calling OnRecogUploadFinished_old.
        /// </summary>
        void Thread_Upload_old()
        {
            if (bStopThread)
            {
                bThreadStopped = true;
                return;

            }
            PUPIL errorPupil = null;
            // Pages with TEST result 3 are gathered into one shared ERROR_BARCODE record and
            // removed from testAry. Every other TEST gets an ERROR_BARCODE record of its own and
            // stays in testAry.
            for (int i = 0; i < CGlobal.testAry.Count; i++)
            {
                TEST test = CGlobal.testAry[i];
                string file = test.imgpath;
                if (test.testResult == 3)
                {
                    if (errorPupil == null)
                    {
                        errorPupil = new PUPIL();
                        CGlobal.pupilAry.Add(errorPupil);
                    }
                    errorPupil.fileNameAry.Add(file);
                    errorPupil.errorcode = CGlobal.ERROR_BARCODE;
                    CGlobal.testAry.RemoveAt(i);
                    i--;

                }
                else
                {
                    PUPIL pagePupil = new PUPIL();
                    pagePupil.fileNameAry.Add(file);
                    pagePupil.errorcode = CGlobal.ERROR_BARCODE;
                    CGlobal.pupilAry.Add(pagePupil);
                }
            }

            int total = CGlobal.pupilAry.Count;

            // As in Thread_Upload, bAllFailed ends true only for an empty list, and lastsuccess
            // marks the last ERROR_SUCCESS record, the only one sent with isEnd true.
            CGlobal.bAllFailed = true;
            int lastsuccess = -1;
            for (int i = 0; i < total; i++)
            {
                if (CGlobal.pupilAry[i].errorcode == CGlobal.ERROR_SUCCESS)
                    lastsuccess = i;

                CGlobal.bAllFailed = false;
            }

            int failcount = 0;
            buploadfailed = false;
            for (int i = 0; i < total; i++)
            {
                Thread.Sleep(10);
                logger.Info("上传答题卡，学号:" + CGlobal.pupilAry[i].pupilno);
                if (UploadPupil_old(CGlobal.pupilAry[i], i == lastsuccess))
                {
                    logger.Info("上传成功\r\n\r\n");
                    failcount = 0;
                    // Progress moves by a share of what is left. At 0 percent with 4 records it
                    // goes to 25, then to 25 + 75/3 = 50 for the next.
                    currentProgress = currentProgress + (100 - currentProgress) / (total - i);
                    PUPIL pupil = CGlobal.pupilAry[i];

                    foreach (string filename in pupil.fileNameAry)
                    {
                        string name = Path.GetFileName(filename);
                        // Scanned pages are moved, not copied, into CGlobal.TempPathCompleted.
                        // File.Move throws if the target already exists.
                        File.Move(CGlobal.TempPathScanned + filename, CGlobal.TempPathCompleted + name);
                    }
                    // Cut images are deleted quietly, and a missing or locked file is skipped.
                    foreach (string filenameTif in pupil.fileNameTifAry)
                    {
                        if (File.Exists(CGlobal.TempPathRects + filenameTif))
                        {
                            try
                            {
                                File.Delete(CGlobal.TempPathRects + filenameTif);
                            }
                            catch (Exception)
                            { }
                        }
                    }

                    for (int j = 0; j < pupil.zhuAry.Count; j++)
                    {
                        foreach (string outfilename in pupil.zhuAry[j].outfilename)
                        {
                            if (File.Exists(CGlobal.TempPathRects + outfilename))
                            {
                                try
                                {
                                    File.Delete(CGlobal.TempPathRects + outfilename);
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }

                    if (CGlobal.pupilAry[i].errorcode == CGlobal.ERROR_SUCCESS)
                        lastsuccess--;
                    CGlobal.pupilAry.RemoveAt(i);

                    this.Invoke(new MethodInvoker(() => { SetProgress(currentProgress, "上传中 " + currentProgress + "%"); }));
                    i--;
                    total--;
                }
                else
                {
                    // Same retry rule as Thread_Upload: a missing response retries this record,
                    // and three misses without a success in between end the loop with
                    // buploadfailed set.
                    if (CGlobal.pupilAry[i].nResponse == 300)
                    {
                        failcount++;
                        if (failcount >= 3)
                        {
                            logger.Info("上传失败，重试还是失败");

                            buploadfailed = true;
                            failcount = 0;
                            
                            break;
                        }
                        else
                        {
                            logger.Info("上传失败，重试");
                        }
                        i--;
                    }
                    else
                    {
                        // A record refused for another reason still moves the bar. It is kept only
                        // if its errorcode is ERROR_SUCCESS, so the finish handler sees that it
                        // remains.
                        currentProgress = currentProgress + (100 - currentProgress) / (total - i);
                        this.Invoke(new MethodInvoker(() => { SetProgress(currentProgress, "上传中 " + currentProgress + "%"); }));
                    
                        if (CGlobal.pupilAry[i].errorcode != CGlobal.ERROR_SUCCESS)
                        {
                            CGlobal.pupilAry.RemoveAt(i);

                            i--;
                            total--;
                        }
                    }
                }
                // A stop request ends the thread after the current record without the finish call,
                // and the close timer then closes the form.
                if (bStopThread)
                {
                    bThreadStopped = true;
                    return;
                }
                
            }

            bThreadStopped = true;
            try
            {
                this.Invoke(new MethodInvoker(() => { OnRecogUploadFinished_old(); }));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Same request and reply handling as UploadPupil, but sent to CGlobal.url_old. Page files
        /// come from the scanned folder, and every outfilename is attached, "-1" included.
        /// </summary>
        bool UploadPupil_old(PUPIL pupil, bool bEnd)
        {
            PUPILJSON pupiljson = new PUPILJSON();
            pupiljson.fromPupil(pupil);
            if (bEnd)
                pupiljson.isEnd = "true";
            else
                pupiljson.isEnd = "false";

            string postString = JsonConvert.SerializeObject(pupiljson);
            logger.Info("json:" + postString);

            HttpForm hf = new HttpForm(CGlobal.url_old);
            logger.Info("url:" + CGlobal.url_old);

            
            for (int i = 0; i < pupiljson.fileNames.Count; i++)
            {
                hf = hf.AttachFile(pupiljson.fileNames[i], CGlobal.TempPathScanned + pupiljson.fileNames[i]);
            }
            for (int i = 0; i < pupiljson.zhuAry.Count; i++)
            {
                foreach (string filename in pupiljson.zhuAry[i].outfilename)
                {
                    hf = hf.AttachFile(filename, CGlobal.TempPathRects + filename);
                }
            }

            hf = hf.SetValue("jsonStr", postString);

            HttpWebResponse response = hf.Submit();
            if (response == null)
            {
                logger.Info("response为空");
                pupil.nResponse = 300;
                return false;
            }

            
            Stream stream = response.GetResponseStream();
            StreamReader sr = new StreamReader(stream);

            string responseString = sr.ReadToEnd();
            response.Close();
            responseString = responseString.Replace("\"", "");

            string[] strResponse = responseString.Split('@');

            logger.Info("responseString:" + responseString);
            if (strResponse[0] == "OK")
                pupil.nResponse = 0;
            else if (strResponse[0] == "NO1")
                pupil.nResponse = 1;
            else if (strResponse[0] == "NO2")
                pupil.nResponse = 2;
            else if (strResponse[0] == "NO3")
                pupil.nResponse = 3;
            else if (strResponse[0] == "NO4")
                pupil.nResponse = 4;
            else if (strResponse[0] == "NO5")
                pupil.nResponse = 5;
            else if (strResponse[0] == "NO6")
                pupil.nResponse = 6;
            else if (strResponse[0] == "NO7")
                pupil.nResponse = 7;
            else
                pupil.nResponse = 400;

            // As in UploadPupil, returnInfo is replaced only when the reply has parts after '@'.
            if (strResponse.Length >= 2)
            {

                CGlobal.returnInfo = new string[strResponse.Length - 1];
                for (int j = 0; j < strResponse.Length - 1; j++)
                {
                    CGlobal.returnInfo[j] = strResponse[j + 1];
                }

            }
            return (pupil.nResponse == 0);

        }

    }
}
