/*
 * Edits one row of DS_Main's first table through controls built in code. The constructor finds the
 * row by Name or makes a new one, InitializeComponent lays the controls out page by page and
 * registers each column-bound control in fields, and LoadValues copies the row into them. On OK,
 * btnOk_Click checks the name and folders. SaveValues then writes every registered control,
 * TaskDirection, the manual-schedule flag and the proxy settings back into the row, which is added
 * to the table only if it is new. The proxy controls are not in fields; they are mapped by hand to
 * the ftp_ or sftp_ columns chosen by the protocol.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// Editor for one backup task (TaskType below 100) in DS_Main's "Profile" table. The row is
    /// added or changed only when OK is pressed; MainForm then saves DS_Main. ProfileSyncForm
    /// reuses this editor for sync tasks (TaskType 100).
    /// </summary>
    public class ProfileBackupForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Chooses the sync variant: TaskType 100, another default name, other folder labels and
        /// other Options controls.
        /// </summary>
        private bool isSync;
        private DataSet DS_Main;
        /// <summary>
        /// The row being edited; for a new task it stays detached until OK adds it to the table.
        /// </summary>
        private DataRow row;
        /// <summary>
        /// True when no live row had the given name, including when isEdit was false; decides
        /// whether OK adds the row and which row NameIsUsed skips.
        /// </summary>
        private bool isNewRow;
        /// <summary>
        /// Stays empty until OK succeeds, so GetTaskName is empty after Cancel.
        /// </summary>
        private string taskName = "";

        /// <summary>
        /// Column name to the control that edits it. CheckBox holds a Boolean, ComboBox its
        /// SelectedIndex, NumericUpDown a number, DateTimePicker the ticks of a time of day, and
        /// TextBox a string.
        /// </summary>
        private Dictionary<string, Control> fields = new Dictionary<string, Control>();

        private TabControl tabControl1;
        private TabPage page;
        /// <summary>
        /// Top of the next row on the current page; AddPage resets it to 10 and each AddField moves
        /// it down 27 pixels.
        /// </summary>
        private int y;
        private Button btnOk;
        private Button btnCancel;
        /// <summary>
        /// Not in fields; TaskDirection is stored as 1 when rbFtp is checked and 0 otherwise. Both
        /// radios sit on the General page, so checking one clears the other.
        /// </summary>
        private RadioButton rbLocal;
        private RadioButton rbFtp;
        private TextBox tbName;
        private TextBox tbSource;
        private TextBox tbDestination;
        private TextBox tbFtpLocation;
        private ComboBox cbProtocol;
        /// <summary>
        /// Its items depend on the protocol and are refilled by cbProtocol_SelectedIndexChanged.
        /// </summary>
        private ComboBox cbProxyMethod;
        private TextBox tbProxyHost;
        private NumericUpDown numProxyPort;
        private CheckBox chkProxyAuth;
        private TextBox tbProxyUser;
        private TextBox tbProxyPassword;

        public ProfileBackupForm(bool isEdit, DataSet DS_Main, string taskName)
            : this(isEdit, DS_Main, taskName, false)
        {
        }

        /// <summary>
        /// Protected so a derived editor can pass isSync; the public constructor passes false.
        /// </summary>
        protected ProfileBackupForm(bool isEdit, DataSet DS_Main, string taskName, bool isSync)
        {
            this.DS_Main = DS_Main;
            this.isSync = isSync;

            if (isEdit)
            {
                // Rows marked Deleted are skipped before their Name is read, because reading a
                // field of a deleted row throws.
                foreach (DataRow dr in DS_Main.Tables[0].Rows)
                {
                    if (dr.RowState != DataRowState.Deleted && dr["Name"].ToString() == taskName)
                    {
                        row = dr;
                        break;
                    }
                }
            }
            // When editing, a name that is not found falls back to a new row rather than failing.
            if (row == null)
            {
                isNewRow = true;
                row = NewProfileRow();
            }

            // Layout comes after the row is chosen because InitializeComponent reads isSync, and
            // LoadValues needs both the row and the registered controls.
            InitializeComponent();
            LoadValues();
        }

        /// <summary>
        /// Name of the task as saved; MainForm selects it in the list after saving.
        /// </summary>
        public string GetTaskName
        {
            get { return taskName; }
        }

        /// <summary>
        /// A new row holds a value in every column, because the service converts each one when it
        /// loads the tasks, and a name not used by another task.
        /// </summary>
        private DataRow NewProfileRow()
        {
            // NewRow does not put the row in the table yet, so the loop in NameIsUsed does not see
            // it.
            DataRow dr = DS_Main.Tables[0].NewRow();
            // Zero values go in first, so the defaults below overwrite only the columns they name.
            FillEmpty(dr);
            dr["TaskType"] = isSync ? 100 : 0;
            dr["Enabled"] = true;
            dr["SubFolderLevel"] = 1;
            dr["CompressionQuality"] = 9;
            dr["ftp_Dest_HostPort"] = 21;
            dr["ftp_Dest_IsPassiveMode"] = true;
            dr["ftp_Dest_Location"] = "/";
            dr["ftp_Dest_ProxyPort"] = 1080;
            dr["sftp_Dest_ProxyPort"] = 1080;
            dr["SchedulerType"] = 4;
            dr["SchedulerType4_Manually"] = true;
            // Intervals are stored as TimeSpan ticks, the same form SaveValues writes from the
            // time pickers; one hour is 36,000,000,000 ticks.
            long oneHour = new TimeSpan(1, 0, 0).Ticks;
            dr["SchedulerType0_ExecuteEvery"] = oneHour;
            dr["SchedulerType2_ExecuteEvery"] = oneHour;
            dr["SchedulerType3_ExecuteEvery"] = oneHour;
            dr["TrayText"] = "%task name%: %status%";

            string baseName = isSync ? "New sync task" : "New backup task";
            string name = baseName;
            // Tries the base name, then "(2)", "(3)" and so on; e.g. with "New backup task" and
            // "New backup task (2)" taken, the row gets "New backup task (3)".
            for (int n = 2; NameIsUsed(name, null); n++)
                name = baseName + " (" + n + ")";
            dr["Name"] = name;
            return dr;
        }

        /// <summary>
        /// Empty columns get "", false or 0; an edited row saved before a column existed gets them
        /// too.
        /// </summary>
        private static void FillEmpty(DataRow dr)
        {
            foreach (DataColumn dc in dr.Table.Columns)
            {
                // AutoIncrement columns are left for the table to number.
                if (!dc.AutoIncrement && dr.IsNull(dc))
                    dr[dc] = EmptyValue(dc);
            }
        }

        private static object EmptyValue(DataColumn dc)
        {
            if (dc.DataType == typeof(string))
                return "";
            if (dc.DataType == typeof(bool))
                return false;
            // ChangeType turns the int 0 into the column's type, e.g. a Byte 0 or a Decimal 0.
            return Convert.ChangeType(0, dc.DataType);
        }

        /// <summary>
        /// The row's value, or the empty value of its column.
        /// </summary>
        private object Get(string column)
        {
            // Lets LoadValues read columns that are still DBNull on an edited row without writing
            // to the row.
            return row.IsNull(column) ? EmptyValue(row.Table.Columns[column]) : row[column];
        }

        private bool NameIsUsed(string name, DataRow except)
        {
            foreach (DataRow dr in DS_Main.Tables[0].Rows)
            {
                // except lets the edited row keep its own name; the comparison is exact and
                // case-sensitive, so "Task" and "task" count as different.
                if (dr != except && dr.RowState != DataRowState.Deleted && dr["Name"].ToString() == name)
                    return true;
            }
            return false;
        }

        #region layout

        /// <summary>
        /// Each Add call stacks its control below the previous one on the current page, so the call
        /// order is the order on screen; OK and Cancel sit below the tabs.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = isSync ? "Sync task" : "Backup task";
            this.ClientSize = new Size(560, 520);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;

            tabControl1 = new TabControl();
            tabControl1.Location = new Point(8, 8);
            tabControl1.Size = new Size(544, 466);
            this.Controls.Add(tabControl1);

            // General: name, source and destination
            AddPage("General");
            tbName = AddText("Name", "Task name:", false);
            AddCheck("Enabled", "Enabled");
            tbSource = AddText("SourceFolder", isSync ? "Folder 1:" : "Source folder:", false);
            AddBrowse(tbSource);
            rbLocal = AddRadio("Local or network folder");
            rbLocal.Name = "rbLocal";
            tbDestination = AddText("DestinationFolder", isSync ? "Folder 2:" : "Destination folder:", false);
            AddBrowse(tbDestination);
            rbFtp = AddRadio("FTP / SFTP server");
            rbFtp.Name = "rbFtp";
            cbProtocol = AddCombo("ftp_Dest_Protocol", "Protocol:", "FTP", "FTP with explicit SSL", "FTP with implicit SSL", "SFTP");
            cbProtocol.SelectedIndexChanged += new EventHandler(cbProtocol_SelectedIndexChanged);
            AddText("ftp_Dest_HostAddress", "Host:", false);
            AddNumber("ftp_Dest_HostPort", "Port:", 0, 65535);
            AddText("ftp_Dest_UserName", "User name:", false);
            AddText("ftp_Dest_UserPassword", "Password:", true);
            tbFtpLocation = AddText("ftp_Dest_Location", "Remote folder:", false);
            AddButton("...", new EventHandler(btnFtpBrowse_Click)).Name = "btnFtpBrowse";

            AddPage("Connection");
            AddCheck("ftp_Dest_IsPassiveMode", "Passive mode");
            AddCombo("ftp_Dest_TransferMode", "Transfer mode:", "Binary", "ASCII");
            cbProxyMethod = AddCombo(null, "Proxy:");
            tbProxyHost = AddText(null, "Proxy host:", false);
            numProxyPort = AddNumber(null, "Proxy port:", 0, 65535);
            chkProxyAuth = AddCheck(null, "Proxy needs a user name");
            tbProxyUser = AddText(null, "Proxy user:", false);
            tbProxyPassword = AddText(null, "Proxy password:", true);

            AddPage("Filters");
            AddCombo("IncludeSubFolder", "Subfolders:", "All", "Down to the level below", "None");
            AddNumber("SubFolderLevel", "Subfolder level:", 0, 1000);
            AddText("FolderFilter", "Folder filter (a, b):", false);
            AddCheck("FolderFilterIsInclude", "Folder filter includes (else excludes)");
            AddText("FileFilter", "File filter (*.doc, *.txt):", false);
            AddCheck("FileFilterIsInclude", "File filter includes (else excludes)");
            AddCheck("skipHidden", "Skip hidden files");
            AddCheck("skipSystem", "Skip system files");
            AddCheck("skipReadOnly", "Skip read-only files");

            AddPage("Options");
            if (isSync)
            {
                AddCombo("syncDirection", "Direction:", "Folder 1 to folder 2", "Folder 2 to folder 1", "Both ways");
                AddCombo("syncMirrorAction", "If a file exists:", "Keep it", "Overwrite older files", "Overwrite newer files", "Keep the larger file", "Keep the smaller file");
                AddCheck("syncDeleteNotExists", "Delete files that no longer exist on the other side");
            }
            else
            {
                AddCombo("ActionIfDestinationFileExists", "If a file exists:", "Skip", "Overwrite", "Overwrite if newer", "Overwrite if size differs");
                AddCheck("deleteIfNotExistsInSource", "Delete destination files missing in the source");
                AddCheck("deleteIfCopyIsSuccesful", "Delete source files after copying");
                AddCheck("deleteEmptyFoldersFromDestination", "Delete empty folders from the destination");
                AddCheck("deleteEmptyFoldersFromSource", "Delete empty folders from the source");
                AddCheck("zipCompression", "Compress into a zip file");
                AddText("archiveFolder", "Zip name (*Y4*M*D):", false);
                AddCombo("CompressionQuality", "Compression:", "None", "Best compression", "Best speed",
                    "Level 0", "Level 1", "Level 2", "Level 3", "Level 4", "Level 5", "Level 6", "Level 7", "Level 8", "Level 9");
                AddCombo("EncryptionMethod", "Encryption:", "None", "PKZip (weak)", "AES 128", "AES 256");
                AddText("zipPassword", "Zip password:", true);
            }

            AddPage("Schedule");
            AddCombo("SchedulerType", "Run:", "At an interval", "Daily", "Weekly", "Monthly", "Manually");
            AddTime("SchedulerType0_ExecuteEvery", "Interval (h:m:s):");
            AddTime("SchedulerType1_ExecuteAt", "Daily at:");
            AddTime("SchedulerType2_ExecuteAt", "Weekly at:");
            string[] days = new string[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
            for (int i = 0; i < 7; i++)
                AddCheck("SchedulerType2_Day" + (i + 1), days[i]);
            AddCheck("SchedulerType2_ExecuteEveryEnabled", "Weekly: repeat on the day");
            AddTime("SchedulerType2_ExecuteEvery", "Weekly repeat every:");
            string[] monthDays = new string[32];
            for (int i = 0; i < 31; i++)
                monthDays[i] = (i + 1).ToString();
            monthDays[31] = "Last";
            AddCombo("SchedulerType3_Day", "Monthly on day:", monthDays);
            AddTime("SchedulerType3_ExecuteAt", "Monthly at:");
            AddCheck("SchedulerType3_ExecuteEveryEnabled", "Monthly: repeat on the day");
            AddTime("SchedulerType3_ExecuteEvery", "Monthly repeat every:");
            AddCheck("SchedulerStartup", "Also run when the service starts");
            AddCheck("SchedulerShutdown", "Also run at shutdown");

            AddPage("Alerts");
            AddLabel("In the texts: %task name%, %status%, %date%, %time%, %files%, %total files%");
            y += 27;
            AddText("EmailRecepients", "E-mail to (a, b):", false);
            AddText("EmailSubject", "E-mail subject:", false);
            AddText("EmailText", "E-mail text:", false);
            AddStatusChecks("Email", "E-mail");
            AddText("SmsRecepients", "SMS to (a, b):", false);
            AddText("SmsText", "SMS text:", false);
            AddStatusChecks("Sms", "SMS");
            AddText("TrayText", "Tray text:", false);
            AddStatusChecks("Tray", "Tray");
            AddStatusChecks("Sound", "Sound");
            AddText("SoundSucceedFile", "Sound on success:", false);
            AddText("SoundWarningFile", "Sound on warning:", false);
            AddText("SoundPartlyFile", "Sound on partly:", false);
            AddText("SoundFailedFile", "Sound on failure:", false);

            btnOk = new Button();
            btnOk.Text = "OK";
            btnOk.Location = new Point(396, 484);
            btnOk.Click += new EventHandler(btnOk_Click);
            btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(477, 484);
            btnCancel.DialogResult = DialogResult.Cancel;
            this.Controls.Add(btnOk);
            this.Controls.Add(btnCancel);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            this.ResumeLayout(false);
        }

        private void AddPage(string text)
        {
            // Later Add calls place their controls on this page until the next AddPage.
            page = new TabPage(text);
            // Lets a page scroll when its rows run below its bottom edge.
            page.AutoScroll = true;
            tabControl1.TabPages.Add(page);
            y = 10;
        }

        private void AddLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            label.AutoSize = true;
            // Placed 3 pixels lower than the control's top so the text lines up with the control
            // beside it.
            label.Location = new Point(10, y + 3);
            page.Controls.Add(label);
        }

        /// <summary>
        /// Places a labelled control at the next row and registers it under its column, if any.
        /// </summary>
        private T AddField<T>(T control, string column, string label, int width) where T : Control
        {
            // A control without a label starts at the left margin, as check boxes and radio
            // buttons do, since they carry their own text.
            if (label != null)
                AddLabel(label);
            // Labelled controls start at x = 170, leaving room for the label at x = 10.
            control.Location = new Point(label != null ? 170 : 10, y);
            control.Width = width;
            page.Controls.Add(control);
            if (column != null)
            {
                // The column name also becomes the control's Name; the indexer replaces any
                // control registered earlier under the same column.
                control.Name = column;
                fields[column] = control;
            }
            // Each field takes 27 pixels, so the tenth field on a page starts at y = 10 + 9 × 27 =
            // 253.
            y += 27;
            return control;
        }

        private TextBox AddText(string column, string label, bool password)
        {
            TextBox tb = new TextBox();
            if (password)
                tb.UseSystemPasswordChar = true;
            return AddField(tb, column, label, 300);
        }

        private CheckBox AddCheck(string column, string text)
        {
            CheckBox chk = new CheckBox();
            chk.Text = text;
            return AddField(chk, column, null, 480);
        }

        private RadioButton AddRadio(string text)
        {
            RadioButton rb = new RadioButton();
            rb.Text = text;
            return AddField(rb, null, null, 480);
        }

        private ComboBox AddCombo(string column, string label, params string[] items)
        {
            ComboBox cb = new ComboBox();
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.Items.AddRange(items);
            return AddField(cb, column, label, 300);
        }

        private NumericUpDown AddNumber(string column, string label, int min, int max)
        {
            NumericUpDown num = new NumericUpDown();
            num.Minimum = min;
            num.Maximum = max;
            return AddField(num, column, label, 100);
        }

        private DateTimePicker AddTime(string column, string label)
        {
            DateTimePicker dtp = new DateTimePicker();
            dtp.Format = DateTimePickerFormat.Custom;
            dtp.CustomFormat = "HH:mm:ss";
            dtp.ShowUpDown = true;
            return AddField(dtp, column, label, 100);
        }

        /// <summary>
        /// A button at the right end of the row just added.
        /// </summary>
        private Button AddButton(string text, EventHandler handler)
        {
            Button btn = new Button();
            btn.Text = text;
            // y - 27 is the top of the row AddField placed last, so this must be called right
            // after the field it belongs to.
            btn.Location = new Point(476, y - 27);
            btn.Size = new Size(40, 22);
            btn.Click += handler;
            page.Controls.Add(btn);
            return btn;
        }

        private void AddBrowse(TextBox tb)
        {
            // The anonymous handler captures tb, so each browse button fills the text box it was
            // added for.
            AddButton("...", delegate(object sender, EventArgs e)
            {
                FolderBrowserDialog fbd = new FolderBrowserDialog();
                // Opens at the folder already typed in the box.
                fbd.SelectedPath = tb.Text;
                if (fbd.ShowDialog() == DialogResult.OK)
                    tb.Text = fbd.SelectedPath;
                fbd.Dispose();
            });
        }

        private void AddStatusChecks(string prefix, string text)
        {
            // Adds four check boxes bound to prefix plus Succeed, Warning, Partly and Failed, e.g.
            // EmailSucceed for the E-mail row.
            AddCheck(prefix + "Succeed", text + " on success");
            AddCheck(prefix + "Warning", text + " on warning");
            AddCheck(prefix + "Partly", text + " on partial success");
            AddCheck(prefix + "Failed", text + " on failure");
        }

        #endregion

        #region values

        private void LoadValues()
        {
            foreach (KeyValuePair<string, Control> f in fields)
            {
                // Get substitutes the empty value for DBNull, so each branch gets a value it can
                // convert. A stored tick count is shown as that time of day on today's date, e.g.
                // 36,000,000,000 ticks shows 01:00:00.
                object value = Get(f.Key);
                if (f.Value is CheckBox)
                    ((CheckBox)f.Value).Checked = Convert.ToBoolean(value);
                else if (f.Value is ComboBox)
                {
                    ComboBox cb = (ComboBox)f.Value;
                    // An index past the end is clamped to the last item, e.g. a stored 9 in a
                    // three-item combo selects index 2; with no items the result is -1, no
                    // selection.
                    cb.SelectedIndex = Math.Min(Convert.ToInt32(value), cb.Items.Count - 1);
                }
                else if (f.Value is NumericUpDown)
                {
                    NumericUpDown num = (NumericUpDown)f.Value;
                    // Clamped to Minimum..Maximum, because setting Value out of that range throws.
                    num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, Convert.ToDecimal(value)));
                }
                else if (f.Value is DateTimePicker)
                    ((DateTimePicker)f.Value).Value = DateTime.Today + new DateTime(Convert.ToInt64(value)).TimeOfDay;
                else
                    f.Value.Text = value.ToString();
            }
            // Only 1 means the server destination; any other stored value selects the local
            // folder.
            if (Convert.ToByte(Get("TaskDirection")) == 1)
                rbFtp.Checked = true;
            else
                rbLocal.Checked = true;
            // Forces FTP when no protocol ended up selected, so the proxy columns and proxy list
            // below have a protocol to follow.
            if (cbProtocol.SelectedIndex < 0)
                cbProtocol.SelectedIndex = 0;

            // The proxy of an SFTP server is kept in the sftp_ columns, that of an FTP server in
            // the ftp_ columns.
            string prefix = cbProtocol.SelectedIndex == 3 ? "sftp_Dest_" : "ftp_Dest_";
            // cbProxyMethod already holds the protocol's items, because setting cbProtocol's index
            // in the loop fired cbProtocol_SelectedIndexChanged; the stored code is clamped to the
            // last item.
            cbProxyMethod.SelectedIndex = Math.Min(Convert.ToInt32(Get(prefix + "ProxyMethod")), cbProxyMethod.Items.Count - 1);
            tbProxyHost.Text = Get(prefix + "ProxyHostname").ToString();
            // Clamped to the 0..65535 range of the NumericUpDown.
            numProxyPort.Value = Math.Min(65535, Math.Max(0, Convert.ToInt32(Get(prefix + "ProxyPort"))));
            chkProxyAuth.Checked = Convert.ToBoolean(Get(prefix + "ProxyAuth"));
            tbProxyUser.Text = Get(prefix + "ProxyUsername").ToString();
            tbProxyPassword.Text = Get(prefix + "ProxyPassword").ToString();
        }

        private void SaveValues()
        {
            foreach (KeyValuePair<string, Control> f in fields)
            {
                object value;
                // Each type yields what LoadValues reads back: a Boolean, an index (0 when nothing
                // is selected), a Decimal, a time-of-day tick count whose date part is dropped, or
                // text. Password boxes are stored untrimmed so leading or trailing spaces stay
                // part of the password.
                if (f.Value is CheckBox)
                    value = ((CheckBox)f.Value).Checked;
                else if (f.Value is ComboBox)
                    value = Math.Max(0, ((ComboBox)f.Value).SelectedIndex);
                else if (f.Value is NumericUpDown)
                    value = ((NumericUpDown)f.Value).Value;
                else if (f.Value is DateTimePicker)
                    value = ((DateTimePicker)f.Value).Value.TimeOfDay.Ticks;
                else if (((TextBox)f.Value).UseSystemPasswordChar)
                    value = f.Value.Text;
                else
                    value = f.Value.Text.Trim();
                // ChangeType fits each value to the column type; e.g. if the column is Int32, a
                // Decimal 21 from a NumericUpDown becomes 21.
                row[f.Key] = Convert.ChangeType(value, row.Table.Columns[f.Key].DataType);
            }
            row["TaskDirection"] = rbFtp.Checked ? 1 : 0;
            // Follows the Run combo: index 4, Manually, sets it true and any other index sets it
            // false.
            row["SchedulerType4_Manually"] = Convert.ToByte(row["SchedulerType"]) == 4;

            // The same protocol test as in LoadValues picks the columns, so proxy settings made
            // under SFTP go only into the sftp_ columns and the ftp_ ones keep their values.
            string prefix = cbProtocol.SelectedIndex == 3 ? "sftp_Dest_" : "ftp_Dest_";
            row[prefix + "ProxyMethod"] = Math.Max(0, cbProxyMethod.SelectedIndex);
            row[prefix + "ProxyHostname"] = tbProxyHost.Text.Trim();
            // The NumericUpDown's Decimal is cast to int here.
            row[prefix + "ProxyPort"] = (int)numProxyPort.Value;
            row[prefix + "ProxyAuth"] = chkProxyAuth.Checked;
            row[prefix + "ProxyUsername"] = tbProxyUser.Text.Trim();
            row[prefix + "ProxyPassword"] = tbProxyPassword.Text;
        }

        #endregion

        /// <summary>
        /// The proxy types differ between FTP and SFTP; the codes are those the service maps.
        /// </summary>
        private void cbProtocol_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The previous selection is kept by index across the refill, not by name; e.g. SITE at
            // index 2 under FTP becomes HTTP 1.0 at index 2 under SFTP, and index 6 clamps to 3.
            int selected = cbProxyMethod.SelectedIndex;
            cbProxyMethod.Items.Clear();
            if (cbProtocol.SelectedIndex == 3)
                cbProxyMethod.Items.AddRange(new string[] { "None", "HTTP 1.1", "HTTP 1.0", "SOCKS5" });
            else
                cbProxyMethod.Items.AddRange(new string[] { "None", "HTTP 1.1", "SITE", "USER", "HTTP 1.0", "SOCKS5", "SOCKS4" });
            cbProxyMethod.SelectedIndex = Math.Max(0, Math.Min(selected, cbProxyMethod.Items.Count - 1));
        }

        /// <summary>
        /// Opens the remote folder picker with the connection values as they stand in the form.
        /// </summary>
        private void btnFtpBrowse_Click(object sender, EventArgs e)
        {
            // Uses the form's unsaved values, so a server can be browsed before OK without
            // touching the row.
            FtpFolderDialogForm ffd = new FtpFolderDialogForm(cbProtocol.SelectedIndex,
                ((TextBox)fields["ftp_Dest_HostAddress"]).Text.Trim(),
                (int)((NumericUpDown)fields["ftp_Dest_HostPort"]).Value,
                ((TextBox)fields["ftp_Dest_UserName"]).Text.Trim(),
                ((TextBox)fields["ftp_Dest_UserPassword"]).Text,
                ((CheckBox)fields["ftp_Dest_IsPassiveMode"]).Checked,
                Math.Max(0, ((ComboBox)fields["ftp_Dest_TransferMode"]).SelectedIndex),
                Math.Max(0, cbProxyMethod.SelectedIndex), tbProxyHost.Text.Trim(), (int)numProxyPort.Value,
                chkProxyAuth.Checked, tbProxyUser.Text.Trim(), tbProxyPassword.Text);
            // An empty selection leaves the remote folder as it was; a chosen folder also switches
            // the task to the server destination.
            if (ffd.ShowDialog() == DialogResult.OK && ffd.getSelectedFolder != "")
            {
                tbFtpLocation.Text = ffd.getSelectedFolder;
                rbFtp.Checked = true;
            }
            // Disposed here because a form shown with ShowDialog is not disposed when it closes.
            ffd.Dispose();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = tbName.Text.Trim();
            // For a new row null is passed because the row is not in the table yet; for an edit
            // the row itself is skipped, so an unchanged name passes.
            if (name == "" || NameIsUsed(name, isNewRow ? null : row))
            {
                MessageBox.Show("Enter a task name that no other task uses.", "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                tabControl1.SelectedIndex = 0;
                tbName.Focus();
                return;
            }
            // The service needs the source folder, and the destination folder of a local task.
            TextBox emptyFolder = tbSource.Text.Trim() == "" ? tbSource : rbLocal.Checked && tbDestination.Text.Trim() == "" ? tbDestination : null;
            // The source is tested first, so with both boxes empty the focus goes to the source; a
            // server task needs no local destination.
            if (emptyFolder != null)
            {
                MessageBox.Show("Choose the folders of the task.", "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                tabControl1.SelectedIndex = 0;
                emptyFolder.Focus();
                return;
            }
            // Fills columns still DBNull on an edited row before SaveValues, which writes only the
            // columns it knows.
            FillEmpty(row);
            SaveValues();
            // Only here does a new row join the table; Cancel before this point leaves DS_Main
            // without it.
            if (isNewRow)
                DS_Main.Tables[0].Rows.Add(row);
            // The trimmed name just checked, the same text SaveValues wrote from tbName.
            taskName = name;
            // OK has no DialogResult of its own, so it is set only after the checks pass; a failed
            // check returns and keeps the dialog open.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
