// Stand-in for the TWAIN scanner library (assembly Saraff.Twain): no scanner is driven.
// Its sources are the sub-folders of the folder named by the environment variable SCANNER_DIR
// (none set: no sources). Acquire delivers each image of the chosen folder in name order
// through EndXfer on the UI thread, then reports the source no longer enabled; an empty folder
// is a user cancel (AcquireError with TwRC.Cancel).
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Saraff.Twain
{
    public enum TwRC
    {
        Success = 0,
        Failure = 1,
        Cancel = 3
    }

    public class TwainException : Exception
    {
        public TwainException(string message, TwRC returnCode) : base(message)
        {
            ReturnCode = returnCode;
        }

        public TwRC ReturnCode { get; private set; }
    }

    public class Twain32 : Component
    {
        private string[] sources = new string[0];

        public Twain32(IContainer container)
        {
            if (container != null)
                container.Add(this);
        }

        [Flags]
        public enum TwainStateFlag
        {
            DSMOpen = 1,
            DSOpen = 2,
            DSEnabled = 4
        }

        public event EventHandler AcquireCompleted;
        public event EventHandler<AcquireErrorEventArgs> AcquireError;
        public event EventHandler<TwainStateEventArgs> TwainStateChanged;
        public event EventHandler<EndXferEventArgs> EndXfer;

        public string AppProductName { get; set; }
        public IWin32Window Parent { get; set; }
        /// <summary>
        /// ShowUI and DisableAfterAcquire are only stored in this stub and nothing reads them, so
        /// no source dialog ever appears; the library passes ShowUI to the source so that it can
        /// show its own interface.
        /// </summary>
        public bool ShowUI { get; set; }
        public bool DisableAfterAcquire { get; set; }
        public int SourceIndex { get; set; }
        public int SourcesCount { get { return sources.Length; } }
        private TwainStateFlag State { get; set; }

        public void OpenDSM()
        {
            string root = Environment.GetEnvironmentVariable("SCANNER_DIR");
            sources = string.IsNullOrEmpty(root) || !Directory.Exists(root) ? new string[0] : Directory.GetDirectories(root);
            Array.Sort(sources, StringComparer.Ordinal);
            SetState(TwainStateFlag.DSMOpen);
        }

        public string GetSourceProductName(int index)
        {
            return Path.GetFileName(sources[index]);
        }

        public bool OpenDataSource()
        {
            if (SourceIndex < 0 || SourceIndex >= sources.Length)
                return false;
            SetState(TwainStateFlag.DSMOpen | TwainStateFlag.DSOpen);
            return true;
        }

        public void CloseDataSource()
        {
            if ((State & TwainStateFlag.DSOpen) != 0)
                SetState(TwainStateFlag.DSMOpen);
        }

        public void Acquire()
        {
            if ((State & TwainStateFlag.DSOpen) == 0)
                throw new TwainException("No data source is open.", TwRC.Failure);
            SetState(State | TwainStateFlag.DSEnabled);
            Control owner = Parent as Control;
            if (owner != null && owner.IsHandleCreated)
                owner.BeginInvoke(new MethodInvoker(Transfer));
            else
                Transfer();
        }

        private void Transfer()
        {
            string[] files = Directory.GetFiles(sources[SourceIndex]);
            Array.Sort(files, StringComparer.Ordinal);
            if (files.Length == 0)
            {
                SetState(TwainStateFlag.DSMOpen | TwainStateFlag.DSOpen);
                if (AcquireError != null)
                    AcquireError(this, new AcquireErrorEventArgs(new TwainException("Cancelled.", TwRC.Cancel)));
                return;
            }
            foreach (string file in files)
            {
                // The receiver owns and disposes the image; it keeps the file's format.
                if (EndXfer != null)
                    EndXfer(this, new EndXferEventArgs(Image.FromStream(new MemoryStream(File.ReadAllBytes(file)))));
            }
            if (AcquireCompleted != null)
                AcquireCompleted(this, EventArgs.Empty);
            SetState(TwainStateFlag.DSMOpen | TwainStateFlag.DSOpen);
        }

        private void SetState(TwainStateFlag state)
        {
            State = state;
            if (TwainStateChanged != null)
                TwainStateChanged(this, new TwainStateEventArgs(state));
        }

        public class EndXferEventArgs : EventArgs
        {
            public EndXferEventArgs(Image image)
            {
                Image = image;
            }

            public Image Image { get; private set; }
        }

        public class TwainStateEventArgs : EventArgs
        {
            public TwainStateEventArgs(TwainStateFlag state)
            {
                TwainState = state;
            }

            public TwainStateFlag TwainState { get; private set; }
        }

        public class AcquireErrorEventArgs : EventArgs
        {
            public AcquireErrorEventArgs(TwainException exception)
            {
                Exception = exception;
            }

            public TwainException Exception { get; private set; }
        }
    }
}
