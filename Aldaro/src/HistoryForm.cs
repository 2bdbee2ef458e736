/*
 * Shows a task's history in a four-column details list. The constructor fetches the history
 * DataSet from the Client for taskId and ShowHistory fills the list. Clear asks the Client to
 * clear that history and refills the list from the DataSet it returns. Both service calls are
 * wrapped, so a failure shows the exception message in a box and leaves the list as it was, or
 * empty when the form opens. rows caps how many entries are listed, counted from the end of the
 * table.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Aldaro.Properties;
using ServerClient;

namespace Aldaro
{
    /// <summary>
    /// The run history of one task, newest first, as the service keeps it, with Clear. The
    /// DateTime column holds a FILETIME. flagDataOut marks a backup task, whose runs copy from a
    /// source to a destination; a sync task's rows name its two folders.
    /// </summary>
    public class HistoryForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Kept after construction so btnClear_Click can call the service again for the same
        /// taskId.
        /// </summary>
        private Client _client;
        private string taskId;
        /// <summary>
        /// Upper bound on listed entries; with 0 or less the loop condition fails at once and the
        /// list stays empty.
        /// </summary>
        private int rows;

        private ListView listView1;
        private Button btnClear;
        private Button btnClose;

        public HistoryForm(Client client, bool flagDataOut, string taskName, string taskId, int rows)
        {
            this._client = client;
            this.taskId = taskId;
            this.rows = rows;

            InitializeComponent();
            this.Text = "History - " + taskName;
            listView1.Columns.Add("Date", 130);
            listView1.Columns.Add("Status", 110);
            // Only the headers of the third and fourth columns depend on the task kind;
            // ShowHistory fills them from the Source and Destination fields either way.
            listView1.Columns.Add(flagDataOut ? "Source" : "Folder 1", 220);
            listView1.Columns.Add(flagDataOut ? "Destination" : "Folder 2", 220);

            // Runs after the columns exist, since ShowHistory adds items with three sub-items
            // matching them.
            try
            {
                ShowHistory(_client.Get_DS_History(taskId));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void InitializeComponent()
        {
            this.listView1 = new ListView();
            this.btnClear = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();

            this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView1.Location = new Point(8, 8);
            this.listView1.Size = new Size(704, 360);
            this.listView1.View = View.Details;
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;

            this.btnClear.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClear.Location = new Point(556, 376);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new EventHandler(btnClear_Click);
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.Location = new Point(637, 376);
            this.btnClose.Text = "Close";
            this.btnClose.Click += new EventHandler(btnClose_Click);

            this.ClientSize = new Size(720, 408);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnClose);
            this.CancelButton = this.btnClose;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Status codes as MainForm shows them for LastRunStatus.
        /// </summary>
        private static string StatusText(byte status)
        {
            // Codes without a case are shown as their number, e.g. a status of 7 is listed as "7".
            switch (status)
            {
                case 1: return Resources.Common_StatusMessage1;
                case 2: return Resources.Common_StatusMessage2;
                case 3: return Resources.Common_StatusMessage3;
                case 4: return Resources.Common_StatusMessage5;
                case 5: return Resources.Common_StatusMessage4;
                case 11: return Resources.Common_StatusMessage10;
                case 21: return Resources.Common_StatusMessage6;
                case 31: return Resources.Common_StatusMessage7;
                case 41: return Resources.Common_StatusMessage9;
                case 51: return Resources.Common_StatusMessage8;
                default: return status.ToString();
            }
        }

        /// <summary>
        /// The service appends rows, so the last ones are the newest; at most rows are shown.
        /// </summary>
        private void ShowHistory(DataSet ds)
        {
            // BeginUpdate and EndUpdate stop the list repainting for each item while it is
            // refilled.
            listView1.BeginUpdate();
            listView1.Items.Clear();
            // A null DataSet from the service leaves the list cleared.
            if (ds != null)
            {
                DataRowCollection history = ds.Tables[0].Rows;
                // Walks from the last row backwards and stops once rows items are listed; e.g.
                // with 10 rows in the table and rows = 3, indices 9, 8 and 7 are shown.
                for (int i = history.Count - 1; i >= 0 && listView1.Items.Count < rows; i--)
                {
                    // The DateTime field is converted to Int64 and read as a FILETIME, which
                    // FromFileTime turns into local time before it is formatted with the current
                    // culture.
                    ListViewItem li = new ListViewItem(DateTime.FromFileTime(Convert.ToInt64(history[i]["DateTime"])).ToString());
                    li.SubItems.Add(StatusText(Convert.ToByte(history[i]["Status"])));
                    li.SubItems.Add(history[i]["Source"].ToString());
                    li.SubItems.Add(history[i]["Destination"].ToString());
                    listView1.Items.Add(li);
                }
            }
            listView1.EndUpdate();
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            try
            {
                // The list is refilled from the DataSet the service returns after clearing, not
                // emptied locally, so it shows what the service kept.
                ShowHistory(_client.Clear_DS_History(taskId));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
