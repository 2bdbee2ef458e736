/*
 * Reads a registration code from the user and XORs each character before writing it into the
 * "Code" row of the service settings DataSet. It then sends just the changed rows through the
 * Client and asks the service with Get_StartTrn whether the code was accepted. The DataSet and
 * Client belong to the caller. A failed save undoes the edit with RejectChanges and a successful
 * one commits it with AcceptChanges, so the caller's DataSet matches what was last saved.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using ServerClient;

namespace Aldaro
{
    /// <summary>
    /// Registration: the code entered is stored in the service's "Code" setting and saved with
    /// Save_DS_ServiceSettings; the service alone judges it (Get_StartTrn). OK closes the dialog
    /// once the code is saved, whether the service accepts it or not, so MainForm re-reads the
    /// licence state.
    /// </summary>
    public class RegForm : Form
    {
        private Label labelCode;
        private TextBox textBoxCode;
        private Button btnOK;
        private Button btnCancel;

        private Client _client;
        private DataSet DS_ServiceSettings;

        public RegForm(Client client, DataSet DS_ServiceSettings)
        {
            InitializeComponent();
            _client = client;
            this.DS_ServiceSettings = DS_ServiceSettings;
        }

        /// <summary>
        /// The service reads the setting back through an XOR of every character with 777 (Norma in
        /// ServerTalk) before it checks the code, so the code is stored XORed the same way.
        /// </summary>
        private static string Scramble(string text)
        {
            // XOR with 777 changes bits above the low byte, so even ASCII input becomes wider
            // characters, e.g. 'A' (65) becomes 65 ^ 777 = 840. Applying it again gives 65 back.
            string new_text = "";
            for (int i = 0; i < text.Length; i++)
            {
                new_text += Convert.ToChar(Convert.ToInt32(text[i]) ^ 777);
            }
            return new_text;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string code = textBoxCode.Text.Trim();
            // Input that is empty or only whitespace does nothing and leaves the dialog open.
            if (code == "")
            {
                return;
            }

            // Rows.Find looks the row up by the table's primary key, so the settings table must
            // have its key column set.
            DataRow row = DS_ServiceSettings.Tables[0].Rows.Find("Code");
            if (row == null)
            {
                MessageBox.Show("The service settings hold no registration entry.", "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            DataSet DS_Saved = null;
            try
            {
                // The assignment sits inside the try, so an exception here also takes the failure
                // path below.
                row["Value"] = Scramble(code);
                // GetChanges sends only the rows modified since the last AcceptChanges, not the
                // whole settings table.
                DS_Saved = _client.Save_DS_ServiceSettings(DS_ServiceSettings.GetChanges());
            }
            catch { }
            // A null result covers both a null reply and an exception swallowed by the empty
            // catch.
            if (DS_Saved == null)
            {
                // RejectChanges works on the whole DataSet, so any other pending edits in it are
                // discarded along with the code.
                DS_ServiceSettings.RejectChanges();
                MessageBox.Show("The registration code could not be saved.", "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // Marking the rows Unchanged keeps a later GetChanges from sending the code again.
            DS_ServiceSettings.AcceptChanges();

            // Stays 0 if the call throws, and only a value above 0 counts as registered.
            int flagTr = 0;
            try
            {
                flagTr = _client.Get_StartTrn();
            }
            catch { }
            if (flagTr > 0)
            {
                MessageBox.Show("Thank you. Aldaro is registered.", "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("The registration code is not valid.", "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.labelCode = new Label();
            this.textBoxCode = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.labelCode.AutoSize = true;
            this.labelCode.Location = new Point(12, 16);
            this.labelCode.Name = "labelCode";
            this.labelCode.Text = "Registration code:";

            this.textBoxCode.Location = new Point(12, 36);
            this.textBoxCode.Name = "textBoxCode";
            this.textBoxCode.Size = new Size(320, 20);

            this.btnOK.Location = new Point(176, 70);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 25);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);

            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(257, 70);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.Text = "Cancel";

            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(344, 107);
            this.Controls.Add(this.labelCode);
            this.Controls.Add(this.textBoxCode);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Aldaro - Registration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
