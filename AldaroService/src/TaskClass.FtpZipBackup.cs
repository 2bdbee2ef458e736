/*
 * Uploads a prepared zip archive to a remote folder over FTP or SFTP, and provides two recursive
 * helpers that walk the remote tree using the same connection settings.
 * StartCopyringFilesToFtp_AsBackup_Zip builds both client objects but configures only the one
 * chosen by ConnectionMode (3 means SFTP, any other value means FTP). It then connects, creates
 * the destination path if it is missing, uploads the archive and disconnects. DeleteEmptyFolders
 * and CollectFilesToDeleteOrRestore take an already connected client and recurse through
 * subfolders by moving its CurrentDirectory, so each call tries to leave that directory where its
 * caller expects it. The helpers share the FolderFilter, IncludeSubFolder and SubFolderLevel
 * settings, all three methods check dataToRunProcess.CancelRunning, and problems are reported
 * through IsWarning and the log methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using ServerClient;
using Ionic.Zip;
using Verifide.ServiceUtils;

// File transfer
using KellermanSoftware.NetFtpLibrary;
using KellermanSoftware.NetSFtpLibrary;
using FtpLib = KellermanSoftware.NetFtpLibrary;
using SftpLib = KellermanSoftware.NetSFtpLibrary;

namespace Aldaro
{
    /// <summary>
    /// This class contains all data about Task 
    /// </summary>
    public partial class TaskClass
    {
        #region Methods
        /// <summary>
        /// Returns a status byte. It returns 0 when the connection or the destination path cannot
        /// be set up, or when neither client ends up connected. Otherwise it returns the value
        /// mapped from isError at the end. currentStep is passed by ref, so the caller sees the
        /// step number this method adds. _isCopyAsZip is not read here. The archive is read from
        /// the Tmp folder under the server's common app-data path, and nothing in this method
        /// creates it.
        /// </summary>
        public Byte StartCopyringFilesToFtp_AsBackup_Zip(Server _server, Boolean _isCopyAsZip, 
            Int32 totalSteps, ref Int32 currentStep, DataSet DS_Service_Locale, String currentLocale)
        {
            // Both byte counters start at zero, so CopiedByteCount reflects only the upload done
            // by this call.
            this.CopiedByteCount = 0;
            this.CurrentFileBytes = 0;
            // The maximum comes from ALL_FILES_LENGTH, capped at Int32.MaxValue (about 2 GB).
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, Int32.MaxValue)); 
            // Keeps the server on the instance so other members of the partial class can reach it
            // during the run.
            this.ActiveServer = _server;

            // isError is the only input to the final status mapping below.
            Boolean isError = false;


            // ##########################################################################################
            #region Create FTP connection
            FTP ftp = new FTP("YOUR_LICENSE_USER", "YOUR_FTP_LICENSE_KEY");
            // Both clients are created and hooked to their progress handlers before the mode is
            // checked. Every exit path below disposes both of them, so neither may be left null.
            ftp.FileProgressEvent += new FTP.TransferProgressChangedEventHandler(OnFtpTransferProgress);
            // The SFTP client is built even in FTP mode. It stays unconfigured and unconnected
            // there, and is only disposed.
            SFTP sftp = new SFTP("YOUR_LICENSE_USER", "YOUR_SFTP_LICENSE_KEY");
            sftp.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(OnSftpTransferProgress);

            // ConnectionMode 3 is the only value that configures the SFTP client. Values 0, 1 and
            // 2 are split further inside the FTP branch.
            if (ConnectionMode == 3)
            {
                // SFTP                
                sftp.HostAddress = HostAddress;
                sftp.Port = Port;
                sftp.UserName = UserName;
                sftp.Password = Password;

                // Proxy                
                if (SftpProxyType > 0)
                {
                    // SftpProxyType 1 to 3 each select one proxy type. A larger positive value
                    // leaves Proxy.Type at the library default but still sets the proxy host and
                    // port below.
                    if (SftpProxyType == 1)
                    {
                        sftp.Proxy.Type = SftpLib.ProxyType.ftpSITE;
                    }
                    else if (SftpProxyType == 2)
                    {
                        sftp.Proxy.Type = SftpLib.ProxyType.HTTP1_1_CONNECT;
                    }
                    else if (SftpProxyType == 3)
                    {
                        sftp.Proxy.Type = SftpLib.ProxyType.SOCKS5;
                    }

                    // Universsal
                    sftp.Proxy.Host = SftpProxyHost;
                    // Host and port are set for every positive proxy type, whatever Type was
                    // chosen above.
                    sftp.Proxy.Port = SftpProxyPort;
                    // Proxy credentials are sent only when the flag is set. Otherwise the proxy
                    // user name and password keep their defaults.
                    if (SftpProxyUseCredentials)
                    {
                        sftp.Proxy.UserName = SftpProxyUserName;
                        sftp.Proxy.Password = SftpProxyPassword;
                    }
                }

                // Commands
                sftp.OverwriteFiles = true;
                // Overwriting, including read-only remote files, lets a later run replace an
                // archive with the same name instead of failing on it.
                sftp.OverwriteReadOnlyFiles = true;
            }
            else
            {
                // FTP
                ftp.HostAddress = HostAddress;
                // The FTP branch also serves ConnectionMode values 0, 1 and 2. The SSL choice is
                // made from the same field a few lines below.
                ftp.Port = Port;
                ftp.UserName = UserName;
                ftp.Password = Password;
                // UsePassive is copied as is. It has no SFTP counterpart, which is why it appears
                // only in this branch.
                ftp.UsePassive = UsePassive;

                // Binary/Ascii
                if (TransferModeCode == 0)
                {
                    // TransferModeCode 0 means binary and 1 means ASCII. Any other value leaves
                    // UseBinary at the library default.
                    ftp.UseBinary = true;
                }
                else if (TransferModeCode == 1)
                {
                    ftp.UseBinary = false;
                }


                // SSL
                if (ConnectionMode == 0 || ConnectionMode == 2)
                {
                    // ConnectionMode 0 and 2 both run without SSL and 1 runs with SSL. Mode 3
                    // never reaches here because it takes the SFTP branch.
                    ftp.EnableSSL = false;
                }
                else if (ConnectionMode == 1)
                {
                    ftp.EnableSSL = true;
                }

                // Proxy                
                if (FtpProxyType > 0)
                {
                    if (FtpProxyType == 1)
                    {
                        // FtpProxyType 1 to 6 each select one FTP proxy login style. A value above
                        // 6 keeps the library's default type, but the host, port and optional
                        // credentials are still applied.
                        ftp.Proxy.Type = FtpLib.ProxyType.ftpUSER_site_logon_site;
                    }
                    else if (FtpProxyType == 2)
                    {
                        ftp.Proxy.Type = FtpLib.ProxyType.ftpUSER_at_logon_at_site;
                    }
                    else if (FtpProxyType == 3)
                    {
                        ftp.Proxy.Type = FtpLib.ProxyType.ftpSITE;
                    }
                    else if (FtpProxyType == 4)
                    {
                        ftp.Proxy.Type = FtpLib.ProxyType.ftpUSER_remoteID_fireID_site;
                    }
                    else if (FtpProxyType == 5)
                    {
                        ftp.Proxy.Type = FtpLib.ProxyType.FTP_OPEN_or_SITE_host_port;
                    }
                    else if (FtpProxyType == 6)
                    {
                        ftp.Proxy.Type = FtpLib.ProxyType.ftpOPEN_site_port;
                    }

                    // Universsal
                    ftp.Proxy.Host = FtpProxyHost;
                    ftp.Proxy.Port = FtpProxyPort;
                    // As in the SFTP branch, credentials go to the proxy only when the matching
                    // use-credentials flag is set.
                    if (FtpProxyUseCredentials)
                    {
                        ftp.Proxy.UserName = FtpProxyUserName;
                        ftp.Proxy.Password = FtpProxyPassword;
                    }
                }

                // Commands
                ftp.OverwriteFiles = true;
                // Same overwrite settings as the SFTP branch, so a repeated backup name replaces
                // the remote file.
                ftp.OverwriteReadOnlyFiles = true;
            }


            #endregion

            // Connects and prepares the destination folder. Any exception not caught by the inner
            // SFTP handler lands in the warning catch below.
            try
            {
                if (ConnectionMode == 3)
                {
                    sftp.Connect();
                    // The hour difference is calculated right after Connect, so it is taken on the
                    // live session before any directory work.
                    sftp.CalcHourDifference();
                    // This inner try separates SFTP path-creation failures, which are logged as
                    // errors from the server response, from connect failures, which the outer
                    // catch logs as warnings.
                    try
                    {
                        if (!sftp.DirectoryExists(dataToRunProcess.CurrentDestinationPath))
                        {
                            // The path is built one segment at a time. For example,
                            // "/backup/daily" splits into "", "backup" and "daily". The empty
                            // first part sets the directory to "/", then each part is created and
                            // appended to CurrentDirectory, so each CreateDirectory call runs
                            // inside its parent.
                            string[] pathParts = dataToRunProcess.CurrentDestinationPath.Split(System.Convert.ToChar("/"));
                            // An empty first part means an absolute path, which is built from the server root.
                            if (pathParts[0].Length == 0) sftp.CurrentDirectory = "/";
                            foreach (string s in pathParts)
                            {
                                sftp.CreateDirectory(s);
                                sftp.CurrentDirectory = sftp.CurrentDirectory + "/" + s;
                            }
                        }
                    }
                    catch
                    {
                        // A failure while creating the SFTP path is logged as an error and returns
                        // 0 after disposing both clients.
                        LogErrorEntry(Id, sftp.LastFtpResponse.ToString());
                        ftp.Dispose(); sftp.Dispose();
                        return 0;
                    }

                    // After the path is checked or built, the destination becomes the SFTP working
                    // directory whether it already existed or not.
                    sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    string dd = sftp.CurrentDirectory;
                }
                else
                {
                    ftp.Connect();
                    ftp.CalcHourDifference();
                    // The FTP side repeats the SFTP path logic but without a separate inner
                    // handler, so a failure here goes straight to the warning catch below.
                    if (!ftp.DirectoryExists(dataToRunProcess.CurrentDestinationPath))
                    {
                        string[] pathParts = dataToRunProcess.CurrentDestinationPath.Split(System.Convert.ToChar("/"));
                        // An empty first part means an absolute path, which is built from the server root.
                        if (pathParts[0].Length == 0) ftp.CurrentDirectory = "/";
                        foreach (string s in pathParts)
                        {
                            ftp.CreateDirectory(s);
                            ftp.CurrentDirectory = ftp.CurrentDirectory + "/" + s;
                        }
                    }
                    else
                    {
                        // The FTP client moves into the destination only when the path already
                        // existed. When the path was just created, the loop above has already
                        // walked CurrentDirectory into it segment by segment.
                        ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    }
                    string dd = ftp.CurrentDirectory;
                }
                
            }
            catch (Exception e)
            {
                // A connect or path failure here counts as a warning, and the method returns 0
                // after disposing both clients.
                dataToRunProcess.IsWarning = true;
                LogWarning(Id, e.Message);
                ftp.Dispose(); sftp.Dispose();

                return 0;
            }

            // Both clients are checked because only one of them was ever connected. If neither
            // reports a connection, the method returns 0 without uploading and without logging.
            if (!ftp.IsConnected && !sftp.IsConnected)
            {
                ftp.Dispose(); sftp.Dispose();
                return 0;
            }

            // A cancel request set before this point skips the upload entirely. The method still
            // disconnects and disposes, then returns the mapped status.
            if (!dataToRunProcess.CancelRunning)
            {           
                // The progress bar is reset to a zero maximum and value for this step, replacing
                // the maximum set at the start of the method.
                dataForResultTable.ProgressbarMaximum = 0;
                dataForResultTable.ProgressbarValue = 0;
                // The step counter is advanced before it is used to fill the status text.
                currentStep = currentStep + 1;
                // The localized status comes from row 0 of the table named by currentLocale, then
                // its placeholders are filled in. For example, with currentStep 3 and totalSteps
                // 5, "%step%" becomes 3 and "%steps%" becomes 5. "%steps%" does not contain
                // "%step%", so replacing "%step%" first does not damage it.
                dataForResultTable.CurrentShortStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message3"].ToString();
                dataForResultTable.CurrentShortStatus = dataForResultTable.CurrentShortStatus.Replace("%step%", currentStep.ToString());
                dataForResultTable.CurrentShortStatus = dataForResultTable.CurrentShortStatus.Replace("%steps%", totalSteps.ToString());
                LogInfo(Id, dataForResultTable.CurrentShortStatus);

                // A second localized message is shown as the detailed status and logged as an info
                // entry.
                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message19"].ToString();
                LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message19"].ToString());

                // Cancellation is checked again just before the transfer, in case it was requested
                // while the status was being updated.
                if (!dataToRunProcess.CancelRunning)
                {
                    try
                    {
                        // Both modes upload from the same local file to the same remote name. The
                        // local path uses backslashes and the remote path uses forward slashes.
                        if (ConnectionMode == 3)
                        {
                            sftp.UploadFile(_server.Get_CommonAppDataPath() + "\\Tmp\\" + dataToRunProcess.CurrentDestinationZipName,
                                dataToRunProcess.CurrentDestinationPath + "/" + dataToRunProcess.CurrentDestinationZipName);
                        }
                        else
                        {
                            ftp.UploadFile(_server.Get_CommonAppDataPath() + "\\Tmp\\" + dataToRunProcess.CurrentDestinationZipName,
                                dataToRunProcess.CurrentDestinationPath + "/" + dataToRunProcess.CurrentDestinationZipName);                            
                        }
                    }
                    catch (Exception e)
                    {
                        // An upload failure is logged as a warning and sets IsWarning. It does not
                        // stop the method, and it does not change isError or the return value.
                        LogWarning(Id, e.Message);

                        dataToRunProcess.IsWarning = true;
                    }

                    // Adds CurrentFileBytes, the value the progress handlers leave behind, to
                    // CopiedByteCount. The counter was reset to 0 at the start of the call.
                    this.CopiedByteCount += this.CurrentFileBytes;
                }
            }


            // Close connections
            if (ConnectionMode == 3)
            {
                // Only the client that was connected is disconnected. Both are disposed right
                // after.
                sftp.Disconnect();
            }
            else
            {
                ftp.Disconnect();
            }


            // Dispose
            ftp.Dispose();
            // Both clients are disposed on this path too, matching every early return above.
            sftp.Dispose();

            // Maps isError to the status byte: 1 when it is set, 2 otherwise. The 0 results of
            // this method come only from the early returns above.
            Byte retB = 0;
            if (isError)
            {
                retB = 1; // error
            }
            else if (!isError)
            {
                retB = 2; // completed
            }
            else if (isError && dataForResultTable.TotalFilesCopied == 0)
            {
                retB = 0; // waiting
            }

            return retB;
        }

        /// <summary>
        /// Recursively walks a remote folder, depth first, and deletes every non-root folder that
        /// the code sees as empty, including folders that become empty once their own empty
        /// children are gone. _ftpFolder is the full remote path and _checkedFolder is just its
        /// name, which is used both for the filter and for DeleteDirectory from the parent. _level
        /// is shared by ref across the recursion, so the depth limit counts from the first call.
        /// The two clients are also passed down unchanged.
        /// </summary>
        private void DeleteEmptyFolders(String _ftpFolder, String _checkedFolder, Boolean root, ref Int32 _level, ref FTP _ftp, ref SFTP _sftp)
        {
            try
            {
                // A cancel request stops this call and, through the loop checks below, every level
                // above it.
                if (dataToRunProcess.CancelRunning)
                {
                    return;
                }

                
                // The root folder skips the folder filter and is never deleted. Only the
                // subfolders below it are filtered and may be removed.
                if (!root)
                {
                    Boolean canRun = true;
                    string[] filterList_Folder = null;
                    // An empty FolderFilter leaves the list null, so every folder is allowed.
                    if (FolderFilter.Length > 0)
                    {
                        filterList_Folder = FolderFilter.Split(System.Convert.ToChar(","));
                    }
                    if (filterList_Folder != null && filterList_Folder.Length > 0)
                    {
                        // With a filter list, the start value is the opposite of include mode and
                        // a name match flips it. For example, with FolderFilter "bin, obj" in
                        // exclude mode, canRun starts true and becomes false for a folder named
                        // "Obj". In include mode, only folders named in the list go on. Names are
                        // trimmed and compared without case.
                        canRun = !FolderFilterIsInclude;
                        for (Int32 i2 = 0; i2 < filterList_Folder.Length; i2++)
                        {
                            if (_checkedFolder.ToLower() == filterList_Folder[i2].Trim().ToLower())
                            {
                                canRun = FolderFilterIsInclude;
                                break;
                            }
                        }
                    }

                    // A filtered-out folder is neither entered nor deleted, and neither are any
                    // folders beneath it.
                    if (!canRun) 
                    {
                        return;
                    }
                }          


                // Cycle
                if (ConnectionMode == 3)
                {
                    // SFTP                    
                    _sftp.CurrentDirectory = _ftpFolder;                    
                    // The code treats a listing of exactly two entries as an empty folder. Every
                    // loop here skips the entries named "." and "..".
                    List<SftpLib.FTPFileInfo> lines = _sftp.GetDirectoryListing();
                    if (lines.Count == 2)
                    {
                        if (!root)
                        {
                            // The empty folder is deleted by name from its parent, so the client
                            // first moves up one level. A delete failure only raises a warning.
                            _sftp.CurrentDirectory = _sftp.ParentDirectory;
                            try
                            {
                                _sftp.DeleteDirectory(_checkedFolder);
                            }
                            catch (Exception e)
                            {
                                dataToRunProcess.IsWarning = true;
                                LogWarning(Id, e.Message);  
                            }
                        }
                    }
                    // Only listings with more than two entries are walked. After each entry, the
                    // folder is checked again to see whether it has become empty.
                    if (lines.Count > 2)
                    {
                        foreach (SftpLib.FTPFileInfo s in lines)
                        {
                            if (dataToRunProcess.CancelRunning)
                            {
                                break;
                            }

                            if (!(s.FileName == "." || s.FileName == ".."))
                            {
                                if (s.IsDirectory)
                                {
                                    // IncludeSubFolder 0 recurses into every subfolder with no
                                    // depth limit. Value 1 recurses only while _level is below
                                    // SubFolderLevel. Any other value does not recurse at all.
                                    if (IncludeSubFolder == 0)
                                    {
                                        // _level is raised before the recursive call and lowered
                                        // after it. Because it is shared by ref, sibling folders
                                        // each start at the same depth.
                                        _level++;

                                        DeleteEmptyFolders(_ftpFolder + "/" + s.FileName, s.FileName, false, ref _level, ref _ftp, ref _sftp);

                                        _level--;
                                    }
                                    else
                                    {
                                        // With SubFolderLevel 2, the root call at level 0 enters
                                        // its children at level 1, and those enter grandchildren
                                        // at level 2. Children at level 2 fail the test, so
                                        // recursion stops there.
                                        if (IncludeSubFolder == 1 && _level < SubFolderLevel)
                                        {
                                            _level++;

                                            DeleteEmptyFolders(_ftpFolder + "/" + s.FileName, s.FileName, false, ref _level, ref _ftp, ref _sftp);

                                            _level--;
                                        }
                                    }
                                    
                                }
                                // The child call may have moved the client up to delete itself, so
                                // the working directory is reset to this folder before the new
                                // listing is taken.
                                _sftp.CurrentDirectory = _ftpFolder;                                
                                List<SftpLib.FTPFileInfo> lines2 = _sftp.GetDirectoryListing();
                                // Re-listing after each entry lets this folder be removed as soon
                                // as its last child folder has been deleted.
                                if (lines2.Count == 2)
                                {
                                    if (!root)
                                    {
                                        _sftp.CurrentDirectory = _sftp.ParentDirectory;
                                        try
                                        {
                                            _sftp.DeleteDirectory(_checkedFolder);
                                        }
                                        catch (Exception e)
                                        {
                                            dataToRunProcess.IsWarning = true;
                                            LogWarning(Id, e.Message); 
                                        }
                                    }
                                    
                                }
                            }
                        }                        
                    }
                }
                else
                {
                    // FTP
                    _ftp.CurrentDirectory = _ftpFolder;
                    // The FTP branch mirrors the SFTP logic above, step for step, using the FTP
                    // client and its own listing type.
                    List<FtpLib.FTPFileInfo> lines = _ftp.GetDirectoryListing();
                    if (lines.Count == 2)
                    {
                        if (!root)
                        {
                            // As on SFTP, the client moves to the parent so that the empty folder
                            // can be deleted by its name.
                            _ftp.CurrentDirectory = _ftp.ParentDirectory;
                            try
                            {
                                _ftp.DeleteDirectory(_checkedFolder);
                            }
                            catch (Exception e)
                            {
                                dataToRunProcess.IsWarning = true;
                                LogWarning(Id, e.Message); 
                            }
                        }
                    }
                    if (lines.Count > 2)
                    {
                        foreach (FtpLib.FTPFileInfo s in lines)
                        {
                            if (dataToRunProcess.CancelRunning)
                            {
                                break;
                            }

                            if (!(s.FileName == "." || s.FileName == ".."))
                            {
                                if (s.IsDirectory)
                                {
                                    // Same depth rule as the SFTP branch: 0 means unlimited, and 1
                                    // means limited by SubFolderLevel.
                                    if (IncludeSubFolder == 0)
                                    {
                                        _level++;
                                        DeleteEmptyFolders(_ftpFolder + "/" + s.FileName, s.FileName, false, ref _level, ref _ftp, ref _sftp);
                                        _level--;
                                    }
                                    else
                                    {
                                        if (IncludeSubFolder == 1 && _level < SubFolderLevel)
                                        {
                                            _level++;
                                            DeleteEmptyFolders(_ftpFolder + "/" + s.FileName, s.FileName, false, ref _level, ref _ftp, ref _sftp);
                                            _level--;
                                        }
                                    }
                                }

                                // The working directory is restored after any recursion, because
                                // the child call may have moved up to delete itself.
                                _ftp.CurrentDirectory = _ftpFolder;                                
                                List<FtpLib.FTPFileInfo> lines2 = _ftp.GetDirectoryListing();
                                if (lines2.Count == 2)
                                {
                                    if (!root)
                                    {
                                        _ftp.CurrentDirectory = _ftp.ParentDirectory;
                                        try
                                        {
                                            _ftp.DeleteDirectory(_checkedFolder);
                                        }
                                        catch (Exception e)
                                        {
                                            dataToRunProcess.IsWarning = true;
                                            LogWarning(Id, e.Message); 
                                        }
                                    }
                                }
                            }                            
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in this call is logged as an error and marked as a warning, and it
                // does not propagate. The client then moves up one level, so the caller's loop
                // continues from the parent side.
                dataToRunProcess.IsWarning = true;
                LogError(Id, e.Message);

                if (ConnectionMode == 3)
                {
                    _sftp.CurrentDirectory = _sftp.ParentDirectory;
                }
                else
                {
                    _ftp.CurrentDirectory = _ftp.ParentDirectory;
                }
            }
        }

        /// <summary>
        /// Walks the remote copy of the backup, starting from the client's current directory and
        /// following subfolders, and adds relative remote paths to filesToDeleteOrRestore. In
        /// normal mode it lists only remote files whose local counterpart under _sourceFolder no
        /// longer exists. In restore mode it lists every file that passes the filter and adds its
        /// size and count to the run totals. _destinationFolder is the path relative to
        /// CurrentDestinationPath, empty at the top, and level is shared by ref for the depth
        /// limit.
        /// </summary>
        private void CollectFilesToDeleteOrRestore(String _sourceFolder, String _destinationFolder, FTP ftp, SFTP sftp, ref List<String> filesToDeleteOrRestore, Boolean firstItteration, ref Int32 level, Boolean isRestore)
         {
             try
             {
                 // A cancel request returns right away. The loops below also stop, so the list
                 // keeps only what was gathered so far.
                 if (dataToRunProcess.CancelRunning)
                 {
                     return;
                 }

                 // The top call skips the folder filter. Deeper calls filter on the last segment
                 // of their relative path; for example, "/docs/old" is checked as "old".
                 if (!firstItteration)
                 {
                     String[] folders = _destinationFolder.Split(Convert.ToChar("/"));

                     Boolean canRun = true;
                     string[] filterList_Folder = null;
                     if (FolderFilter.Length > 0)
                     {
                         filterList_Folder = FolderFilter.Split(System.Convert.ToChar(","));
                     }
                     if (filterList_Folder != null && filterList_Folder.Length > 0)
                     {
                         // Same include/exclude logic as in DeleteEmptyFolders. A name match sets
                         // canRun to the include flag, and no match leaves it at the opposite
                         // value.
                         canRun = !FolderFilterIsInclude;
                         for (Int32 i2 = 0; i2 < filterList_Folder.Length; i2++)
                         {
                             if (folders[folders.Length - 1].ToLower() == filterList_Folder[i2].Trim().ToLower())
                             {
                                 canRun = FolderFilterIsInclude;
                                 break;
                             }
                         }
                     }

                     // A filtered-out folder is neither listed nor recursed into, so none of its
                     // files are added.
                     if (!canRun)
                     {
                         return;
                     }
                 }


                 // filter
                 string[] filterList = null;
                 // An empty FileFilter leaves the list null, which lets every file through.
                 if (FileFilter.Length > 0)
                 {
                     filterList = FileFilter.Split(System.Convert.ToChar(","));
                 }


                 // Destination
                 if (ConnectionMode == 3)
                 {
                     // SFTP
                     if (_destinationFolder.Length > 0)
                     {
                         // Move to folder
                         sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                     }
                 }
                 else
                 {
                     // Only subfolder calls move the client. The top call, with an empty relative
                     // path, lists whatever directory the caller left the client in.
                     if (_destinationFolder.Length > 0)
                     {
                         // Move to folder
                         ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                     }
                 }


                 // Cycle
                 if (ConnectionMode == 3)
                 {
                     // SFTP                     
                     List<SftpLib.FTPFileInfo> lines = sftp.GetDirectoryListing();
                     // Each entry other than "." and ".." is first checked against the file
                     // filter. Only files are added here, and directories are handled in the
                     // recursion pass below.
                     foreach (SftpLib.FTPFileInfo s in lines)
                     {
                         if (dataToRunProcess.CancelRunning)
                         {
                             break;
                         }

                         if (!(s.FileName == "." || s.FileName == ".."))
                         {
                             // Filter part 2
                             Boolean canRun = true;
                             // The file filter applies only to files, so a directory always gets
                             // canRun true here.
                             if (s.IsDirectory == false)
                             {
                                 if (filterList != null && filterList.Length > 0)
                                 {
                                     canRun = !FileFilterIsInclude;
                                     // FileInfo is built from the local path only to get the
                                     // file's name and extension. It does not need the local file
                                     // to exist.
                                     FileInfo fileInfo = new FileInfo(_sourceFolder + "\\" + s.FileName);
                                     for (Int32 i2 = 0; i2 < filterList.Length; i2++)
                                     {
                                         // A "*." entry matches by extension. For example, "*.TXT"
                                         // is lower-cased and loses its first character to become
                                         // ".txt", which is compared with the lower-cased
                                         // Extension of the file. Any other entry must match the
                                         // whole file name, ignoring case.
                                         if (filterList[i2].Trim().ToLower().StartsWith("*."))
                                         {
                                             if (fileInfo.Extension.ToLower() == filterList[i2].Trim().ToLower().Substring(1))
                                             {
                                                 canRun = FileFilterIsInclude;
                                                 break;
                                             }
                                         }
                                         else
                                         {
                                             if (fileInfo.Name.ToLower() == filterList[i2].Trim().ToLower())
                                             {
                                                 canRun = FileFilterIsInclude;
                                                 break;
                                             }
                                         }
                                     }
                                 }
                             }

                             if (canRun == true)
                             {
                                 if (s.IsDirectory == false)
                                 {
                                     // In normal mode, a remote file is listed only when no local
                                     // file with that name exists in _sourceFolder.
                                     if (!isRestore)
                                     {
                                         if (!File.Exists(_sourceFolder + "\\" + s.FileName))
                                         {
                                             // Top-level files are added by bare name, and deeper
                                             // files are added with the relative folder prefix,
                                             // for example "/docs/a.txt".
                                             if (_destinationFolder.Length == 0)
                                             {
                                                 filesToDeleteOrRestore.Add(s.FileName);
                                             }
                                             else
                                             {
                                                 filesToDeleteOrRestore.Add(_destinationFolder + "/" + s.FileName);
                                             }
                                         }
                                     }
                                     else
                                     {
                                         // Restore
                                         if (_destinationFolder.Length == 0)
                                         {
                                             filesToDeleteOrRestore.Add(s.FileName);
                                         }
                                         else
                                         {
                                             filesToDeleteOrRestore.Add(_destinationFolder + "/" + s.FileName);
                                         }

                                         // In restore mode, every listed file also adds its remote
                                         // size to ALL_FILES_LENGTH and raises TotalFilesToCopy by
                                         // one, so the totals are ready before copying starts.
                                         this.dataToRunProcess.ALL_FILES_LENGTH += Convert.ToUInt64(s.SizeInBytes);
                                         this.dataForResultTable.TotalFilesToCopy++;
                                     }
                                 }
                             }
                         }
                     }

                     // A folder whose listing has exactly two entries adds a fixed entry name
                     // under its relative path, in both modes.
                     if (lines.Count == 2)
                     {
                         if (_destinationFolder.Length == 0)
                         {
                             filesToDeleteOrRestore.Add("34_dr_jjj_<s>545");
                         }
                         else
                         {
                             filesToDeleteOrRestore.Add(_destinationFolder + "/" + "34_dr_jjj_<s>545");
                         }
                     }
                     // IncludeSubFolder 0 recurses into every subfolder. Value 1 recurses only
                     // below SubFolderLevel, and other values collect from this folder alone.
                     if (IncludeSubFolder == 0)
                     {
                         foreach (SftpLib.FTPFileInfo s in lines)
                         {
                             if (dataToRunProcess.CancelRunning)
                             {
                                 break;
                             }
                             if (!(s.FileName == "." || s.FileName == ".."))
                             {
                                 if (s.IsDirectory)
                                 {
                                     String _recursiveFolderSource = s.FileName;
                                     // The child's relative path is this path plus "/" plus the
                                     // name. For example, from the top (empty) it becomes "/docs",
                                     // and from "/docs" it becomes "/docs/old". The source path is
                                     // built the same way.
                                     CollectFilesToDeleteOrRestore(
                                         _sourceFolder + "/" + _recursiveFolderSource,
                                         _destinationFolder + "/" + _recursiveFolderSource,
                                         ftp, sftp, ref filesToDeleteOrRestore, false, ref level, isRestore);

                                     // After the child returns, the client is moved back into this
                                     // folder so that later children resolve from the right place.
                                     // This happens only when this call is below the top level.
                                     if (_destinationFolder.Length > 0)
                                     {
                                         if (_destinationFolder.Length > 0)
                                         {
                                             // Move to folder
                                             sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                                         }
                                         else
                                         {
                                             sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                         }
                                     }
                                 }
                             }
                         }
                     }
                     else
                     {
                         if (IncludeSubFolder == 1)
                         {
                             if (level < SubFolderLevel)
                             {
                                 // Here level is raised once around the whole loop, so every child
                                 // of this folder is checked at the same depth. With
                                 // SubFolderLevel 1, the top call recurses once and its children
                                 // do not recurse again.
                                 level++;

                                 foreach (SftpLib.FTPFileInfo s in lines)
                                 {
                                     if (dataToRunProcess.CancelRunning)
                                     {
                                         break;
                                     }
                                     if (!(s.FileName == "." || s.FileName == ".."))
                                     {
                                         if (s.IsDirectory)
                                         {
                                             String _recursiveFolderSource = s.FileName;
                                             CollectFilesToDeleteOrRestore(
                                                 _sourceFolder + "/" + _recursiveFolderSource,
                                                 _destinationFolder + "/" + _recursiveFolderSource,
                                                 ftp, sftp, ref filesToDeleteOrRestore, false, ref level, isRestore);

                                             if (_destinationFolder.Length > 0)
                                             {
                                                 if (_destinationFolder.Length > 0)
                                                 {
                                                     // Move to folder
                                                     sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                                                 }
                                                 else
                                                 {
                                                     sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                                 }
                                             }
                                         }
                                     }
                                 }

                                 // level is restored after all children are done, leaving the
                                 // shared counter as it was for the caller.
                                 level--;
                             }
                         }
                     }
                 }
                 else
                 {
                     // FTP
                     List<FtpLib.FTPFileInfo> lines = ftp.GetDirectoryListing();
                     // The FTP branch mirrors the SFTP walk above, including the filter, the
                     // restore totals and the directory resets.
                     foreach (FtpLib.FTPFileInfo s in lines)
                     {
                         if (dataToRunProcess.CancelRunning)
                         {
                             break;
                         }
                         if (!(s.FileName == "." || s.FileName == ".."))
                         {
                             // Filter part 2
                             Boolean canRun = true;
                             if (s.IsDirectory == false)
                             {
                                 if (filterList != null && filterList.Length > 0)
                                 {
                                     canRun = !FileFilterIsInclude;
                                     // Only the name and extension of this local FileInfo are used
                                     // by the filter.
                                     FileInfo fileInfo = new FileInfo(_sourceFolder + "\\" + s.FileName);
                                     for (Int32 i2 = 0; i2 < filterList.Length; i2++)
                                     {
                                         if (filterList[i2].Trim().ToLower().StartsWith("*."))
                                         {
                                             if (fileInfo.Extension.ToLower() == filterList[i2].Trim().ToLower().Substring(1))
                                             {
                                                 canRun = FileFilterIsInclude;
                                                 break;
                                             }
                                         }
                                         else
                                         {
                                             if (fileInfo.Name.ToLower() == filterList[i2].Trim().ToLower())
                                             {
                                                 canRun = FileFilterIsInclude;
                                                 break;
                                             }
                                         }
                                     }
                                 }
                             }

                             if (canRun == true)
                             {
                                 if (s.IsDirectory == false)
                                 {
                                     if (!isRestore)
                                     {
                                         // In normal mode, files with no local counterpart in
                                         // _sourceFolder become candidates, using the same
                                         // relative-path format as in the SFTP branch.
                                         if (!File.Exists(_sourceFolder + "\\" + s.FileName))
                                         {
                                             if (_destinationFolder.Length == 0)
                                             {
                                                 filesToDeleteOrRestore.Add(s.FileName);
                                             }
                                             else
                                             {
                                                 filesToDeleteOrRestore.Add(_destinationFolder + "/" + s.FileName);
                                             }
                                         }
                                     }
                                     else
                                     {
                                         // Restore
                                         if (_destinationFolder.Length == 0)
                                         {
                                             filesToDeleteOrRestore.Add(s.FileName);
                                         }
                                         else
                                         {
                                             filesToDeleteOrRestore.Add(_destinationFolder + "/" + s.FileName);
                                         }

                                         // Restore totals are built the same way as in the SFTP
                                         // branch.
                                         this.dataToRunProcess.ALL_FILES_LENGTH += Convert.ToUInt64(s.SizeInBytes);
                                         this.dataForResultTable.TotalFilesToCopy++;
                                     }
                                 }
                             }
                         }
                     }

                     // The same fixed entry is added for a two-entry listing, as in the SFTP
                     // branch.
                     if (lines.Count == 2)
                     {
                         if (_destinationFolder.Length == 0)
                         {
                             filesToDeleteOrRestore.Add("34_dr_jjj_<s>545");
                         }
                         else
                         {
                             filesToDeleteOrRestore.Add(_destinationFolder + "/" + "34_dr_jjj_<s>545");
                         }
                     }
                     // The depth rule is the same as in the SFTP branch.
                     if (IncludeSubFolder == 0)
                     {
                         foreach (FtpLib.FTPFileInfo s in lines)
                         {
                             if (dataToRunProcess.CancelRunning)
                             {
                                 break;
                             }
                             if (!(s.FileName == "." || s.FileName == ".."))
                             {
                                 if (s.IsDirectory)
                                 {
                                     String _recursiveFolderSource = s.FileName;
                                     CollectFilesToDeleteOrRestore(
                                         _sourceFolder + "/" + _recursiveFolderSource,
                                         _destinationFolder + "/" + _recursiveFolderSource,
                                         ftp, sftp, ref filesToDeleteOrRestore, false, ref level, isRestore);

                                     // The FTP client is moved back into this folder after each
                                     // child call.
                                     if (_destinationFolder.Length > 0)
                                     {
                                         if (_destinationFolder.Length > 0)
                                         {
                                             // Move to folder
                                             ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                                         }
                                         else
                                         {
                                             ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                         }
                                     }
                                 }
                             }
                         }
                     }
                     else
                     {
                         if (IncludeSubFolder == 1)                         
                         {
                             if (level < SubFolderLevel)
                             {
                                 // level is raised once for all children here, matching the SFTP
                                 // branch.
                                 level++;

                                 foreach (FtpLib.FTPFileInfo s in lines)
                                 {
                                     if (dataToRunProcess.CancelRunning)
                                     {
                                         break;
                                     }
                                     if (!(s.FileName == "." || s.FileName == ".."))
                                     {
                                         if (s.IsDirectory)
                                         {
                                             String _recursiveFolderSource = s.FileName;
                                             CollectFilesToDeleteOrRestore(
                                                 _sourceFolder + "/" + _recursiveFolderSource,
                                                 _destinationFolder + "/" + _recursiveFolderSource,
                                                 ftp, sftp, ref filesToDeleteOrRestore, false, ref level, isRestore);

                                             if (_destinationFolder.Length > 0)
                                             {
                                                 if (_destinationFolder.Length > 0)
                                                 {
                                                     // Move to folder
                                                     ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                                                 }
                                                 else
                                                 {
                                                     ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                                 }
                                             }
                                         }
                                     }
                                 }

                                 // The shared level is lowered again once all children of this
                                 // folder have been walked.
                                 level--;
                             }
                         }
                     }
                 }

             }
             catch (Exception e)
             {
                 // A failure is logged as an error and marked as a warning, and it does not
                 // propagate. Entries already added to the list stay in it.
                 dataToRunProcess.IsWarning = true;
                 LogError(Id, e.Message);

                 // Destination
                 if (ConnectionMode == 3)
                 {
                     // For a subfolder, the client is moved back into it so that the caller's own
                     // reset and loop continue from a known directory.
                     if (_destinationFolder.Length > 0)
                     {
                         if (_destinationFolder.Length > 0)
                         {
                             // Move to folder
                             sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                         }
                         else
                         {
                             sftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                         }
                     }
                 }
                 else
                 {
                     // The FTP client gets the same recovery move after an error in a subfolder.
                     if (_destinationFolder.Length > 0)
                     {
                         if (_destinationFolder.Length > 0)
                         {
                             // Move to folder
                             ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath + "/" + _destinationFolder;
                         }
                         else
                         {
                             ftp.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                         }
                     }
                 }
             }
         }

        #endregion
    }
}
