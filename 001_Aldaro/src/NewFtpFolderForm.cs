using System;
using System.Windows.Forms;

namespace Aldaro
{
    public class NewFtpFolderForm : System.Windows.Forms.Form
    {
        private string newFolderName = "";

        public string getNewFolderName
        {
            get { return newFolderName; }
        }
    }
}
