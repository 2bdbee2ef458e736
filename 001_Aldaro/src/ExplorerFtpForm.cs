using System;
using System.Data;
using System.Windows.Forms;

namespace Aldaro
{
    public class ExplorerFtpForm : System.Windows.Forms.Form
    {
        public ExplorerFtpForm(DataSet DS_Main, string taskName, ref FileIconCollection col)
        {
        }
    }
}
