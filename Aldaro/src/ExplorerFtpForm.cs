/*
 * Looks up the task's row by Name and copies its destination settings into the FTP or the SFTP
 * client, as the protocol decides. On Shown it connects, changes to the destination location and
 * lists it; the buttons start disabled and are enabled only after that succeeds. Navigation goes
 * through ChangeDirectory, which sets the directory on the client that isSftp selects and then
 * relists. Each transfer runs modally in DownloadUploadProgressForm with both clients passed by
 * ref, and a relist follows it. When the form closes, each connected client is disconnected, and
 * both are disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using KellermanSoftware.NetFtpLibrary;
using KellermanSoftware.NetSFtpLibrary;

namespace Aldaro
{
    /// <summary>
    /// Browses a task's FTP or SFTP destination with the task's connection settings, and
    /// downloads or uploads through DownloadUploadProgressForm. The selected remote files and
    /// folders are downloaded into a local folder; local files, or a whole local folder, are
    /// uploaded into the folder shown.
    /// </summary>
    public class ExplorerFtpForm : System.Windows.Forms.Form
    {
        private FileIconCollection col;
        /// <summary>
        /// Set by SetConnection, this chooses the client for every later remote call.
        /// </summary>
        private bool isSftp;
        /// <summary>
        /// This is the remote starting folder; SetConnection replaces an empty value with "/".
        /// </summary>
        private string location = "/";

        /// <summary>
        /// The task's source folder, where the folder dialogs start.
        /// </summary>
        private string sourceFolder = "";

        /// <summary>
        /// Both clients exist whatever the protocol, because DownloadUploadProgressForm attaches
        /// its handlers to both.
        /// </summary>
        private FTP ftp = new FTP("LICENSE_USER", "FTP_LICENSE_KEY");
        private SFTP sftp = new SFTP("LICENSE_USER", "SFTP_LICENSE_KEY");

        private TextBox tbPath;
        private Button btnUp;
        private Button btnRefresh;
        private Button btnDownload;
        private Button btnUploadFiles;
        private Button btnUploadFolder;
        private ListView listView1;

        public ExplorerFtpForm(DataSet DS_Main, string taskName, ref FileIconCollection col)
        {
            this.col = col;
            InitializeComponent();
            this.listView1.SmallImageList = col.SmallImageList;
            this.Text = taskName;
            // If no row matches, neither client is configured and the title stays the bare task
            // name.
            foreach (DataRow row in DS_Main.Tables[0].Rows)
            {
                if (row.RowState != DataRowState.Deleted && row["Name"].ToString() == taskName)
                {
                    SetConnection(row);
                    // The host and location are joined with no separator; with the default
                    // location, the title ends in the host followed by "/".
                    this.Text = taskName + " - " + row["ftp_Dest_HostAddress"] + location;
                    break;
                }
            }
        }

        /// <summary>
        /// Protocol 3 is SFTP; otherwise FTP, with explicit SSL for 1. Proxy codes are those the
        /// service maps for the same columns.
        /// </summary>
        private void SetConnection(DataRow row)
        {
            byte protocol = Convert.ToByte(row["ftp_Dest_Protocol"]);
            isSftp = protocol == 3;
            location = row["ftp_Dest_Location"].ToString();
            sourceFolder = row["SourceFolder"].ToString();
            // An empty location falls back to the remote root.
            if (location == "")
                location = "/";

            if (isSftp)
            {
                sftp.HostAddress = row["ftp_Dest_HostAddress"].ToString();
                sftp.Port = Convert.ToInt32(row["ftp_Dest_HostPort"]);
                sftp.UserName = row["ftp_Dest_UserName"].ToString();
                sftp.Password = row["ftp_Dest_UserPassword"].ToString();
                byte proxyMethod = Convert.ToByte(row["sftp_Dest_ProxyMethod"]);
                if (proxyMethod > 0)
                {
                    // Proxy codes 1 and 2 both map to HTTP, and 3 maps to SOCKS5. A higher code
                    // still copies the host, port and credentials but leaves Proxy.Type as it was.
                    if (proxyMethod == 1 || proxyMethod == 2)
                        sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.HTTP;
                    else if (proxyMethod == 3)
                        sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.SOCKS5;
                    sftp.Proxy.Host = row["sftp_Dest_ProxyHostname"].ToString();
                    sftp.Proxy.Port = Convert.ToInt32(row["sftp_Dest_ProxyPort"]);
                    if (Convert.ToBoolean(row["sftp_Dest_ProxyAuth"]))
                    {
                        sftp.Proxy.UserName = row["sftp_Dest_ProxyUsername"].ToString();
                        sftp.Proxy.Password = row["sftp_Dest_ProxyPassword"].ToString();
                    }
                }
                sftp.OverwriteFiles = true;
                sftp.OverwriteReadOnlyFiles = true;
            }
            else
            {
                ftp.HostAddress = row["ftp_Dest_HostAddress"].ToString();
                ftp.Port = Convert.ToInt32(row["ftp_Dest_HostPort"]);
                ftp.UserName = row["ftp_Dest_UserName"].ToString();
                ftp.Password = row["ftp_Dest_UserPassword"].ToString();
                ftp.UsePassive = Convert.ToBoolean(row["ftp_Dest_IsPassiveMode"]);
                // Only transfer mode 1 turns binary off; any other value transfers in binary.
                ftp.UseBinary = Convert.ToByte(row["ftp_Dest_TransferMode"]) != 1;
                ftp.EnableSSL = protocol == 1;
                byte proxyMethod = Convert.ToByte(row["ftp_Dest_ProxyMethod"]);
                if (proxyMethod > 0)
                {
                    KellermanSoftware.NetFtpLibrary.ProxyType[] types = new KellermanSoftware.NetFtpLibrary.ProxyType[] {
                        KellermanSoftware.NetFtpLibrary.ProxyType.ftpHTTP11, KellermanSoftware.NetFtpLibrary.ProxyType.ftpSITE,
                        KellermanSoftware.NetFtpLibrary.ProxyType.ftpUSER, KellermanSoftware.NetFtpLibrary.ProxyType.ftpHTTP10,
                        KellermanSoftware.NetFtpLibrary.ProxyType.ftpSOCKS5, KellermanSoftware.NetFtpLibrary.ProxyType.ftpSOCKS4 };
                    // The proxy code indexes this table from 1, so code 1 gives ftpHTTP11 and 5
                    // gives ftpSOCKS5. A code above 6 leaves Type unchanged but still applies the
                    // host, port and credentials.
                    if (proxyMethod <= types.Length)
                        ftp.Proxy.Type = types[proxyMethod - 1];
                    ftp.Proxy.Host = row["ftp_Dest_ProxyHostname"].ToString();
                    ftp.Proxy.Port = Convert.ToInt32(row["ftp_Dest_ProxyPort"]);
                    if (Convert.ToBoolean(row["ftp_Dest_ProxyAuth"]))
                    {
                        ftp.Proxy.UserName = row["ftp_Dest_ProxyUsername"].ToString();
                        ftp.Proxy.Password = row["ftp_Dest_ProxyPassword"].ToString();
                    }
                }
                ftp.OverwriteFiles = true;
                ftp.OverwriteReadOnlyFiles = true;
            }
        }

        /// <summary>
        /// The buttons are built from parallel arrays, where index i of texts and handlers belongs
        /// to button i, so a new button needs an entry in all three. Every button starts disabled
        /// until Shown connects.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbPath = new TextBox();
            this.btnUp = new Button();
            this.btnRefresh = new Button();
            this.btnDownload = new Button();
            this.btnUploadFiles = new Button();
            this.btnUploadFolder = new Button();
            this.listView1 = new ListView();
            this.SuspendLayout();

            Button[] buttons = new Button[] { btnUp, btnRefresh, btnDownload, btnUploadFiles, btnUploadFolder };
            string[] texts = new string[] { "Up", "Refresh", "Download...", "Upload files...", "Upload folder..." };
            EventHandler[] handlers = new EventHandler[] { btnUp_Click, btnRefresh_Click, btnDownload_Click, btnUploadFiles_Click, btnUploadFolder_Click };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Text = texts[i];
                buttons[i].Location = new Point(8 + i * 100, 8);
                buttons[i].Size = new Size(96, 23);
                buttons[i].Enabled = false;
                buttons[i].Click += handlers[i];
                this.Controls.Add(buttons[i]);
            }
            this.tbPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbPath.Location = new Point(8, 38);
            this.tbPath.Size = new Size(624, 20);
            this.tbPath.ReadOnly = true;

            this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView1.Location = new Point(8, 64);
            this.listView1.Size = new Size(624, 354);
            this.listView1.View = View.Details;
            this.listView1.FullRowSelect = true;
            this.listView1.Columns.Add("Name", 400);
            this.listView1.Columns.Add("Size", 120, HorizontalAlignment.Right);
            this.listView1.DoubleClick += new EventHandler(listView1_DoubleClick);

            this.ClientSize = new Size(640, 426);
            this.Controls.Add(this.tbPath);
            this.Controls.Add(this.listView1);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Shown += new EventHandler(ExplorerFtpForm_Shown);
            this.FormClosed += new FormClosedEventHandler(ExplorerFtpForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void ExplorerFtpForm_Shown(object sender, EventArgs e)
        {
            // Paints the form before the blocking connect, so the window is not left blank behind
            // the wait cursor.
            this.Refresh();
            this.Cursor = Cursors.WaitCursor;
            try
            {
                if (isSftp)
                {
                    sftp.Connect();
                    sftp.CurrentDirectory = location;
                }
                else
                {
                    ftp.Connect();
                    ftp.CurrentDirectory = location;
                }
                // This is reached only after the connect and the directory change succeed. On
                // failure the buttons stay disabled and the form can only be closed.
                foreach (Control c in this.Controls)
                    if (c is Button)
                        c.Enabled = true;
                ShowListing();
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Default;
                MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            this.Cursor = Cursors.Default;
        }

        private void ExplorerFtpForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Disconnect errors are swallowed so that both clients are still disposed.
            try
            {
                if (ftp.IsConnected)
                    ftp.Disconnect();
                if (sftp.IsConnected)
                    sftp.Disconnect();
            }
            catch
            {
            }
            ftp.Dispose();
            sftp.Dispose();
        }

        private string CurrentDirectory
        {
            // Reads and writes go to whichever client isSftp selects, so callers never branch on
            // protocol themselves.
            get { return isSftp ? sftp.CurrentDirectory : ftp.CurrentDirectory; }
            set
            {
                if (isSftp)
                    sftp.CurrentDirectory = value;
                else
                    ftp.CurrentDirectory = value;
            }
        }

        /// <summary>
        /// Folders first, then files; a folder's item is tagged true.
        /// </summary>
        private void ShowListing()
        {
            // The listing is gathered into two lists before the view is touched, so a listing that
            // throws leaves the old items on screen. Folders then come before files, each group in
            // the order the server returned.
            List<ListViewItem> folders = new List<ListViewItem>();
            List<ListViewItem> files = new List<ListViewItem>();
            if (isSftp)
            {
                foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo fi in sftp.GetDirectoryListing())
                    AddItem(fi.FileName, fi.IsDirectory, fi.SizeInBytes, folders, files);
            }
            else
            {
                foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo fi in ftp.GetDirectoryListing())
                    AddItem(fi.FileName, fi.IsDirectory, fi.SizeInBytes, folders, files);
            }
            listView1.BeginUpdate();
            listView1.Items.Clear();
            listView1.Items.AddRange(folders.ToArray());
            listView1.Items.AddRange(files.ToArray());
            listView1.EndUpdate();
            tbPath.Text = CurrentDirectory;
        }

        private void AddItem(string name, bool isDirectory, long size, List<ListViewItem> folders, List<ListViewItem> files)
        {
            // The "." and ".." entries are dropped; the Up button handles the way back.
            if (name == "." || name == "..")
                return;
            ListViewItem li = new ListViewItem(name);
            li.SubItems.Add(isDirectory ? "" : size.ToString("N0"));
            // Tag holds the isDirectory bool. Double-click and Download unbox it, so every item in
            // the list must carry a bool Tag.
            li.Tag = isDirectory;
            // The icon is looked up by name alone, as no local path exists for a remote entry.
            li.ImageIndex = col.GetIconIndex(name, isDirectory);
            if (isDirectory)
                folders.Add(li);
            else
                files.Add(li);
        }

        /// <summary>
        /// A failed directory change or listing is reported, and the old listing stays. The cursor
        /// is restored in both cases.
        /// </summary>
        private void ChangeDirectory(string directory)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                CurrentDirectory = directory;
                ShowListing();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            this.Cursor = Cursors.Default;
        }

        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            // The folder name is appended to CurrentDirectory with no separator added.
            if (listView1.SelectedItems.Count > 0 && (bool)listView1.SelectedItems[0].Tag)
                ChangeDirectory(CurrentDirectory + listView1.SelectedItems[0].Text);
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            ChangeDirectory(isSftp ? sftp.ParentDirectory : ftp.ParentDirectory);
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            ChangeDirectory(CurrentDirectory);
        }

        private void RunTransfer(List<string> files, List<string> folders, List<string> destinations, bool isDownload, string localPath)
        {
            // Both clients are passed by ref together with isSftp. After the modal dialog closes,
            // the progress form is disposed and the current directory is relisted to show any
            // changes.
            DownloadUploadProgressForm duForm = new DownloadUploadProgressForm(ref ftp, ref sftp, isSftp,
                files, folders, destinations, isDownload, localPath);
            duForm.ShowDialog(this);
            duForm.Dispose();
            ChangeDirectory(CurrentDirectory);
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
                return;
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // The local folder dialog starts at the task's source folder.
            fbd.SelectedPath = sourceFolder;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                List<string> files = new List<string>();
                List<string> folders = new List<string>();
                foreach (ListViewItem li in listView1.SelectedItems)
                {
                    // Selected names are split by their bool Tag into folder and file names
                    // relative to the current remote directory. A download needs no destinations;
                    // the chosen local folder is the target.
                    if ((bool)li.Tag)
                        folders.Add(li.Text);
                    else
                        files.Add(li.Text);
                }
                RunTransfer(files, folders, new List<string>(), true, fbd.SelectedPath);
            }
            fbd.Dispose();
        }

        private void btnUploadFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                List<string> files = new List<string>();
                List<string> destinations = new List<string>();
                // Files and destinations are parallel lists matched by index. An empty destination
                // means the folder currently shown.
                foreach (string file in ofd.FileNames)
                {
                    files.Add(ToBackslashPath(file));
                    destinations.Add("");
                }
                RunTransfer(files, new List<string>(), destinations, false, "");
            }
            ofd.Dispose();
        }

        /// <summary>
        /// Every file of the folder goes into the same relative remote folder; an empty folder is
        /// sent as the marker entry that only creates the remote folder.
        /// </summary>
        private void btnUploadFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.SelectedPath = sourceFolder;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                List<string> files = new List<string>();
                List<string> destinations = new List<string>();
                DirectoryInfo di = new DirectoryInfo(fbd.SelectedPath);
                // Recursion starts with the chosen folder's own name, so uploading C:\Work\Docs
                // puts its files under Docs in the folder shown.
                CollectUpload(di, di.Name, files, destinations);
                RunTransfer(files, new List<string>(), destinations, false, "");
            }
            fbd.Dispose();
        }

        private void CollectUpload(DirectoryInfo di, string destination, List<string> files, List<string> destinations)
        {
            // Both arrays are read up front, so the empty check below sees only this level's files
            // and subfolders.
            FileInfo[] fileInfos = di.GetFiles();
            DirectoryInfo[] subFolders = di.GetDirectories();
            foreach (FileInfo fi in fileInfos)
            {
                files.Add(ToBackslashPath(fi.FullName));
                destinations.Add(destination);
            }
            // A folder with neither files nor subfolders gets the marker entry under its own path,
            // which creates it remotely. A folder that holds only subfolders needs no marker, as
            // its subfolders' destinations already include its path.
            if (fileInfos.Length == 0 && subFolders.Length == 0)
            {
                files.Add(ToBackslashPath(di.FullName) + "\\r234dedfghygdswertfer");
                destinations.Add(destination);
            }
            foreach (DirectoryInfo sub in subFolders)
                CollectUpload(sub, destination + "/" + sub.Name, files, destinations);
        }

        /// <summary>
        /// DownloadUploadProgressForm takes the remote name from the last '\' segment of a local
        /// path.
        /// </summary>
        private static string ToBackslashPath(string path)
        {
            // Where the separator is already '\', this returns the path unchanged; where it is
            // '/', "a/b.txt" becomes "a\b.txt".
            return path.Replace(Path.DirectorySeparatorChar, '\\');
        }
    }
}
