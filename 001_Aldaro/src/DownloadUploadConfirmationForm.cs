using System;
using System.Windows.Forms;

namespace Aldaro
{
    public class DownloadUploadConfirmationForm : System.Windows.Forms.Form
    {
        private bool flagCancel, flagOverwrite, flagOverwriteAll, flagSkip, flagSkipAll;

        public DownloadUploadConfirmationForm(string path)
        {
        }

        public bool GetflagCancel { get { return flagCancel; } }
        public bool GetflagOverwrite { get { return flagOverwrite; } }
        public bool GetflagOverwriteAll { get { return flagOverwriteAll; } }
        public bool GetflagSkip { get { return flagSkip; } }
        public bool GetflagSkipAll { get { return flagSkipAll; } }
    }
}
