/*
 * Holds a task's run state and walks a remote FTP or SFTP folder tree to build the list of files
 * to download. DataForResultTableClass carries the counters and texts shown for a run, and
 * DataToRunProcessClass carries the flags, paths and byte totals that steer it. Both are exposed
 * as public fields that CollectFiles and the two transfer progress handlers update. CollectFiles
 * fills three parallel lists of remote names, local names and sizes, adding to TotalFilesToCopy
 * and ALL_FILES_LENGTH as it goes, so these totals keep growing across passes until a
 * ResetToDefault call clears them. The cancel flag is polled while listing and while transferring,
 * ReplaceDatePlaceholders expands time tokens in a mask, and the log helpers write category-tagged
 * entries through ActiveServer.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.IO;
using Ionic.Zip;
using KellermanSoftware.NetFtpLibrary;
using KellermanSoftware.NetSFtpLibrary;

namespace Aldaro
{
    public partial class TaskClass
    {
        /// <summary>
        /// Values shown for one run. The two status bytes are volatile, so another thread reads the
        /// latest write without locking; the int and string fields carry no such marking.
        /// </summary>
        public class DataForResultTableClass
        {
            volatile byte lastRunStatusValue = 0;
            volatile byte lastBackupStatusValue = 0;

            int progressMaximumValue = 0;
            int progressValueValue = 0;
            int totalFilesToCopyValue = 0;
            int totalFilesCopiedValue = 0;
            /// <summary>
            /// Texts start as empty strings rather than null, so readers can use them before any
            /// run sets them.
            /// </summary>
            string executeDurationText = "";
            string currentStatusText = "";
            string currentShortStatusText = "";

            /// <summary>
            /// Holds a FinishStatus code cast to byte; it stays 0, which no FinishStatus member
            /// uses, until a run stores a result.
            /// </summary>
            public byte LastRunStatus
            {
                get { return lastRunStatusValue;}
                set {
                    lastRunStatusValue = value;
                }
            }
            public byte LastBackupStatus
            {
                get { return lastBackupStatusValue; }
                set
                {
                    lastBackupStatusValue = value;
                }
            }

            /// <summary>
            /// ResetToDefault sets this to 100, and each progress callback then replaces it with
            /// the clamped byte total, so within one transfer the bar is measured in bytes.
            /// </summary>
            public int ProgressbarMaximum
            {
                get { return progressMaximumValue; }
                set {
                    progressMaximumValue = value;
                }
            }

            public int ProgressbarValue
            {
                get { return progressValueValue; }
                set {
                    progressValueValue = value;
                }
            }

            /// <summary>
            /// CollectFiles increments this once per accepted file; the fixed placeholder entries
            /// it queues for some folders are not counted.
            /// </summary>
            public int TotalFilesToCopy
            {
                get { return totalFilesToCopyValue; }
                set
                {
                    totalFilesToCopyValue = value;
                }
            }

            public int TotalFilesCopied
            {
                get { return totalFilesCopiedValue; }
                set
                {
                    totalFilesCopiedValue = value;
                }
            }


            public string ExecuteDuration
            {
                get { return executeDurationText; }
                set
                {
                    executeDurationText = value;
                }
            }

            public string CurrentStatus
            {
                get { return currentStatusText; }
                set
                {
                    currentStatusText = value;
                }
            }

            public string CurrentShortStatus
            {
                get { return currentShortStatusText; }
                set
                {
                    currentShortStatusText = value;
                }
            }

            /// <summary>
            /// Prepares the counters for a new run while the two status codes and three texts keep
            /// their last values, so the previous result stays visible until a new one is written.
            /// </summary>
            public void ResetToDefault()
            {
                //not reset StatusText
                ProgressbarMaximum = 100;
                ProgressbarValue = 0;
                TotalFilesToCopy = 0;
                TotalFilesCopied = 0;
            }
        }

        /// <summary>
        /// State that steers a running task: volatile flags for running, cancel, restore and
        /// warning that other threads can poll, the paths of the current transfer, and byte and
        /// progress totals that grow during it.
        /// </summary>
        public class DataToRunProcessClass
        {
            volatile bool isProcessRunning = false;
            volatile bool cancelRunning = false;
            /// <summary>
            /// new DateTime() equals DateTime.MinValue, which these three times hold until a run
            /// sets them.
            /// </summary>
            DateTime lastRunTimeValue = new DateTime();
            DateTime lastRunTimeToCalculateValue = new DateTime();
            DateTime nextRunTimeValue = new DateTime();
            volatile bool isRestoreRunning = false;
            string currentDestinationPath = "";
            string currentDestinationZipName = "";
            string currentSourcePath = "";

            volatile bool isWarningRaised = false;
            ulong allFilesLength;
            volatile int allProgressValue;
            volatile int progressValue;
            double preBytesValue;
            double allBytesSentValue;

            
            public DateTime LastRunTime
            {
                get { return lastRunTimeValue; }
                set { lastRunTimeValue = value; }
            }

            public DateTime LastRunTimeToColculate
            {
                get { return lastRunTimeToCalculateValue; }
                set { lastRunTimeToCalculateValue = value; }
            }
            public DateTime NextRunTime
            {
                get { return nextRunTimeValue; }
                set { nextRunTimeValue = value; }
            }
            public bool IsProcessRunning
            {
                get { return isProcessRunning; }
                set { isProcessRunning = value; }
            }

            /// <summary>
            /// Polled by CollectFiles on entry and in every listing loop, and by both progress
            /// handlers, which call Cancel on the transfer object while it is set; nothing in this
            /// file sets it back to false.
            /// </summary>
            public bool CancelRunning
            {
                get { return cancelRunning; }
                set { cancelRunning = value; }
            }

            public bool IsRestoreTaskNow
            {
                get { return isRestoreRunning; }
                set { isRestoreRunning = value; }
            }

            /// <summary>
            /// In SFTP mode, CollectFiles compares a folder's location against this path to decide
            /// whether to queue the placeholder entry for a two-entry folder.
            /// </summary>
            public string CurrentDestinationPath
            {
                get { return currentDestinationPath; }
                set { currentDestinationPath = value; }
            }

            public string CurrentDestinationZipName
            {
                get { return currentDestinationZipName; }
                set { currentDestinationZipName = value; }
            }

            public string CurrentSourcePath
            {
                get { return currentSourcePath; }
                set { currentSourcePath = value; }
            }

            /// <summary>
            /// Set by CollectFiles whenever listing a folder throws; ResetToDefault leaves it as it
            /// is.
            /// </summary>
            public bool IsWarning
            {
                get { return isWarningRaised; }
                set { isWarningRaised = value; }
            }
            /// <summary>
            /// Sum of SizeInBytes over every file CollectFiles accepts. It is ulong, so the
            /// progress handlers clamp it to Int32.MaxValue before using it as the int bar maximum.
            /// </summary>
            public ulong ALL_FILES_LENGTH
            {
                get { return allFilesLength; }
                set { allFilesLength = value; }
            }
            public int ALL_PROGRESS
            {
                get { return allProgressValue; }
                set { allProgressValue = value; }
            }
            public int PROGRESS
            {
                get { return progressValue; }
                set { progressValue = value; }
            }
            public double PRE_BYTES
            {
                get { return preBytesValue; }
                set { preBytesValue = value; }
            }
            public double ALL_BYTES_SEND
            {
                get { return allBytesSentValue; }
                set { allBytesSentValue = value; }
            }


            /// <summary>
            /// Zeroes only the five byte and progress totals. The times, the four flags and the
            /// three paths keep their values, so a cancel or warning flag from an earlier run is
            /// not cleared by this call.
            /// </summary>
            public void ResetToDefault()
            {
                //not reset time and bool staf
                ALL_FILES_LENGTH = 0;
                ALL_BYTES_SEND = 0;
                ALL_PROGRESS = 0;
                PROGRESS = 0;
                PRE_BYTES = 0;
            }
        }

        /// <summary>
        /// The parameter list has the shape of the Win32 CopyFileEx progress routine: total and
        /// stream byte counts, stream number, callback reason, the two file handles and a user
        /// value.
        /// </summary>
        private delegate int CopyProgressCallback(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, uint dwCallbackReason, IntPtr hSourceFile, IntPtr hDestinationFile, int lpData);

        /// <summary>
        /// Per-task settings and their defaults, such as a subfolder depth of 8 and include mode
        /// for both filters. The int and bool settings are volatile, so writes from another thread
        /// are seen without locking.
        /// </summary>
        volatile bool enabled = true;
        volatile int subFolderLevel = 8;
        volatile bool folderFilterIsInclude = true;
        volatile bool fileFilterIsInclude = true;

        /// <summary>
        /// Connection settings. Port starts at 21 and both proxy ports at 1080; the host, user and
        /// password strings start empty.
        /// </summary>
        string HostAddress = "";
        volatile int Port = 21;
        string UserName = "";
        string Password = "";
        string ftpDestLocation = "";
        string FtpProxyHost = "";
        volatile int FtpProxyPort = 1080;
        string FtpProxyUserName = "";
        string FtpProxyPassword = "";
        string SftpProxyHost = "";
        volatile int SftpProxyPort = 1080;
        string SftpProxyUserName = "";
        string SftpProxyPassword = "";

        /// <summary>
        /// Notification settings for mail, per-outcome sound files, tray text and SMS; each starts
        /// as an empty string.
        /// </summary>
        string emailRecipients = "";
        string emailSubject = "";
        string emailText = "";
        string soundSucceedFile = "";
        string soundWarningFile = "";
        string soundPartlyFile = "";
        string soundFailedFile = "";
        string trayText = "";
        string smsRecipients = "";
        string smsText = "";

        /// <summary>
        /// Each object is created once per TaskClass and never reassigned in this file, so a reader
        /// may keep the reference for the life of the task.
        /// </summary>
        public DataForResultTableClass dataForResultTable = new DataForResultTableClass();
        public DataToRunProcessClass dataToRunProcess = new DataToRunProcessClass();

        /// <summary>
        /// Runs on each FTP progress report. When cancel is set it asks the FTP object to stop, but
        /// it still writes the bar values afterwards.
        /// </summary>
        private void OnFtpTransferProgress(object sender, KellermanSoftware.NetFtpLibrary.TransferProgressChangedEventArgs e)
        {
            if (dataToRunProcess.CancelRunning)
            {
                ((KellermanSoftware.NetFtpLibrary.FTP)sender).Cancel();
            }

            // The byte total is capped at Int32.MaxValue, about 2 GiB, because the bar is int.
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, Int32.MaxValue));
            // The bar value is the count from CopiedByteCount plus the bytes of the current file,
            // measured against a maximum in bytes.
            dataForResultTable.ProgressbarValue = CopiedByteCount + Convert.ToInt32(Math.Min(e.BytesTransferred, Int32.MaxValue));
        }

        /// <summary>
        /// SFTP counterpart of OnFtpTransferProgress, with the same cancel check and the same
        /// clamped bar maximum and value.
        /// </summary>
        private void OnSftpTransferProgress(object sender, KellermanSoftware.NetSFtpLibrary.TransferProgressChangedEventArgs e)
        {
            if (dataToRunProcess.CancelRunning)
            {
                ((KellermanSoftware.NetSFtpLibrary.SFTP)sender).Cancel();
            }

            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, Int32.MaxValue));
            dataForResultTable.ProgressbarValue = CopiedByteCount + Convert.ToInt32(Math.Min(e.BytesTransferred, Int32.MaxValue));
        }

        /// <summary>
        /// Lists one remote folder and, depending on IncludeSubFolder, its subfolders. For each
        /// accepted file it appends the remote path to StartNames, the local path under
        /// _sourceFolder to FinishNames and the size to FileSizes, so entry i of all three lists
        /// describes one file. SFTP is used when ConnectionMode is 3 and FTP otherwise, and the
        /// chosen connection's CurrentDirectory moves as the walk proceeds. level is shared by ref
        /// across the recursion to count depth. Errors inside a folder are logged and flagged as a
        /// warning instead of being thrown, so the lists keep whatever was already gathered.
        /// </summary>
        private void CollectFiles(string _sourceFolder, string _ftp_Dest_Location, KellermanSoftware.NetFtpLibrary.FTP ftp, KellermanSoftware.NetSFtpLibrary.SFTP sftp, ref List<string> StartNames, ref List<string> FinishNames, ref List<long> FileSizes, bool firstItteration, ref int level)
        {
            try
            {
                // A cancelled run returns at once with nothing added, leaving the caller with a
                // partial list.
                if (dataToRunProcess.CancelRunning)
                {
                    return;
                }

                // The starting folder is never filtered; FolderFilter applies only to subfolders
                // reached by recursion.
                if (!firstItteration)
                {
                    // Only the last '/' segment is compared, case-insensitively, against each
                    // trimmed filter item. A filter of 'Logs' matches '/data/logs', while
                    // 'data/logs' matches no folder at all.
                    string[] currentFolder_split = _ftp_Dest_Location.Split(Convert.ToChar("/"));
                    bool folderAccept = true;
                    string[] folderFilterToCopy = null;
                    if (FolderFilter.Length > 0)
                    {
                        folderFilterToCopy = FolderFilter.Split(Convert.ToChar(","));
                    }
                    if ((folderFilterToCopy != null) && (folderFilterToCopy.Length > 0))
                    {
                        // Include mode starts by rejecting, exclude mode starts by accepting, and
                        // the first match sets the result to FolderFilterIsInclude. Example: in
                        // include mode the filter 'a,b' accepts folder 'b' and rejects 'c'; in
                        // exclude mode the same filter does the reverse.
                        folderAccept = !FolderFilterIsInclude;
                        for (int i = 0; i < folderFilterToCopy.Length; i++)
                        {
                            if (currentFolder_split[currentFolder_split.Length - 1].ToLower() == folderFilterToCopy[i].Trim().ToLower())
                            {
                                folderAccept = FolderFilterIsInclude;
                                break;
                            }
                        }
                    }

                    if (!folderAccept)
                    {
                        return;
                    }
                }

                // Split once per folder. An empty FileFilter leaves the array null, which lets
                // every file pass.
                string[] fileFilterToCopy = null;
                if (FileFilter.Length > 0)
                {
                    fileFilterToCopy = FileFilter.Split(Convert.ToChar(","));
                }

                // With an empty location the connection stays in the directory it is already in;
                // every recursive call passes a non-empty path.
                if (_ftp_Dest_Location.Length > 0)
                {
                    if (ConnectionMode == 3)
                    {
                        sftp.CurrentDirectory = _ftp_Dest_Location;
                    }
                    else
                    {
                        ftp.CurrentDirectory = _ftp_Dest_Location;
                    }
                }
                // The folder being listed, as the subfolder paths are built on and returned to;
                // with an empty location it is the connection's current directory.
                string folderPath = _ftp_Dest_Location.Length > 0 ? _ftp_Dest_Location : (ConnectionMode == 3 ? sftp.CurrentDirectory : ftp.CurrentDirectory);


                // SFTP branch; the FTP branch below repeats the same steps with the FTP listing
                // types.
                if (ConnectionMode == 3)
                {
                    List<KellermanSoftware.NetSFtpLibrary.FTPFileInfo> files = sftp.GetDirectoryListing();
                    // For a folder whose listing has exactly two entries and that is not
                    // CurrentDestinationPath, one fixed placeholder name is queued with size 0. It
                    // goes into all three lists so they stay aligned, but it does not add to
                    // TotalFilesToCopy or ALL_FILES_LENGTH.
                    if ((files.Count == 2) && (_ftp_Dest_Location != dataToRunProcess.CurrentDestinationPath))
                    {
                        StartNames.Add(_ftp_Dest_Location + "/34_dr_jjj_<s>545");    //34_dr_jjj_<s>545
                        FinishNames.Add(_sourceFolder + "\\" + "34_dr_jjj_<s>545");    //34_dr_jjj_<s>545
                        FileSizes.Add(0);
                    }

                    foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo o in files)
                    {
                        if (dataToRunProcess.CancelRunning)
                        {
                            break;
                        }

                        if (o.FileName == ".")
                            continue;

                        if (o.FileName == "..")
                            continue;

                        // Skips names that IsPlainEntryName rejects, so each name joined to
                        // _sourceFolder or to the remote path adds exactly one path segment.
                        if (!IsPlainEntryName(o.FileName))
                            continue;

                        if (!o.IsDirectory)
                        {
                            bool fileAccept = true;

                            // The FileInfo is built from the local path and used only for its Name
                            // and Extension. A '*.' item compares extensions: ' *.TXT' trims and
                            // lowers to '*.txt', whose Substring(1) '.txt' matches a file named
                            // 'a.Txt'. Any other item must equal the whole name, so 'a*.txt'
                            // matches only a file literally named that.
                            if ((fileFilterToCopy != null) && (fileFilterToCopy.Length > 0))
                            {
                                fileAccept = !FileFilterIsInclude;
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(_sourceFolder + "\\" + o.FileName);

                                for (int i = 0; i < fileFilterToCopy.Length; i++)
                                {
                                    if (fileFilterToCopy[i].Trim().ToLower().StartsWith("*."))
                                    {
                                        if (fInfo.Extension.ToLower() != fileFilterToCopy[i].Trim().ToLower().Substring(1))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            fileAccept = FileFilterIsInclude;
                                            break;
                                        }
                                    }
                                    else if (fInfo.Name.ToLower() == fileFilterToCopy[i].Trim().ToLower())
                                    {
                                        fileAccept = FileFilterIsInclude;
                                        break;
                                    }
                                }
                            }

                            if (fileAccept)
                            {
                                // At the root call with an empty location, the remote name stays
                                // bare and relative to the current directory; deeper calls always
                                // receive a location and prefix it with '/'.
                                if (_ftp_Dest_Location.Length == 0)
                                {
                                    StartNames.Add(o.FileName);
                                    FinishNames.Add(_sourceFolder + "\\" + o.FileName);
                                }
                                else
                                {
                                    StartNames.Add(_ftp_Dest_Location + "/" + o.FileName);
                                    FinishNames.Add(_sourceFolder + "\\" + o.FileName);
                                }

                                // Counted during collection, so the totals describe the whole list
                                // before any transfer begins.
                                dataForResultTable.TotalFilesToCopy++;

                                // Each accepted file's size goes into the running byte total that
                                // the progress callbacks use as the bar maximum.
                                dataToRunProcess.ALL_FILES_LENGTH += Convert.ToUInt64(o.SizeInBytes);
                                FileSizes.Add(o.SizeInBytes);
                            }
                        }
                    }

                    // Mode 0 recurses into every subfolder with no depth limit, mode 1 stops at
                    // SubFolderLevel, and any other value lists only this folder.
                    if (IncludeSubFolder == 0)
                    {
                        foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo o in files)
                        {
                            if (dataToRunProcess.CancelRunning)
                            {
                                break;
                            }

                            if (o.FileName == ".")
                                continue;

                            if (o.FileName == "..")
                                continue;

                            if (!IsPlainEntryName(o.FileName))
                                continue;

                            if (o.IsDirectory)
                            {
                                string foldername = o.FileName;
                                // The child call leaves the connection in its own folder, so
                                // CurrentDirectory is set back to folderPath before the next entry
                                // is handled.
                                CollectFiles(_sourceFolder + "\\" + foldername, folderPath + "/" + foldername, ftp, sftp, ref StartNames, ref FinishNames, ref FileSizes, false, ref level);
                                sftp.CurrentDirectory = folderPath;
                            }
                        }
                    }
                    else if (IncludeSubFolder == 1)
                    {
                        // level tracks recursion depth. With SubFolderLevel 2, the root call at
                        // level 0 descends and sets level to 1, a child descends and sets it to 2,
                        // and a grandchild finds 2 < 2 false, so it lists only its own files.
                        if (level < SubFolderLevel)
                        {
                            level++;

                            foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo o in files)
                            {
                                if (dataToRunProcess.CancelRunning)
                                {
                                    break;
                                }

                                if (o.FileName == ".")
                                    continue;

                                if (o.FileName == "..")
                                    continue;

                                if (!IsPlainEntryName(o.FileName))
                                    continue;

                                if (o.IsDirectory)
                                {
                                    string foldername = o.FileName;
                                    CollectFiles(_sourceFolder + "\\" + foldername, folderPath + "/" + foldername, ftp, sftp, ref StartNames, ref FinishNames, ref FileSizes, false, ref level);
                                    sftp.CurrentDirectory = folderPath;
                                }
                            }

                            // Undoes the increment above, so the caller's remaining subfolders are
                            // judged at the same depth as this one.
                            level--;
                        }
                    }
                }
                else
                {
                    // FTP branch, with the same steps as the SFTP branch above.
                    List<KellermanSoftware.NetFtpLibrary.FTPFileInfo> files = ftp.GetDirectoryListing();

                    // Unlike the SFTP branch, this check compares the location against the
                    // ftpDestLocation field rather than against CurrentDestinationPath.
                    if ((files.Count == 2) && (_ftp_Dest_Location != ftpDestLocation))
                    {
                        StartNames.Add(_ftp_Dest_Location + "/34_dr_jjj_<s>545");    //34_dr_jjj_<s>545
                        FinishNames.Add(_sourceFolder + "\\" + "34_dr_jjj_<s>545");    //34_dr_jjj_<s>545
                        FileSizes.Add(0);
                    }

                    foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo o in files)
                    {
                        if (dataToRunProcess.CancelRunning)
                        {
                            break;
                        }

                        if (o.FileName == ".")
                            continue;

                        if (o.FileName == "..")
                            continue;

                        if (!IsPlainEntryName(o.FileName))
                            continue;

                        if (!o.IsDirectory)
                        {
                            bool fileAccept = true;

                            if ((fileFilterToCopy != null) && (fileFilterToCopy.Length > 0))
                            {
                                fileAccept = !FileFilterIsInclude;
                                System.IO.FileInfo fInfo = new System.IO.FileInfo(_sourceFolder + "\\" + o.FileName);

                                for (int i = 0; i < fileFilterToCopy.Length; i++)
                                {
                                    if (fileFilterToCopy[i].Trim().ToLower().StartsWith("*."))
                                    {
                                        if (fInfo.Extension.ToLower() != fileFilterToCopy[i].Trim().ToLower().Substring(1))
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            fileAccept = FileFilterIsInclude;
                                            break;
                                        }
                                    }
                                    else if (fInfo.Name.ToLower() == fileFilterToCopy[i].Trim().ToLower())
                                    {
                                        fileAccept = FileFilterIsInclude;
                                        break;
                                    }
                                }
                            }

                            if (fileAccept)
                            {
                                if (_ftp_Dest_Location.Length == 0)
                                {
                                    StartNames.Add(o.FileName);
                                    FinishNames.Add(_sourceFolder + "\\" + o.FileName);
                                }
                                else
                                {
                                    StartNames.Add(_ftp_Dest_Location + "/" + o.FileName);
                                    FinishNames.Add(_sourceFolder + "\\" + o.FileName);
                                }

                                dataForResultTable.TotalFilesToCopy++;

                                dataToRunProcess.ALL_FILES_LENGTH += Convert.ToUInt64(o.SizeInBytes);
                                FileSizes.Add(o.SizeInBytes);
                            }
                        }
                    }

                    // Same recursion rules as the SFTP branch, with the FTP connection's
                    // CurrentDirectory restored after each child call.
                    if (IncludeSubFolder == 0)
                    {
                        foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo o in files)
                        {
                            if (dataToRunProcess.CancelRunning)
                            {
                                break;
                            }

                            if (o.FileName == ".")
                                continue;

                            if (o.FileName == "..")
                                continue;

                            if (!IsPlainEntryName(o.FileName))
                                continue;

                            if (o.IsDirectory)
                            {
                                string foldername = o.FileName;
                                CollectFiles(_sourceFolder + "\\" + foldername, folderPath + "/" + foldername, ftp, sftp, ref StartNames, ref FinishNames, ref FileSizes, false, ref level);
                                ftp.CurrentDirectory = folderPath;
                            }
                        }
                    }
                    else if (IncludeSubFolder == 1)
                    {
                        if (level < SubFolderLevel)
                        {
                            level++;

                            foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo o in files)
                            {
                                if (dataToRunProcess.CancelRunning)
                                {
                                    break;
                                }

                                if (o.FileName == ".")
                                    continue;

                                if (o.FileName == "..")
                                    continue;

                                if (!IsPlainEntryName(o.FileName))
                                    continue;

                                if (o.IsDirectory)
                                {
                                    string foldername = o.FileName;
                                    CollectFiles(_sourceFolder + "\\" + foldername, folderPath + "/" + foldername, ftp, sftp, ref StartNames, ref FinishNames, ref FileSizes, false, ref level);
                                    ftp.CurrentDirectory = folderPath;
                                }
                            }

                            level--;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error in this folder marks the run with a warning, moves the connection back
                // to this folder's location and logs the message. The method then returns
                // normally, so the parent's loop continues with its next subfolder.
                dataToRunProcess.IsWarning = true;
                if (ConnectionMode == 3)
                {
                    sftp.CurrentDirectory = _ftp_Dest_Location;
                }
                else
                {
                    ftp.CurrentDirectory = _ftp_Dest_Location;
                }
                LogError(Id, ex.Message);
            }
        }

        /// <summary>
        /// Accepts a name only if it is non-empty, is not '.' or '..', contains none of the
        /// characters Path.GetInvalidFileNameChars returns (on Windows these include '\', '/' and
        /// ':'), and is not rooted. So 'a.txt' passes while 'sub/a.txt' is rejected.
        /// </summary>
        private static bool IsPlainEntryName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name != "."
                && name != ".."
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && !Path.IsPathRooted(name);
        }

        /// <summary>
        /// Expands time tokens from the local clock: *Y4 is the four-digit year and *Y2 the year
        /// string minus its first two characters. *M, *D, *h, *m and *s are month, day, hour,
        /// minute and second, each padded to two digits. *W is the weekday, and *N the day of the
        /// year padded to three digits. Contains and Replace are case-sensitive, which keeps *M
        /// (month) distinct from *m (minute). Example: '*N_*h' on day 45 at hour 7 gives '045_07'.
        /// </summary>
        private string ReplaceDatePlaceholders(string fileMask)
        {
            string tempString = "";

            if (fileMask.Contains("*Y4"))
            {
                string year4 = DateTime.Now.Year.ToString();
                tempString = year4;
                fileMask = fileMask.Replace("*Y4", tempString);
            }

            if (fileMask.Contains("*Y2"))
            {
                string year2 = DateTime.Now.Year.ToString();
                // Substring(2) keeps what follows the first two characters, so a four-digit year
                // string keeps its last two digits.
                year2 = year2.Substring(2);
                tempString = year2;
                fileMask = fileMask.Replace("*Y2", tempString);
            }

            if (fileMask.Contains("*M"))
            {
                string month = DateTime.Now.Month.ToString();

                if (month.Length == 1)
                {
                    month = "0" + month;
                }

                tempString = month;
                fileMask = fileMask.Replace("*M", tempString);
            }

            if (fileMask.Contains("*D"))
            {
                string day = DateTime.Now.Day.ToString();

                if (day.Length == 1)
                {
                    day = "0" + day;
                }

                tempString = day;
                fileMask = fileMask.Replace("*D", tempString);
            }

            if (fileMask.Contains("*W"))
            {
                string day = "";

                // DayOfWeek counts from Sunday, so the chain maps Sunday to 1 through Saturday to
                // 7, which equals (int)DayOfWeek + 1.
                if (DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                {
                    day = "1";
                }
                else if (DateTime.Now.DayOfWeek == DayOfWeek.Monday)
                {
                    day = "2";
                }
                else if (DateTime.Now.DayOfWeek == DayOfWeek.Tuesday)
                {
                    day = "3";
                }
                else if (DateTime.Now.DayOfWeek == DayOfWeek.Wednesday)
                {
                    day = "4";
                }
                else if (DateTime.Now.DayOfWeek == DayOfWeek.Thursday)
                {
                    day = "5";
                }
                else if (DateTime.Now.DayOfWeek == DayOfWeek.Friday)
                {
                    day = "6";
                }
                else if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday)
                {
                    day = "7";
                }

                tempString = day;
                fileMask = fileMask.Replace("*W", tempString);
            }

            if (fileMask.Contains("*N"))
            {
                string day = DateTime.Now.DayOfYear.ToString();

                // Pads to three digits: 7 becomes '007', 45 becomes '045', and 300 stays as it is.
                if (day.Length == 1)
                {
                    day = "00" + day;
                }
                else if (day.Length == 2)
                {
                    day = "0" + day;
                }

                tempString = day;
                fileMask = fileMask.Replace("*N", tempString);
            }

            if (fileMask.Contains("*h"))
            {
                string hour = DateTime.Now.Hour.ToString();

                if (hour.Length == 1)
                {
                    hour = "0" + hour;
                }

                tempString = hour;
                fileMask = fileMask.Replace("*h", tempString);
            }

            if (fileMask.Contains("*m"))
            {
                string minute = DateTime.Now.Minute.ToString();

                if (minute.Length == 1)
                {
                    minute = "0" + minute;
                }

                tempString = minute;
                fileMask = fileMask.Replace("*m", tempString);
            }

            if (fileMask.Contains("*s"))
            {
                string second = DateTime.Now.Second.ToString();

                if (second.Length == 1)
                {
                    second = "0" + second;
                }

                tempString = second;
                fileMask = fileMask.Replace("*s", tempString);
            }

            return fileMask;
        }

        #region DB Staf
        /// <summary>
        /// Each log helper passes the task id, DateTime.Now.ToString() formatted by the current
        /// culture, the text and a fixed category string to ActiveServer.Save_DS_log; LogError
        /// below uses the same "error" category.
        /// </summary>
        private void LogErrorEntry(string taskId, string text)
        {
            ActiveServer.Save_DS_log(taskId, DateTime.Now.ToString(), text, "error");
        }

        private void LogStartStop(string taskId, string text)
        {
            ActiveServer.Save_DS_log(taskId, DateTime.Now.ToString(), text, "start_stop");
        }

        private void LogInfo(string taskId, string text)
        {
            ActiveServer.Save_DS_log(taskId, DateTime.Now.ToString(), text, "info");
        }

        /// <summary>
        /// Passes an empty string where the other helpers pass the current time.
        /// </summary>
        private void LogInfoWithoutTime(string taskId, string text)
        {
            ActiveServer.Save_DS_log(taskId, "", text, "info");
        }

        private void LogWarning(string taskId, string text)
        {
            ActiveServer.Save_DS_log(taskId, DateTime.Now.ToString(), text, "warning");
        }

        private void LogError(string taskId, string text)
        {
            ActiveServer.Save_DS_log(taskId, DateTime.Now.ToString(), text, "error");
        }
        #endregion
        
  
    }
}
