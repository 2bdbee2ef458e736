using System;
using System.Data;
using System.Windows.Forms;

namespace Aldaro
{
    public class ProfileSyncForm : System.Windows.Forms.Form
    {
        private string taskName = "";

        public ProfileSyncForm(bool isEdit, DataSet DS_Main, string taskName)
        {
            this.taskName = taskName;
        }

        public string GetTaskName
        {
            get { return taskName; }
        }
    }
}
