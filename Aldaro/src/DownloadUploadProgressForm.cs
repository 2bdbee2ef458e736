/*
 * Runs a batch of FTP or SFTP downloads or uploads on a worker thread while this dialog shows the
 * current file, target path and per-file progress. The Shown handler starts either
 * TheadDownloadFile or TheadUpload, pumps window messages until that thread ends, then closes the
 * form. The worker reaches the controls only through the Invoke-based helpers near the end of the
 * file, and it asks the user about existing targets through a modal confirmation dialog shown on
 * the form's thread. State is shared through plain fields: the cancel, overwrite-all and skip-all
 * flags, and the client's current remote directory, which the worker changes and then restores.
 * Cancellation comes from the button or the dialog; it is passed to the client's Cancel call from
 * progress and command-sent events, and each loop checks it to stop early.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace Aldaro
{
    /// <summary>
    /// The form's own thread owns every control, and the transfer thread touches them only through
    /// the InvokeRequired helpers. The flags below are read and written from both threads without
    /// locking.
    /// </summary>
    public class DownloadUploadProgressForm : System.Windows.Forms.Form
    {
        #region delegates

        /// <summary>
        /// Delegate types used by the UI helpers to call themselves again on the form's thread
        /// through Invoke. Each matches its helper's signature.
        /// </summary>
        private delegate void show_confirmWindow_Delegate(
            DownloadUploadConfirmationForm newForm);

        private delegate void change_Labels_Delegate(string _label2, string _label3);

        private delegate void change_progressValue_Delegate(int value, string text);

        private delegate void reset_progressValue_Delegate();

        private delegate void setMax_progressValue_Delegate();

        #endregion

        #region variables

        /// <summary>
        /// Names of loose entries to transfer: remote file names for a download, local paths for an
        /// upload.
        /// </summary>
        private System.Collections.Generic.List<string> fileList = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Remote folder names whose contents are downloaded recursively after the loose files; the
        /// upload path does not read this list.
        /// </summary>
        private System.Collections.Generic.List<string> folderList =
            new System.Collections.Generic.List<string>();
        /// <summary>
        /// Upload destinations, indexed in step with fileList, so it needs at least as many entries
        /// as fileList. An empty entry means the directory that was current when the upload began;
        /// otherwise it is a slash-separated relative path.
        /// </summary>
        private System.Collections.Generic.List<string> ftpDestination = new System.Collections.Generic.List<string>();

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Set when the user picks Overwrite All. From then on, existing targets are replaced
        /// without asking for the rest of the run, including nested folders.
        /// </summary>
        private bool flagOverwriteAll;
        /// <summary>
        /// Set when the user picks Skip All. Existing targets are then left untouched without
        /// asking; on the download side this check comes before flagOverwriteAll.
        /// </summary>
        private bool flagSkipAll;
        /// <summary>
        /// Set by the cancel button or the dialog's Cancel. Loops break on it, the event handlers
        /// call Cancel on the client, and the catch blocks stay silent once it is set.
        /// </summary>
        private bool flagCancel;

        /// <summary>
        /// Designer texts of label2 and label3, captured once so that each update is prefix plus
        /// name and does not grow with every file.
        /// </summary>
        private string label2_text = "";
        private string label3_text = "";
        /// <summary>
        /// Remote directory at construction, taken from the FTP client in both modes; it is used
        /// only to build the upload labels and dialog paths.
        /// </summary>
        private string FtpPath = "";
        private string LocalPath = "";

        /// <summary>
        /// Picks which client every transfer, listing and directory call goes to.
        /// </summary>
        private bool isSftp;
        /// <summary>
        /// Set by the worker before it asks for the confirmation dialog, and cleared on the form's
        /// thread once ShowDialog returns.
        /// </summary>
        private bool confirmFormIsShowed;

        private System.ComponentModel.IContainer components;

        // FTP
        KellermanSoftware.NetFtpLibrary.FTP ftp;
        /// <summary>
        /// Both clients are held for the form's lifetime, but only the one chosen by isSftp is used
        /// for transfers.
        /// </summary>
        KellermanSoftware.NetSFtpLibrary.SFTP sftp;
        /// <summary>
        /// Chooses TheadDownloadFile or TheadUpload in the Shown handler, and chooses the download
        /// or upload label texts.
        /// </summary>
        bool isDownload;

        #endregion

        /// <summary>
        /// Stores the clients and lists passed in and attaches the progress and command handlers.
        /// The lists are kept by reference, not copied, and the ref parameters are only read.
        /// </summary>
        public DownloadUploadProgressForm(
            ref KellermanSoftware.NetFtpLibrary.FTP _ftp,
            ref KellermanSoftware.NetSFtpLibrary.SFTP _sftp,
            bool _isSftp,
            System.Collections.Generic.List<string> _fileList,
            System.Collections.Generic.List<string> _folderList,
            System.Collections.Generic.List<string> _ftpDestination,
            bool _isDownload,
            string _LocalPath)
        {

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Must run after InitializeComponent so the resource-applied label texts exist to
            // capture.
            label2_text = label2.Text;
            label3_text = label3.Text;

            ftp = _ftp;
            sftp = _sftp;

            isSftp = _isSftp;

            fileList = _fileList;
            folderList = _folderList;
            ftpDestination = _ftpDestination;
            isDownload = _isDownload;

            // FTP
            ftp.FileProgressEvent +=
                new KellermanSoftware.NetFtpLibrary.FTP.TransferProgressChangedEventHandler(ftp_FileProgressEvent);
            // Handlers go on both clients, whatever isSftp says. FormClosing detaches all four, so
            // a client reused by a later dialog does not keep calling this form.
            ftp.CommandSentEvent +=
                new KellermanSoftware.NetFtpLibrary.FTP.CommandSentEventHandler(ftp_CommandSentEvent);

            // SFTP
            sftp.FileProgressEvent +=
                new KellermanSoftware.NetSFtpLibrary.SFTP.TransferProgressChangedEventHandler(sftp_FileProgressEvent);
            sftp.CommandSentEvent +=
                new KellermanSoftware.NetSFtpLibrary.SFTP.CommandSentEventHandler(sftp_CommandSentEvent);

            // LocalPath is the local base folder: downloads are written beneath it and it appears
            // in the download labels.
            FtpPath = ftp.CurrentDirectory;
            LocalPath = _LocalPath;
        }

        /// <summary>
        /// The designer container is disposed only on explicit disposal; the clients passed in are
        /// not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The layout comes from the form's resource file. ControlBox is off, so the user cannot
        /// close the window from its title bar; it closes itself when the worker thread ends.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadUploadProgressForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.progressBar1);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label3
            // 
            this.label3.AccessibleDescription = null;
            this.label3.AccessibleName = null;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Font = null;
            this.label3.Name = "label3";
            // 
            // label2
            // 
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            this.label1.Click += new System.EventHandler(this.label1_Click);
            // 
            // progressBar1
            // 
            this.progressBar1.AccessibleDescription = null;
            this.progressBar1.AccessibleName = null;
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.BackgroundImage = null;
            this.progressBar1.Font = null;
            this.progressBar1.Name = "progressBar1";
            // 
            // button1
            // 
            this.button1.AccessibleDescription = null;
            this.button1.AccessibleName = null;
            resources.ApplyResources(this.button1, "button1");
            this.button1.BackgroundImage = null;
            this.button1.Font = null;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // DownloadUploadProgressForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.ControlBox = false;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.groupBox1);
            this.Font = null;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = null;
            this.Name = "DownloadUploadProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.DownloadUploadProgressForm_Load);
            this.Shown += new System.EventHandler(this.DownloadUploadProgressForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownloadUploadProgressForm_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Raised for each command the SFTP client sends. It lets a pending cancel take effect
        /// between transfers as well, when no progress events arrive.
        /// </summary>
        private void sftp_CommandSentEvent(object sender, KellermanSoftware.NetSFtpLibrary.SFTP.CommandSentEventArgs e)
        {
            if (flagCancel == true)
            {
                sftp.Cancel();
            }
        }

        /// <summary>
        /// Builds the status line from the transfer direction, the bytes moved and the client's
        /// current rate, then hands it to change_progressValue with the event's percentage.
        /// </summary>
        private void sftp_FileProgressEvent(object sender, KellermanSoftware.NetSFtpLibrary.TransferProgressChangedEventArgs e)
        {
            string _text = "";

            if (isDownload == true)
            {
                // The rate is rounded to one decimal, so 12.345 KB/s shows as 12.3, placed between
                // localized prefix and unit strings.
                _text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_1") + " " + e.BytesTransferred + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_3") + ", " + System.Math.Round(sftp.KiloBytePerSecond, 1).ToString() + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_4");
            }
            else
            {
                _text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_2") + " " + e.BytesTransferred + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_3") + ", " + System.Math.Round(sftp.KiloBytePerSecond, 1).ToString() + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_4");
            }

            change_progressValue(e.ProgressPercentage, _text);
        }

        /// <summary>
        /// FTP counterpart of sftp_CommandSentEvent: each command sent gives a pending cancel a
        /// chance to stop the transfer.
        /// </summary>
        private void ftp_CommandSentEvent(object sender, KellermanSoftware.NetFtpLibrary.FTP.CommandSentEventArgs e)
        {
            if (flagCancel == true)
            {
                ftp.Cancel();
            }
        }

        /// <summary>
        /// Same text as the SFTP handler, but the rate is read from the FTP client.
        /// </summary>
        private void ftp_FileProgressEvent(object sender, KellermanSoftware.NetFtpLibrary.TransferProgressChangedEventArgs e)
        {
            string _text = "";

            if (isDownload == true)
            {
                _text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_1") + " " + e.BytesTransferred + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_3") + ", " + System.Math.Round(ftp.KiloBytePerSecond, 1).ToString() + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_4");
            }
            else
            {
                _text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_2") + " " + e.BytesTransferred + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_3") + ", " + System.Math.Round(ftp.KiloBytePerSecond, 1).ToString() + " " + Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_4");
            }

            change_progressValue(e.ProgressPercentage, _text);
        }

        /// <summary>
        /// Sets the initial status text and window title from the direction before the form is
        /// first shown.
        /// </summary>
        private void DownloadUploadProgressForm_Load(object sender, System.EventArgs e)
        {
            if (isDownload == true)
            {
                label1.Text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_1");
                this.Text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_FormText1");
            }
            else
            {
                label1.Text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_2");
                this.Text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_FormText2");
            }
        }

        /// <summary>
        /// Local path first, then the remote name, which resolves against the client's current
        /// remote directory.
        /// </summary>
        private void downloadFile(string _localFile, string _remoteFile)
        {
            if (isSftp == true)
            {
                sftp.DownloadFile(_localFile, _remoteFile, 0L);
            }
            else
            {
                ftp.DownloadFile(_localFile, _remoteFile, 0L);
            }
        }

        /// <summary>
        /// Local path first, then the remote name; callers pass the last path segment so the file
        /// keeps its name in the current remote directory.
        /// </summary>
        private void uploadFile(string _localFile, string _remoteFile)
        {
            if (isSftp == true)
            {
                sftp.UploadFile(_localFile, _remoteFile);
            }
            else
            {
                ftp.UploadFile(_localFile, _remoteFile);
            }
        }

        /// <summary>
        /// Loose files go first, then each selected folder recursively. An exception from any step
        /// ends the run and is shown, unless the run was cancelled. Once this thread exits, the
        /// Shown handler closes the form.
        /// </summary>
        private void TheadDownloadFile()
        {
            try
            {
                // Loose files are handled first and each goes straight to LocalPath; there is no
                // per-file catch here, so one failed transfer ends the whole run through the outer
                // catch.
                if (fileList.Count > 0)
                {
                    // Downloader-Thread
                    foreach (string file_TMP in fileList)
                    {
                        // labels anpassen
                        string _label2 = label2_text + " " + file_TMP;
                        // The local target is LocalPath, a backslash and the remote name, so a
                        // remote name "a.txt" with LocalPath "C:\dl" lands in "C:\dl\a.txt".
                        string _label3 = label3_text + " " + LocalPath + "\\" + file_TMP;
                        change_Labels(_label2, _label3);

                        // resort progressbar
                        reset_progressValue();

                        // The check comes after the labels change, so the name of the next,
                        // untransferred file can stay visible after a cancel.
                        if (flagCancel == true)
                        {
                            break;
                        }

                        // An existing local file is skipped when Skip All is set, replaced when
                        // Overwrite All is set, and otherwise the user is asked.
                        if (File.Exists(LocalPath + "\\" + file_TMP) == true)
                        {
                            if (flagSkipAll == false)
                            {
                                if (flagOverwriteAll == true)
                                {
                                    downloadFile(LocalPath + "\\" + file_TMP, file_TMP);
                                }
                                else
                                {
                                    DownloadUploadConfirmationForm confirmform = new DownloadUploadConfirmationForm(LocalPath + "\\" + file_TMP);
                                    // The flag must be set before the dialog is requested;
                                    // show_confirmWindow clears it on the form's thread after
                                    // ShowDialog returns, and the loop below waits for that.
                                    confirmFormIsShowed = true;
                                    show_confirmWindow(confirmform);
                                    while (confirmFormIsShowed == true)
                                    {
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    // Cancel wins over every other answer. An answer with no flag
                                    // set leaves the file alone.
                                    if (confirmform.GetflagCancel == true)
                                    {
                                        flagCancel = true;
                                        break;
                                    }
                                    else if (confirmform.GetflagOverwrite == true || confirmform.GetflagOverwriteAll == true)
                                    {
                                        // Assigning the "all" value means a single Overwrite
                                        // leaves the flag false, so the next conflict asks again.
                                        flagOverwriteAll = confirmform.GetflagOverwriteAll;
                                        downloadFile(LocalPath + "\\" + file_TMP, file_TMP);
                                    }
                                    else if (confirmform.GetflagSkip == true || confirmform.GetflagSkipAll == true)
                                    {
                                        // Likewise, a single Skip leaves flagSkipAll false.
                                        flagSkipAll = confirmform.GetflagSkipAll;
                                    }
                                    confirmform.Dispose();
                                }
                            }
                        }
                        else
                        {
                            // A file not yet on disk is downloaded unless a cancel arrived after
                            // the earlier check.
                            if (flagCancel == true)
                            {
                                break;
                            }

                            // download
                            downloadFile(LocalPath + "\\" + file_TMP, file_TMP);
                        }
                    }
                }

                // Folders run only after every loose file, and only if no exception was thrown
                // first; each folder stops early once flagCancel is set.
                if (folderList.Count > 0)
                {
                    // Ordner-Downloader

                    foreach (string folderName in folderList)
                    {
                        // At the top level the folder name is also its local path relative to
                        // LocalPath; nested calls extend that path.
                        downloadFilesFromFolder(folderName, folderName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors that follow a cancel are usually the client aborting, so no message is
                // shown then.
                if (flagCancel == false)
                {
                    MessageBox.Show(
                        ex.Message,
                        "Aldaro",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Enters the remote folder, makes sure the matching local folder exists, downloads its
        /// files, recurses into its subfolders, and then steps back to the parent. Errors inside a
        /// single download are shown and set flagCancel rather than propagating, so the remaining
        /// work is skipped but the remote directory is still restored.
        /// </summary>
        private void downloadFilesFromFolder(string _folderName, string _fullFolderPath)
        {
            if (isSftp == true)
            {
                // Descends by appending the name to the current remote directory; each exit path
                // below sets the directory back to the parent, so the caller's directory is kept.
                sftp.CurrentDirectory += _folderName;
            }
            else
            {
                ftp.CurrentDirectory += _folderName;
            }

            // resort progressbar
            reset_progressValue();

            // directory erstellen
            string _downloadPath = LocalPath + "\\" + _fullFolderPath;

            // If the local folder cannot be created, a warning is shown and the folder is
            // abandoned, after changing back to the parent remote directory.
            if (Directory.Exists(_downloadPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(_downloadPath);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(
                        ex.Message,
                        "Aldaro",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    if (isSftp == true)
                    {
                        sftp.CurrentDirectory = sftp.ParentDirectory;
                    }
                    else
                    {
                        ftp.CurrentDirectory = ftp.ParentDirectory;
                    }
                    return;
                }
            }

            // The listing is fetched once and used for two passes: files first, then
            // subdirectories.
            System.Collections.Generic.List<string> listFilesFolders = new System.Collections.Generic.List<string>();

            System.Collections.Generic.List<KellermanSoftware.NetSFtpLibrary.FTPFileInfo> _sftpFiles = null;
            System.Collections.Generic.List<KellermanSoftware.NetFtpLibrary.FTPFileInfo> _files = null;

            if (isSftp == true)
            {
                // Entries "." and ".." are dropped. So is any name that, combined with the local
                // folder, would resolve outside it.
                _sftpFiles = sftp.GetDirectoryListing();

                foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo item in _sftpFiles)
                {
                    if (flagCancel == true)
                    {
                        break;
                    }

                    if (item.FileName != "." && item.FileName != ".." && item.IsDirectory == false && isInsideFolder(_downloadPath, item.FileName))
                    {
                        listFilesFolders.Add(item.FileName);
                    }
                }
            }
            else
            {
                _files = ftp.GetDirectoryListing();

                foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo item in _files)
                {
                    if (flagCancel == true)
                    {
                        break;
                    }

                    if (item.FileName != "." && item.FileName != ".." && item.IsDirectory == false && isInsideFolder(_downloadPath, item.FileName))
                    {
                        listFilesFolders.Add(item.FileName);
                    }
                }
            }

            // download files
            if (listFilesFolders.Count > 0)
            {
                // The progress bar is reset once per folder, not once per file, and it is set to
                // maximum after each file downloaded with no conflict.
                foreach (string fileItem in listFilesFolders)
                {
                    string _label2 = label2_text + " " + fileItem;
                    string _label3 = label3_text + " " + _downloadPath + "\\" + fileItem;
                    change_Labels(_label2, _label3);

                    if (flagCancel == true)
                    {
                        break;
                    }

                    // Same skip, overwrite or ask rules as for loose files, but a failure here
                    // shows a message and cancels instead of throwing.
                    if (File.Exists(_downloadPath + "\\" + fileItem) == true)
                    {
                        if (flagSkipAll == false)
                        {
                            if (flagOverwriteAll == true)
                            {
                                try
                                {
                                    downloadFile(_downloadPath + "\\" + fileItem, fileItem);
                                }
                                catch (System.Exception ex)
                                {
                                    if (isSftp == true)
                                    {
                                        MessageBox.Show(
                                            ex.Message,
                                            "Aldaro",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                                    }
                                    else
                                    {
                                        MessageBox.Show(ex.Message);
                                    }
                                    // With flagCancel set, the next iteration breaks at its cancel
                                    // check, so continue ends the file loop as well.
                                    flagCancel = true;
                                    continue;
                                }
                            }
                            else
                            {
                                // The dialog shows the full local path of the conflicting file.
                                DownloadUploadConfirmationForm confirmform = new DownloadUploadConfirmationForm(_downloadPath + "\\" + fileItem);
                                confirmFormIsShowed = true;
                                show_confirmWindow(confirmform);
                                while (confirmFormIsShowed == true)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                if (confirmform.GetflagCancel == true)
                                {
                                    flagCancel = true;
                                    break;
                                }
                                else if (confirmform.GetflagOverwrite == true || confirmform.GetflagOverwriteAll == true)
                                {
                                    flagOverwriteAll = confirmform.GetflagOverwriteAll;
                                    try
                                    {
                                        downloadFile(_downloadPath + "\\" + fileItem, fileItem);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        MessageBox.Show(
                                            ex.Message,
                                            "Aldaro",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                                        flagCancel = true;
                                    }
                                }
                                else if (confirmform.GetflagSkip == true || confirmform.GetflagSkipAll == true)
                                {
                                    flagSkipAll = confirmform.GetflagSkipAll;
                                }
                                confirmform.Dispose();
                            }
                        }
                    }
                    else
                    {
                        if (flagCancel == true)
                        {
                            break;
                        }

                        // download
                        try
                        {
                            // A failed download here shows a warning and sets flagCancel, so the
                            // next file breaks out and no subfolder is entered.
                            downloadFile(_downloadPath + "\\" + fileItem, fileItem);
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show(
                                ex.Message,
                                "Aldaro",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            flagCancel = true;
                        }
                        setMax_progressValue();
                    }
                } // files
            }

            // A fresh list is used for the second pass over the same listing, this time keeping
            // only directories.
            listFilesFolders = new System.Collections.Generic.List<string>();

            if (isSftp == true)
            {
                foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo item in _sftpFiles)
                {
                    if (flagCancel == true)
                    {
                        break;
                    }

                    // Directory names pass through the same containment check as file names before
                    // any recursion.
                    if (item.FileName != "." && item.FileName != ".." && item.IsDirectory == true && isInsideFolder(_downloadPath, item.FileName))
                    {
                        listFilesFolders.Add(item.FileName);
                    }
                }
            }
            else
            {
                foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo item in _files)
                {
                    if (flagCancel == true)
                    {
                        break;
                    }

                    if (item.FileName != "." && item.FileName != ".." && item.IsDirectory == true && isInsideFolder(_downloadPath, item.FileName))
                    {
                        listFilesFolders.Add(item.FileName);
                    }
                }
            }

            // download folders recursively
            if (listFilesFolders.Count > 0)
            {
                // Subfolders are skipped entirely once a cancel or error has occurred in this
                // folder's file pass.
                if (flagCancel == false)
                {
                    foreach (string fileItem in listFilesFolders)
                    {
                        // The local relative path grows by one segment per level, for example
                        // "top" becomes "top\sub".
                        downloadFilesFromFolder(fileItem, _fullFolderPath.Trim() + "\\" + fileItem);
                    }
                }
            }

            // auf den nächst höheren Ordner zurückwechseln
            if (isSftp == true)
            {
                // This runs after the file and folder passes even when they were cut short by a
                // cancel, so the caller's remote directory comes back.
                sftp.CurrentDirectory = sftp.ParentDirectory;
            }
            else
            {
                ftp.CurrentDirectory = ftp.ParentDirectory;
            }
        }

        /// <summary>
        /// True only when the name resolves to a path strictly inside the base. With base "C:\dl",
        /// "a.txt" gives "C:\dl\a.txt" and passes, while "..\x" gives "C:\x" and fails. An empty
        /// name gives "C:\dl\" itself, which has the same length and fails. Path errors are
        /// reported as false.
        /// </summary>
        private bool isInsideFolder(string _basePath, string _name)
        {
            try
            {
                string _base = Path.GetFullPath(_basePath + "\\");
                string _full = Path.GetFullPath(_basePath + "\\" + _name);
                // The comparison ignores case, and the base keeps its trailing separator, so a
                // sibling such as "C:\dl2" does not pass as inside "C:\dl".
                return _full.Length > _base.Length
                    && _full.StartsWith(_base, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads each local file to its destination from ftpDestination, creating remote
        /// directories where needed. The remote directory is put back to its starting value after
        /// each file and again at the end, so every destination is resolved from the same base.
        /// </summary>
        private void TheadUpload()
        {
            // The starting remote directory: destinations are joined onto it, and it is restored
            // after every file and once more at the end.
            string dir = "";

            if (isSftp == true)
            {
                dir = sftp.CurrentDirectory;
            }
            else
            {
                dir = ftp.CurrentDirectory;
            }

            try
            {
                if (fileList.Count > 0)
                {
                    // Uploader-Thread
                    int _countDestination = 0;

                    // _countDestination advances only at the end of a full iteration, so
                    // destinations line up with files in order.
                    foreach (string file_TMP in fileList)
                    {
                        char[] charSeparators = new char[] { Convert.ToChar("\\") };
                        // Splits the local path on backslashes; the last segment is used as the
                        // remote file name.
                        string[] _fileArray = file_TMP.Split(charSeparators);

                        // resort progressbar
                        reset_progressValue();

                        string _label2 = "";
                        string _label3 = "";
                        // When the last segment equals this marker string, the marker is cut from
                        // the shown name, the label shows only the destination, and no file is
                        // uploaded.
                        if (_fileArray[_fileArray.Length - 1] == "r234dedfghygdswertfer")
                        {
                            _label2 = label2_text + " " + file_TMP.Replace("r234dedfghygdswertfer", "");
                            // Example: FtpPath "/home/", destination "sub/dir" and file
                            // "C:\src\a.txt" give "/home/sub/dir/a.txt" in the second label.
                            _label3 = label3_text + " " + FtpPath + ftpDestination[_countDestination];
                        }
                        else
                        {
                            _label2 = label2_text + " " + file_TMP;
                            _label3 = label3_text + " " + FtpPath + ftpDestination[_countDestination] + "/" + _fileArray[_fileArray.Length - 1];
                        }
                        change_Labels(_label2, _label3);

                        if (flagCancel == true)
                        {
                            break;
                        }

                        // upload
                        if (ftpDestination[_countDestination] == "")
                        {
                            // An empty destination uploads into the starting directory. The remote
                            // existence check is made only when Overwrite All is off.
                            if (flagOverwriteAll == false)
                            {
                                bool _isFile = false;

                                if (isSftp == true)
                                {
                                    // The remote name is checked relative to the current
                                    // directory, which is still the starting one here.
                                    _isFile = sftp.FileExists(_fileArray[_fileArray.Length - 1]);
                                }
                                else
                                {
                                    _isFile = ftp.FileExists(_fileArray[_fileArray.Length - 1]);
                                }

                                if (_isFile == true)
                                {
                                    if (flagCancel == true)
                                    {
                                        break;
                                    }

                                    if (flagSkipAll == true)
                                    {
                                        // skip
                                    }
                                    else
                                    {
                                        // The dialog names the remote target, built the same way
                                        // as the label.
                                        DownloadUploadConfirmationForm confirmform = new DownloadUploadConfirmationForm(FtpPath + ftpDestination[_countDestination] + "/" + _fileArray[_fileArray.Length - 1]);
                                        confirmFormIsShowed = true;
                                        show_confirmWindow(confirmform);
                                        while (confirmFormIsShowed == true)
                                        {
                                            System.Windows.Forms.Application.DoEvents();
                                        }
                                        if (confirmform.GetflagCancel == true)
                                        {
                                            flagCancel = true;
                                            break;
                                        }
                                        else if (confirmform.GetflagOverwrite == true || confirmform.GetflagOverwriteAll == true)
                                        {
                                            // Only Overwrite All makes later conflicts upload
                                            // without asking.
                                            flagOverwriteAll = confirmform.GetflagOverwriteAll;
                                            uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                                        }
                                        else if (confirmform.GetflagSkip == true || confirmform.GetflagSkipAll == true)
                                        {
                                            flagSkipAll = confirmform.GetflagSkipAll;
                                        }
                                        confirmform.Dispose();
                                    }
                                }
                                else
                                {
                                    if (flagCancel == true)
                                    {
                                        break;
                                    }

                                    // upload
                                    uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                                }
                            }
                            else
                            {
                                if (flagCancel == true)
                                {
                                    break;
                                }

                                uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                            }
                        }
                        else
                        {
                            // For a non-empty destination, the code first checks whether the
                            // directory already exists under the starting one.
                            bool _isDir = false;
                                
                            // Prüfen ob der Pfad schon existiert
                            if (isSftp == true)
                            {
                                try
                                {
                                    // The SFTP check adds a trailing slash, and any exception from
                                    // it counts as "does not exist", which sends the code down the
                                    // create path.
                                    _isDir = sftp.DirectoryExists(dir + ftpDestination[_countDestination] + "/");
                                }
                                catch {}
                            }
                            else
                            {
                                _isDir = ftp.DirectoryExists(dir + ftpDestination[_countDestination]);
                            }

                            // When the destination exists, the code moves into it and then applies
                            // the same overwrite rules as the empty-destination case.
                            if (_isDir == true)
                            {
                                // faster; else at all files the directory will be checked if exists
                                if (isSftp == true)
                                {
                                    // The directory is set only when it differs from the current
                                    // one.
                                    if (sftp.CurrentDirectory != dir + ftpDestination[_countDestination])
                                    {
                                        sftp.CurrentDirectory = dir + ftpDestination[_countDestination];
                                    }
                                }
                                else
                                {
                                    if (ftp.CurrentDirectory != dir + ftpDestination[_countDestination])
                                    {
                                        ftp.CurrentDirectory = dir + ftpDestination[_countDestination];
                                    }
                                }

                                // A marker entry needs nothing more once its directory exists.
                                if (_fileArray[_fileArray.Length - 1] == "r234dedfghygdswertfer")
                                {
                                    // the folder exists: nothing to upload
                                }
                                else if (flagOverwriteAll == false)
                                {
                                    bool _isFile = false;

                                    if (isSftp == true)
                                    {
                                        _isFile = sftp.FileExists(_fileArray[_fileArray.Length - 1]);
                                    }
                                    else
                                    {
                                        _isFile = ftp.FileExists(_fileArray[_fileArray.Length - 1]);
                                    }

                                    if (_isFile == true)
                                    {
                                        if (flagSkipAll == true)
                                        {
                                            // skip
                                        }
                                        else
                                        {
                                            DownloadUploadConfirmationForm confirmform = new DownloadUploadConfirmationForm(FtpPath + ftpDestination[_countDestination] + "/" + _fileArray[_fileArray.Length - 1]);
                                            confirmFormIsShowed = true;
                                            show_confirmWindow(confirmform);
                                            while (confirmFormIsShowed == true)
                                            {
                                                System.Windows.Forms.Application.DoEvents();
                                            }
                                            if (confirmform.GetflagCancel == true)
                                            {
                                                flagCancel = true;
                                                break;
                                            }
                                            else if (confirmform.GetflagOverwrite == true || confirmform.GetflagOverwriteAll == true)
                                            {
                                                flagOverwriteAll = confirmform.GetflagOverwriteAll;

                                                // upload
                                                uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                                            }
                                            else if (confirmform.GetflagSkip == true || confirmform.GetflagSkipAll == true)
                                            {
                                                flagSkipAll = confirmform.GetflagSkipAll;
                                            }
                                            confirmform.Dispose();
                                        }
                                    }
                                    else
                                    {
                                        if (flagCancel == true)
                                        {
                                            break;
                                        }

                                        // upload
                                        uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                                    }
                                }
                                else
                                {
                                    if (flagCancel == true)
                                    {
                                        break;
                                    }

                                    uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                                }
                            }
                            else
                            {
                                // split path and create folders
                                char[] charSeparators2 = new char[] { Convert.ToChar("/") };

                                // Empty segments from leading, trailing or doubled slashes are
                                // ignored below.
                                string[] split = ftpDestination[_countDestination].Split(charSeparators2);

                                // Each non-empty segment is created in the current directory and
                                // then entered, so "a/b" creates "a", enters it, and then creates
                                // "b" inside it.
                                foreach (string s in split)
                                {
                                    if (flagCancel == true)
                                    {
                                        break;
                                    }

                                    if (s.Length > 0)
                                    {
                                        if (isSftp == true)
                                        {
                                            if (_isDir == false)
                                            {
                                                sftp.CreateDirectory(s);
                                            }
                                            sftp.CurrentDirectory = sftp.CurrentDirectory + s;
                                        }
                                        else
                                        {
                                            if (_isDir == false)
                                            {
                                                ftp.CreateDirectory(s);
                                            }
                                            ftp.CurrentDirectory = ftp.CurrentDirectory + s;
                                        }
                                    }
                                }

                                // A cancel during directory creation ends the file loop before
                                // anything is uploaded.
                                if (flagCancel == true)
                                {
                                    break;
                                }

                                // upload single file
                                if (_fileArray[_fileArray.Length - 1] != "r234dedfghygdswertfer")
                                {
                                    // Files reaching this path upload without an existence check,
                                    // because their directory was only just created.
                                    uploadFile(file_TMP, _fileArray[_fileArray.Length - 1]);
                                }
                            }

                        } // structure
                        // Advanced before the directory reset; cancels and breaks above skip both
                        // steps, but the final reset after the catch still runs.
                        _countDestination++;
                        setMax_progressValue();

                        // Returning to the starting directory keeps the next destination relative
                        // to it and not to this file's folder.
                        if (isSftp == true)
                        {
                            sftp.CurrentDirectory = dir;
                        }
                        else
                        {
                            ftp.CurrentDirectory = dir;
                        }
                    } // foreach
                }
            }
            catch (System.Exception ex)
            {
                // An exception ends the remaining uploads; as with downloads, it is shown only
                // when no cancel is pending.
                if (flagCancel == false)
                {
                    MessageBox.Show(
                        ex.Message,
                        "Aldaro",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }

            // Runs after success, failure or cancel, so the client ends at the directory where the
            // upload began.
            if (isSftp == true)
            {
                sftp.CurrentDirectory = dir;
            }
            else
            {
                ftp.CurrentDirectory = dir;
            }
        }

        /// <summary>
        /// Called from the worker, it Invokes itself on the form's thread, where ShowDialog blocks
        /// until the user answers. Invoke is synchronous, so the worker is held until the dialog
        /// closes.
        /// </summary>
        private void show_confirmWindow(DownloadUploadConfirmationForm newForm)
        {
            if (this.InvokeRequired == true)
            {
                show_confirmWindow_Delegate d = new show_confirmWindow_Delegate(show_confirmWindow);
                this.Invoke(d, new object[] { newForm });
            }
            else
            {
                newForm.ShowDialog();
                // Clearing the flag here, after the dialog closes, is what lets the worker's wait
                // loop exit.
                confirmFormIsShowed = false;
            }
        }

        /// <summary>
        /// Sets both labels, marshalling to the form's thread when needed. Refresh repaints at once
        /// instead of waiting for the next paint message.
        /// </summary>
        private void change_Labels(string _label2, string _label3)
        {
            if (this.InvokeRequired == true)
            {
                change_Labels_Delegate d = new change_Labels_Delegate(change_Labels);
                this.Invoke(d, new object[] { _label2, _label3 });
            }
            else
            {
                label2.Text = _label2;
                label3.Text = _label3;
                this.Refresh();
            }
        }

        /// <summary>
        /// Fills the bar to its maximum after a finished file, on the form's thread.
        /// </summary>
        private void setMax_progressValue()
        {
            if (this.InvokeRequired == true)
            {
                setMax_progressValue_Delegate d = new setMax_progressValue_Delegate(setMax_progressValue);
                this.Invoke(d);
            }
            else
            {
                // Once the value reaches Maximum, change_progressValue stops moving the bar until
                // reset_progressValue sets it back to zero.
                progressBar1.Value = progressBar1.Maximum;
                progressBar1.Refresh();
            }
        }

        /// <summary>
        /// Restores the direction's base status text and empties the bar before the next file.
        /// </summary>
        private void reset_progressValue()
        {
            if (this.InvokeRequired == true)
            {
                reset_progressValue_Delegate d = new reset_progressValue_Delegate(reset_progressValue);
                this.Invoke(d);
            }
            else
            {
                if (isDownload == true)
                {
                    label1.Text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_1");
                }
                else
                {
                    label1.Text = Properties.Resources.ResourceManager.GetString("DownloadUploadProgressForm_Label1_2");
                }
                progressBar1.Value = 0;
            }
        }

        /// <summary>
        /// Receives the client's progress events, marshals itself to the form's thread, and also
        /// passes a pending cancel on to the client.
        /// </summary>
        private void change_progressValue(int value, string text)
        {
            if (this.InvokeRequired == true)
            {
                // If Invoke throws, the exception is swallowed and execution falls through to the
                // direct update below.
                try
                {
                    change_progressValue_Delegate d = new change_progressValue_Delegate(change_progressValue);
                    this.Invoke(d, new object[] { value, text });
                    return;
                }
                catch {}
            }

            // The percentage is applied only while the bar is below maximum, so a bar already
            // filled stays full.
            if (progressBar1.Value < progressBar1.Maximum)
            {
                progressBar1.Value = value;
            }
            label1.Text = text;
            label1.Refresh();
            // Progress events keep firing during a transfer, so this is where a cancel set by the
            // user reaches a transfer already running.
            if (flagCancel == true)
            {
                if (isSftp == true)
                {
                    sftp.Cancel();
                }
                else
                {
                    ftp.Cancel();
                }
            }
        }

        /// <summary>
        /// Starts the worker for the chosen direction and keeps the message loop running with
        /// DoEvents until the thread ends. That loop is what lets the worker's Invoke calls and the
        /// confirmation dialogs get through.
        /// </summary>
        private void DownloadUploadProgressForm_Shown(object sender, System.EventArgs e)
        {
            if (isDownload == true)
            {
                Thread t = new Thread(new ThreadStart(TheadDownloadFile));
                t.Start();
                while (t.IsAlive == true)
                {
                    Application.DoEvents();
                }
                // Closing here fires FormClosing, which detaches the client handlers.
                this.Close();
            }
            else
            {
                Thread t = new Thread(new ThreadStart(TheadUpload));
                t.Start();
                while (t.IsAlive == true)
                {
                    Application.DoEvents();
                }
                this.Close();
            }
        }

        /// <summary>
        /// Sets the flag the worker checks and cancels the active client at once. Disabling the
        /// button stops repeat presses while the worker winds down.
        /// </summary>
        private void button1_Click(object sender, System.EventArgs e)
        {
            flagCancel = true;
            if (isSftp == true)
            {
                sftp.Cancel();
            }
            else
            {
                ftp.Cancel();
            }
            button1.Enabled = false;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
        }

        /// <summary>
        /// Detaches the four handlers added in the constructor. New delegate instances compare
        /// equal to the ones added because they have the same target and method.
        /// </summary>
        private void DownloadUploadProgressForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // FTP
            ftp.FileProgressEvent -=
                new KellermanSoftware.NetFtpLibrary.FTP.TransferProgressChangedEventHandler(ftp_FileProgressEvent);
            ftp.CommandSentEvent -=
                new KellermanSoftware.NetFtpLibrary.FTP.CommandSentEventHandler(ftp_CommandSentEvent);

            // SFTP
            sftp.FileProgressEvent -=
                new KellermanSoftware.NetSFtpLibrary.SFTP.TransferProgressChangedEventHandler(sftp_FileProgressEvent);
            sftp.CommandSentEvent -=
                new KellermanSoftware.NetSFtpLibrary.SFTP.CommandSentEventHandler(sftp_CommandSentEvent);
        }

        private void label1_Click(object sender, System.EventArgs e)
        {
        }
    }
}
