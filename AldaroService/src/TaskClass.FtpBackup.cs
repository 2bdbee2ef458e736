/*
 * Moves files between a local folder and a remote server over FTP, FTP with SSL, or SFTP, chosen
 * by ConnectionMode, where 3 selects SFTP and every other value the FTP client. Each transfer
 * method builds both an FTP and an SFTP client, configures and connects only the one the mode
 * picks, then tests IsConnected on both, so most steps below repeat the same call for the two
 * clients. The upload method can first delete remote entries, then uploads each StartNames file
 * into a folder chosen by the matching FinishNames entry, skipping files by
 * actionIfDestinationFileExists. The download method collects remote paths, rebuilds their folders
 * under localFolder and downloads each path that IsInsideLocalFolder accepts. Progress and
 * counters live in the shared dataForResultTable and dataToRunProcess objects, and their
 * CancelRunning flag is polled between files.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ServerClient;
using ThreadState = System.Threading.ThreadState;
using Ionic.Zip;
using Aldaro;
using KellermanSoftware.NetFtpLibrary;
using KellermanSoftware.NetSFtpLibrary;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Linq;

namespace Aldaro
{
    public partial class TaskClass
    {
        #region CopyTo
        /// <summary>
        /// used by thread to run the file coping process
        /// </summary>
        /// <param name="StartNames">containes the full paths of all of the source of the FTP</param>
        /// <param name="FinishNames">containes the dest paths if Backup is not used this field is a empty</param>
        /// <param name="_server">the serve from the server panel</param>
        /// <param name="_isCopyAsZip">tell if the copy is to one file</param>
        /// <param name="currentStep">the current step that we do on the serve in the task</param>
        /// <param name="totalSteps">the total number of serves in the task</param>
        public byte StartCopyringFilesToFtp_AsBackup(List<string> StartNames, List<string> FinishNames, ServerClient.Server _server,  bool _isCopyAsZip, int totalSteps, ref int currentStep, DataSet DS_Service_Locale, string currentLocale)
        {

            #region Custom defination
            // currentDestParentPath records the remote folder the client was last moved into, so
            // the subfolder branch can skip walking the path again when the next file goes to the
            // same folder.
            string currentDestParentPath = "";
            bool unableToDeleteFromDestinationSource = false;
            #endregion
            // The progress bar maximum is the total byte length, so all progress updates below
            // must be in bytes.
            CopiedByteCount = 0;
            // CurrentFileBytes holds the size of the file being handled; it is added to
            // CopiedByteCount when a file is skipped by a rule and after each upload attempt.
            CurrentFileBytes = 0;
            // The byte counters are int, so a total past int.MaxValue (about 2 GB) is capped there.
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, Int32.MaxValue));

            #region INICIALIZATION FTP/SFTP VARIABLES
            this.ActiveServer = _server;


            // Both clients are created whatever the mode, and each one's progress event is wired
            // to its own handler, so transfer progress reaches OnFtpTransferProgress or
            // OnSftpTransferProgress depending on the client that does the work.
            FTP myFTP = new FTP("LICENSE_USER_NAME", "FTP_LICENSE_KEY");
            myFTP.FileProgressEvent += new FTP.TransferProgressChangedEventHandler(OnFtpTransferProgress);

            SFTP mySFTP = new SFTP("LICENSE_USER_NAME", "SFTP_LICENSE_KEY");
            mySFTP.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(OnSftpTransferProgress);
            // Only the SFTP client gets settings in this branch; the FTP client stays unconfigured
            // and unconnected, which the IsConnected test after connecting relies on.
            if (ConnectionMode == 3)
            {
                mySFTP.HostAddress = HostAddress;
                mySFTP.Port = Port;
                mySFTP.UserName = UserName;
                mySFTP.Password = Password;


                // SftpProxyType 0 means no proxy, and 1, 2 and 3 map to HTTP CONNECT, SOCKS4A and
                // SOCKS5; host, port and the optional credentials are applied for any positive
                // value.
                if (SftpProxyType > 0)
                {
                    if (SftpProxyType == 1)
                    {
                        mySFTP.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftHTTPConnect;
                    }
                    else if (SftpProxyType == 2)
                    {
                        mySFTP.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftSOCKS4A;
                    }
                    else if (SftpProxyType == 3)
                    {
                        mySFTP.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftSOCKS5;
                    }
                    mySFTP.Proxy.Host = SftpProxyHost;
                    mySFTP.Proxy.Port = SftpProxyPort;

                    if (SftpProxyUseCredentials)
                    {
                        mySFTP.Proxy.UserName = SftpProxyUserName;
                        mySFTP.Proxy.Password = SftpProxyPassword;
                    }
                }

                // With both overwrite flags set, a file that no skip rule matches is uploaded over
                // an existing remote file, including a read-only one.
                mySFTP.OverwriteFiles = true;
                mySFTP.OverwriteReadOnlyFiles = true;

            }
            else
            {
                myFTP.HostAddress = HostAddress;
                myFTP.Port = Port;
                myFTP.UserName = UserName;
                myFTP.Password = Password;
                myFTP.UsePassive = UsePassive;
                // TransferModeCode 0 selects binary and 1 selects ASCII; any other value leaves
                // the client's default untouched.
                if (TransferModeCode == 0)
                {//BINARY
                    myFTP.UseBinary = true;
                }
                else if (TransferModeCode == 1)
                {//ASCII
                    myFTP.UseBinary = false;
                }

                // ConnectionMode 1 turns SSL on and modes 0 and 2 turn it off; mode 3 never
                // reaches this branch.
                if (ConnectionMode == 0 || ConnectionMode == 2)
                {//NO SSL
                    myFTP.EnableSSL = false;
                }
                else if (ConnectionMode == 1)
                {
                    myFTP.EnableSSL = true;
                }


                // FtpProxyType values 1 to 6 map, in order, to the six proxy kinds below; as with
                // SFTP, host, port and credentials are set for any positive value.
                if (FtpProxyType > 0)
                {
                    if (FtpProxyType == 1)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftHTTPConnect;
                    }
                    else if (FtpProxyType == 2)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftHTTPUser;
                    }
                    else if (FtpProxyType == 3)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftHTTPUserSite;
                    }
                    else if (FtpProxyType == 4)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftSOCKS4A;
                    }
                    else if (FtpProxyType == 5)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftSOCKS5;
                    } 
                    else if (FtpProxyType == 6)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftCustom;
                    }
                    myFTP.Proxy.Host = FtpProxyHost;
                    myFTP.Proxy.Port = FtpProxyPort;

                    if (FtpProxyUseCredentials)
                    {
                        myFTP.Proxy.UserName = FtpProxyUserName;
                        myFTP.Proxy.Password = FtpProxyPassword;
                    }
                }

                myFTP.OverwriteFiles = true;
                myFTP.OverwriteReadOnlyFiles = true;
            }
            #endregion

            #region Connection
            // Any exception while connecting or preparing the destination folder is logged as a
            // warning, sets IsWarning and returns 0, so no file is touched.
            try
            {
                if (ConnectionMode == 3)
                {
                    mySFTP.Connect();
                    // The hour difference is computed right after connecting, before any remote
                    // file date is read in the loop below.
                    mySFTP.CalcHourDifference();

                    try
                    {

                        // A missing destination folder is built part by part; a failure inside
                        // this block is logged with the server's last response and also returns 0.
                        if (!mySFTP.DirectoryExists(dataToRunProcess.CurrentDestinationPath))
                        {
                            char[] delimiter = new char[] { Convert.ToChar("/") };
                            string[] directories = dataToRunProcess.CurrentDestinationPath.Split(delimiter);
                            // An empty first part means an absolute path, which is built from the server root.
                            if (directories[0].Length == 0) mySFTP.CurrentDirectory = "/";

                            // Each part is created and then entered, so the next part is created
                            // inside the one before. Example: backup/daily creates backup, enters
                            // it, then creates daily inside it.
                            foreach (string directory in directories)
                            {
                                mySFTP.CreateDirectory(directory);
                                mySFTP.CurrentDirectory = mySFTP.CurrentDirectory + "/" + directory;
                            }
                        }



                    }
                    catch (Exception)
                    {
                        LogErrorEntry(this.Id, mySFTP.LastFtpResponse.ToString());
                        return 0;
                    }
                    // The SFTP client always ends in the destination root, and that folder is
                    // recorded as the last one entered.
                    mySFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    currentDestParentPath = mySFTP.CurrentDirectory;
                }
                else
                {
                    myFTP.Connect();

                    myFTP.CalcHourDifference();

                    // The FTP branch either builds the missing path the same way or enters the
                    // existing folder; either way the client ends inside the destination root,
                    // which the flat branch's relative FileExists calls depend on.
                    if (!myFTP.DirectoryExists(dataToRunProcess.CurrentDestinationPath))
                    {//tries to create the directory
                        char[] delimiter = new char[] { Convert.ToChar("/") };
                        string[] directories = dataToRunProcess.CurrentDestinationPath.Split(delimiter);
                        // An empty first part means an absolute path, which is built from the server root.
                        if (directories[0].Length == 0) myFTP.CurrentDirectory = "/";

                        foreach (string directory in directories)
                        {
                            myFTP.CreateDirectory(directory);
                            myFTP.CurrentDirectory = myFTP.CurrentDirectory + "/" + directory;
                        }
                    }
                    else
                    {
                        myFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    }
                    currentDestParentPath = myFTP.CurrentDirectory;
                }
            }
            catch (Exception Exc)
            {
                dataToRunProcess.IsWarning = true;
                LogWarning(this.Id, Exc.Message);
                return 0;
            }
            #endregion
            // Only one client was connected above, so this fails only when neither is, and it
            // returns 0 like the other setup failures.
            if (!myFTP.IsConnected && !mySFTP.IsConnected)
            {
                return 0;
            }
            #region Delete if not exists in source when needed
            // The collector fills filesToDelete with remote paths relative to the destination
            // root; each one is later joined as CurrentDestinationPath plus a slash plus the
            // entry.
            List<string> filesToDelete = new List<string>();
            int level = 0;
            // The cleanup phase starts on a progress scale of 2: with nothing to delete, the step
            // after the deletions and the step after the folder pass fill it; with files to delete
            // the scale becomes the file count instead.
            if (DeleteIfNotExistsInSource == true && !dataToRunProcess.CancelRunning)
            {
                dataForResultTable.ProgressbarMaximum = 2;
                dataForResultTable.ProgressbarValue = 0;
                // Status texts come from the first row of the table named by currentLocale, looked
                // up by column key, so every message here needs that key in the locale data.
                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message24"].ToString();
                LogInfo(this.Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message24"].ToString());
                // The collector starts from localFolder with an empty relative path; the final
                // false is what separates this call from the one in StartRestoreFilesFromFtp,
                // which passes true.
                CollectFilesToDeleteOrRestore(localFolder, "", myFTP, mySFTP, ref filesToDelete, true, ref level, false);
                
                if (filesToDelete.Count > 0)
                {
                    dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message25"].ToString();
                    LogInfo(this.Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message25"].ToString());
                    dataForResultTable.ProgressbarMaximum = filesToDelete.Count;
                    dataForResultTable.ProgressbarValue = 0;

                    // Each deleted entry moves the bar by one, and a cancel ends the deletions at
                    // the next entry.
                    foreach (string destination_Location in filesToDelete)
                    {
                        // Marker entries stand for empty remote folders, not files; the folder
                        // pass below removes those.
                        if (destination_Location.EndsWith("34_dr_jjj_<s>545"))
                        {
                            continue;
                        }
                        // The else below pairs with the cancel check, not with the connection
                        // check, so a lost connection passes over the remaining entries instead of
                        // breaking out of the loop.
                        if(myFTP.IsConnected  || mySFTP.IsConnected)
                        if (!dataToRunProcess.CancelRunning)
                        {
                            if (ConnectionMode == 3)
                            {
                                mySFTP.DeleteFile(dataToRunProcess.CurrentDestinationPath + "/" + destination_Location);
                            }
                            else
                            {
                                myFTP.DeleteFile(dataToRunProcess.CurrentDestinationPath + "/" + destination_Location);
                            }
                            dataForResultTable.ProgressbarValue += 1;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    dataForResultTable.ProgressbarValue += 1;
                    // With nothing to delete, the bar takes one step and the thread pauses one
                    // second before the folder pass.
                    Thread.Sleep(1000);
                }

                // The empty-folder pass runs only when deleting missing files and
                // deleteEmptyFoldersFromDestination are both on and the run has not been
                // cancelled.
                if (deleteEmptyFoldersFromDestination && !dataToRunProcess.CancelRunning)
                {
                    dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message26"].ToString();
                    LogInfo(this.Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message26"].ToString());
                    int counter = 0;
                    int anyDirCounter = 0;

                    // GetDirectoryListing reads the current directory, so the client is moved back
                    // to the destination root first.
                    if (ConnectionMode == 3)
                    {
                        mySFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    }
                    else
                    {
                        myFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    }

                    // Only subfolders are counted, leaving out the . and .. entries; a cancel
                    // stops the count early.
                    if (ConnectionMode == 3)
                    {
                        List<KellermanSoftware.NetSFtpLibrary.FTPFileInfo> dirInfo = mySFTP.GetDirectoryListing();

                        foreach (KellermanSoftware.NetSFtpLibrary.FTPFileInfo fp in dirInfo)
                        {
                            if (fp.FileName != "." && fp.FileName != "..")
                            {
                                if (fp.IsDirectory)
                                {
                                    anyDirCounter++;
                                }
                                if (dataToRunProcess.CancelRunning)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        List<KellermanSoftware.NetFtpLibrary.FTPFileInfo> dirInfo = myFTP.GetDirectoryListing();

                        foreach (KellermanSoftware.NetFtpLibrary.FTPFileInfo fp in dirInfo)
                        {
                            if (fp.FileName != "." && fp.FileName != "..")
                            {
                                if (fp.IsDirectory)
                                {
                                    anyDirCounter++;
                                }
                                if (dataToRunProcess.CancelRunning)
                                {
                                    break;
                                }
                            }
                        }
                    }


                    // DeleteEmptyFolders runs only when the root has at least one subfolder,
                    // starting at the destination root with an empty relative path and a zeroed
                    // counter, and gets both clients by reference.
                    if (anyDirCounter > 0)
                    {
                        DeleteEmptyFolders(dataToRunProcess.CurrentDestinationPath, "", true, ref counter, ref myFTP, ref mySFTP);
                    }
                }

                // The last step of the cleanup scale, followed by a one-second pause before the
                // upload phase starts.
                dataForResultTable.ProgressbarValue += 1;
                Thread.Sleep(1000);
            }
            #endregion



            // A cancel during cleanup skips the whole upload phase, but the clients are still
            // disconnected and disposed below.
            if (!dataToRunProcess.CancelRunning)
            {
                dataForResultTable.ProgressbarMaximum = 0;
                dataForResultTable.ProgressbarValue = 0;

                // currentStep is passed by reference, so the caller's counter rises by one for
                // this call. Example: the template Step %step% of %steps% with currentStep 2 and
                // totalSteps 5 becomes Step 2 of 5; replacing %step% first leaves %steps% alone,
                // because an s sits where %step% has its closing percent sign.
                currentStep++;

                dataForResultTable.CurrentShortStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message3"].ToString();
                dataForResultTable.CurrentShortStatus = dataForResultTable.CurrentShortStatus.Replace("%step%", currentStep.ToString());
                dataForResultTable.CurrentShortStatus = dataForResultTable.CurrentShortStatus.Replace("%steps%", totalSteps.ToString());

                LogInfo(this.Id, dataForResultTable.CurrentShortStatus);

                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message19"].ToString();
                LogInfo(this.Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message19"].ToString());
                // StartNames and FinishNames are parallel lists read with the same index, so
                // StartNames must have at least FinishNames.Count entries; cancel is checked
                // before each file.
                for (int fileIndex = 0; fileIndex < FinishNames.Count; fileIndex++)
                {
                    if (dataToRunProcess.CancelRunning)
                    {
                        break;
                    }

                   FileInfo sourceFileInfo = null;
                    // Entries holding the marker string have no local file, so sourceFileInfo
                    // stays null for them and no existence check runs; a regular file that no
                    // longer exists is skipped without being counted.
                    if (!StartNames[fileIndex].Contains("34_dr_jjj_<s>545"))
                    {
                        sourceFileInfo = new FileInfo(StartNames[fileIndex]);
                        if (!sourceFileInfo.Exists)
                        {
                            continue;
                        }
                        // A single file of 2 GB or more is capped at int.MaxValue, because the
                        // byte counters are int.
                        CurrentFileBytes = Convert.ToInt32(Math.Min(sourceFileInfo.Length, Int32.MaxValue));
                    }

                    // Both paths are split on backslashes: the last part of the source path is the
                    // file name used on the server, and the parts of the FinishNames entry name
                    // the remote subfolders. Example: source C:\data\x.txt gives x.txt, and finish
                    // entry a\b gives folders a and b.
                    char[] delimiter = new char[] { Convert.ToChar("\\") };
                    string[] words = StartNames[fileIndex].Split(delimiter);
                    string[] words1 = FinishNames[fileIndex].Split(delimiter);


                    #region Backup
                    // An empty FinishNames entry sends the file straight into the destination
                    // root; any other entry goes into the subfolder path it names.
                    if (FinishNames[fileIndex].Length == 0)
                    {

                        #region OldBackup
                        // The skip rules apply only to real files. actionIfDestinationFileExists 0
                        // skips any file already present, 2 skips when the remote copy is not
                        // older, 3 skips when the sizes match, and any other value falls through
                        // to the upload.
                        if (!words[words.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                        {
                            if (actionIfDestinationFileExists == 0)
                            {
                                bool temp = false;
                                if (ConnectionMode == 3)
                                    temp = mySFTP.FileExists(words[words.Length - 1]);
                                else
                                    temp = myFTP.FileExists(words[words.Length - 1]);
                                // A skipped file counts as copied and its bytes are added, so the
                                // bar still reaches the total when files are skipped.
                                if (temp)
                                {
                                    CopiedByteCount += CurrentFileBytes;
                                    dataForResultTable.TotalFilesCopied++;
                                    dataForResultTable.ProgressbarValue = CopiedByteCount;
                                    continue;
                                }
                            }
                            else if (actionIfDestinationFileExists == 2)
                            {
                                bool temp = false;
                                if (ConnectionMode == 3)
                                    temp = mySFTP.FileExists(words[words.Length - 1]);
                                else
                                    temp = myFTP.FileExists(words[words.Length - 1]);
                                if (temp)
                                {
                                    // The source time loses the daylight delta of the current
                                    // year, not the file's year. Example: a file written at 14:00
                                    // in daylight time with a one-hour delta becomes 13:00; a
                                    // remote date of 11:00 plus Ftp_Dest_TimeZone 2 gives 13:00,
                                    // which is not earlier, so the file is skipped.
                                    var tz = TimeZone.CurrentTimeZone;
                                    DateTime sourceTime = sourceFileInfo.LastWriteTime;
                                    if (sourceTime.IsDaylightSavingTime())
                                    {
                                        sourceTime -= tz.GetDaylightChanges(DateTime.Now.Year).Delta;
                                    }

                                    DateTime ftpDate;
                                    if (ConnectionMode == 3)
                                    {
                                        ftpDate = mySFTP.GetFileDate(dataToRunProcess.CurrentDestinationPath + "/" + words[words.Length - 1]);
                                    }
                                    else
                                    {
                                        ftpDate = myFTP.GetFileDate(dataToRunProcess.CurrentDestinationPath + "/" + words[words.Length - 1]);
                                    }
                                       

                                    if (ftpDate.AddHours(Ftp_Dest_TimeZone) >= sourceTime)
                                    {
                                        CopiedByteCount += CurrentFileBytes;
                                        dataForResultTable.TotalFilesCopied++;
                                        dataForResultTable.ProgressbarValue = CopiedByteCount;
                                        continue;
                                    }
                                }
                            }
                            else if (actionIfDestinationFileExists == 3)
                            {
                                bool temp = false;
                                if (ConnectionMode == 3)
                                    temp = mySFTP.FileExists(words[words.Length - 1]);
                                else
                                    temp = myFTP.FileExists(words[words.Length - 1]);
                                if (temp)
                                {
                                    long fileSize;
                                    if (ConnectionMode == 3)
                                    {
                                        fileSize = mySFTP.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + words[words.Length - 1]);
                                    }
                                    else
                                    {
                                        fileSize = myFTP.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + words[words.Length - 1]);
                                    }
                                    // Only byte lengths are compared, so a file whose content
                                    // changed but whose size did not is skipped.
                                    if (fileSize == sourceFileInfo.Length)
                                    {
                                        CopiedByteCount += CurrentFileBytes;
                                        dataForResultTable.TotalFilesCopied++;
                                        dataForResultTable.ProgressbarValue = CopiedByteCount;
                                        continue;
                                    }
                                }
                            }
                        }
                        #endregion
                        // Upload and folder-creation errors are logged as warnings for that file,
                        // so one failure does not stop the loop.
                        try
                        {
                            // A marker entry uploads nothing; it creates a remote folder named by
                            // its last part with the first MarkerLength characters removed, inside
                            // the destination root.
                            if (words[words.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                            {
                                if (ConnectionMode == 3)
                                {
                                    if (mySFTP.CurrentDirectory != dataToRunProcess.CurrentDestinationPath)
                                    {
                                        mySFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                    }
                                    mySFTP.CreateDirectory(words[words.Length - 1].Substring(MarkerLength));
                                }
                                else
                                {
                                    if (myFTP.CurrentDirectory != dataToRunProcess.CurrentDestinationPath)
                                    {
                                        myFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                                    }
                                    myFTP.CreateDirectory(words[words.Length - 1].Substring(MarkerLength));
                                }
                            }
                            else
                            {
                                if (ConnectionMode == 3)
                                {
                                    // The remote target is a full path, so the upload does not
                                    // depend on the client's current directory.
                                    mySFTP.UploadFile(StartNames[fileIndex], dataToRunProcess.CurrentDestinationPath + "/" + words[words.Length - 1]);
                                       
                                   
                                }
                                else
                                {
                                    myFTP.UploadFile(StartNames[fileIndex], dataToRunProcess.CurrentDestinationPath + "/" + words[words.Length - 1]);
                                       
                                }
                                // TotalFilesCopied counts only uploads that did not throw, while
                                // the file's bytes are added after the branches either way.
                                dataForResultTable.TotalFilesCopied++;
                            }
                        }
                        catch (Exception _exc)
                        {
                            LogWarning(this.Id, _exc.Message);
                            dataToRunProcess.IsWarning = true;
                        }

                    }
                    #endregion
                    #region Restore
                    else
                    {
                        // This branch still uploads; it places the file under a subfolder path
                        // built from the FinishNames parts. Example: root /bk with finish entry
                        // a\b builds /bk/a/b/ as the target path.
                        string currentDestPath = "";
                        currentDestPath = dataToRunProcess.CurrentDestinationPath + "/";
                        // Each FinishNames part is followed by "/", so currentDestPath ends with a
                        // slash. Example: root "/bk" with parts "a","b" gives "/bk/a/b/".
                        for (int partIndex = 0; partIndex < words1.Length; partIndex++)
                        {
                            currentDestPath = currentDestPath + words1[partIndex] + "/";
                        }
                        // When the built path matches the folder recorded for the previous file,
                        // the upload goes to currentDestParentPath without walking the folders
                        // again.
                        if (currentDestParentPath == currentDestPath)
                        {
                            #region OldBackup
                            if (!words[words.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                            {
                                if (actionIfDestinationFileExists == 0)
                                {
                                    bool temp = false;
                                    if (ConnectionMode == 3)
                                        temp = mySFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    else
                                        temp = myFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    if (temp)
                                    {
                                        CopiedByteCount += CurrentFileBytes;
                                        dataForResultTable.TotalFilesCopied++;
                                        dataForResultTable.ProgressbarValue = CopiedByteCount;
                                        continue;
                                    }
                                }
                                else if (actionIfDestinationFileExists == 2)
                                {
                                    bool temp = false;
                                    if (ConnectionMode == 3)
                                        temp = mySFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    else
                                        temp = myFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    if (temp)
                                    {
                                        var tz = TimeZone.CurrentTimeZone;
                                        DateTime sourceTime = sourceFileInfo.LastWriteTime;
                                        if (sourceTime.IsDaylightSavingTime())
                                        {
                                            sourceTime -= tz.GetDaylightChanges(DateTime.Now.Year).Delta;
                                        }

                                        DateTime ftpDate;
                                        if (ConnectionMode == 3)
                                        {
                                            ftpDate = mySFTP.GetFileDate(currentDestParentPath + "/" + words[words.Length - 1]);
                                        }
                                        else
                                        {
                                            ftpDate = myFTP.GetFileDate(currentDestParentPath + "/" + words[words.Length - 1]);
                                        }


                                        if (ftpDate.AddHours(ftpDestTimeZone) >= sourceTime)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied++;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                                else if (actionIfDestinationFileExists == 3)
                                {
                                    bool temp = false;
                                    if (ConnectionMode == 3)
                                        temp = mySFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    else
                                        temp = myFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    if (temp)
                                    {
                                        long fileSize;
                                        if (ConnectionMode == 3)
                                        {
                                            fileSize = mySFTP.GetFileSize(currentDestParentPath + "/" + words[words.Length - 1]);
                                        }
                                        else
                                        {
                                            fileSize = myFTP.GetFileSize(currentDestParentPath + "/" + words[words.Length - 1]);
                                        }
                                        if (fileSize == sourceFileInfo.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied++;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                            }
                            #endregion
                            try
                            {
                                // Here a marker folder is created inside currentDestParentPath,
                                // the subfolder last entered, rather than in the root.
                                if (words[words.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        if (mySFTP.CurrentDirectory != currentDestParentPath)
                                        {
                                            mySFTP.CurrentDirectory = currentDestParentPath;
                                        }
                                        mySFTP.CreateDirectory(words[words.Length - 1].Substring(MarkerLength));
                                    }
                                    else
                                    {
                                        if (myFTP.CurrentDirectory != currentDestParentPath)
                                        {
                                            myFTP.CurrentDirectory = currentDestParentPath;
                                        }
                                        myFTP.CreateDirectory(words[words.Length - 1].Substring(MarkerLength));
                                    }

                                }
                                else
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        mySFTP.UploadFile(StartNames[fileIndex], currentDestParentPath + "/" + words[words.Length - 1]);
                                        
                                       
                                    }
                                    else
                                    {
                                        myFTP.UploadFile(StartNames[fileIndex], currentDestParentPath + "/" + words[words.Length - 1]);
                                        
                                    }
                                    dataForResultTable.TotalFilesCopied++;
                                }
                            }
                            catch (Exception ExcReplace)
                            {
                                LogWarning(this.Id, ExcReplace.Message);
                                dataToRunProcess.IsWarning = true;
                            }
                        }
                        else
                        {
                            // Otherwise the client returns to the destination root and walks the
                            // FinishNames parts, entering each folder that exists and creating
                            // each one that does not, so the full path exists afterwards.
                            if (ConnectionMode == 3)
                            {
                                mySFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                            }
                            else
                            {
                                myFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                            }
                            for (int partIndex = 0; partIndex < words1.Length; partIndex++)
                            {
                                if (ConnectionMode == 3)
                                {
                                    // For SFTP, an error from DirectoryExists is treated as a
                                    // missing folder, so the part is created and entered anyway.
                                    try
                                    {
                                        if (mySFTP.DirectoryExists(words1[partIndex]))
                                        {
                                            mySFTP.CurrentDirectory = mySFTP.CurrentDirectory + "/" + words1[partIndex];
                                        }
                                        else
                                        {
                                            mySFTP.CreateDirectory(words1[partIndex]);
                                            mySFTP.CurrentDirectory = mySFTP.CurrentDirectory + "/" + words1[partIndex];
                                        }
                                    }
                                    catch
                                    {
                                        mySFTP.CreateDirectory(words1[partIndex]);
                                        mySFTP.CurrentDirectory = mySFTP.CurrentDirectory + "/" + words1[partIndex];
                                    }
                                }
                                else
                                {
                                    if (myFTP.DirectoryExists(words1[partIndex]))
                                    {
                                        myFTP.CurrentDirectory = myFTP.CurrentDirectory + "/" + words1[partIndex];
                                    }
                                    else
                                    {

                                        myFTP.CreateDirectory(words1[partIndex]);
                                        myFTP.CurrentDirectory = myFTP.CurrentDirectory + "/" + words1[partIndex];
                                    }
                                }
                            }

                            // The folder reached is recorded so that the next file with the same
                            // path can take the short branch above.
                            if (ConnectionMode == 3)
                            {
                                currentDestParentPath = mySFTP.CurrentDirectory;
                            }
                            else
                            {
                                currentDestParentPath = myFTP.CurrentDirectory;
                            }

                            #region OldBackup
                            if (!words[words.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                            {
                                if (actionIfDestinationFileExists == 0)
                                {
                                    bool temp = false;
                                    if (ConnectionMode == 3)
                                        temp = mySFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    else
                                        temp = myFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    if (temp)
                                    {
                                        CopiedByteCount += CurrentFileBytes;
                                        dataForResultTable.TotalFilesCopied++;
                                        dataForResultTable.ProgressbarValue = CopiedByteCount;
                                        continue;
                                    }
                                }
                                else if (actionIfDestinationFileExists == 2)
                                {
                                    bool temp = false;
                                    if (ConnectionMode == 3)
                                        temp = mySFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    else
                                        temp = myFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    if (temp)
                                    {
                                        var tz = TimeZone.CurrentTimeZone;
                                        DateTime sourceTime = sourceFileInfo.LastWriteTime;
                                        if (sourceTime.IsDaylightSavingTime())
                                        {
                                            sourceTime -= tz.GetDaylightChanges(DateTime.Now.Year).Delta;
                                        }

                                        DateTime ftpDate;
                                        if (ConnectionMode == 3)
                                        {
                                            ftpDate = mySFTP.GetFileDate(currentDestPath + "/" + words[words.Length - 1]);
                                        }
                                        else
                                        {
                                            ftpDate = myFTP.GetFileDate(currentDestPath + "/" + words[words.Length - 1]);
                                        }


                                        if (ftpDate.AddHours(ftpDestTimeZone) >= sourceTime)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied++;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                                else if (actionIfDestinationFileExists == 3)
                                {
                                    bool temp = false;
                                    if (ConnectionMode == 3)
                                        temp = mySFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    else
                                        temp = myFTP.FileExists(currentDestParentPath + "/" + words[words.Length - 1]);
                                    if (temp)
                                    {
                                        long fileSize;
                                        if (ConnectionMode == 3)
                                        {
                                            fileSize = mySFTP.GetFileSize(currentDestPath + "/" + words[words.Length - 1]);
                                        }
                                        else
                                        {
                                            fileSize = myFTP.GetFileSize(currentDestPath + "/" + words[words.Length - 1]);
                                        }
                                        if (fileSize == sourceFileInfo.Length)
                                        {
                                            CopiedByteCount += CurrentFileBytes;
                                            dataForResultTable.TotalFilesCopied++;
                                            dataForResultTable.ProgressbarValue = CopiedByteCount;
                                            continue;
                                        }
                                    }
                                }
                            }
                            #endregion
                            try
                            {
                                // The client already stands in the walked subfolder, so a marker
                                // folder is created there without changing directory.
                                if (words[words.Length - 1].StartsWith("34_dr_jjj_<s>545"))
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        mySFTP.CreateDirectory(words[words.Length - 1].Substring(MarkerLength));
                                    }
                                    else
                                    {
                                        myFTP.CreateDirectory(words[words.Length - 1].Substring(MarkerLength));
                                    }
                                    
                                }
                                else
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        mySFTP.UploadFile(StartNames[fileIndex], currentDestParentPath + "/" + words[words.Length - 1]);
                                            
                                        
                                    }
                                    else
                                    {
                                        myFTP.UploadFile(StartNames[fileIndex], currentDestParentPath + "/" + words[words.Length - 1]);
                                            
                                    }
                                    dataForResultTable.TotalFilesCopied++;
                                }
                            }
                            catch (Exception ExcReplace)
                            {
                                LogWarning(this.Id, ExcReplace.Message);
                                dataToRunProcess.IsWarning = true;
                            }
                        }

                    }
                    #endregion
                    // The file's bytes are added after the upload attempt, whether it succeeded or
                    // was logged as a warning.
                    CopiedByteCount += CurrentFileBytes;
                }
            }


            // Only the client in use is disconnected, but both clients are disposed.
            if (ConnectionMode == 3)
            {
                mySFTP.Disconnect();
            }
            else
            {
                myFTP.Disconnect();
            }
            myFTP.Dispose();
            mySFTP.Dispose();
            // A return of 0 comes only from the early exits above; reaching this point yields a
            // nonzero code.
            byte returnCode = 0;
            if (unableToDeleteFromDestinationSource)
            {
                #region CodeForPersmission
                returnCode = 1;
                #endregion
            }
            else if (!unableToDeleteFromDestinationSource)
            {
                returnCode = 2;
            }
            return returnCode;
        }

        #endregion

        #region RestiFromFtpOrSftp

        /// <summary>
        /// Downloads remote files into localFolder with the same FTP or SFTP settings as the upload
        /// method. The server folder must already exist; if it does not, the last server response
        /// is logged and 0 is returned. The remote tree is collected, then each entry is checked
        /// against localFolder, its local folders are created and the file is downloaded, with
        /// CancelRunning polled before each entry. It returns 0 on a setup failure and a nonzero
        /// code once the loop ends.
        /// </summary>
        public byte StartRestoreFilesFromFtp(List<string> StartNames, List<string> FinishNames, ServerClient.Server _server, bool _isCopyAsZip, int totalSteps, ref int currentStep, DataSet DS_Service_Locale, string currentLocale)
        {

            CopiedByteCount = 0;

            CurrentFileBytes = 0;
            // The first scale comes from ALL_FILES_LENGTH before that value is cleared below; the
            // bar is set to the entry count once entries are collected.
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, Int32.MaxValue));
            #region INICIALIZATION FTP/SFTP VARIABLES

            this.ActiveServer = _server;
            bool unableToDeleteFromDestinationSource = false;


            FTP myFTP = new FTP("LICENSE_USER_NAME", "FTP_LICENSE_KEY");

            myFTP.FileProgressEvent += new FTP.TransferProgressChangedEventHandler(OnFtpTransferProgress);

            SFTP mySFTP = new SFTP("LICENSE_USER_NAME", "SFTP_LICENSE_KEY");

            mySFTP.FileProgressEvent += new SFTP.TransferProgressChangedEventHandler(OnSftpTransferProgress);

            // Client setup follows the upload method's rules for mode, transfer type, SSL, proxies
            // and overwriting.
            if (ConnectionMode == 3)
            {
                mySFTP.HostAddress = HostAddress;
                mySFTP.Port = Port;
                mySFTP.UserName = UserName;
                mySFTP.Password = Password;


                if (SftpProxyType > 0)
                {
                    if (SftpProxyType == 1)
                    {
                        mySFTP.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftHTTPConnect;
                    }
                    else if (SftpProxyType == 2)
                    {
                        mySFTP.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftSOCKS4A;
                    }
                    else if (SftpProxyType == 3)
                    {
                        mySFTP.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftSOCKS5;
                    }
                    mySFTP.Proxy.Host = SftpProxyHost;
                    mySFTP.Proxy.Port = SftpProxyPort;

                    if (SftpProxyUseCredentials)
                    {
                        mySFTP.Proxy.UserName = SftpProxyUserName;
                        mySFTP.Proxy.Password = SftpProxyPassword;
                    }
                }
                               
                mySFTP.OverwriteFiles = true;
                mySFTP.OverwriteReadOnlyFiles = true;
            }
            else
            {
                myFTP.HostAddress = HostAddress;
                myFTP.Port = Port;
                myFTP.UserName = UserName;
                myFTP.Password = Password;
                myFTP.UsePassive = UsePassive;
                if (TransferModeCode == 0)
                {//BINARY
                    myFTP.UseBinary = true;
                }
                else if (TransferModeCode == 1)
                {//ASCII
                    myFTP.UseBinary = false;
                }

                if (ConnectionMode == 0 || ConnectionMode == 2)
                {//NO SSL
                    myFTP.EnableSSL = false;
                }
                else if (ConnectionMode == 1)
                {
                    myFTP.EnableSSL = true;
                }


                if (FtpProxyType > 0)
                {
                    if (FtpProxyType == 1)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftHTTPConnect;
                    }
                    else if (FtpProxyType == 2)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftHTTPUser;
                    }
                    else if (FtpProxyType == 3)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftHTTPUserSite;
                    }
                    else if (FtpProxyType == 4)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftSOCKS4A;
                    }
                    else if (FtpProxyType == 5)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftSOCKS5;
                    }
                    else if (FtpProxyType == 6)
                    {
                        myFTP.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftCustom;
                    }
                    myFTP.Proxy.Host = FtpProxyHost;
                    myFTP.Proxy.Port = FtpProxyPort;

                    if (FtpProxyUseCredentials)
                    {
                        myFTP.Proxy.UserName = FtpProxyUserName;
                        myFTP.Proxy.Password = FtpProxyPassword;
                    }
                }

                myFTP.OverwriteFiles = true;
                myFTP.OverwriteReadOnlyFiles = true;
            }
            #endregion

            try
            {
                if (ConnectionMode == 3)
                {
                    mySFTP.Connect();
                    mySFTP.CalcHourDifference();

                    try
                    {

                        // Unlike the upload, a missing server folder is not created; the run logs
                        // the last server response and returns 0.
                        if (!mySFTP.DirectoryExists(dataToRunProcess.CurrentDestinationPath))
                        {
                            LogErrorEntry(this.Id, mySFTP.LastFtpResponse.ToString());
                            return 0;
                        }

                    }
                    catch (Exception)
                    {
                        LogErrorEntry(this.Id, mySFTP.LastFtpResponse.ToString());
                        return 0;
                    }
                    mySFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    string currentDestParentPath = mySFTP.CurrentDirectory;
                }
                else
                {
                    myFTP.Connect();

                    myFTP.CalcHourDifference();

                    if (!myFTP.DirectoryExists(dataToRunProcess.CurrentDestinationPath))
                    {
                        LogErrorEntry(this.Id, myFTP.LastFtpResponse.ToString());
                        return 0;
                    }
                    else
                    {
                        myFTP.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    }
                    string currentDestParentPath = myFTP.CurrentDirectory;
                }
            }
            catch (Exception Exc)
            {
                dataToRunProcess.IsWarning = true;
                LogWarning(this.Id, Exc.Message);
                return 0;
            }

            if (!myFTP.IsConnected && !mySFTP.IsConnected)
            {
                return 0;
            }

            List<string> filesToDelete = new List<string>();
            int level = 0;
          
            dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message24"].ToString();
            LogInfo(this.Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message24"].ToString());
            // ALL_FILES_LENGTH is cleared right before the collector runs with its last argument
            // set to true.
            dataToRunProcess.ALL_FILES_LENGTH = 0;
            CollectFilesToDeleteOrRestore(localFolder, "", myFTP, mySFTP, ref filesToDelete, true, ref level, true);
            
            // With nothing collected, the loop is skipped and the method goes straight to
            // disconnecting.
            if (filesToDelete.Count > 0)
            {
                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message18"].ToString();
                LogInfo(this.Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message18"].ToString());
                dataForResultTable.ProgressbarMaximum = filesToDelete.Count;
                dataForResultTable.ProgressbarValue = 0;
                foreach (string destination_Location in filesToDelete)
                {
                    
                    // As in the upload's delete loop, the else pairs with the cancel check, so a
                    // lost connection passes over entries while a cancel ends the loop.
                    if (myFTP.IsConnected  || mySFTP.IsConnected)
                        if (!dataToRunProcess.CancelRunning)
                        {
                            // The remote path is turned into a backslash path and resolved under
                            // localFolder; an entry that lands outside it is logged, marks the run
                            // with a warning and is not downloaded.
                            if (!IsInsideLocalFolder(destination_Location.Replace("/", "\\")))
                            {
                                LogWarning(this.Id, "Skipped file outside the restore folder: " + destination_Location);
                                dataToRunProcess.IsWarning = true;
                                continue;
                            }
                            // Every part but the last is a folder: non-empty parts are joined with
                            // backslashes, and each prefix is created under localFolder when
                            // missing. Example: a/b/f.txt creates localFolder\a and
                            // localFolder\a\b, then gives a\b\f.txt; a leading slash only adds an
                            // empty part that is passed over.
                            char[] delimiter = new char[] { Convert.ToChar("/") };
                            string[] words = destination_Location.Split(delimiter);
                            string currentFtpPath = "";
                            if (words.Length > 1)
                            {
                                for (int partIndex = 0; partIndex < words.Length - 1; partIndex++)
                                {
                                    if (words[partIndex].Length > 0)
                                    {
                                        if (partIndex == words.Length - 2)
                                        {
                                            currentFtpPath += words[partIndex];
                                        }
                                        else
                                        {
                                            currentFtpPath = currentFtpPath + words[partIndex] + "\\";
                                        }

                                        DirectoryInfo directoryInfo = new DirectoryInfo(localFolder + "\\" + currentFtpPath);
                                        if (!directoryInfo.Exists)
                                        {
                                            directoryInfo.Create();
                                        }
                                    }
                                }
                            }
                            // A path with no folder part keeps only the file name. Example: f.txt
                            // stays f.txt.
                            if (currentFtpPath.Length > 0)
                            {
                                currentFtpPath = currentFtpPath + "\\" + words[words.Length - 1];
                            }
                            else
                            {
                                currentFtpPath = words[words.Length - 1];
                            }

                                // Marker entries are not downloaded, but the loop above has
                                // already created their parent folders locally.
                                if (!currentFtpPath.Contains("34_dr_jjj_<s>545"))
                                {
                                    if (ConnectionMode == 3)
                                    {
                                        // The size is read before the download so that
                                        // CopiedByteCount can advance by this file after it
                                        // finishes. Files of 2 GB or more count as int.MaxValue.
                                        CurrentFileBytes = Convert.ToInt32(Math.Min(mySFTP.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + destination_Location), Int32.MaxValue));
                                        // The local target is localFolder plus the rebuilt
                                        // relative path, and the remote source is the collected
                                        // entry under the destination root.
                                        mySFTP.DownloadFile(localFolder + "\\" + currentFtpPath, dataToRunProcess.CurrentDestinationPath + "/" + destination_Location, 0);
                                    }
                                    else
                                    {
                                        CurrentFileBytes = Convert.ToInt32(Math.Min(myFTP.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + destination_Location), Int32.MaxValue));
                                        myFTP.DownloadFile(localFolder + "\\" + currentFtpPath, dataToRunProcess.CurrentDestinationPath + "/" + destination_Location, 0);
                                       

                                    }
                                    // Only finished downloads are counted; an exception from
                                    // GetFileSize or DownloadFile is not caught anywhere in this
                                    // method.
                                    dataForResultTable.TotalFilesCopied++;
                                }
                             
                        }
                        else
                        {
                            break;
                        }
                    CopiedByteCount += CurrentFileBytes;
                }
            }

            // As in the upload, only the active client is disconnected and both are disposed.
            if (ConnectionMode == 3)
            {
                mySFTP.Disconnect();
            }
            else
            {
                myFTP.Disconnect();
            }
            myFTP.Dispose();
            mySFTP.Dispose();
            byte returnCode = 0;
            if (unableToDeleteFromDestinationSource)
            {
                #region CodeForPersmission
                returnCode = 1;
                #endregion
            }
            else if (!unableToDeleteFromDestinationSource)
            {
                returnCode = 2;
            }
            return returnCode;
        }

        /// <summary>
        /// Resolves localFolder and the relative path with Path.GetFullPath, which collapses . and
        /// .. parts, and accepts the path only when the result starts with the folder plus a
        /// trailing backslash, ignoring case. Example: with localFolder C:\r, a\f.txt resolves to
        /// C:\r\a\f.txt and passes, ..\x.txt resolves to C:\x.txt and fails, and ..\rx\y.txt
        /// resolves to C:\rx\y.txt, which fails because the base ends in C:\r\ with its backslash.
        /// </summary>
        private bool IsInsideLocalFolder(string relativePath)
        {
            string basePath = Path.GetFullPath(localFolder + "\\");
            string fullPath = Path.GetFullPath(localFolder + "\\" + relativePath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        #endregion

    }
}
