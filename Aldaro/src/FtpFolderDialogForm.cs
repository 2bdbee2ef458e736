/*
 * Lets the user browse a remote FTP (with or without SSL) or SFTP server as a folder tree, then
 * pick a folder there or create one. Connection settings come in through the constructor.
 * Connecting and each directory listing run on a short-lived worker thread while the UI thread
 * pumps messages with DoEvents until that thread ends. The worker leaves its results in shared
 * fields that UI code reads afterwards, and library command, response and failure events go to a
 * coloured log list through Invoke. Every folder node gets a placeholder child so it can be
 * expanded, and expanding it lists that folder from the server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using KellermanSoftware.NetFtpLibrary;
using KellermanSoftware.NetSFtpLibrary;
using Aldaro;
using System.Resources;

namespace Aldaro {
    /// <summary>
    /// Modal folder picker for a remote server. It closes with DialogResult.OK and
    /// getSelectedFolder set to an absolute path, or with DialogResult.Cancel. Both close paths
    /// disconnect and dispose the two clients first.
    /// </summary>
    public class FtpFolderDialogForm : Form {

        private IContainer components;
        /// <summary>
        /// Nodes[0] is the single root node and stands for "/". Every other node's text is one
        /// folder name, and a node's remote path is rebuilt by joining the texts of its ancestors
        /// below the root.
        /// </summary>
        TreeView treeView1;
        Button btnConnect;
        Button btnDisconnect;
        Button btnSelect;
        Button btnNewFolder;
        Button btnCancel;
        /// <summary>
        /// Index 0 and index 1 are the two folder images. Nodes get index 1 when listed with
        /// children and index 0 otherwise or when collapsed.
        /// </summary>
        ImageList imageList1;

        /// <summary>
        /// 3 selects SFTP. Any other value uses the FTP client, where 1 turns SSL on and 0 or 2
        /// turn it off.
        /// </summary>
        private int protocol;
        private string hostAddress;
        private int port;
        private string username;
        private string password;
        private bool IsPassiveMode;
        /// <summary>
        /// 0 sets binary transfers and 1 sets ASCII. Any other value leaves the library default.
        /// </summary>
        private int TransferMode;

        /// <summary>
        /// 0 or less means no proxy. Positive values mean different proxy types for the two
        /// clients; the mapping is in TheadFtpConnect.
        /// </summary>
        private int ftp_Dest_ProxyMethod;
        private string ftp_Dest_ProxyHostname = "";
        private int ftp_Dest_ProxyPort = 1080;
        private bool ftp_Dest_ProxyAuth;
        private string ftp_Dest_ProxyUsername = "";
        private string ftp_Dest_ProxyPassword = "";
        /// <summary>
        /// Stays empty until btnSelect_Click stores a path. Callers read it through
        /// getSelectedFolder.
        /// </summary>
        private string selectedFolder = "";

        /// <summary>
        /// Both clients always exist, but only the one matching protocol is used. TheadFtpConnect
        /// disposes and replaces it on each connect, so no reference to it should be kept across a
        /// connect.
        /// </summary>
        FTP ftp = new FTP("LICENSE_USER", "FTP_LICENSE_KEY");
        SFTP sftp = new SFTP("LICENSE_USER", "SFTP_LICENSE_KEY");

        /// <summary>
        /// Written by the worker thread in TheadGetRawDirectoryListing and read by the UI thread
        /// only after that thread has ended. Callers reset this and sftp_fileInfos before each
        /// listing, so a failed listing reads as empty and adds no nodes.
        /// </summary>
        string _RawDirectoryListing = "";
        List<KellermanSoftware.NetSFtpLibrary.FTPFileInfo> sftp_fileInfos = new List<KellermanSoftware.NetSFtpLibrary.FTPFileInfo>();
        private ListView listView2;
        private ColumnHeader columnHeader5;
        /// <summary>
        /// Set only around the programmatic root expansion in load_FtpList. The root's children are
        /// already filled there, so BeforeExpand must not list them again.
        /// </summary>
        private bool disableExpandAfterConnect;
        /// <summary>
        /// True while BeforeExpand lists a folder. Its DoEvents loop may deliver another
        /// expansion, which is cancelled rather than started on the same client.
        /// </summary>
        private bool expandIsListing;

        /// <summary>
        /// Only stores the settings. No connection is made until the form is first shown.
        /// </summary>
        public FtpFolderDialogForm(int _protocol, string _hostAddress, int _port, string _username,
            string _password, bool _IsPassiveMode, int _TransferMode,
			int _ftp_Dest_ProxyMethod, string _ftp_Dest_ProxyHostname,
			int _ftp_Dest_ProxyPort, bool _ftp_Dest_ProxyAuth,
			string _ftp_Dest_ProxyUsername, string _ftp_Dest_ProxyPassword) {

            InitializeComponent();

            this.protocol = _protocol;
            this.hostAddress = _hostAddress;
            this.port = _port;
            this.username = _username;
            this.password = _password;
            this.IsPassiveMode = _IsPassiveMode;
            this.TransferMode = _TransferMode;

            this.ftp_Dest_ProxyMethod = _ftp_Dest_ProxyMethod;
            this.ftp_Dest_ProxyHostname = _ftp_Dest_ProxyHostname;
            this.ftp_Dest_ProxyPort = _ftp_Dest_ProxyPort;
            this.ftp_Dest_ProxyAuth = _ftp_Dest_ProxyAuth;
            this.ftp_Dest_ProxyUsername = _ftp_Dest_ProxyUsername;
            this.ftp_Dest_ProxyPassword = _ftp_Dest_ProxyPassword;

        }

        private void FtpFolderDialogForm_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refresh paints the form before the blocking work, so it is visible while connecting. The
        /// connect thread is waited on with DoEvents rather than Join so that Invoke calls from log
        /// events can run on this thread. Buttons are then enabled to match the connection state,
        /// and the root listing is loaded.
        /// </summary>
        private void FtpFolderDialogForm_Shown(object sender, EventArgs e)
        {

            this.Refresh();
            this.Cursor = Cursors.WaitCursor;

            try
            {
                Thread connectThread = new Thread(TheadFtpConnect);
                connectThread.Start();
                while (connectThread.IsAlive)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                if (ftp.IsConnected || sftp.IsConnected)
                {
                    treeView1.Enabled = true;
                    btnConnect.Enabled = false;
                    btnDisconnect.Enabled = true;

                    if (treeView1.SelectedNode != null)
                    {
                        btnSelect.Enabled = true;
                        btnNewFolder.Enabled = true;
                    }
                }
                else
                {
                    treeView1.Enabled = false;
                    btnConnect.Enabled = true;
                    btnDisconnect.Enabled = false;
                    btnSelect.Enabled = false;
                    btnNewFolder.Enabled = false;
                }

                load_FtpList();

            }
            catch (Exception)
            {
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Runs on a worker thread. A fresh client replaces the old one, so the log handlers are
        /// attached exactly once to the instance in use. Connect errors are logged in red rather
        /// than thrown, and callers learn the outcome only from IsConnected.
        /// </summary>
        private void TheadFtpConnect()
        {
            try
            {
                if (protocol == 3) //sftp
                {
					// The disposed instance is replaced on the next line, which also drops any
					// handlers attached to it.
					sftp.Dispose();
					sftp = new SFTP("LICENSE_USER", "SFTP_LICENSE_KEY");
                    sftp.CommandSentEvent += new SFTP.CommandSentEventHandler(sftp_CommandSentEvent);
                    sftp.ResponseReceivedEvent += new SFTP.ResponseReceivedEventHandler(sftp_ResponseReceivedEvent);

					sftp.HostAddress = hostAddress;
					sftp.Port = port;
					sftp.UserName = username;
					sftp.Password = password;
                    sftp.SshKeyFile = "";
                    sftp.SshPassphrase = "";

					// For SFTP, 1 is HTTP, 2 is SOCKS4 and 3 is SOCKS5. Another positive value
					// leaves Type unchanged but still sets host and port.
					if (ftp_Dest_ProxyMethod > 0)
					{
						if (ftp_Dest_ProxyMethod == 1) {
							sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.HTTP;
						}
						//SOCKS 4
						else if (ftp_Dest_ProxyMethod == 2) {
							sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.SOCKS4;
						}
						//SOCKS5
						else if (ftp_Dest_ProxyMethod == 3) {
							sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.SOCKS5;
						}
                    
						sftp.Proxy.Host = ftp_Dest_ProxyHostname;
						sftp.Proxy.Port = ftp_Dest_ProxyPort;
						if (ftp_Dest_ProxyAuth) {
							sftp.Proxy.UserName = ftp_Dest_ProxyUsername;
							sftp.Proxy.Password = ftp_Dest_ProxyPassword;
						}
					}

					sftp.OverwriteFiles = true;
					sftp.OverwriteReadOnlyFiles = true;

                    try {
                        sftp.Connect();
                    }
					catch (Exception ex) {
                        addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message1") + "    " + ex.Message, "red");
					}

                    // CalcHourDifference is called only once the connect succeeded.
                    if (sftp.IsConnected)
                    {
                        sftp.CalcHourDifference();
                    }
                }
                else
                {
                    ftp.Dispose();
                    ftp = new FTP("LICENSE_USER", "FTP_LICENSE_KEY");
                    ftp.CommandSentEvent += new FTP.CommandSentEventHandler(ftp_CommandSentEvent);
                    ftp.ResponseReceivedEvent += new FTP.ResponseReceivedEventHandler(ftp_ResponseReceivedEvent);
                    ftp.FailureEvent += new FTP.FailureEventHandler(ftp_FailureEvent);

                    ftp.HostAddress = hostAddress;
                    ftp.Port = port;
                    ftp.UserName = username;
                    ftp.Password = password;
                    ftp.UsePassive = IsPassiveMode;
					if (TransferMode == 0) {
						ftp.UseBinary = true;
					}
					else if (TransferMode == 1) {
						ftp.UseBinary = false;
					}
					// Protocol 3 never reaches this branch, so only 0, 1 and 2 are mapped here.
					// Any other value leaves EnableSSL at its default.
					if (protocol == 0 || protocol == 2) {
                        ftp.EnableSSL = false;
                    }
                    else if (protocol == 1)
                    {
                        ftp.EnableSSL = true;
                    }
					// For FTP the numbering differs from SFTP: 1 is SOCKS5, 2 FTPSite, 3
					// UserAtSite, 4 PerformProxyLogin, 5 HTTP and 6 OPEN.
					if (ftp_Dest_ProxyMethod > 0) {
						//SOCKS 5
						if (ftp_Dest_ProxyMethod == 1) {
							ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.SOCKS5;
						}
						//FTP Site
						else if (ftp_Dest_ProxyMethod == 2) {
							ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.FTPSite;
						}
						//UserAtSite
						else if (ftp_Dest_ProxyMethod == 3) {
							ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.UserAtSite;
						}
						//PerformProxyLogin
						else if (ftp_Dest_ProxyMethod == 4) {
							ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.PerformProxyLogin;
						}
						//HTTP
						else if (ftp_Dest_ProxyMethod == 5) {
							ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.HTTP;
						}
						//OPEN
						else if (ftp_Dest_ProxyMethod == 6) {
							ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.OPEN;
						}
                    
						ftp.Proxy.Host = ftp_Dest_ProxyHostname;
						ftp.Proxy.Port = ftp_Dest_ProxyPort;
						if (ftp_Dest_ProxyAuth) {
							ftp.Proxy.UserName = ftp_Dest_ProxyUsername;
							ftp.Proxy.Password = ftp_Dest_ProxyPassword;
						}
					}

					ftp.OverwriteFiles = true;
					ftp.OverwriteReadOnlyFiles = true;

                    try {
                        ftp.Connect();
                    }
					catch (Exception ex) {
                        addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message1") + "    " + ex.Message, "red");
					}

                    if (ftp.IsConnected)
                    {
                        ftp.CalcHourDifference();
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lists the client's current directory on a worker thread. SFTP results go to
        /// sftp_fileInfos; FTP keeps only the raw text, which the UI thread parses afterwards with
        /// ParseDirectoryListing. Exceptions are swallowed, so the reset values remain and read as
        /// an empty listing.
        /// </summary>
        private void TheadGetRawDirectoryListing()
        {
            try
            {
                if (protocol == 3) //sftp
                {
                    sftp_fileInfos = sftp.GetDirectoryListing();
                }
                else
                {
                    _RawDirectoryListing = ftp.GetRawDirectoryListing();
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Builds the root node and fills it with the folders of the directory the client is in
		/// after login. It adds its root with Nodes.Add and then works on Nodes[0], so the tree
		/// must be empty beforehand; btnConnect_Click clears it first.
		/// </summary>
		private void load_FtpList() {

            if (ftp.IsConnected || sftp.IsConnected)
            {

                try
                {

                    TreeNode parentNode;
                    parentNode = new TreeNode("ftp://" + this.username + "@" + this.hostAddress + ":" + this.port.ToString() + "/");
                    treeView1.Nodes.Add(parentNode);


					//Getting root folders
                    _RawDirectoryListing = "";
                    // Both result fields are cleared because the worker fills only one of them.
                    // Stale data must not be read if the listing fails.
                    sftp_fileInfos.Clear();

                    Thread getRawDirectoryListingThread = new Thread(TheadGetRawDirectoryListing);
                    getRawDirectoryListingThread.Start();
                    while (getRawDirectoryListingThread.IsAlive)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }


                    // Entries 0 and 1 are skipped as "." and "..". With a count of 2 or less
                    // nothing is added, so an empty or failed listing leaves the root without
                    // children.
                    if (protocol == 3) //sftp
                    {
                        //>= 2, because first 2 items are "." and ".."
                        if (sftp_fileInfos.Count > 2)
                        {
                            for (int i = 2; i < sftp_fileInfos.Count; i++)
                            {
                                try
                                {
                                    if (sftp.IsConnected && sftp_fileInfos[i].IsDirectory)
                                    {
                                        string newFolderName = sftp_fileInfos[i].FileName;

                                        TreeNode childnode = new TreeNode();
                                        childnode.Text = newFolderName;
                                        childnode.ImageIndex = 0;
                                        // The "..." child lets the node show an expander.
                                        // BeforeExpand clears it and replaces it with the real
                                        // listing.
                                        childnode.Nodes.Add("...");

                                        treeView1.Nodes[0].Nodes.Add(childnode);

                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    else
                    {
                        // Parsing happens here on the UI thread from the raw text saved by the
                        // worker.
                        List<KellermanSoftware.NetFtpLibrary.FTPFileInfo> fileInfos = ftp.ParseDirectoryListing(_RawDirectoryListing);

                        //>= 2, because first 2 items are "." and ".."
                        if (fileInfos.Count > 2)
                        {
                            for (int i = 2; i < fileInfos.Count; i++)
                            {
                                try
                                {
                                    if (ftp.IsConnected && fileInfos[i].IsDirectory)
                                    {
                                        string newFolderName = fileInfos[i].FileName;

                                        TreeNode childnode = new TreeNode();
                                        childnode.Text = newFolderName;
                                        childnode.ImageIndex = 0;
                                        childnode.Nodes.Add("...");

                                        treeView1.Nodes[0].Nodes.Add(childnode);

                                    }
                                }
                                catch
                                {
                                }
                            }
                        }

                    }

                    // The guard makes BeforeExpand return at once, so this expansion only shows
                    // the children just added instead of listing the server again.
                    disableExpandAfterConnect = true;
                    treeView1.Nodes[0].Expand();    //root node
                    treeView1.Nodes[0].ImageIndex = 1;
                    disableExpandAfterConnect = false;

                }
                catch
                {

                }
            }
		}

        /// <summary>
        /// Handler for the Cancel button. Pending operations are cancelled before disconnecting.
        /// Any error is ignored, so the dialog still closes with Cancel.
        /// </summary>
        private void button5_Click(object sender, EventArgs e) {
            try
			{
                ftp.Cancel();
                sftp.Cancel();

                if (ftp.IsConnected)
                {
                    ftp.Disconnect();
                }

                if (sftp.IsConnected)
                {
                    sftp.Disconnect();
                }

                ftp.Dispose();
                sftp.Dispose();
			}
			catch
			{
			}
			DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Relists a folder from the server each time it expands, replacing its children. The
        /// node's absolute path is set as the current directory, then the shared listing flow runs:
        /// clear, start the worker, pump messages, then build child nodes with placeholders.
        /// </summary>
        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {

            // This also returns without touching expandIsListing or the cursor, since nothing was
            // started.
            if (disableExpandAfterConnect)
            {
                return;
            }

            if (expandIsListing)
            {
                e.Cancel = true;
                return;
            }
            // Reset after the outer try at the end of the method, so it is cleared even when
            // listing throws.
            expandIsListing = true;

            this.Cursor = Cursors.WaitCursor;

            try
            {

                string selectedfolder = "";
                bool walkUp = true;
                TreeNode parentnode = null;
                TreeNode parentnode_prev = null;
                selectedfolder = e.Node.Text;
                parentnode_prev = e.Node;

                // The walk stops at the first ancestor that is the root, prepending each folder
                // name on the way. For example, c under b under a gives "a/b/c", and the directory
                // becomes "/a/b/c".
                if (e.Node != treeView1.Nodes[0])
                {
                    while (walkUp)
                    {
                        parentnode = parentnode_prev.Parent;
                        if (parentnode == treeView1.Nodes[0])
                        {
                            walkUp = false;
                        }
                        else
                        {
                            selectedfolder = parentnode.Text + "/" + selectedfolder;
                            parentnode_prev = parentnode;
                        }
                    }

                    try
                    {

                        if (protocol == 3) //sftp
                        {
                            sftp.CurrentDirectory = "/" + selectedfolder;
                        }
                        else
                        {
                            ftp.CurrentDirectory = "/" + selectedfolder;
                        }

                        _RawDirectoryListing = "";
                        sftp_fileInfos.Clear();
                        // Clearing removes the "..." placeholder and any earlier listing. It
                        // happens before the worker starts, so a failed listing leaves the node
                        // empty.
                        e.Node.Nodes.Clear();

                        Thread getRawDirectoryListingThread = new Thread(TheadGetRawDirectoryListing);
                        getRawDirectoryListingThread.Start();
                        while (getRawDirectoryListingThread.IsAlive)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }


                        if (protocol == 3) //sftp
                        {
                            //>= 2, because first 2 items are "." and ".."
                            if (sftp_fileInfos.Count > 2)
                            {
                                for (int i = 2; i < sftp_fileInfos.Count; i++)
                                {
                                    // In this loop, unlike load_FtpList, one bad entry throws to
                                    // the catch below and stops the rest of the listing.
                                    if (sftp.IsConnected && sftp_fileInfos[i].IsDirectory)
                                    {

                                        string newFolderName = sftp_fileInfos[i].FileName;

                                        TreeNode childnode = new TreeNode();
                                        childnode.Text = newFolderName;
                                        childnode.ImageIndex = 0;
                                        childnode.Nodes.Add("...");

                                        e.Node.Nodes.Add(childnode);

                                    }
                                }
                            }
                        }
                        else
                        {
                            List<KellermanSoftware.NetFtpLibrary.FTPFileInfo> fileInfos = ftp.ParseDirectoryListing(_RawDirectoryListing);

                            //>= 2, because first 2 items are "." and ".."
                            if (fileInfos.Count > 2)
                            {
                                for (int i = 2; i < fileInfos.Count; i++)
                                {
                                    if (ftp.IsConnected && fileInfos[i].IsDirectory)
                                    {
                                        string newFolderName = fileInfos[i].FileName;

                                        TreeNode childnode = new TreeNode();
                                        childnode.Text = newFolderName;
                                        childnode.ImageIndex = 0;
                                        childnode.Nodes.Add("...");

                                        e.Node.Nodes.Add(childnode);

                                    }
                                }
                            }

                        }

                    }
                    catch
                    {
                    }

                }
                else
                {

                    try
                    {
                        if (protocol == 3) //sftp
                        {
                            // The root node always lists "/", whatever directory the client was
                            // in.
                            sftp.CurrentDirectory = "/";
                        }
                        else
                        {
                            ftp.CurrentDirectory = "/";
                        }


                        treeView1.Nodes[0].Nodes.Clear();

                        _RawDirectoryListing = "";
                        sftp_fileInfos.Clear();

                        Thread getRawDirectoryListingThread = new Thread(TheadGetRawDirectoryListing);
                        getRawDirectoryListingThread.Start();
                        while (getRawDirectoryListingThread.IsAlive)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }


                        if (protocol == 3) //sftp
                        {
                            //>= 2, because first 2 items are "." and ".."
                            if (sftp_fileInfos.Count > 2)
                            {
                                for (int i = 2; i < sftp_fileInfos.Count; i++)
                                {
                                    if (sftp.IsConnected && sftp_fileInfos[i].IsDirectory)
                                    {

                                        string newFolderName = sftp_fileInfos[i].FileName;

                                        TreeNode childnode = new TreeNode();
                                        childnode.Text = newFolderName;
                                        childnode.ImageIndex = 0;
                                        childnode.Nodes.Add("...");

                                        treeView1.Nodes[0].Nodes.Add(childnode);

                                    }
                                }
                            }
                        }
                        else
                        {
                            List<KellermanSoftware.NetFtpLibrary.FTPFileInfo> fileInfos = ftp.ParseDirectoryListing(_RawDirectoryListing);

                            //>= 2, because first 2 items are "." and ".."
                            if (fileInfos.Count > 2)
                            {
                                for (int i = 2; i < fileInfos.Count; i++)
                                {
                                    if (ftp.IsConnected && fileInfos[i].IsDirectory)
                                    {
                                        string newFolderName = fileInfos[i].FileName;

                                        TreeNode childnode = new TreeNode();
                                        childnode.Text = newFolderName;
                                        childnode.ImageIndex = 0;
                                        childnode.Nodes.Add("...");

                                        treeView1.Nodes[0].Nodes.Add(childnode);

                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }

                }

                // The image follows whether the listing produced any folders. BeforeCollapse
                // resets it to 0 later.
                if (e.Node.Nodes.Count > 0)
                {
                    e.Node.ImageIndex = 1;
                }
                else
                {
                    e.Node.ImageIndex = 0;
                }


            }
            catch
            {
            }

            expandIsListing = false;
            this.Cursor = Cursors.Default;

        }

        /// <summary>
        /// Disconnects whichever client is connected, then sets the buttons from the resulting
        /// state. The tree is kept but disabled until a new connect clears it.
        /// </summary>
        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            this.btnDisconnect.Enabled = false;

            if (ftp.IsConnected) {
                ftp.Disconnect();
            }
            if (sftp.IsConnected) {
                sftp.Disconnect();
            }

            if (ftp.IsConnected || sftp.IsConnected)
            {
                treeView1.Enabled = true;
                btnConnect.Enabled = false;
                btnDisconnect.Enabled = true;

                if (treeView1.SelectedNode != null)
                {
                    btnSelect.Enabled = true;
                    btnNewFolder.Enabled = true;
                }
            }
            else
            {
                treeView1.Enabled = false;
                btnConnect.Enabled = true;
                btnDisconnect.Enabled = false;
                btnSelect.Enabled = false;
                btnNewFolder.Enabled = false;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Clears the tree and the log so load_FtpList can add its root at Nodes[0]. It then
        /// connects on a worker thread while pumping messages, and loads the root only if a client
        /// connected.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            treeView1.Nodes.Clear();
            listView2.Items.Clear();

            this.btnConnect.Enabled = false;
            this.Cursor = Cursors.WaitCursor;

            try
            {
                Thread connectThread = new Thread(TheadFtpConnect);
                connectThread.Start();
                while (connectThread.IsAlive)
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                if (ftp.IsConnected || sftp.IsConnected)
                {
					load_FtpList();
                }

            }
            catch (Exception)
            {
            }

            if (ftp.IsConnected || sftp.IsConnected)
            {
                treeView1.Enabled = true;
                btnConnect.Enabled = false;
                btnDisconnect.Enabled = true;

                if (treeView1.SelectedNode != null)
                {
                    btnSelect.Enabled = true;
                    btnNewFolder.Enabled = true;
                }
            }
            else
            {
                treeView1.Enabled = false;
                btnConnect.Enabled = true;
                btnDisconnect.Enabled = false;
                btnSelect.Enabled = false;
                btnNewFolder.Enabled = false;
            }

            this.Cursor = Cursors.Default;
        }

		/// <summary>
		/// Does nothing when no node is selected. Otherwise it stores the node's absolute path,
		/// with the root giving "/" and a under root gives "/a/b" for b under a. It then
		/// disconnects and disposes both clients and closes with OK.
		/// </summary>
		private void btnSelect_Click(object sender, EventArgs e) {

			bool walkUp = true;
			TreeNode parentnode = null;
			TreeNode parentnode_prev = null;

			if (treeView1.SelectedNode != null) {
                if (treeView1.SelectedNode == treeView1.Nodes[0])
                {
                    this.selectedFolder = "/";

                }
                else
                {
                    string selectedfolder = ""; ;
                    parentnode_prev = treeView1.SelectedNode;
                    selectedfolder = treeView1.SelectedNode.Text;

                    while (walkUp) {
                        parentnode = parentnode_prev.Parent;

                        if (parentnode == treeView1.Nodes[0])
                        {
                            walkUp = false;
                        }
                        else
                        {
                            selectedfolder = parentnode.Text + "/" + selectedfolder;
                            parentnode_prev = parentnode;
                        }
                    }

                    this.selectedFolder = "/" + selectedfolder;
                }

                if (ftp.IsConnected) {
                    ftp.Disconnect();
                }
                if (sftp.IsConnected) {
                    sftp.Disconnect();
                }
                ftp.Dispose();
                sftp.Dispose();
				DialogResult = DialogResult.OK;
				Close();
			}
		}

        /// <summary>
        /// Empty unless the dialog closed through btnSelect_Click.
        /// </summary>
        public string getSelectedFolder
        {
            get { return selectedFolder; }
        }

        /// <summary>
        /// Asks for a name and refuses one that equals, by exact string comparison, the text of an
        /// existing child of the selected node. Otherwise it creates the folder under the selected
        /// node's path and relists that node. Finally it selects the new node when a child with
        /// that text appears.
        /// </summary>
        private void btnNewFolder_Click(object sender, EventArgs e) {
            NewFtpFolderForm nf = new NewFtpFolderForm();
            if (nf.ShowDialog() == DialogResult.OK) {
                bool nameIsFree = true;
                foreach (TreeNode node in treeView1.SelectedNode.Nodes) {
                    if (nf.getNewFolderName == node.Text)
                    {
                        nameIsFree = false;
                        break;
                    }
                }

                if (nameIsFree == false) {
                    MessageBox.Show(Aldaro.Properties.Resources.ResourceManager.GetString("FtpFolderDialogForm_Message1"),
                        "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    nf.Dispose();
                    return;
                }
                else
                {
					bool walkUp = true;
					TreeNode parentnode = null;
					TreeNode parentnode_prev = null;

					if (treeView1.SelectedNode != null) {
                        parentnode_prev = treeView1.SelectedNode;
                        string selectedfolder = treeView1.SelectedNode.Text;

                        if (treeView1.SelectedNode != treeView1.Nodes[0])
                        {
                            while (walkUp)
                            {
                                parentnode = parentnode_prev.Parent;

                                if (parentnode == treeView1.Nodes[0])
                                {
                                    walkUp = false;
                                }
                                else
                                {
                                    selectedfolder = parentnode.Text + "/" + selectedfolder;
                                    parentnode_prev = parentnode;
                                }
                            }
                            selectedfolder = "/" + selectedfolder;
                        }
                        else
                        {
                            // The root node's path is "/", matching the path BeforeExpand uses for
                            // it.
                            selectedfolder = "/";
                        }

                        // CreateDirectory gets a bare name, so the current directory must be set
                        // first to the selected node's absolute path. A refusal is shown and the
                        // node is relisted as it is.
                        try
                        {
                            if (protocol == 3) //sftp
                            {
                                sftp.CurrentDirectory = selectedfolder;
                                sftp.CreateDirectory(nf.getNewFolderName);
                            }
                            else
                            {
                                ftp.CurrentDirectory = selectedfolder;
                                ftp.CreateDirectory(nf.getNewFolderName);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }

                        // The added placeholder gives the node a child. The Collapse and Expand
                        // pair then fires BeforeExpand, which clears the node and lists it from
                        // the server, picking up the new folder whether or not creation succeeded.
                        treeView1.SelectedNode.Nodes.Add("...");
                        treeView1.SelectedNode.Collapse();
                        treeView1.SelectedNode.Expand();

                        // If the server listing has no child with that text, for example after a
                        // refused create, the selection stays on the parent.
                        foreach (TreeNode node in treeView1.SelectedNode.Nodes)
                        {
                            if (node.Text == nf.getNewFolderName)
                            {
                                treeView1.SelectedNode = node;
                                break;
                            }
                        }

                    }

                    if (treeView1.SelectedNode != null)
                    {
                        btnNewFolder.Enabled = true;
                        btnSelect.Enabled = true;
                    }
                    else
                    {
                        btnNewFolder.Enabled = false;
                        btnSelect.Enabled = false;
                    }
                }
            }
            nf.Dispose();

        }

        /// <summary>
        /// Shows image 0 on collapse. Children are kept until the next expansion replaces them.
        /// </summary>
        private void treeView1_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            e.Node.ImageIndex = 0;
        }

        /// <summary>
        /// Library events can be raised off the UI thread; addItem_toListEvent marshals them.
        /// Responses are logged in green, commands in navy and failures in red.
        /// </summary>
        private void sftp_ResponseReceivedEvent(object sender, SFTP.ResponseReceivedEventArgs e)
        {
            addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message2") + "    " + e.text, "green");
        }

        private void sftp_CommandSentEvent(object sender, SFTP.CommandSentEventArgs e)
        {
            addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message3") + "    " + e.command, "navy");
        }

        private void ftp_FailureEvent(object sender, Exception e)
        {
            addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message1") + "    " + e.Message, "red");
        }

        private void ftp_ResponseReceivedEvent(object sender, FTP.ResponseReceivedEventArgs e)
        {
            addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message2") + "    " + e.text, "green");
        }

        private void ftp_CommandSentEvent(object sender, FTP.CommandSentEventArgs e)
        {
            addItem_toListEvent(Aldaro.Properties.Resources.ResourceManager.GetString("Common_Message3") + "    " + e.command, "navy");
        }

        delegate void addItem_toListEvent_Delegate(string text, string color);
        /// <summary>
        /// Appends one coloured line to the log and scrolls it into view. It can be called from any
        /// thread.
        /// </summary>
        private void addItem_toListEvent(string text, string color)
        {

            try
            {
                // InvokeRequired required compares the thread ID of the
                // calling thread to the thread ID of the creating thread.
                // If these threads are different, it returns true.
                if (this.InvokeRequired)
                {
                    addItem_toListEvent_Delegate d = new addItem_toListEvent_Delegate(addItem_toListEvent);
                    // Invoke blocks the worker until the UI thread adds the line. This works
                    // because the UI thread is pumping messages in a DoEvents loop rather than
                    // waiting on the thread.
                    this.Invoke(d, new object[] { text, color });
                }
                else
                {

                    ListViewItem item1 = new ListViewItem(text);
                    // Any color other than "red", "green" or "navy" keeps the ListView's default
                    // text colour.
                    if (color == "red") {
                        item1.ForeColor = Color.Red;
                    }
                    else if (color == "green") {
                        item1.ForeColor = Color.Green;
                    }
                    else if (color == "navy") {
                        item1.ForeColor = Color.Navy;
                    }
     
                    this.listView2.Items.Add(item1);
                    // Selecting and focusing the new last item, scrolling to it, then clearing
                    // both brings it into view and leaves no visible selection behind.
                    this.listView2.Items[this.listView2.Items.Count - 1].Selected = true;
                    this.listView2.Items[this.listView2.Items.Count - 1].Focused = true;
                    this.listView2.EnsureVisible(this.listView2.Items.Count - 1);
                    this.listView2.Items[this.listView2.Items.Count - 1].Selected = false;
                    this.listView2.Items[this.listView2.Items.Count - 1].Focused = false;
                    this.listView2.Refresh();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any selected node, including the root, enables Select and New Folder.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {

            if (treeView1.SelectedNode != null)
            {
                btnNewFolder.Enabled = true;
                btnSelect.Enabled = true;
                // Copying the index makes a selected node keep its current folder image instead of
                // the tree's default selected image.
                treeView1.SelectedNode.SelectedImageIndex = treeView1.SelectedNode.ImageIndex;
            }
            else
            {
                btnNewFolder.Enabled = false;
                btnSelect.Enabled = false;
            }
        }


        #region "Component Designer generated code"

        /// <summary>
        /// Releases only designer components. The FTP and SFTP clients are disposed by the Cancel
        /// and Select handlers instead.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The root's expand, collapse and select events drive the listing and button logic above.
        /// ControlBox is off, so the form has no title-bar close button. The Cancel button both
        /// sets DialogResult.Cancel and runs button5_Click, which releases the clients.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FtpFolderDialogForm));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnNewFolder = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.listView2 = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.AccessibleDescription = null;
            this.treeView1.AccessibleName = null;
            resources.ApplyResources(this.treeView1, "treeView1");
            this.treeView1.BackgroundImage = null;
            this.treeView1.Font = null;
            this.treeView1.HideSelection = false;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Name = "treeView1";
            this.treeView1.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeExpand);
            this.treeView1.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView1_BeforeCollapse);
            this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "folder16.ico");
            this.imageList1.Images.SetKeyName(1, "folder1_16.ico");
            // 
            // btnConnect
            // 
            this.btnConnect.AccessibleDescription = null;
            this.btnConnect.AccessibleName = null;
            resources.ApplyResources(this.btnConnect, "btnConnect");
            this.btnConnect.BackgroundImage = null;
            this.btnConnect.Font = null;
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.AccessibleDescription = null;
            this.btnDisconnect.AccessibleName = null;
            resources.ApplyResources(this.btnDisconnect, "btnDisconnect");
            this.btnDisconnect.BackgroundImage = null;
            this.btnDisconnect.Font = null;
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.UseVisualStyleBackColor = true;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // btnSelect
            // 
            this.btnSelect.AccessibleDescription = null;
            this.btnSelect.AccessibleName = null;
            resources.ApplyResources(this.btnSelect, "btnSelect");
            this.btnSelect.BackgroundImage = null;
            this.btnSelect.Font = null;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnNewFolder
            // 
            this.btnNewFolder.AccessibleDescription = null;
            this.btnNewFolder.AccessibleName = null;
            resources.ApplyResources(this.btnNewFolder, "btnNewFolder");
            this.btnNewFolder.BackgroundImage = null;
            this.btnNewFolder.Font = null;
            this.btnNewFolder.Name = "btnNewFolder";
            this.btnNewFolder.UseVisualStyleBackColor = true;
            this.btnNewFolder.Click += new System.EventHandler(this.btnNewFolder_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.AccessibleDescription = null;
            this.btnCancel.AccessibleName = null;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.BackgroundImage = null;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Font = null;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.button5_Click);
            // 
            // listView2
            // 
            this.listView2.AccessibleDescription = null;
            this.listView2.AccessibleName = null;
            resources.ApplyResources(this.listView2, "listView2");
            this.listView2.BackgroundImage = null;
            this.listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5});
            this.listView2.Font = null;
            this.listView2.FullRowSelect = true;
            this.listView2.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView2.HideSelection = false;
            this.listView2.Name = "listView2";
            this.listView2.UseCompatibleStateImageBehavior = false;
            this.listView2.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // FtpFolderDialogForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.listView2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNewFolder);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.btnDisconnect);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.treeView1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = null;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FtpFolderDialogForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FtpFolderDialogForm_Load);
            this.Shown += new System.EventHandler(this.FtpFolderDialogForm_Shown);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
