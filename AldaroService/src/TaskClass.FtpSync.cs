/*
 * Keeps a task's local folder and a remote FTP or SFTP folder in step.
 * StartCopyringFilesToFtp_AsSync sets up and connects the client chosen by ConnectionMode, pulls
 * remote entries into localFolder, then pushes local entries to the remote side.
 * IsInsideLocalFolder checks each download target before anything is written. Progress and results
 * go into shared instance state, not return values: CopiedByteCount and CurrentFileBytes count
 * bytes, dataForResultTable holds status text, file counts and the progress bar, and
 * dataToRunProcess supplies the destination path, the cancel flag and the warning flag. Entries
 * are paired across lists only by index, never by name, and CancelRunning is polled before each
 * entry in both phases.
 */
using ServerClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace Aldaro
{
    public partial class TaskClass
    {
        /// <summary>
        /// Two-way sync of one task against the remote destination folder. It runs in two phases:
        /// first it downloads remote entries collected under the destination path into localFolder,
        /// then it uploads each StartNames entry to the remote folder given by the matching
        /// FinishNames entry. StartNames and FinishNames are parallel lists read by the same index,
        /// so they must be the same length and in the same order. The return code is 0 when
        /// connecting or opening the destination path fails, 1 when IsThereWarning is set and 2
        /// otherwise. A failure on a single file is logged and the loop moves on to the next one.
        /// SyncDirection 0 (source to destination only) skips the download phase.
        /// </summary>
        public byte StartCopyringFilesToFtp_AsSync(List<string> StartNames, List<string> FinishNames
            , Server _server, DataSet DS_Service_Locale, string currentLocale)
        {
            // Holds the remote directory the client was last moved into, as the client itself
            // reports it. The upload phase compares it with each entry's built folder path to
            // decide whether the folder walk can be skipped.
            string currentFtpDir = "";

            // Both byte counters are reset at the start of every call, so progress from an earlier
            // run on the same instance does not carry into this one.
            CopiedByteCount = 0;
            CurrentFileBytes = 0;
            // The server passed in is kept on the instance. This method does not read it again.
            ActiveServer = _server;
            // Read only at the final return. The per-entry handlers below record problems on
            // dataToRunProcess.IsWarning instead.
            bool IsThereWarning = false;

            // Both client objects are created on every call, but only the one chosen by
            // ConnectionMode is set up, connected and used. Every return statement below first
            // disposes both.
            KellermanSoftware.NetFtpLibrary.FTP _ftp = new KellermanSoftware.NetFtpLibrary.FTP("LICENSE_USER_NAME"
                , "YOUR_FTP_LICENSE_KEY");
            // Progress from either client goes to its own handler. Which handler fires depends on
            // which client performs the transfer.
            _ftp.FileProgressEvent += new KellermanSoftware.NetFtpLibrary.FTP.TransferProgressChangedEventHandler(OnFtpTransferProgress);

            KellermanSoftware.NetSFtpLibrary.SFTP _sftp = new KellermanSoftware.NetSFtpLibrary.SFTP("LICENSE_USER_NAME", "YOUR_SFTP_LICENSE_KEY");
            _sftp.FileProgressEvent += new KellermanSoftware.NetSFtpLibrary.SFTP.TransferProgressChangedEventHandler(OnSftpTransferProgress);

            // ConnectionMode 3 selects SFTP. Any other value selects the FTP client, and SSL is
            // decided further down from the same field.
            if (ConnectionMode == 3)
            {
                _sftp.HostAddress = HostAddress;
                _sftp.Port = Port;
                _sftp.UserName = UserName;
                _sftp.Password = Password;

                // A SftpProxyType of 0 or less means no proxy. Values 1 to 3 pick a proxy kind. A
                // larger value leaves the kind unchanged but still applies host, port and, if
                // enabled, credentials.
                if (SftpProxyType > 0)
                {
                    #region Proxy
                    if (SftpProxyType == 1)
                        _sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftpProxyWinGate;
                    else if (SftpProxyType == 2)
                        _sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftpProxyConnect;
                    else if (SftpProxyType == 3)
                        _sftp.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftpProxyFtp;

                    // Host and port are applied whichever proxy kind was chosen above, including
                    // none of the three.
                    _sftp.Proxy.Host = SftpProxyHost;
                    _sftp.Proxy.Port = SftpProxyPort;
                    // Proxy credentials are set only when SftpProxyUseCredentials is true.
                    // Otherwise the proxy user name and password are left as the client had them.
                    if (SftpProxyUseCredentials == true)
                    {
                        _sftp.Proxy.UserName = SftpProxyUserName;
                        _sftp.Proxy.Password = SftpProxyPassword;
                    }
                    #endregion
                }

                // Overwrite must be on for two reasons. The download phase calls DownloadFile on
                // local paths that may already exist whenever syncMirrorAction decides the remote
                // copy should win. Uploads likewise target remote names that may already exist.
                _sftp.OverwriteFiles = true; _sftp.OverwriteReadOnlyFiles = true;
            }
            else
            {
                // Host, port and credentials come from the same instance fields as in the SFTP
                // branch. Only transfer mode, encryption and proxy settings differ.
                _ftp.HostAddress = HostAddress; _ftp.Port = Port;
                _ftp.UserName = UserName; _ftp.Password = Password;
                _ftp.UsePassive = UsePassive;
                // TransferModeCode 0 means binary transfers and 1 means text transfers. Any other
                // code leaves the client's own default untouched.
                if (TransferModeCode == 0)
                    _ftp.UseBinary = true;
                else if (TransferModeCode == 1)
                    _ftp.UseBinary = false;

                // Only ConnectionMode 1 turns SSL on, and 0 and 2 turn it off explicitly. Mode 3
                // never reaches this branch. Any other value leaves EnableSSL at the client
                // default.
                if (ConnectionMode == 0 || ConnectionMode == 2)
                    _ftp.EnableSSL = false;
                else if (ConnectionMode == 1)
                    _ftp.EnableSSL = true;

                // FtpProxyType 1 to 6 maps onto six proxy kinds, and 0 or less skips proxy setup.
                // A value above 6 still sets host, port and credentials with the kind left as it
                // was.
                if (FtpProxyType > 0)
                {
                    #region Proxy
                    if (FtpProxyType == 1)
                        _ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpProxyWinGate;
                    else if (FtpProxyType == 2)
                        _ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpProxyCustom;
                    else if (FtpProxyType == 3)
                        _ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpProxyExternal;
                    else if (FtpProxyType == 4)
                        _ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpProxyConnect;
                    else if (FtpProxyType == 5)
                        _ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpProxyFtp;
                    else if (FtpProxyType == 6)
                        _ftp.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpProxySocks4;

                    // As in the SFTP branch, host and port are applied for every positive proxy
                    // type, whether or not it matched one of the six kinds.
                    _ftp.Proxy.Host = FtpProxyHost;
                    _ftp.Proxy.Port = FtpProxyPort;
                    if (FtpProxyUseCredentials == true)
                    {
                        _ftp.Proxy.UserName = FtpProxyUserName;
                        _ftp.Proxy.Password = FtpProxyPassword;
                    }
                    #endregion

                }

                // Overwriting is enabled for the same reason as in the SFTP branch: both phases
                // may transfer onto names that already exist.
                _ftp.OverwriteFiles = true; _ftp.OverwriteReadOnlyFiles = true;
            }

            // Connection phase. An exception here not handled by the SFTP inner block ends the run
            // with return code 0. It first marks dataToRunProcess.IsWarning and logs the message
            // as a warning. Nothing has been transferred at that point.
            try
            {
                if (ConnectionMode == 3)
                {
                    _sftp.Connect();
                    // Called once per connection, right after connecting and before any
                    // GetFileDate call in either phase.
                    _sftp.CalcHourDifference();
                    // The SFTP existence check has its own catch. An exception there is logged
                    // through LogErrorEntry with the server's last response and does not set
                    // dataToRunProcess.IsWarning. The FTP check below has no inner catch, so its
                    // exceptions fall to the outer catch instead.
                    try
                    {
                        // A missing destination path ends the run with 0 after logging the
                        // server's last response, so neither phase runs.
                        if (_sftp.DirectoryExists(dataToRunProcess.CurrentDestinationPath) == false)
                        {
                            LogErrorEntry(Id, _sftp.LastFtpResponse.ToString());
                            _ftp.Dispose(); _sftp.Dispose();
                            return 0;
                        }
                    }
                    catch
                    {
                        LogErrorEntry(Id, _sftp.LastFtpResponse.ToString());
                        _ftp.Dispose(); _sftp.Dispose();
                        return 0;
                    }
                    // currentFtpDir is read back from the client after the change, not copied from
                    // CurrentDestinationPath. Later string comparisons in the upload phase
                    // therefore use the client's own form of the path.
                    _sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    currentFtpDir = _sftp.CurrentDirectory;
                }
                else
                {
                    _ftp.Connect();
                    _ftp.CalcHourDifference();
                    // Same order as the SFTP branch: check the destination exists, change into it,
                    // then record the directory the client reports.
                    if (_ftp.DirectoryExists(dataToRunProcess.CurrentDestinationPath) == false)
                    {
                        LogErrorEntry(Id, _ftp.LastFtpResponse.ToString());
                        _ftp.Dispose(); _sftp.Dispose();
                        return 0;
                    }
                    _ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    currentFtpDir = _ftp.CurrentDirectory;
                }
            }
            catch (Exception exer)
            {
                dataToRunProcess.IsWarning = true;
                LogWarning(Id, exer.Message);
                _ftp.Dispose(); _sftp.Dispose();
                return 0;
            }
            // Even without an exception, if neither client reports a connection at this point the
            // run ends with 0. Both phases would otherwise fail entry by entry.
            if (_ftp.IsConnected == false && _sftp.IsConnected == false)
            {
                _ftp.Dispose(); _sftp.Dispose();
                return 0;
            }

            // These three lists are filled together by CollectFiles below. level starts at 0 and
            // is passed by reference, and this method does not read it afterwards.
            List<string> arrayNamesOfFilesOnFtp = new List<string>();
            List<string> arrayNamesOfFilesOnFtp_Local = new List<string>();
            List<long> remoteFileSizes = new List<long>();
            int level = 0;

            // Download phase. It runs only when the run has not already been cancelled and
            // SyncDirection is not 0.
            if (dataToRunProcess.CancelRunning == false && SyncDirection != 0)
            {
                
                #region Scan all directories we got the list of replace or restore

                // The status text comes from row 0 of the table named by currentLocale in
                // DS_Service_Locale, looked up by column key. A missing table or column throws
                // here, outside any catch in this method.
                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message24"].ToString();
                LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message24"].ToString());

                // CollectFiles fills three parallel lists that are read by the same index fileIndex: the
                // remote name, the local target path and the remote size. A missing or extra entry
                // in any one of them would pair a file with the wrong size or target.
                CollectFiles(localFolder, dataToRunProcess.CurrentDestinationPath, _ftp, _sftp, ref arrayNamesOfFilesOnFtp
                    , ref arrayNamesOfFilesOnFtp_Local, ref remoteFileSizes, true, ref level);

                // Read after CollectFiles returns. Math.Min caps the total before Convert.ToInt32,
                // which would otherwise throw an OverflowException. For example, a total of
                // 3,000,000,000 becomes 2,147,483,647.
                dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, Int32.MaxValue));
                #endregion

                #region Copy files

                // When CollectFiles found nothing, the status message and the copy loop are
                // skipped entirely and control goes on to the upload phase.
                if (arrayNamesOfFilesOnFtp.Count > 0)
                {
                    dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message18"].ToString();
                    LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message18"].ToString());
                    dataForResultTable.ProgressbarValue = 0;

                    // fileIndex starts at -1 and is incremented before anything else in the loop.
                    // It therefore matches the position of st in all three lists, even when an
                    // iteration ends early through continue or an exception.
                    int fileIndex = -1;
                    foreach (string st in arrayNamesOfFilesOnFtp)
                    {
                        fileIndex++;
                        // Collapses doubled slashes left by path joining, e.g. "/in//a.txt"
                        // becomes "/in/a.txt". Every remote call below uses this cleaned path,
                        // while the size comes from remoteFileSizes by index.
                        string remotePath = st.Replace("//", "/");
                        try
                        {
                            // Breaking here leaves the remaining entries untouched and uncounted.
                            // The upload phase then checks the same flag and skips as well.
                            if (dataToRunProcess.CancelRunning == true)
                                break;

                            // If neither client still reports a connection, the entry is passed
                            // over without logging and without changing any counter.
                            if (_ftp.IsConnected == true || _sftp.IsConnected == true)
                            {
                                // Sizes above Int32.MaxValue, about 2 GB, are capped there, because
                                // the byte counters are int.
                                CurrentFileBytes = Convert.ToInt32(Math.Min(remoteFileSizes[fileIndex], Int32.MaxValue));
                                // The local target is split on backslashes. The segments serve
                                // both the marker test and the creation of parent directories
                                // below.
                                string[] arrayDirectories = arrayNamesOfFilesOnFtp_Local[fileIndex].Split(Convert.ToChar("\\"));

                                // An entry whose last segment equals the marker is handled as a
                                // directory. Its containment check uses the path without that
                                // segment, so "C:\Sync\sub\" followed by the marker is checked as
                                // "C:\Sync\sub".
                                string localTarget = arrayNamesOfFilesOnFtp_Local[fileIndex];
                                if (arrayDirectories[arrayDirectories.Length - 1] == "34_dr_jjj_<s>545")
                                    localTarget = string.Join("\\", arrayDirectories, 0, arrayDirectories.Length - 1);
                                // A target that resolves outside localFolder, for example through
                                // ".." segments in a remote name, is logged with its remote path
                                // and skipped. This happens before any local directory is created
                                // or any counter changes.
                                if (IsInsideLocalFolder(localTarget, localFolder) == false)
                                {
                                    LogError(Id, "Path is outside the local folder (" + remotePath + ")");
                                    continue;
                                }

                                // Builds each ancestor path cumulatively and creates the missing
                                // ones. For "C:\Sync\a\b.txt" the segments are "C:", "Sync", "a",
                                // "b.txt", and the loop visits "C:\", "C:\Sync\" and "C:\Sync\a",
                                // stopping before the file name. For a marker entry the last
                                // folder visited is the directory itself.
                                string localFolderPath = "";
                                for (int j = 0; j < arrayDirectories.Length - 1; j++)
                                {
                                    if (j == arrayDirectories.Length - 2)
                                        localFolderPath += arrayDirectories[j];
                                    else
                                        localFolderPath += arrayDirectories[j] + "\\";

                                    DirectoryInfo dr = new DirectoryInfo(localFolderPath);
                                    if (dr.Exists == false)
                                        dr.Create();
                                }

                                // Marker entries end here once their folders exist. They are not
                                // downloaded and add nothing to the counters.
                                if (arrayDirectories[arrayDirectories.Length - 1] == "34_dr_jjj_<s>545")
                                    continue;

                                // Only an existing local file goes through the syncMirrorAction
                                // comparison. A missing one falls straight through to the
                                // download.
                                FileInfo f = new FileInfo(arrayNamesOfFilesOnFtp_Local[fileIndex]);
                                if (f.Exists == true)
                                {
                                    // Action 0 never replaces a local file. An existing one is
                                    // kept and counted as done, with its remote size added to the
                                    // byte total.
                                    if (syncMirrorAction == 0)
                                    {
                                        CopiedByteCount += CurrentFileBytes;

                                        dataForResultTable.TotalFilesCopied += 1;
                                        dataForResultTable.ProgressbarValue = CopiedByteCount;
                                        continue;
                                    }
                                    else if (syncMirrorAction == 1)
                                    {
                                        // When the local write time falls in daylight time, it is
                                        // shifted back by the daylight-saving delta before being
                                        // compared with the remote date; for example, 14:00 with a
                                        // one-hour delta becomes 13:00. The delta is taken for the
                                        // year of DateTime.Now, not the year of the file.
                                        TimeZone z = TimeZone.CurrentTimeZone;
                                        DateTime dt = f.LastWriteTime;
                                        if (dt.IsDaylightSavingTime())
                                        {
                                            dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                        }

                                        DateTime dt_ftp;
                                        if (ConnectionMode == 3)
                                            dt_ftp = _sftp.GetFileDate(remotePath);
                                        else
                                            dt_ftp = _ftp.GetFileDate(remotePath);

                                        // Action 1 downloads only when the remote date, moved by
                                        // Ftp_Dest_TimeZone hours, is strictly later than the
                                        // local one. For a remote 10:00, a zone of 2 and a local
                                        // 12:30, the check is 12:00 <= 12:30, so the local file is
                                        // kept.
                                        if (dt_ftp.AddHours(Ftp_Dest_TimeZone) <= dt)
                                        {
                                            CopiedByteCount += CurrentFileBytes;

                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                    else if (syncMirrorAction == 2)
                                    {
                                        TimeZone z = TimeZone.CurrentTimeZone;
                                        DateTime dt = f.LastWriteTime;
                                        if (dt.IsDaylightSavingTime())
                                        {
                                            dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                        }

                                        DateTime dt_ftp;
                                        if (ConnectionMode == 3)
                                            dt_ftp = _sftp.GetFileDate(remotePath);
                                        else
                                            dt_ftp = _ftp.GetFileDate(remotePath);

                                        // Action 2 is the reverse of action 1. It keeps the local
                                        // file when the adjusted remote date is the same or later,
                                        // and downloads only when the remote copy is older.
                                        if (dt_ftp.AddHours(Ftp_Dest_TimeZone) >= dt)                              
                                        {
                                            CopiedByteCount += CurrentFileBytes;

                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                    else if (syncMirrorAction == 3)
                                    {
                                        // The size is fetched from the server again here, rather
                                        // than taken from remoteFileSizes, which only feeds the
                                        // byte counters.
                                        long ssz;
                                        if (ConnectionMode == 3)
                                            ssz = _sftp.GetFileSize(remotePath);
                                        else
                                            ssz = _ftp.GetFileSize(remotePath);

                                        // Action 3 downloads only when the remote file is larger
                                        // than the local one. Equal sizes keep the local copy.
                                        if (ssz <= f.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;

                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                    else if (syncMirrorAction == 4)
                                    {
                                        long ssz;
                                        if (ConnectionMode == 3)
                                            ssz = _sftp.GetFileSize(remotePath);
                                        else
                                            ssz = _ftp.GetFileSize(remotePath);

                                        // Action 4 downloads only when the remote file is smaller
                                        // than the local one. Equal sizes keep the local copy.
                                        if (ssz >= f.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;

                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }

                                // The download writes to the full local path from the second list,
                                // reading the cleaned remote path.
                                if (ConnectionMode == 3)
                                {
                                    _sftp.DownloadFile(arrayNamesOfFilesOnFtp_Local[fileIndex], remotePath, 0);
                                }
                                else
                                {
                                    _ftp.DownloadFile(arrayNamesOfFilesOnFtp_Local[fileIndex], remotePath, 0);
                                }

                                // Progress is measured in bytes. CopiedByteCount adds up the sizes
                                // of downloaded and skipped files alike, so the bar reaches its
                                // maximum even when nothing was transferred.
                                CopiedByteCount += CurrentFileBytes;
                                dataForResultTable.TotalFilesCopied += 1;
                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                            }
                        }
                        catch (Exception exer)
                        {
                            // A failure is logged with its remote path and the loop moves on. The
                            // failed entry adds nothing to the counters and does not set
                            // dataToRunProcess.IsWarning, unlike failures in the upload phase.
                            LogError(Id, exer.Message + " (" + remotePath + ")");
                        }
                    }
                }
                #endregion
            }

            // Upload phase. It runs whenever the run was not cancelled, including when
            // SyncDirection 0 skipped the download phase. Its actions mirror the download rules
            // from the local side: 1 sends the newer copy, 2 the older, 3 the larger, 4 the
            // smaller, and 0 never replaces an existing remote file.
            if (dataToRunProcess.CancelRunning == false)
            {
                #region Upload files on Ftp Server
                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message19"].ToString();
                LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message19"].ToString());

                // StartNames[w] and FinishNames[w] must describe the same entry. The loop runs
                // FinishNames.Count times, so StartNames needs at least that many entries.
                for (int w = 0; w < FinishNames.Count; w++)
                {
                    try
                    {
                        // Cancelling stops before this entry is touched. Entries already handled
                        // keep their counts.
                        if (dataToRunProcess.CancelRunning == true)
                            break;

                        // fi stays null for marker entries. A non-marker entry whose file no
                        // longer exists locally is skipped without logging or counting. For an
                        // existing file, CurrentFileBytes takes the local length, capped at
                        // Int32.MaxValue.
                        FileInfo fi = null;
                        if (StartNames[w].Contains("34_dr_jjj_<s>545") == false)
                        {
                            fi = new FileInfo(StartNames[w]);
                            if (fi.Exists == true)
                                CurrentFileBytes = Convert.ToInt32(Math.Min(fi.Length, Int32.MaxValue));
                            else
                                continue;
                        }

                        // parts1 splits the local path so its last segment gives the remote name.
                        // parts2 splits FinishNames[w] into the remote subfolders to walk below
                        // the destination path.
                        char c = Convert.ToChar("\\");
                        string[] parts1 = StartNames[w].Split(c);
                        string[] parts2 = FinishNames[w].Split(c);

                        // An empty FinishNames entry puts the file or directory directly in the
                        // destination path. Any other value goes through the subfolder branch
                        // further down.
                        if (FinishNames[w].Length == 0)
                        {
                            if (parts1[parts1.Length - 1].StartsWith("34_dr_jjj_<s>545") == false)
                            {
                                #region Not directory


                                // Action 0 skips any file that already exists remotely, checked by
                                // its bare file name. The existing file is counted as done with
                                // its local size.
                                if (syncMirrorAction == 0)
                                {
                                    bool bVal;
                                    if (ConnectionMode == 3)
                                        bVal = _sftp.FileExists(parts1[parts1.Length - 1]);
                                    else
                                        bVal = _ftp.FileExists(parts1[parts1.Length - 1]);
                                    if (bVal == true)
                                    {
                                        CopiedByteCount += CurrentFileBytes;
                                        dataForResultTable.TotalFilesCopied += 1;
                                        dataForResultTable.ProgressbarValue = CopiedByteCount;
                                        continue;
                                    }
                                }
                                else if (syncMirrorAction == 1)
                                {
                                    // Action 1 uploads only when the local time, after the
                                    // daylight-saving correction, is strictly later than the
                                    // remote date moved by Ftp_Dest_TimeZone hours. A file not
                                    // found remotely goes straight to the upload.
                                    bool bVal;
                                    if (ConnectionMode == 3)
                                        bVal = _sftp.FileExists(parts1[parts1.Length - 1]);
                                    else
                                        bVal = _ftp.FileExists(parts1[parts1.Length - 1]);
                                    if (bVal == true)
                                    {
                                        TimeZone z = TimeZone.CurrentTimeZone;
                                        DateTime dt = fi.LastWriteTime;
                                        if (dt.IsDaylightSavingTime())
                                        {
                                            dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                        }

                                        DateTime dt_ftp;

                                        if (ConnectionMode == 3)
                                            dt_ftp = _sftp.GetFileDate(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);
                                        else
                                            dt_ftp = _ftp.GetFileDate(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);

                                        if (dt_ftp.AddHours(Ftp_Dest_TimeZone) >= dt)
                                        {                             
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                                else if (syncMirrorAction == 2)
                                {
                                    // Action 2 uploads only when the local time is strictly
                                    // earlier than the adjusted remote date. Equal times keep the
                                    // remote copy.
                                    bool bVal;
                                    if (ConnectionMode == 3)
                                        bVal = _sftp.FileExists(parts1[parts1.Length - 1]);
                                    else
                                        bVal = _ftp.FileExists(parts1[parts1.Length - 1]);
                                    if (bVal == true)
                                    {
                                        TimeZone z = TimeZone.CurrentTimeZone;
                                        DateTime dt = fi.LastWriteTime;
                                        if (dt.IsDaylightSavingTime())
                                        {
                                            dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                        }

                                        DateTime dt_ftp;

                                        if (ConnectionMode == 3)
                                            dt_ftp = _sftp.GetFileDate(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);
                                        else
                                            dt_ftp = _ftp.GetFileDate(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);

                                        if (dt_ftp.AddHours(Ftp_Dest_TimeZone) <= dt)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                                else if (syncMirrorAction == 3)
                                {
                                    bool bVal;
                                    if (ConnectionMode == 3)
                                        bVal = _sftp.FileExists(parts1[parts1.Length - 1]);
                                    else
                                        bVal = _ftp.FileExists(parts1[parts1.Length - 1]);
                                    if (bVal == true)
                                    {
                                        // The remote size is read by the full path under the
                                        // destination, while the existence check above used the
                                        // bare name.
                                        long ssz;
                                        if (ConnectionMode == 3)
                                            ssz = _sftp.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);
                                        else
                                            ssz = _ftp.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);

                                        // Action 3 uploads only when the local file is larger.
                                        if (ssz >= fi.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                                else if (syncMirrorAction == 4)
                                {
                                    // Action 4 uploads only when the local file is smaller than
                                    // the remote one. Because of the &&, GetFileSize is called
                                    // only when the file exists remotely, and a missing file goes
                                    // to the upload.
                                    if (ConnectionMode == 3)
                                    {
                                        if (_sftp.FileExists(parts1[parts1.Length - 1]) == true &&
                                            _sftp.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]) <= fi.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (_ftp.FileExists(parts1[parts1.Length - 1]) == true &&
                                            _ftp.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]) <= fi.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                                #endregion
                            }

                            // Failures of the transfer itself are caught here as warnings. The
                            // entry still reaches the byte count at the end of the loop body.
                            try
                            {
                                // A name starting with the marker creates a remote directory named
                                // by the text after the first MarkerLength characters. The client
                                // is first moved back to the destination path, since an earlier
                                // entry in the subfolder branch may have left it elsewhere.
                                if (parts1[parts1.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        if (_sftp.CurrentDirectory != dataToRunProcess.CurrentDestinationPath)
                                            _sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                        _sftp.CreateDirectory(parts1[parts1.Length - 1].Substring(MarkerLength));
                                    }
                                    else
                                    {
                                        if (_ftp.CurrentDirectory != dataToRunProcess.CurrentDestinationPath)
                                            _ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                        _ftp.CreateDirectory(parts1[parts1.Length - 1].Substring(MarkerLength));
                                    }
                                }
                                else
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        // A file is uploaded under the destination path by its
                                        // local file name. TotalFilesCopied counts uploaded files
                                        // only, not created directories.
                                        _sftp.UploadFile(StartNames[w], dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);
                                    }
                                    else
                                    {
                                        _ftp.UploadFile(StartNames[w], dataToRunProcess.CurrentDestinationPath + "/" + parts1[parts1.Length - 1]);
                                    }
                                    dataForResultTable.TotalFilesCopied += 1;
                                }
                            }
                            catch (Exception exer)
                            {
                                LogWarning(Id, exer.Message);
                                dataToRunProcess.IsWarning = true;
                            }
                        }
                        else
                        {
                            // cur_dir is the full remote folder for this entry and ends in a
                            // slash. For example, destination "/backup" and FinishNames "docs\img"
                            // give "/backup/docs/img/".
                            string cur_dir = "";
                            cur_dir = dataToRunProcess.CurrentDestinationPath + "/";
                            for (int j = 0; j < parts2.Length; j++)
                            {
                                cur_dir += parts2[j] + "/";
                            }

                            // When the built folder equals the directory recorded for the client,
                            // the walk is skipped and the entry is handled in place. A difference
                            // in form alone, such as a trailing slash, sends it through the walk.
                            if (currentFtpDir == cur_dir)
                            {
                                #region Not directory

                                // The comparisons below follow the same rules as the
                                // empty-FinishNames branch. Here existence, dates and sizes are
                                // checked under currentFtpDir, and the hour shift comes from
                                // ftpDestTimeZone.
                                if (parts1[parts1.Length - 1].StartsWith("34_dr_jjj_<s>545") == false)
                                {
                                    if (syncMirrorAction == 0)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                    else if (syncMirrorAction == 1)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            TimeZone z = TimeZone.CurrentTimeZone;
                                            DateTime dt = fi.LastWriteTime;
                                            if (dt.IsDaylightSavingTime())
                                            {
                                                dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                            }

                                            DateTime dt_ftp;

                                            if (ConnectionMode == 3)
                                                dt_ftp = _sftp.GetFileDate(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                            else
                                                dt_ftp = _ftp.GetFileDate(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                            if (dt_ftp.AddHours(ftpDestTimeZone) >= dt)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                    else if (syncMirrorAction == 2)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            TimeZone z = TimeZone.CurrentTimeZone;
                                            DateTime dt = fi.LastWriteTime;
                                            if (dt.IsDaylightSavingTime())
                                            {
                                                dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                            }

                                            DateTime dt_ftp;

                                            if (ConnectionMode == 3)
                                                dt_ftp = _sftp.GetFileDate(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                            else
                                                dt_ftp = _ftp.GetFileDate(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                            if (dt_ftp.AddHours(ftpDestTimeZone) <= dt)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                    else if (syncMirrorAction == 3)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            long ssz;
                                            if (ConnectionMode == 3)
                                                ssz = _sftp.GetFileSize(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                            else
                                                ssz = _ftp.GetFileSize(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                            if (ssz >= fi.Length)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                    else if (syncMirrorAction == 4)
                                    {
                                        if (ConnectionMode == 3)
                                        {
                                            if (_sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]) == true &&
                                                _sftp.GetFileSize(currentFtpDir + "/" + parts1[parts1.Length - 1]) <= fi.Length)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (_ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]) == true &&
                                                _ftp.GetFileSize(currentFtpDir + "/" + parts1[parts1.Length - 1]) <= fi.Length)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                }

                                #endregion

                                // A marker entry's directory is created inside currentFtpDir,
                                // after moving the client there if it has been left somewhere
                                // else.
                                try
                                {
                                    if (parts1[parts1.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                                    {
                                        if (ConnectionMode == 3)
                                        {
                                            if (_sftp.CurrentDirectory != currentFtpDir)
                                                _sftp.CurrentDirectory = currentFtpDir;
                                            _sftp.CreateDirectory(parts1[parts1.Length - 1].Substring(MarkerLength));
                                        }
                                        else
                                        {
                                            if (_ftp.CurrentDirectory != currentFtpDir)
                                                _ftp.CurrentDirectory = currentFtpDir;
                                            _ftp.CreateDirectory(parts1[parts1.Length - 1].Substring(MarkerLength));
                                        }
                                    }
                                    else
                                    {
                                        if (ConnectionMode == 3)
                                        {
                                            _sftp.UploadFile(StartNames[w], currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        }
                                        else
                                        {
                                            _ftp.UploadFile(StartNames[w], currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        }
                                        dataForResultTable.TotalFilesCopied += 1;
                                    }
                                }
                                catch (Exception exer)
                                {
                                    LogWarning(Id, exer.Message);
                                    dataToRunProcess.IsWarning = true;
                                }
                            }
                            else
                            {
                                // Walks from the destination path one subfolder at a time,
                                // creating each missing folder and then entering it. A chain such
                                // as "docs\img" therefore exists fully before anything is uploaded
                                // into it.
                                if (ConnectionMode == 3)
                                {
                                    _sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                }
                                else
                                {
                                    _ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                }

                                for (int j = 0; j < parts2.Length; j++)
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        // An SFTP existence check that throws is treated as a
                                        // missing folder, so the folder is created and entered
                                        // anyway. An exception from that create escapes to the
                                        // entry's outer catch.
                                        try
                                        {
                                            if (_sftp.DirectoryExists(parts2[j]) == false)
                                            {
                                                _sftp.CreateDirectory(parts2[j]);
                                                _sftp.CurrentDirectory = _sftp.CurrentDirectory + "/" + parts2[j];
                                            }
                                            else
                                                _sftp.CurrentDirectory = _sftp.CurrentDirectory + "/" + parts2[j];
                                        }
                                        catch
                                        {
                                            _sftp.CreateDirectory(parts2[j]);
                                            _sftp.CurrentDirectory = _sftp.CurrentDirectory + "/" + parts2[j];
                                        }
                                    }
                                    else
                                    {
                                        // The FTP walk has no such catch. An exception from
                                        // DirectoryExists or CreateDirectory ends the entry
                                        // through the outer catch.
                                        if (_ftp.DirectoryExists(parts2[j]) == false)
                                        {
                                            _ftp.CreateDirectory(parts2[j]);
                                            _ftp.CurrentDirectory = _ftp.CurrentDirectory + "/" + parts2[j];
                                        }
                                        else
                                            _ftp.CurrentDirectory = _ftp.CurrentDirectory + "/" + parts2[j];
                                    }
                                }

                                // Recording the client's directory after the walk lets the next
                                // entry with the same FinishNames value take the shorter branch
                                // above.
                                if (ConnectionMode == 3)
                                {
                                    currentFtpDir = _sftp.CurrentDirectory;
                                }
                                else
                                {
                                    currentFtpDir = _ftp.CurrentDirectory;
                                }

                                // The same comparisons again, for an entry whose folder was just
                                // walked. Existence checks use currentFtpDir, while dates and
                                // sizes are read through cur_dir.
                                if (parts1[parts1.Length - 1].StartsWith("34_dr_jjj_<s>545") == false)
                                {
                                    if (syncMirrorAction == 0)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied += 1;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                    else if (syncMirrorAction == 1)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            TimeZone z = TimeZone.CurrentTimeZone;
                                            DateTime dt = fi.LastWriteTime;
                                            if (dt.IsDaylightSavingTime())
                                            {
                                                dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                            }

                                            DateTime dt_ftp;

                                            if (ConnectionMode == 3)
                                                dt_ftp = _sftp.GetFileDate(cur_dir + "/" + parts1[parts1.Length - 1]);
                                            else
                                                dt_ftp = _ftp.GetFileDate(cur_dir + "/" + parts1[parts1.Length - 1]);

                                            if (dt_ftp.AddHours(ftpDestTimeZone) >= dt)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                    else if (syncMirrorAction == 2)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            TimeZone z = TimeZone.CurrentTimeZone;
                                            DateTime dt = fi.LastWriteTime;
                                            if (dt.IsDaylightSavingTime())
                                            {
                                                dt = dt - z.GetDaylightChanges(DateTime.Now.Year).Delta;
                                            }

                                            DateTime dt_ftp;

                                            if (ConnectionMode == 3)
                                                dt_ftp = _sftp.GetFileDate(cur_dir + "/" + parts1[parts1.Length - 1]);
                                            else
                                                dt_ftp = _ftp.GetFileDate(cur_dir + "/" + parts1[parts1.Length - 1]);

                                            if (dt_ftp.AddHours(ftpDestTimeZone) <= dt)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                    else if (syncMirrorAction == 3)
                                    {
                                        bool bVal;
                                        if (ConnectionMode == 3)
                                            bVal = _sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        else
                                            bVal = _ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]);

                                        if (bVal == true)
                                        {
                                            long ssz;
                                            if (ConnectionMode == 3)
                                                ssz = _sftp.GetFileSize(cur_dir + "/" + parts1[parts1.Length - 1]);
                                            else
                                                ssz = _ftp.GetFileSize(cur_dir + "/" + parts1[parts1.Length - 1]);

                                            if (ssz >= fi.Length)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                    else if (syncMirrorAction == 4)
                                    {
                                        if (ConnectionMode == 3)
                                        {
                                            if (_sftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]) == true &&
                                                    _sftp.GetFileSize(cur_dir + "/" + parts1[parts1.Length - 1]) <= fi.Length)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (_ftp.FileExists(currentFtpDir + "/" + parts1[parts1.Length - 1]) == true &&
                                                _ftp.GetFileSize(cur_dir + "/" + parts1[parts1.Length - 1]) <= fi.Length)
                                            {
                                                CopiedByteCount += CurrentFileBytes;
                                                dataForResultTable.TotalFilesCopied += 1;
                                                dataForResultTable.ProgressbarValue = CopiedByteCount;
                                                continue;
                                            }
                                        }
                                    }
                                }

                                // The client already sits in the walked folder, so a marker
                                // entry's directory is created there without changing directory
                                // first.
                                try
                                {
                                    if (parts1[parts1.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                                    {
                                        if (ConnectionMode == 3)
                                        {
                                            _sftp.CreateDirectory(parts1[parts1.Length - 1].Substring(MarkerLength));
                                        }
                                        else
                                        {
                                            _ftp.CreateDirectory(parts1[parts1.Length - 1].Substring(MarkerLength));
                                        }
                                    }
                                    else
                                    {
                                        if (ConnectionMode == 3)
                                        {
                                            _sftp.UploadFile(StartNames[w], currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        }
                                        else
                                        {
                                            _ftp.UploadFile(StartNames[w], currentFtpDir + "/" + parts1[parts1.Length - 1]);
                                        }
                                        dataForResultTable.TotalFilesCopied += 1;
                                    }
                                }
                                catch (Exception exer)
                                {
                                    LogWarning(Id, exer.Message);
                                    dataToRunProcess.IsWarning = true;
                                }
                            }
                        }
                        // Every entry that gets this far adds CurrentFileBytes to the byte total.
                        // That includes uploaded files, created directories and entries that
                        // failed inside the inner catch.
                        CopiedByteCount += CurrentFileBytes;
                    }
                    catch (Exception exer)
                    {
                        // Marker entries are logged without their path, while file entries get the
                        // local path appended. Either way dataToRunProcess.IsWarning is set and
                        // the loop continues with the next index.
                        if (StartNames[w].Contains("34_dr_jjj_<s>545"))
                        {
                            LogError(Id, exer.Message);
                        }
                        else
                        {
                            LogError(Id, exer.Message + " (" + StartNames[w] + ")");
                        }
                        dataToRunProcess.IsWarning = true;
                    }
                }
                #endregion
            }

            // Only the client matching ConnectionMode is disconnected. Both are then disposed, as
            // on every earlier return.
            if (ConnectionMode == 3)
            {
                _sftp.Disconnect();
            }
            else
            {
                _ftp.Disconnect();
            }
            _ftp.Dispose(); _sftp.Dispose();

            if (IsThereWarning == true)
                return 1;

            else
                return 2;
        }

        /// <summary>
        /// Returns whether path lies within baseFolder once both are resolved to full paths; a null
        /// or empty argument stands for the current working directory. Adding a separator to both
        /// keeps a sibling such as "C:\Data2" from matching "C:\Data", while the base folder itself
        /// still matches. Path.GetFullPath throws on malformed paths, and in the download loop that
        /// exception is caught and logged per entry.
        /// </summary>
        private static bool IsInsideLocalFolder(string path, string baseFolder)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // Both separator kinds are trimmed before exactly one separator is appended, so
            // "C:\Data", "C:\Data\" and "C:\Data/" all end up as the same prefix.
            fullBase = fullBase.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // The path gets the same treatment as the base. So "C:\Data" counts as inside
            // "C:\Data", and "C:\Data\x\..\y" resolves to "C:\Data\y\" before the test.
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // The ordinal, case-insensitive comparison treats "c:\data\a" as inside "C:\Data",
            // matching how Windows compares paths.
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
    }
}
