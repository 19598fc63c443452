using System.Drawing;
using System.Resources;

namespace ExamManager.Properties
{
    /// <summary>
    /// The bitmaps of Resources.resx (blank single-colour placeholders).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ExamManager.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// A copy: under Mono the deserialized bitmap itself does not draw.
        /// </summary>
        private static Bitmap Get(string name)
        {
            using (Bitmap bitmap = (Bitmap)ResourceManager.GetObject(name))
            {
                return new Bitmap(bitmap);
            }
        }

        internal static Bitmap scan { get { return Get("scan"); } }

        internal static Bitmap upload { get { return Get("upload"); } }

        internal static Bitmap starttest { get { return Get("starttest"); } }

        internal static Bitmap starttest_back { get { return Get("starttest_back"); } }

        internal static Bitmap back_2 { get { return Get("back_2"); } }

        internal static Bitmap start_back { get { return Get("start_back"); } }

        internal static Bitmap minimize { get { return Get("minimize"); } }

        internal static Bitmap minimize_on { get { return Get("minimize_on"); } }

        internal static Bitmap close { get { return Get("close"); } }

        internal static Bitmap close_on { get { return Get("close_on"); } }

        internal static Bitmap progress { get { return Get("progress"); } }

        internal static Bitmap progress1 { get { return Get("progress1"); } }

        internal static Bitmap progress2 { get { return Get("progress2"); } }
    }
}
