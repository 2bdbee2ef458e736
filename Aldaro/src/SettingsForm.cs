/*
 * Builds a tabbed dialog in code, fills it from the Key and Value rows of the caller's DataSet,
 * and on OK writes each control's value back as text. AddRow, AddText and AddCheck place every
 * control on a 28-pixel line of its tab page and name it after its setting key. LoadValues must
 * run after InitializeComponent, because it fills controls that InitializeComponent creates. A
 * missing key reads as "". ToBool turns text it cannot parse into false, and ToNumber turns it
 * into the control's minimum. SetValue ignores keys that have no row.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// The service settings (table "General", Key and Value) on three pages: general, SMTP and
    /// SMS; the page argument picks the one shown first. OK writes the changed values into the
    /// given DataSet, so MainForm sends only the rows that changed.
    /// </summary>
    public class SettingsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// This is the caller's DataSet, edited in place. Get_DS_ServiceSettings returns the same
        /// reference, and Cancel leaves it untouched because only btnOk_Click writes to it.
        /// </summary>
        private DataSet DS_ServiceSettings;

        private TabControl tabControl1;
        private NumericUpDown numHistoryNumberRows;
        private ComboBox cbLanguage;
        private CheckBox chkMinimizeAtStart;
        private CheckBox chkShowIconInTaskBar;
        private CheckBox chkShowIconInSystemTray;
        private CheckBox chkShowButtonText;
        private CheckBox chkOnCloseMinimizeInSystemTray;
        private CheckBox chkRunAtWindowsStart;
        private TextBox tbSmtpServer;
        private NumericUpDown numSmtpPort;
        private CheckBox chkSmtpAuthentication;
        private TextBox tbSmtpUser;
        private TextBox tbSmtpPassword;
        private ComboBox cbSecureConnection;
        private TextBox tbSmtpEmail;
        private TextBox tbSmsApiKey;
        private TextBox tbSmsSender;
        private TextBox tbSmsLogin;
        private TextBox tbSmsPassword;
        private Button btnOk;
        private Button btnCancel;

        /// <summary>
        /// The languages the service has message tables for.
        /// </summary>
        private static readonly string[] languages = new string[] { "en-US", "ru-RU" };
        /// <summary>
        /// Index 0, "No", is also the value shown when the stored value matches no entry exactly.
        /// </summary>
        private static readonly string[] secureConnections = new string[] { "No", "Ssl" };

        public SettingsForm(DataSet DS_ServiceSettings, int page)
        {
            this.DS_ServiceSettings = DS_ServiceSettings;
            InitializeComponent();
            LoadValues();
            // A page outside the range, e.g. 3 or -1, leaves the first tab, General, selected.
            if (page >= 0 && page < tabControl1.TabPages.Count)
                tabControl1.SelectedIndex = page;
        }

        public DataSet Get_DS_ServiceSettings
        {
            get { return DS_ServiceSettings; }
        }

        /// <summary>
        /// The Maximum values are set here, before LoadValues, so ToNumber clamps stored numbers to
        /// them. Minimum keeps the NumericUpDown default of 0.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.tabControl1 = new TabControl();
            this.tabControl1.Location = new Point(8, 8);
            this.tabControl1.Size = new Size(424, 276);

            TabPage page = AddPage("General");
            numHistoryNumberRows = new NumericUpDown();
            numHistoryNumberRows.Maximum = 100000;
            AddRow(page, "History rows per task:", numHistoryNumberRows, 0, "HistoryNumberRows");
            cbLanguage = new ComboBox();
            cbLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            cbLanguage.Items.AddRange(languages);
            AddRow(page, "Language:", cbLanguage, 1, "Language");
            chkMinimizeAtStart = AddCheck(page, "Minimize at start", 2, "MinimizeAtStart");
            chkShowIconInTaskBar = AddCheck(page, "Show in the task bar", 3, "ShowIconInTaskBar");
            chkShowIconInSystemTray = AddCheck(page, "Show the icon in the system tray", 4, "ShowIconInSystemTray");
            chkShowButtonText = AddCheck(page, "Show text on the tool buttons", 5, "ShowButtonText");
            chkOnCloseMinimizeInSystemTray = AddCheck(page, "Closing the window minimizes it to the tray", 6, "OnCloseMinimizeInSystemTray");
            chkRunAtWindowsStart = AddCheck(page, "Run at system start", 7, "RunAtWindowsStart");

            page = AddPage("SMTP");
            tbSmtpServer = AddText(page, "SMTP server:", 0, "SmtpServer");
            numSmtpPort = new NumericUpDown();
            numSmtpPort.Maximum = 65535;
            AddRow(page, "Port:", numSmtpPort, 1, "SmtpPort");
            chkSmtpAuthentication = AddCheck(page, "Server needs a user name", 2, "SmtpAuthentication");
            tbSmtpUser = AddText(page, "User:", 3, "SmtpUser");
            tbSmtpPassword = AddText(page, "Password:", 4, "SmtpPassword");
            tbSmtpPassword.UseSystemPasswordChar = true;
            cbSecureConnection = new ComboBox();
            cbSecureConnection.DropDownStyle = ComboBoxStyle.DropDownList;
            cbSecureConnection.Items.AddRange(secureConnections);
            AddRow(page, "Secure connection:", cbSecureConnection, 5, "SecureConnection");
            tbSmtpEmail = AddText(page, "Sender e-mail:", 6, "SmtpEmail");

            page = AddPage("SMS");
            tbSmsApiKey = AddText(page, "API key:", 0, "SmsApiKey");
            tbSmsSender = AddText(page, "Sender:", 1, "SmsSender");
            tbSmsLogin = AddText(page, "Login:", 2, "SmsLogin");
            tbSmsPassword = AddText(page, "Password:", 3, "SmsPassword");
            tbSmsPassword.UseSystemPasswordChar = true;

            this.btnOk = new Button();
            this.btnOk.Text = "OK";
            this.btnOk.Location = new Point(276, 292);
            this.btnOk.Click += new EventHandler(btnOk_Click);
            this.btnCancel = new Button();
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Location = new Point(357, 292);
            this.btnCancel.DialogResult = DialogResult.Cancel;

            this.ClientSize = new Size(440, 324);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.ResumeLayout(false);
        }

        private TabPage AddPage(string text)
        {
            TabPage page = new TabPage(text);
            tabControl1.TabPages.Add(page);
            return page;
        }

        private void AddRow(TabPage page, string text, Control control, int line, string key)
        {
            control.Name = key;
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            label.Location = new Point(10, 13 + line * 28);
            control.Location = new Point(150, 10 + line * 28);
            control.Width = 250;
            page.Controls.Add(label);
            page.Controls.Add(control);
        }

        private TextBox AddText(TabPage page, string text, int line, string key)
        {
            TextBox tb = new TextBox();
            AddRow(page, text, tb, line, key);
            return tb;
        }

        /// <summary>
        /// A check box carries its own text, so it spans the row from x = 10 with no separate
        /// label.
        /// </summary>
        private CheckBox AddCheck(TabPage page, string text, int line, string key)
        {
            CheckBox chk = new CheckBox();
            chk.Name = key;
            chk.Text = text;
            chk.Location = new Point(10, 10 + line * 28);
            chk.Width = 390;
            page.Controls.Add(chk);
            return chk;
        }

        private string GetValue(string key)
        {
            DataRow dr = DS_ServiceSettings.Tables[0].Rows.Find(key);
            // A key with no row reads as "", which the converters below turn into false, the
            // minimum, or the first list entry.
            return dr == null ? "" : dr["Value"].ToString();
        }

        /// <summary>
        /// Only a value that differs is written, so unchanged rows stay Unchanged.
        /// </summary>
        private void SetValue(string key, object value)
        {
            DataRow dr = DS_ServiceSettings.Tables[0].Rows.Find(key);
            // The comparison is on string forms, so bools are compared as "True" or "False". A
            // stored "true" for a checked box differs from "True", so it is rewritten and the row
            // becomes Modified.
            if (dr != null && dr["Value"].ToString() != value.ToString())
                dr["Value"] = value.ToString();
        }

        private static bool ToBool(string value)
        {
            bool b;
            // TryParse accepts "True" or "true" in any case; anything else, including "", gives
            // false.
            return bool.TryParse(value, out b) && b;
        }

        private static decimal ToNumber(string value, NumericUpDown num)
        {
            decimal d;
            // Text that does not parse takes the minimum, and the clamp then keeps the value
            // inside the control's range. For example, "70000" for SmtpPort becomes 65535 and
            // "abc" becomes 0.
            if (!decimal.TryParse(value, out d))
                d = num.Minimum;
            return Math.Max(num.Minimum, Math.Min(num.Maximum, d));
        }

        /// <summary>
        /// The service reads SmtpPassword and SmsApiKey through XorTransform with key 235, so they
        /// are stored transformed the same way. The transform is its own inverse.
        /// </summary>
        private static string XorTransform(string text, int key)
        {
            string s = "";
            for (int i = 0; i < text.Length; i++)
            {
                // XOR with 235 changes only the low eight bits, so applying it twice restores the
                // text. For example, 'a' (97) becomes 138, and 138 ^ 235 gives 97 again.
                s = s + Char.ConvertFromUtf32(Convert.ToInt32(text[i]) ^ key);
            }
            return s;
        }

        private void LoadValues()
        {
            numHistoryNumberRows.Value = ToNumber(GetValue("HistoryNumberRows"), numHistoryNumberRows);
            // IndexOf returns -1 for an unknown or missing language, and Math.Max turns that into
            // index 0, "en-US".
            cbLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(languages, GetValue("Language")));
            chkMinimizeAtStart.Checked = ToBool(GetValue("MinimizeAtStart"));
            chkShowIconInTaskBar.Checked = ToBool(GetValue("ShowIconInTaskBar"));
            chkShowIconInSystemTray.Checked = ToBool(GetValue("ShowIconInSystemTray"));
            chkShowButtonText.Checked = ToBool(GetValue("ShowButtonText"));
            chkOnCloseMinimizeInSystemTray.Checked = ToBool(GetValue("OnCloseMinimizeInSystemTray"));
            chkRunAtWindowsStart.Checked = ToBool(GetValue("RunAtWindowsStart"));

            tbSmtpServer.Text = GetValue("SmtpServer");
            numSmtpPort.Value = ToNumber(GetValue("SmtpPort"), numSmtpPort);
            chkSmtpAuthentication.Checked = ToBool(GetValue("SmtpAuthentication"));
            tbSmtpUser.Text = GetValue("SmtpUser");
            // Stored values are transformed back here so the box shows readable text.
            tbSmtpPassword.Text = XorTransform(GetValue("SmtpPassword"), 235);
            cbSecureConnection.SelectedIndex = Math.Max(0, Array.IndexOf(secureConnections, GetValue("SecureConnection")));
            tbSmtpEmail.Text = GetValue("SmtpEmail");

            tbSmsApiKey.Text = XorTransform(GetValue("SmsApiKey"), 235);
            tbSmsSender.Text = GetValue("SmsSender");
            tbSmsLogin.Text = GetValue("SmsLogin");
            // SmsPassword, unlike SmtpPassword, is read and written without XorTransform.
            tbSmsPassword.Text = GetValue("SmsPassword");
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The cast to int makes the stored text a whole number, e.g. "25", matching what
            // ToNumber parses back.
            SetValue("HistoryNumberRows", (int)numHistoryNumberRows.Value);
            SetValue("Language", cbLanguage.SelectedItem);
            SetValue("MinimizeAtStart", chkMinimizeAtStart.Checked);
            SetValue("ShowIconInTaskBar", chkShowIconInTaskBar.Checked);
            SetValue("ShowIconInSystemTray", chkShowIconInSystemTray.Checked);
            SetValue("ShowButtonText", chkShowButtonText.Checked);
            SetValue("OnCloseMinimizeInSystemTray", chkOnCloseMinimizeInSystemTray.Checked);
            SetValue("RunAtWindowsStart", chkRunAtWindowsStart.Checked);

            SetValue("SmtpServer", tbSmtpServer.Text.Trim());
            SetValue("SmtpPort", (int)numSmtpPort.Value);
            SetValue("SmtpAuthentication", chkSmtpAuthentication.Checked);
            SetValue("SmtpUser", tbSmtpUser.Text.Trim());
            // Passwords are not trimmed, so leading or trailing spaces are kept. The API key is
            // trimmed before it is transformed.
            SetValue("SmtpPassword", XorTransform(tbSmtpPassword.Text, 235));
            SetValue("SecureConnection", cbSecureConnection.SelectedItem);
            SetValue("SmtpEmail", tbSmtpEmail.Text.Trim());

            SetValue("SmsApiKey", XorTransform(tbSmsApiKey.Text.Trim(), 235));
            SetValue("SmsSender", tbSmsSender.Text.Trim());
            SetValue("SmsLogin", tbSmsLogin.Text.Trim());
            SetValue("SmsPassword", tbSmsPassword.Text);

            // OK is returned only from this handler. The Cancel button's DialogResult closes the
            // dialog without touching the DataSet.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
