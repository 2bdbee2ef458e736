using System;
using System.Data;
using System.Windows.Forms;
using ServerClient;

namespace Aldaro
{
    public class HistoryForm : System.Windows.Forms.Form
    {
        public HistoryForm(Client client, bool flagDataOut, string taskName, string taskId, int rows)
        {
        }
    }
}
