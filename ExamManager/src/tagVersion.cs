namespace ExamManager
{
    /// <summary>
    /// Posted to the version URL.
    /// </summary>
    public class tagCurrentVersion
    {
        public string version;
    }

    /// <summary>
    /// The version URL's answer: status 0 is valid; updatetrategy 2 forces the update, 1 asks.
    /// </summary>
    public class tagResponseVersion
    {
        public int status;
        public tagVersionData data;
    }

    public class tagVersionData
    {
        public int updatetrategy;
        public string appURL;
    }
}
