using System;
using System.Data;
using System.Windows.Forms;

namespace Aldaro
{
    public class ExplorerFolderForm : System.Windows.Forms.Form
    {
        public ExplorerFolderForm(DataSet DS_Main, string taskName, ref FileIconCollection col)
        {
        }
    }
}
