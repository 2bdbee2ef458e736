/*
 * Shows the product name and version taken from Application, with a licence line chosen by the
 * sign of flagTr. OK is both the accept and the cancel button, so Enter and Escape each close the
 * dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// Name, version and licence state. flagTr is MainForm's value from Get_StartTrn: above 0 a
    /// registered copy, 0 within the trial period, below 0 the trial period has ended.
    /// </summary>
    public class AboutForm : Form
    {
        private Label labelProduct;
        private Label labelLicence;
        private Button btnOK;

        public AboutForm(int flagTr)
        {
            InitializeComponent();
            labelProduct.Text = Application.ProductName + " " + Application.ProductVersion;
            // Only the sign counts: 5 and 1 both read as registered, while -1 and -30 both read as
            // an ended trial.
            if (flagTr > 0)
            {
                labelLicence.Text = "Registered version";
            }
            else if (flagTr == 0)
            {
                labelLicence.Text = "Trial version";
            }
            else
            {
                labelLicence.Text = "Trial version - the trial period has ended";
            }
        }

        private void InitializeComponent()
        {
            this.labelProduct = new Label();
            this.labelLicence = new Label();
            this.btnOK = new Button();
            this.SuspendLayout();

            this.labelProduct.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelProduct.Location = new Point(12, 12);
            this.labelProduct.Name = "labelProduct";
            this.labelProduct.Size = new Size(300, 25);

            this.labelLicence.Location = new Point(12, 45);
            this.labelLicence.Name = "labelLicence";
            this.labelLicence.Size = new Size(300, 20);

            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(237, 75);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 25);
            this.btnOK.Text = "OK";

            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new Size(324, 112);
            this.Controls.Add(this.labelProduct);
            this.Controls.Add(this.labelLicence);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About Aldaro";
            this.ResumeLayout(false);
        }
    }
}
