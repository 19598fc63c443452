/*
 * Data records for recognition and upload. The parsers fill a PUPIL and its PROBLEM groups from
 * engine tokens, and failed pages become TEST entries. PUPILJSON copies a PUPIL into the shape
 * serialized as jsonStr and adds the isEnd flag.
 */
using System.Collections.Generic;

namespace ExamManager
{
    /// <summary>
    /// One student's sheet as the parsers build it from the engine's tokens.
    /// </summary>
    public class PUPIL
    {
        public string barCode;
        public string barCodeRect;
        public string groupBarCode;
        public string groupBarCodeRect;
        public string taskId;
        public string taskNo;
        public string userIdPrefix;
        public string subjectNo;
        public string pupilno;
        public string pagenum;
        /// <summary>
        /// The parsers add one name here, taken from token 4. Upload reads entry 0 for its log and
        /// the console report, and attaches each name from CGlobal.TempPathRects.
        /// </summary>
        public List<string> fileNameAry = new List<string>();
        public List<string> fileNameTifAry = new List<string>();
        /// <summary>
        /// Each PROBLEM holds consecutive fields that share a grouping number. Its five lists grow
        /// together, so index k in each list refers to the same field.
        /// </summary>
        public List<PROBLEM> zhuAry = new List<PROBLEM>();
        /// <summary>
        /// Starts at ERROR_SUCCESS, and only pupils still holding this value can be sent with isEnd
        /// set.
        /// </summary>
        public int errorcode = CGlobal.ERROR_SUCCESS;
        // The server's answer: 0 OK, 1..7 NO1..NO7, 300 no answer, 400 unknown.
        public int nResponse;
    }

    /// <summary>
    /// One group of recognized fields.
    /// </summary>
    public class PROBLEM
    {
        public int fieldType;
        public int m_nTopContoursNumber;
        public List<string> noAry = new List<string>();
        public List<string> position = new List<string>();
        public List<string> answer = new List<string>();
        public List<string> rect = new List<string>();
        public List<string> outfilename = new List<string>();
    }

    /// <summary>
    /// A page that was not uploaded, with the reason code.
    /// </summary>
    public class TEST
    {
        public string imgpath;
        public string pageNumber;
        public int testResult;
    }

    /// <summary>
    /// What is posted as "jsonStr" for one PUPIL.
    /// </summary>
    public class PUPILJSON
    {
        public string barCode;
        public string barCodeRect;
        public string groupBarCode;
        public string groupBarCodeRect;
        public string taskId;
        public string taskNo;
        public string userIdPrefix;
        public string subjectNo;
        public string pupilno;
        public string pagenum;
        public int errorcode;
        public string isEnd;
        public List<string> fileNames = new List<string>();
        public List<PROBLEM> zhuAry = new List<PROBLEM>();

        /// <summary>
        /// Copies the scalar fields and appends both lists. Calling it twice on one object
        /// therefore duplicates fileNames and zhuAry. The PROBLEM objects are shared references,
        /// not copies. nResponse and fileNameTifAry are not carried over, and isEnd is left for the
        /// caller to set.
        /// </summary>
        public void fromPupil(PUPIL pupil)
        {
            barCode = pupil.barCode;
            barCodeRect = pupil.barCodeRect;
            groupBarCode = pupil.groupBarCode;
            groupBarCodeRect = pupil.groupBarCodeRect;
            taskId = pupil.taskId;
            taskNo = pupil.taskNo;
            userIdPrefix = pupil.userIdPrefix;
            subjectNo = pupil.subjectNo;
            pupilno = pupil.pupilno;
            pagenum = pupil.pagenum;
            errorcode = pupil.errorcode;
            fileNames.AddRange(pupil.fileNameAry);
            zhuAry.AddRange(pupil.zhuAry);
        }
    }
}
