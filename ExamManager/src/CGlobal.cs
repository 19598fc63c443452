/*
 * Static state shared by the whole program: the setting.ini values, temp folders and scan mode,
 * plus the per-run lists that recognition fills, upload trims and the error dialogs read.
 */
using System.Collections.Generic;
using System.IO;

namespace ExamManager
{
    /// <summary>
    /// Settings, temp folders, mode and results shared by the forms, the worker threads and
    /// ExamManagerSonProcess.
    /// </summary>
    public static class CGlobal
    {
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_BARCODE = 1;

        // setting.ini, line by line.
        public static string url;
        public static string url_old;
        public static string strVersionUrl;
        public static string strVersion;

        public static string TempPath;
        public static string TempPathScanned;
        /// <summary>
        /// Upload joins this folder directly to engine file names with no separator added, so it
        /// must end with a path separator.
        /// </summary>
        public static string TempPathRects;
        public static string TempPathError;
        /// <summary>
        /// Path.GetTempPath already ends with a separator, so this resolves to a datika\completed
        /// folder inside the user's temp folder.
        /// </summary>
        public static string TempPathCompleted = Path.GetTempPath() + "datika\\completed";

        // 0 scanner, 1 PDF, 2 image files.
        public static int bScanModePDF;
        public static string PDFName;
        public static string[] ImageNames;
        public static bool bTestMode;

        public static int pageidx;
        public static int nNormalPageNum;

        public static List<PUPIL> pupilAry = new List<PUPIL>();
        public static List<TEST> testAry = new List<TEST>();
        public static List<List<string>> listListResult = new List<List<string>>();
        public static string[] returnInfo;
        public static bool bAllFailed;
    }
}
