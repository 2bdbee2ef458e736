/*
 * Collects one folder name in a fixed dialog. OK stays disabled until the trimmed text is
 * non-empty and holds no slash or backslash, and then closes the dialog with DialogResult.OK;
 * Cancel or Esc returns Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// Asks for the name of a new remote folder. FtpFolderDialogForm reads getNewFolderName after
    /// DialogResult.OK and creates the folder.
    /// </summary>
    public class NewFtpFolderForm : System.Windows.Forms.Form
    {
        private Label label1;
        private TextBox textBox1;
        private Button btnOk;
        private Button btnCancel;

        public NewFtpFolderForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBox1 = new TextBox();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 12);
            this.label1.Text = "Folder name:";
            this.textBox1.Location = new Point(12, 32);
            this.textBox1.Size = new Size(296, 20);
            this.textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
            this.btnOk.Location = new Point(152, 64);
            this.btnOk.Text = "OK";
            this.btnOk.Enabled = false;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnCancel.Location = new Point(233, 64);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;

            this.ClientSize = new Size(320, 98);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "New folder";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// A name holds no path separator, so the folder is made inside the selected one.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            btnOk.Enabled = getNewFolderName.Length > 0 && getNewFolderName.IndexOfAny(new char[] { '/', '\\' }) < 0;
        }

        public string getNewFolderName
        {
            // Trimmed, so " a " is returned as "a" and whitespace alone counts as empty.
            get { return textBox1.Text.Trim(); }
        }
    }
}
