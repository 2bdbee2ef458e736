using System;
using System.Drawing;
using System.Windows.Forms;
using ServerClient;

namespace Aldaro
{
    /// <summary>
    /// Asks where the Aldaro service listens (localhost:8500 unless told otherwise) and connects to
    /// it. OK closes the dialog only once a Client is connected; a failure is shown and the user
    /// may correct the address and try again, or cancel.
    /// </summary>
    public class ConnectForm : Form
    {
        /// <summary>
        /// Name under which the service publishes its remoted object (Server's default).
        /// </summary>
        private const string ServiceIdentifier = "TalkIsGood";

        private Label labelHost;
        private TextBox textBoxHost;
        private Label labelPort;
        private NumericUpDown numericUpDownPort;
        private Button btnOK;
        private Button btnCancel;

        private Client client;
        private string clientName;

        public ConnectForm()
        {
            InitializeComponent();
            clientName = Environment.MachineName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// The connected client; null until OK succeeded.
        /// </summary>
        public Client GetClient
        {
            get { return client; }
        }

        /// <summary>
        /// The user name the client registered with the service.
        /// </summary>
        public string GetClientName
        {
            get { return clientName; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                client = new Client(clientName, textBoxHost.Text.Trim(), Convert.ToInt32(numericUpDownPort.Value), ServiceIdentifier);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // The Client constructor registers with the service and throws when it does not
                // answer; it has then released its channel, so the next try starts clean.
                Cursor = Cursors.Default;
                MessageBox.Show("Could not connect to the service at " + textBoxHost.Text.Trim() + ":" + numericUpDownPort.Value
                    + "." + Environment.NewLine + ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor = Cursors.Default;
        }

        private void InitializeComponent()
        {
            this.labelHost = new Label();
            this.textBoxHost = new TextBox();
            this.labelPort = new Label();
            this.numericUpDownPort = new NumericUpDown();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).BeginInit();
            this.SuspendLayout();

            this.labelHost.AutoSize = true;
            this.labelHost.Location = new Point(12, 16);
            this.labelHost.Name = "labelHost";
            this.labelHost.Text = "Service host:";

            this.textBoxHost.Location = new Point(110, 13);
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.Size = new Size(180, 20);
            this.textBoxHost.Text = "localhost";

            this.labelPort.AutoSize = true;
            this.labelPort.Location = new Point(12, 46);
            this.labelPort.Name = "labelPort";
            this.labelPort.Text = "Port:";

            this.numericUpDownPort.Location = new Point(110, 43);
            this.numericUpDownPort.Maximum = 65535;
            this.numericUpDownPort.Minimum = 1;
            this.numericUpDownPort.Name = "numericUpDownPort";
            this.numericUpDownPort.Size = new Size(80, 20);
            this.numericUpDownPort.Value = 8500;

            this.btnOK.Location = new Point(134, 80);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 25);
            this.btnOK.Text = "Connect";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);

            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(215, 80);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 25);
            this.btnCancel.Text = "Cancel";

            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(304, 117);
            this.Controls.Add(this.labelHost);
            this.Controls.Add(this.textBoxHost);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.numericUpDownPort);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConnectForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Aldaro - Connect to service";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPort)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
