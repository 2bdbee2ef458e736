using System;
using System.Data;
using System.Windows.Forms;

namespace Aldaro
{
    public class SettingsForm : System.Windows.Forms.Form
    {
        private DataSet DS_ServiceSettings;

        public SettingsForm(DataSet DS_ServiceSettings, int page)
        {
            this.DS_ServiceSettings = DS_ServiceSettings;
        }

        public DataSet Get_DS_ServiceSettings
        {
            get { return DS_ServiceSettings; }
        }
    }
}
