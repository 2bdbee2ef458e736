/*
 * Shows the existing path above five buttons that share one click handler. A click sets the flag
 * of that button to true and the other four to false, then closes the form. The getter properties
 * expose the five flags once the form has closed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// Asked by DownloadUploadProgressForm when the target file exists: overwrite or skip this
    /// file or all that follow, or cancel the transfer. Closing the window any other way sets no
    /// flag, and the file is left as it is.
    /// </summary>
    public class DownloadUploadConfirmationForm : System.Windows.Forms.Form
    {
        private bool flagCancel;
        private bool flagOverwrite;
        private bool flagOverwriteAll;
        private bool flagSkip;
        private bool flagSkipAll;

        private Label label1;
        private Button btnOverwrite;
        private Button btnOverwriteAll;
        private Button btnSkip;
        private Button btnSkipAll;
        private Button btnCancel;

        public DownloadUploadConfirmationForm(string path)
        {
            InitializeComponent();
            label1.Text = "The file already exists:\n" + path + "\n\nOverwrite it?";
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.btnOverwrite = new Button();
            this.btnOverwriteAll = new Button();
            this.btnSkip = new Button();
            this.btnSkipAll = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.label1.Location = new Point(12, 12);
            this.label1.Size = new Size(446, 76);
            this.Controls.Add(this.label1);

            Button[] buttons = new Button[] { btnOverwrite, btnOverwriteAll, btnSkip, btnSkipAll, btnCancel };
            string[] texts = new string[] { "Overwrite", "Overwrite all", "Skip", "Skip all", "Cancel" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Text = texts[i];
                buttons[i].Location = new Point(12 + i * 90, 96);
                buttons[i].Size = new Size(84, 24);
                buttons[i].Click += new EventHandler(button_Click);
                this.Controls.Add(buttons[i]);
            }

            this.ClientSize = new Size(470, 132);
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Aldaro";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Each assignment compares sender with one button, so a second click would also clear any
        /// earlier flag. Escape reaches this handler as a Cancel click because btnCancel is the
        /// CancelButton.
        /// </summary>
        private void button_Click(object sender, EventArgs e)
        {
            flagOverwrite = sender == btnOverwrite;
            flagOverwriteAll = sender == btnOverwriteAll;
            flagSkip = sender == btnSkip;
            flagSkipAll = sender == btnSkipAll;
            flagCancel = sender == btnCancel;
            Close();
        }

        public bool GetflagCancel
        {
            get { return flagCancel; }
        }

        public bool GetflagOverwrite
        {
            get { return flagOverwrite; }
        }

        public bool GetflagOverwriteAll
        {
            get { return flagOverwriteAll; }
        }

        public bool GetflagSkip
        {
            get { return flagSkip; }
        }

        public bool GetflagSkipAll
        {
            get { return flagSkipAll; }
        }
    }
}
