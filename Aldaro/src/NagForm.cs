/*
 * Shows a fixed trial-ended message with two buttons whose DialogResult values end ShowDialog:
 * Continue returns OK and Exit returns Cancel. AcceptButton and CancelButton map Enter and Esc to
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// Reminder shown by MainForm while Aldaro is not registered and its trial time has run out
    /// (flagTr below 0: -1 after 14 days, down to -4 after 29). Continue (OK) goes on; Exit
    /// (Cancel) makes MainForm close.
    /// </summary>
    public class NagForm : Form
    {
        private Label labelMessage;
        private Button btnContinue;
        private Button btnExit;

        public NagForm(int flagTr)
        {
            InitializeComponent();
            labelMessage.Text = "The trial period of Aldaro has ended."
                + Environment.NewLine + Environment.NewLine
                + "Please buy a licence and enter your registration code (Help > Registration) to go on using Aldaro.";
        }

        private void InitializeComponent()
        {
            this.labelMessage = new Label();
            this.btnContinue = new Button();
            this.btnExit = new Button();
            this.SuspendLayout();

            this.labelMessage.Location = new Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new Size(360, 80);

            this.btnContinue.DialogResult = DialogResult.OK;
            this.btnContinue.Location = new Point(216, 100);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new Size(75, 25);
            this.btnContinue.Text = "Continue";

            this.btnExit.DialogResult = DialogResult.Cancel;
            this.btnExit.Location = new Point(297, 100);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new Size(75, 25);
            this.btnExit.Text = "Exit";

            this.AcceptButton = this.btnContinue;
            this.CancelButton = this.btnExit;
            this.ClientSize = new Size(384, 137);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.btnExit);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NagForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Aldaro - Trial period";
            this.ResumeLayout(false);
        }
    }
}
