/*
 * Recognises one or two scanned answer-sheet images with a native library, merges and parses the
 * results into pupil records, uploads each record over HTTP, and prints a status line to the
 * console. Main unpacks a single '|'-separated argument, opens a log file under Log, loads four
 * settings lines into CGlobal, and then starts a worker thread. The worker calls RecogDigits per
 * image (retrying once on -1) and stores each result code with its '#'-split tokens in
 * CGlobal.listListResult. MergeListListResult then reconciles page pairs, turns rejected pages
 * into TEST entries and parses the rest into PUPIL objects. Thread_Upload posts each pupil and
 * reports what remains. Stages share state only through static fields and CGlobal, and g_fileLog
 * is written by every stage until Thread_Upload closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using ExamManager;

namespace ExamManagerSonProcess
{
    static class Program
    {

        /// <summary>
        /// Holds all split argument parts at first; once Main strips the two leading fields it
        /// holds only the image paths, which Thread_RecogUpload iterates in order.
        /// </summary>
        static string[] inputParam;
        /// <summary>
        /// Relative path that Main extends with each image name plus "_" and then a timestamp. For
        /// images a.jpg and b.jpg it becomes "Log\\a_b_" followed by the timestamp digits and
        /// ".txt".
        /// </summary>
        static string logFilePath = "Log\\";
        /// <summary>
        /// Single log stream shared by Main, the worker thread and UploadPupil. It is closed only
        /// on a settings failure in Main or at the end of Thread_Upload.
        /// </summary>
        static FileStream g_fileLog;
        /// <summary>
        /// True only when the second argument part parses to 1. UploadPupil combines it with its
        /// per-pupil flag to decide isEnd.
        /// </summary>
        static bool g_bIsEnd = false;

        /// <summary>
        /// Native recogniser: takes the image path and CGlobal.TempPathRects and writes its text
        /// result into the StringBuilder, whose capacity the caller sets to 50000. The int it
        /// returns is the code Thread_RecogUpload branches on and stores as the first entry of each
        /// result list.
        /// </summary>
        [DllImport("TestDll.dll", CallingConvention = CallingConvention.StdCall)]
        static extern int RecogDigits([MarshalAs(UnmanagedType.LPWStr)] string szFileName,
                                            [MarshalAs(UnmanagedType.LPWStr)] string savePath,
                                            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder result,
                                            ref Int32 len);

        /// <summary>
        /// Log line prefix. Fields are not zero-padded (9:05:03 prints as "9:5:3"), and the
        /// trailing spaces separate the stamp from the message.
        /// </summary>
        static string GetCurrentTime()
        {
            DateTime ctTime = System.DateTime.Now;

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}-{1}-{2} {3}:{4}:{5}      ", ctTime.Year, ctTime.Month, ctTime.Day,
                ctTime.Hour, ctTime.Minute, ctTime.Second);

            return sb.ToString();
        }
        

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

            // Every input is packed into one argument, so any other argument count is rejected
            // before a log file exists. The only trace is the console line.
            if(args.Length != 1)
            {
                Console.WriteLine("1 输入参数个数错误。");
                return;
            }

            String para = args[0];
            // For example, "C:\\tmp\\|1|a.jpg|b.jpg" splits into four parts: temp path, end flag
            // and two images.
            inputParam = para.Split('|');

            // Three or four parts means one or two images after the two leading fields. Any other
            // count ends the process with a console message only.
            if (inputParam.Length != 3 && inputParam.Length != 4)
            {
                Console.WriteLine("1|参数个数应该为3或4");
                return;
            }

            List<string> inputParamAry = inputParam.ToList();
            // The first part is stored and then removed, so index 0 then refers to the end flag.
            CGlobal.TempPathRects = inputParamAry[0];
            inputParamAry.RemoveAt(0);

            // Any number other than 1 leaves the flag false. A non-numeric value makes int.Parse
            // throw here, before any logging.
            g_bIsEnd = (int.Parse(inputParamAry[0]) == 1);
            inputParamAry.RemoveAt(0);

            // From here on inputParam holds only image paths.
            inputParam = inputParamAry.ToArray();

            // Every image is checked before the log is created. The first missing one ends the
            // process with a console message, and no log file is written.
            for (int i = 0; i < inputParam.Length; i++)
            {
                if (File.Exists(inputParam[i]) == false)
                {
                    Console.WriteLine("1|图片" + inputParam[i] + "不存在");
                    return;
                }
                else
                {
                    // Each existing image contributes its extension-less name to the log file
                    // name.
                    logFilePath += Path.GetFileNameWithoutExtension(inputParam[i]) + "_";
                }
            }


            DateTime ctTime = System.DateTime.Now;
            // The date and time parts are concatenated without separators or padding, so different
            // times can produce the same digits. File.Create below then overwrites the earlier
            // file.
            logFilePath += (ctTime.Year.ToString() + ctTime.Month.ToString() + ctTime.Day.ToString() + ctTime.Hour.ToString() + ctTime.Minute.ToString() + ctTime.Second.ToString() + ".txt");
            // Must run before File.Create because the log path is relative and under Log. The call
            // does nothing if the folder already exists.
            Directory.CreateDirectory("Log");
            g_fileLog = File.Create(logFilePath);
            // The first log entry records the raw argument exactly as received.
            String str = GetCurrentTime() + "输入参数为：\r\n" + args[0] + "\r\n\r\n";
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(str);
            g_fileLog.Write(buffer, 0, buffer.Length);


            try
            {
                // setting.ini is read from the working directory. A missing or unreadable file
                // throws and is handled by the catch below.
                string[] strIni = File.ReadAllLines("setting.ini");
                if (strIni != null)
                {
                    // At least four lines are required. Extra lines are ignored, and a short file
                    // is logged in full before the process stops without starting the worker.
                    if (strIni.Length < 4)
                    {
                        String strResponse = GetCurrentTime() + "配置文件出错：\r\n" + string.Join("\r\n", strIni) + "\r\n\r\n";
                        byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                        g_fileLog.Write(buffer2, 0, buffer2.Length);
                        g_fileLog.Close();
                        return;
                    }
                    // The first four lines map to these CGlobal fields strictly by position.
                    // UploadPupil later posts to CGlobal.url.
                    CGlobal.url = strIni[0];
                    CGlobal.url_old = strIni[1];
                    CGlobal.strVersionUrl = strIni[2];
                    CGlobal.strVersion = strIni[3];
                }
            }
            catch (Exception e)
            {
                // Any exception while reading the settings is logged with its full text, and the
                // log is closed. Main then returns without starting the worker, so nothing is
                // printed to the console.
                String strResponse = GetCurrentTime() + "配置文件出错：\r\n" + e.ToString() + "\r\n\r\n";
                byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                g_fileLog.Write(buffer2, 0, buffer2.Length);
                g_fileLog.Close();
                return;
            }

            // Main returns right after this. The new thread is a foreground thread by default, so
            // the process stays alive until recognition and upload finish.
            Thread opThread = new Thread(Thread_RecogUpload);
            opThread.Start();
        }



        /// <summary>
        /// Builds one PUPIL from a token list laid out as [0] barcode, [1] barcode rect, [2]
        /// pupilno, [3] pagenum, [4] file name, then field records. Each field record must split on
        /// '|' into exactly 8 parts, or it is skipped. Adjacent records with the same part 7 are
        /// grouped into one PROBLEM, and the pupil is appended to CGlobal.pupilAry even if it has
        /// no records.
        /// </summary>
        static void ProcessDaTiKaMode1AndMode2(List<string> tokens)
        {
            PUPIL pupil = new PUPIL();
            List<PROBLEM> zhuAry = new List<PROBLEM>();


            for (int i = 0; i < tokens.Count(); i++)
            {
                if (i == 0)
                {
                    // The first '*' part selects how many more parts are read. "1*T*N*P*2" sets
                    // taskId T, taskNo N, userIdPrefix P and subjectNo 2, while a leading "2"
                    // reads only subjectNo from part 4, and any other lead sets nothing beyond
                    // barCode.
                    string barcode = tokens[i];
                    string[] barcodeInfo = barcode.Split('*');
                    pupil.barCode = barcode;
                    if (barcodeInfo.Length > 0)
                    {
                        if (barcodeInfo[0] == "1")
                        {
                            if (barcodeInfo.Length > 1)
                                pupil.taskId = barcodeInfo[1];
                            if (barcodeInfo.Length > 2)
                                pupil.taskNo = barcodeInfo[2];
                            if (barcodeInfo.Length > 3)
                                pupil.userIdPrefix = barcodeInfo[3];
                            if (barcodeInfo.Length > 4)
                                pupil.subjectNo = barcodeInfo[4];
                        }
                        else if (barcodeInfo[0] == "2")
                        {
                            if(barcodeInfo.Length > 4)
                                pupil.subjectNo = barcodeInfo[4];
                        }
                    }

                }
                else if (i == 1)
                {
                    pupil.barCodeRect = tokens[i];
                }
                else if (i == 2)
                {
                    pupil.pupilno = tokens[i];
                }
                else if (i == 3)
                {
                    pupil.pagenum = tokens[i];
                }
                else if (i == 4)
                {
                    pupil.fileNameAry.Add(tokens[i]);
                }
                else
                {
                    string str_Recog_single = tokens[i];
                    // Record parts: [0] type code, [2] number, [3] position, [4] answer, [5] rect,
                    // [6] output file name, [7] grouping number. Parts 2 to 6 are appended as
                    // parallel entries of the current PROBLEM.
                    string[] strResults = str_Recog_single.Split('|');

                    if (strResults.Length == 8)
                    {
                        int nTopContoursNumber = int.Parse(strResults[7]);

                        // Outside subject "2", grouping depends only on part 7 matching the latest
                        // PROBLEM. Records with numbers 5, 5, 6 give two problems of two and one
                        // entries. A repeat such as 5, 6, 5 starts a third problem, because only
                        // the latest problem is compared.
                        if (pupil.subjectNo != "2")
                        {
                            if (zhuAry.Count > 0 && nTopContoursNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                            {
                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                            }
                            else
                            {
                                PROBLEM pblm = new PROBLEM();
                                zhuAry.Add(pblm);

                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                                zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = nTopContoursNumber;

                                // Type codes map as "2"/"3" to 0, "4" to 1, "5" to 2 and "6" to 3.
                                // Any other code leaves fieldType at the PROBLEM default, and only
                                // the record that opens a problem sets it.
                                if (strResults[0] == "2" || strResults[0] == "3")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 0;
                                }
                                if (strResults[0] == "4")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 1;
                                }
                                if (strResults[0] == "5")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 2;
                                }
                                if (strResults[0] == "6")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 3;
                                }
                            }
                        }
                        else
                        {
                            // For subject "2", records of type "2", "3" or "4" always open a new
                            // PROBLEM. Two type-"4" records that both carry 7 in part 7 therefore
                            // give two problems, while other types still merge on a matching
                            // number.
                            if (strResults[0] != "2" && strResults[0] != "3" && strResults[0] != "4" && zhuAry.Count > 0 &&
                            nTopContoursNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                            {
                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                            }
                            else
                            {
                                PROBLEM pblm = new PROBLEM();
                                zhuAry.Add(pblm);

                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                                zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = nTopContoursNumber;

                                if (strResults[0] == "2" || strResults[0] == "3")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 0;
                                }
                                if (strResults[0] == "4")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 1;
                                }
                                if (strResults[0] == "5")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 2;
                                }
                                if (strResults[0] == "6")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 3;
                                }
                            }
                        }


                    }




                }
            }

            // The grouped problems are attached only after all tokens are read, and each call adds
            // exactly one pupil.
            pupil.zhuAry.AddRange(zhuAry);
            CGlobal.pupilAry.Add(pupil);
        }

        static void ProcessDaTiKa(List<string> listResult)
        {
            // Drops the result code that Thread_RecogUpload put first, so index 0 becomes the
            // barcode. This changes the list held in CGlobal.listListResult itself.
            listResult.RemoveAt(0);
            if (listResult.Count < 1)
                return;
            string barcode = listResult[0];
            string[] barcodeInfo = barcode.Split('*');
            // A barcode with exactly four '*' parts always takes the mode 1/2 layout, whatever its
            // first character. Only other barcodes starting with '3' reach ProcessDaTiKaMode3, and
            // every remaining case falls back to mode 1/2.
            if (barcodeInfo.Length == 4)
            {
                ProcessDaTiKaMode1AndMode2(listResult);
            }
            else
            {
                if (listResult[0][0] == '1' || listResult[0][0] == '2')
                {
                    ProcessDaTiKaMode1AndMode2(listResult);
                }
                else if (listResult[0][0] == '3')
                {
                    ProcessDaTiKaMode3(listResult);
                }
                else
                {
                    ProcessDaTiKaMode1AndMode2(listResult);
                }
            }
        }



        /// <summary>
        /// Builds one PUPIL from a mode 3 page laid out as [0] group barcode, [1] group rect, [2]
        /// pupilno, [3] pagenum, [4] file name, [5] pupil barcode, [6] pupil barcode rect, then
        /// field records. A "-1" at 0, 1, 5 or 6 leaves that field unset. Field records are grouped
        /// and typed exactly as in ProcessDaTiKaMode1AndMode2.
        /// </summary>
        static void ProcessDaTiKaMode3Son(List<string> listString)
        {
            PUPIL pupil = new PUPIL();
            string[] tokens = listString.ToArray();
            List<PROBLEM> zhuAry = new List<PROBLEM>();

            for (int i = 0; i < tokens.Count(); i++)
            {
                if (i == 0)
                {
                    if (tokens[i] != "-1")
                    {
                        pupil.groupBarCode = tokens[i];
                        string barcode = tokens[i];
                        string[] barcodeInfo = barcode.Split('*');
                        if (barcodeInfo.Length > 0)
                        {
                            // In this layout subjectNo comes only from part 4 of the group
                            // barcode. It is set when that barcode has at least five '*' parts,
                            // and it decides which grouping rule applies below.
                            if (barcodeInfo.Length > 4)
                                pupil.subjectNo = barcodeInfo[4];
                        }
                    }
                }
                else if (i == 1)
                {
                    if (tokens[i] != "-1")
                    {
                        pupil.groupBarCodeRect = tokens[i];
                    }
                }
                else if (i == 2)
                {
                    pupil.pupilno = tokens[i];
                }
                else if (i == 3)
                {
                    pupil.pagenum = tokens[i];
                }
                else if (i == 4)
                {
                    pupil.fileNameAry.Add(tokens[i]);
                }
                else if (i == 5)
                {
                    // The per-pupil barcode sits at index 5, which ProcessDaTiKaMode3 fills with
                    // "-1" when the page had none, so barCode keeps its default in that case.
                    string strBarCode = tokens[i];
                    if (strBarCode != "-1")
                    {
                        pupil.barCode = strBarCode;
                    }
                }
                else if (i == 6)
                {
                    if (tokens[i] != "-1")
                    {
                        pupil.barCodeRect = tokens[i];
                    }
                }
                else
                {
                    string str_Recog_single = tokens[i];
                    string[] strResults = str_Recog_single.Split('|');

                    if (strResults.Length == 8)
                    {
                        // part 7 must be an integer, or int.Parse throws from inside the record
                        // loop.
                        int nTopContoursNumber = int.Parse(strResults[7]);

                        if (pupil.subjectNo != "2")
                        {
                            if (zhuAry.Count > 0 && nTopContoursNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                            {
                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                            }
                            else
                            {
                                PROBLEM pblm = new PROBLEM();
                                zhuAry.Add(pblm);

                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                                zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = nTopContoursNumber;

                                if (strResults[0] == "2" || strResults[0] == "3")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 0;
                                }
                                if (strResults[0] == "4")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 1;
                                }
                                if (strResults[0] == "5")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 2;
                                }
                                if (strResults[0] == "6")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 3;
                                }
                            }
                        }
                        else
                        {
                            if (strResults[0] != "2" && strResults[0] != "3" && strResults[0] != "4" && zhuAry.Count > 0 &&
                            nTopContoursNumber == zhuAry[zhuAry.Count - 1].m_nTopContoursNumber)
                            {
                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                            }
                            else
                            {
                                PROBLEM pblm = new PROBLEM();
                                zhuAry.Add(pblm);

                                zhuAry[zhuAry.Count - 1].noAry.Add(strResults[2]);
                                zhuAry[zhuAry.Count - 1].position.Add(strResults[3]);
                                zhuAry[zhuAry.Count - 1].answer.Add(strResults[4]);
                                zhuAry[zhuAry.Count - 1].rect.Add(strResults[5]);
                                zhuAry[zhuAry.Count - 1].outfilename.Add(strResults[6]);
                                zhuAry[zhuAry.Count - 1].m_nTopContoursNumber = nTopContoursNumber;

                                if (strResults[0] == "2" || strResults[0] == "3")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 0;
                                }
                                if (strResults[0] == "4")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 1;
                                }
                                if (strResults[0] == "5")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 2;
                                }
                                if (strResults[0] == "6")
                                {
                                    zhuAry[zhuAry.Count - 1].fieldType = 3;
                                }
                            }
                        }


                    }




                }
            }

            pupil.zhuAry.AddRange(zhuAry);
            CGlobal.pupilAry.Add(pupil);
        }



        /// <summary>
        /// Splits one recognised sheet into several pupil pages that share header tokens 0 to 4. A
        /// list with fewer than 6 tokens is passed on whole.
        /// </summary>
        static void ProcessDaTiKaMode3(List<string> tokens)
        {
            if (tokens.Count < 6)
            {
                ProcessDaTiKaMode3Son(tokens);
                return;
            }
            string barcode = tokens[5];
            string[] barcodeInfo = barcode.Split('*');

            // If token 5 has fewer than three '*' parts it is not treated as a pupil barcode. Two
            // "-1" placeholders are inserted so that indices 5 and 6 line up with the barcode and
            // rect slots that ProcessDaTiKaMode3Son reads.
            if (barcodeInfo.Length < 3)
            {
                tokens.Insert(5, "-1");
                tokens.Insert(5, "-1");
            }

            List<int> splitList = new List<int>();

            for (int i = 0; i < tokens.Count(); i++)
            {
                if (i > 4)
                {
                    string str_Recog_single = tokens[i];
                    string[] strResults = str_Recog_single.Split('|');
                    // A token that does not split into 8 parts is recorded as a page boundary only
                    // if it lies more than one index past the last recorded boundary. A barcode
                    // and its rect therefore count as one boundary. Example: non-record tokens at
                    // 5, 6, 9 and 10 give splitList [5, 9].
                    if (strResults.Length != 8)
                    {
                        if (splitList.Count == 0)
                        {
                            splitList.Add(i);
                        }
                        else
                        {
                            if (i - splitList[splitList.Count - 1] > 1)
                            {
                                splitList.Add(i);
                            }
                        }
                    }
                }
            }

            // Pages run from one boundary up to the next, so this loop emits every page except the
            // last. With splitList [5, 9] it builds header plus tokens 5 to 8.
            for (int i = 0; i < splitList.Count; i++)
            {
                if (i > 0)
                {
                    List<string> pupilPage = new List<string>();
                    pupilPage.Add(tokens[0]);
                    pupilPage.Add(tokens[1]);
                    pupilPage.Add(tokens[2]);
                    pupilPage.Add(tokens[3]);
                    pupilPage.Add(tokens[4]);

                    for (int j = splitList[i - 1]; j < splitList[i]; j++)
                    {
                        pupilPage.Add(tokens[j]);
                    }

                    ProcessDaTiKaMode3Son(pupilPage);
                }
            }

            // The final page runs from the last boundary to the end of the list. With splitList
            // [5, 9] and 12 tokens it is the header plus tokens 9 to 11.
            List<string> lastPupilPage = new List<string>();
            lastPupilPage.Add(tokens[0]);
            lastPupilPage.Add(tokens[1]);
            lastPupilPage.Add(tokens[2]);
            lastPupilPage.Add(tokens[3]);
            lastPupilPage.Add(tokens[4]);

            // Index 5 is never a field after the insert above, so splitList has at least one
            // entry here.
            int lastPosi = splitList[splitList.Count - 1];
            for (int j = lastPosi; j < tokens.Count; j++)
            {
                lastPupilPage.Add(tokens[j]);
            }

            ProcessDaTiKaMode3Son(lastPupilPage);
        }

        static void Thread_RecogUpload()
        {

            // All three shared lists are cleared first, so results from any earlier run cannot mix
            // into this one.
            CGlobal.testAry.Clear();
            CGlobal.pupilAry.Clear();
            CGlobal.listListResult.Clear();


            int nFileNum = inputParam.Count();
            //引擎识别获得到数据
            for (int i = 0; i < nFileNum; i++)
            {
                // Short pause between images. Every image is processed on this one thread, in
                // argument order.
                Thread.Sleep(10);
                string szFileName = inputParam[i];

                int result;
                int len = 0;
                // This is the output buffer for RecogDigits, and its 50000 capacity bounds the
                // text the native call can write.
                StringBuilder stBuff = new StringBuilder(50000);

                string strBeginRecog = GetCurrentTime() + "开始识别：" + szFileName + "\r\n";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(strBeginRecog);
                g_fileLog.Write(buffer, 0, buffer.Length);

                result = RecogDigits(szFileName, CGlobal.TempPathRects, stBuff, ref len);

                // A -1 result gets exactly one retry with the same arguments and buffer. Whatever
                // the second call returns is used.
                if (result == -1)
                {
                    result = RecogDigits(szFileName, CGlobal.TempPathRects, stBuff, ref len);
                }

                string strRecogResult = GetCurrentTime() + "识别结束，返回值为：" + result.ToString() + "\r\n";
                byte[] buffer1 = System.Text.Encoding.UTF8.GetBytes(strRecogResult);
                g_fileLog.Write(buffer1, 0, buffer1.Length);

                // Layout is [0] result code as text, then the '#'-split buffer. A result of 1 with
                // buffer "A#B#C" gives ["1","A","B","C"], and an empty buffer yields a single
                // empty token.
                List<string> listResult = new List<string>();
                listResult.Add(result.ToString());
                String[] tokens = stBuff.ToString().Split('#');
                listResult.AddRange(tokens);

                // Lists are added in image order, so indices here match argument positions.
                // MergeListListResult relies on this to pair image 0 with image 1.
                CGlobal.listListResult.Add(listResult);

                // Only codes -2, -1 and 1 get a detail entry in the log. Any other code is still
                // stored and goes through the merge.
                if (result == -2)
                {
                    string strResponse = GetCurrentTime() + "空白页" + "\r\n\r\n";
                    byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                    g_fileLog.Write(buffer2, 0, buffer2.Length);
                }
                else if (result == -1)
                {
                    string strResponse = GetCurrentTime() + "识别失败：\r\n" + stBuff + "\r\n\r\n";
                    byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                    g_fileLog.Write(buffer2, 0, buffer2.Length);
                }
                else if (result == 1)
                {
                    string strResponse = GetCurrentTime() + "识别成功：\r\n" + stBuff + "\r\n\r\n";
                    byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                    g_fileLog.Write(buffer2, 0, buffer2.Length);
                }

            }

            // Merging and parsing run only after all images are recognised, and the upload follows
            // on this same thread.
            MergeListListResult();

            //结果解析
            Thread_Upload();

        }

        static void Thread_Upload()
        {
            int nPupilNum = CGlobal.pupilAry.Count;
            // The loop below sets this false on its first pass, so it stays true only when there
            // are no pupils.
            CGlobal.bAllFailed = true;

            int pos = -1;
            // pos ends as the index of the last pupil whose errorcode equals
            // CGlobal.ERROR_SUCCESS, or -1 if none does. Only that pupil is uploaded with bEnd
            // true.
            for (int i = 0; i < nPupilNum; i++)
            {
                if (CGlobal.pupilAry[i].errorcode == CGlobal.ERROR_SUCCESS)
                {
                    pos = i;
                }
                CGlobal.bAllFailed = false;
            }
            

            //上传学生试卷
            for (int i = 0; i < nPupilNum; i++)
            {
                Thread.Sleep(10);
                if (UploadPupil(CGlobal.pupilAry[i], (i == pos)))
                {
                    // Removing a pupil at or before pos moves pos's pupil down one slot.
                    if (i <= pos)
                        pos--;

                    CGlobal.pupilAry.RemoveAt(i);
                    i--;
                    nPupilNum--;
                }
            }
            

            String strRes = null;
            
            
            // Each page turned into a TEST by MergeListListResult is reported as
            // "2|page|result|imgpath", and entries are joined with '#'.
            foreach (TEST test in CGlobal.testAry)
            {
                string str = "2|" + test.pageNumber + "|" + test.testResult.ToString() + "|" + test.imgpath;
                if (strRes == null)
                    strRes = str;
                else
                    strRes = strRes + "#" + str;
            }
            

            //上传学生试卷
            foreach (PUPIL pupil in CGlobal.pupilAry)
            {
                if (pupil.nResponse != 0)
                {
                    string str = "3|" + pupil.pupilno + "|" + pupil.pagenum + "|" + pupil.nResponse + "|" + pupil.fileNameAry[0];
                    if (strRes == null)
                        strRes = str;
                    else
                        strRes = strRes + "#" + str;
                }
            }

            // The console gets "0" when there is nothing to report. Otherwise it gets the joined
            // string, for example "2|p1|3|img1#3|s7|2|2|f.jpg" for one rejected page and one
            // refused pupil.
            if (strRes == null)
            {
                Console.WriteLine("0");
                String strResponse = GetCurrentTime() + "返回:" + "\r\n" + "0" + "\r\n\r\n";
                byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                g_fileLog.Write(buffer2, 0, buffer2.Length);
            }
            else
            {
                Console.WriteLine(strRes);
                String strResponse = GetCurrentTime() + "返回:" + "\r\n" + strRes + "\r\n\r\n";
                byte[] buffer2 = System.Text.Encoding.UTF8.GetBytes(strResponse);
                g_fileLog.Write(buffer2, 0, buffer2.Length);
            }
            // Closing the log here ends the run, and nothing writes to g_fileLog after this point.
            g_fileLog.Close();
        }

        static void OnRecogUploadFinished()
        {



        }

        /// <summary>
        /// Posts one pupil as a multipart form and maps the reply to pupil.nResponse. The result is
        /// true only for an "OK" reply, which is what tells Thread_Upload to drop the pupil from
        /// its list.
        /// </summary>
        static bool UploadPupil(PUPIL pupil, bool bEnd)
        {
            PUPILJSON pupiljson = new PUPILJSON();

            pupiljson.fromPupil(pupil);

            // isEnd is the string "true" only when this is the chosen last successful pupil and
            // the end flag from the command line was 1.
            if(bEnd && g_bIsEnd)
            {
                pupiljson.isEnd = "true";
            }
            else
            {
                pupiljson.isEnd = "false";

            }

            String jsonStr = JsonConvert.SerializeObject(pupiljson);
            string strJsonInfo = GetCurrentTime() + "上传的json为：" + "\r\n" + jsonStr + "\r\n\r\n";
            byte[] bufferJson = System.Text.Encoding.UTF8.GetBytes(strJsonInfo);
            g_fileLog.Write(bufferJson, 0, bufferJson.Length);


            HttpForm httpForm = new HttpForm(CGlobal.url);
            // Each file is attached from CGlobal.TempPathRects plus its name by plain
            // concatenation, so that path must end with a separator. AttachFile and SetValue
            // return the form, which is reassigned each time.
            for (int i = 0; i < pupiljson.fileNames.Count; i++)
            {
                httpForm = httpForm.AttachFile(pupiljson.fileNames[i], CGlobal.TempPathRects + pupiljson.fileNames[i]);
            }
            httpForm = httpForm.SetValue("jsonStr", jsonStr);


            string strBeginUploadInfo = GetCurrentTime() + "开始上传：" + pupil.fileNameAry[0] + "\r\n";
            byte[] bufferBeginUpload = System.Text.Encoding.UTF8.GetBytes(strBeginUploadInfo);
            g_fileLog.Write(bufferBeginUpload, 0, bufferBeginUpload.Length);

            HttpWebResponse response = httpForm.Submit();

            string strEndUploadInfo = GetCurrentTime() + "上传结束：" + pupil.fileNameAry[0] + "\r\n";
            byte[] bufferEndUpload = System.Text.Encoding.UTF8.GetBytes(strEndUploadInfo);
            g_fileLog.Write(bufferEndUpload, 0, bufferEndUpload.Length);


            // No response counts as failure with code 300. The pupil stays in the list and is
            // reported on the console.
            if (response == null)
            {
                String strNoResponse = GetCurrentTime() + "responseString为空：" + "\r\n" + "\r\n" + "\r\n";
                byte[] bufferNoResponse = System.Text.Encoding.UTF8.GetBytes(strNoResponse);
                g_fileLog.Write(bufferNoResponse, 0, bufferNoResponse.Length);

                pupil.nResponse = 300;
                return false;
            }


            System.IO.Stream stream = response.GetResponseStream();
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string responseString = streamReader.ReadToEnd();
            response.Close();
            
            // Quotes are removed so that a JSON string body such as "\"OK@x\"" becomes OK@x before
            // it is split.
            responseString = responseString.Replace("\"", "");

            String[] results = responseString.Split('@');


            String strResponseInfo = GetCurrentTime() + "responseString：" + "\r\n" + responseString + "\r\n\r\n";
            byte[] bufferResponse = System.Text.Encoding.UTF8.GetBytes(strResponseInfo);
            g_fileLog.Write(bufferResponse, 0, bufferResponse.Length);


            // The first '@' part maps "OK" to 0 and "NO1" through "NO7" to 1 through 7. Anything
            // else becomes 400.
            if (results[0] == "OK")
            {
                pupil.nResponse = 0;
            }
            else if (results[0] == "NO1")
            {
                pupil.nResponse = 1;
            }
            else if (results[0] == "NO2")
            {
                pupil.nResponse = 2;
            }
            else if (results[0] == "NO3")
            {
                pupil.nResponse = 3;
            }
            else if (results[0] == "NO4")
            {
                pupil.nResponse = 4;
            }
            else if (results[0] == "NO5")
            {
                pupil.nResponse = 5;
            }
            else if (results[0] == "NO6")
            {
                pupil.nResponse = 6;
            }
            else if (results[0] == "NO7")
            {
                pupil.nResponse = 7;
            }
            else
            {
                pupil.nResponse = 400;
            }


            // CGlobal.returnInfo is replaced only when the reply has at least one '@'. "NO2@a@b"
            // sets nResponse 2 and returnInfo ["a","b"], while a bare "OK" keeps the previous
            // pupil's returnInfo.
            if (results.Length >= 2)
            {
                CGlobal.returnInfo = new string[results.Length - 1];
                for (int j = 0; j < results.Length - 1; j++)
                {
                    CGlobal.returnInfo[j] = results[j + 1];
                }
            }



            if (pupil.nResponse == 0)
            {
                return true;
            }
            return false;
        }


        //是否正确的有效的二维码识别结果
        static bool IsErWeiMa(string strErWeiMa)
        {
            // Validity is judged by length alone: 11 or more characters pass and 10 fail, whatever
            // the content.
            if (strErWeiMa.Length > 10)
                return true;
            return false;
        }

        //是否正确的有效的学号识别结果
        static bool IsXueHao(string strXueHao)
        {
            // Only lengths 8, 10 and 11 pass, so 9 fails, and the content is not checked.
            if (strXueHao.Length == 8 || strXueHao.Length == 10 || strXueHao.Length == 11)
                return true;
            return false;
        }

        //合并identifyscb的出来的结果
        static void MergeListListResult()
        {

            //1
            for (int i = 0; i < CGlobal.listListResult.Count; i++)
            {
                // Pass 1 pairs each odd-indexed image with the one before it (0 with 1, 2 with 3)
                // and skips any pair in which either side returned -2. With a single image this
                // pass does nothing.
                if (i % 2 != 0)
                {
                    if (CGlobal.listListResult[i - 1][0] != "-2" && CGlobal.listListResult[i][0] != "-2")
                    {
                        // Index 3 is the token that ProcessDaTiKa later reads as pupilno, and it
                        // is only reconciled when this page's barcode starts with '1'. The valid
                        // side is copied over an invalid one: page 0 "1234567" with page 1
                        // "12345678" leaves both as "12345678".
                        if (CGlobal.listListResult[i][1][0] == '1')
                        {
                            if (IsXueHao(CGlobal.listListResult[i][3]))
                            {
                                if (!IsXueHao(CGlobal.listListResult[i - 1][3]))
                                {
                                    CGlobal.listListResult[i - 1][3] = CGlobal.listListResult[i][3];
                                }
                            }
                            else
                            {
                                if (IsXueHao(CGlobal.listListResult[i - 1][3]))
                                {
                                    CGlobal.listListResult[i][3] = CGlobal.listListResult[i - 1][3];
                                }
                            }
                        }

                        // The barcode at index 1 is reconciled the same way, after the index 3
                        // check. A valid barcode on either page is copied onto the other page when
                        // that page's barcode fails IsErWeiMa.
                        if (IsErWeiMa(CGlobal.listListResult[i][1]))
                        {
                            if (!IsErWeiMa(CGlobal.listListResult[i - 1][1]))
                            {
                                CGlobal.listListResult[i - 1][1] = CGlobal.listListResult[i][1];
                            }
                        }
                        else
                        {
                            if (IsErWeiMa(CGlobal.listListResult[i - 1][1]))
                            {
                                CGlobal.listListResult[i][1] = CGlobal.listListResult[i - 1][1];
                            }
                        }
                    }
                }
            }

            //2
            for (var i = CGlobal.listListResult.Count - 1; i >= 0; i--)
            {
                if (CGlobal.listListResult[i][0] == "-2")
                {
                    CGlobal.listListResult.RemoveAt(i);
                }
                else if (CGlobal.listListResult[i][0] == "-1")
                {
                    TEST test = new TEST();
                    test.imgpath = CGlobal.listListResult[i][5];
                    test.pageNumber = CGlobal.listListResult[i][4];
                    test.testResult = int.Parse(CGlobal.listListResult[i][6]);

                    CGlobal.testAry.Add(test);
                    CGlobal.listListResult.RemoveAt(i);
                }
                else if (CGlobal.listListResult[i][0] == "1")
                {
                    // A code 1 entry is pulled out as a TEST with result 3 when its barcode fails
                    // IsErWeiMa. It gets result 4 when the barcode starts with '1' but index 3
                    // fails IsXueHao. Entries with any other code stay for parsing.
                    if (!IsErWeiMa(CGlobal.listListResult[i][1]))
                    {
                        TEST test = new TEST();
                        test.imgpath = CGlobal.listListResult[i][5];
                        test.pageNumber = CGlobal.listListResult[i][4];
                        test.testResult = 3;
                        CGlobal.testAry.Add(test);
                        CGlobal.listListResult.RemoveAt(i);
                    }
                    else if (CGlobal.listListResult[i][1][0] == '1')
                    {
                        if (!IsXueHao(CGlobal.listListResult[i][3]))
                        {
                            TEST test = new TEST();
                            test.imgpath = CGlobal.listListResult[i][5];
                            test.pageNumber = CGlobal.listListResult[i][4];
                            test.testResult = 4;
                            CGlobal.testAry.Add(test);
                            CGlobal.listListResult.RemoveAt(i);
                        }
                    }

                }
            }

            //3
            for (int i = 0; i < CGlobal.listListResult.Count; i++)
            {
                ProcessDaTiKa(CGlobal.listListResult[i]);
            }
        }

    }
}
