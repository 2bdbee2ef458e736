/*
 * Restores files from a zip archive, either one already in the destination folder or one first
 * fetched from an FTP or SFTP server into a local Tmp folder. StartRestoreFilesFromFtp_Zip
 * downloads the archive into the Tmp folder under the server's common application data path.
 * StartRestoreFilesFromFolder_Zip, with _isCopyToFTP set, reads it from that same path, so the
 * download has to run first. The folder restore makes two passes: it filters entries by folder
 * names, depth and file patterns into the caller's name lists while summing sizes, then extracts
 * each listed entry into SourceFolder. The progress handlers share CopiedByteCount,
 * CurrentFileBytes and the progress and cancel fields with both methods, turning per-entry byte
 * counts into a running total.
 */
namespace Aldaro
{
    #region "Using directives."

    using System;
    using System.Collections.Generic;
    using Ionic.Zlib;
    using Ionic.Zip;
    using Ionic.Crc;
    using System.Windows.Forms;
    using ServerClient;
    using System.Text;
    using System.Data;
    using KellermanSoftware;
    using System.Security.Cryptography.X509Certificates;
    using System.Net.Sockets;
    using KellermanSoftware.NetFtpLibrary;
    using KellermanSoftware.NetSFtpLibrary;

    #endregion
    public partial class TaskClass
    {
        /// <summary>
        /// Selects archive entries into _StartNames and _FinishNames, then extracts the selected
        /// ones into SourceFolder, returning true once the extraction loop ends. Each accepted
        /// entry is appended to both lists together, so index i of one pairs with index i of the
        /// other. Exceptions from opening the archive are not caught here and reach the caller,
        /// while per-entry extraction errors are only logged.
        /// </summary>
        public bool StartRestoreFilesFromFolder_Zip(List<string> _StartNames, List<string> _FinishNames,
            Server _server, bool _isCopyToFTP,
            DataSet DS_Service_Locale, string currentLocale)
        {
            // These counters are fields shared with OnExtractProgress, so they are reset here to
            // keep totals from an earlier run out of this run's progress bar.
            CopiedByteCount = 0;
            CurrentFileBytes = 0;
            dataForResultTable.TotalFilesToCopy = 0;
            dataToRunProcess.ALL_FILES_LENGTH = 0;
            ActiveServer = _server;

            string tmpPath = "";
            // Without _isCopyToFTP the archive is read where it sits in the destination folder;
            // with it, the archive is read from the Tmp folder where StartRestoreFilesFromFtp_Zip
            // saves its download.
            if (!_isCopyToFTP)
            {
                tmpPath = dataToRunProcess.CurrentDestinationPath.Trim() + "\\" +
                    dataToRunProcess.CurrentDestinationZipName;
            }
            else
            {
                tmpPath = _server.Get_CommonAppDataPath() + @"\Tmp\" +
                            dataToRunProcess.CurrentDestinationZipName;
            }

            // Entry names are decoded with the code page returned by GetOEMCP, and the using block
            // keeps the archive open across both passes.
            using (ZipFile zip = ZipFile.Read(tmpPath, new ReadOptions { Encoding = Encoding.GetEncoding(GetOEMCP()) }))
            {
                // The handler is attached before any Extract call, so every extracted entry
                // reports its bytes and can be cancelled.
                zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(OnExtractProgress);
                zip.TempFileFolder = _server.Get_CommonAppDataPath() + @"\TmpZip";
                // The password is set only when non-empty, and Extract uses it for encrypted
                // entries. EncryptionCode 0 maps to none, 1 to PKZip, and 2 and 3 to WinZip AES
                // 128 and 256; any other code leaves the library setting unchanged.
                if (zipPassword.Length > 0)
                {
                    zip.Password = zipPassword;
                    if (EncryptionCode == 0)
                    {
                        zip.Encryption = EncryptionAlgorithm.None;
                    }
                    else if (EncryptionCode == 1)
                    {
                        zip.Encryption = EncryptionAlgorithm.PkzipWeak;
                    }
                    else if (EncryptionCode == 2)
                    {
                        zip.Encryption = EncryptionAlgorithm.WinZipAes128;
                    }
                    else if (EncryptionCode == 3)
                    {
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }
                }
                // CompressionCode 0 to 2 pick None, BestCompression and BestSpeed, and codes 3 to
                // 12 pick Level0 to Level9, so a code n above 2 means Level(n-3). For example, 7
                // gives Level4. Codes outside 0 to 12 keep the library default.
                if (CompressionCode == 0)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                }
                else if (CompressionCode == 1)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                }
                else if (CompressionCode == 2)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                }
                else if (CompressionCode == 3)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level0;
                }
                else if (CompressionCode == 4)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level1;
                }
                else if (CompressionCode == 5)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level2;
                }
                else if (CompressionCode == 6)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;
                }
                else if (CompressionCode == 7)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level4;
                }
                else if (CompressionCode == 8)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level5;
                }
                else if (CompressionCode == 9)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level6;
                }
                else if (CompressionCode == 10)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level7;
                }
                else if (CompressionCode == 11)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level8;
                }
                else if (CompressionCode == 12)
                {
                    zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                }

                // This is the first pass, which decides which entries to restore and totals their
                // size; nothing is extracted yet.
                if (zip.Entries.Count > 0)
                {
                    // The status text comes from row 0 of the locale table named by currentLocale,
                    // and the same text is written to the log.
                    dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message15"].ToString();
                    LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message15"].ToString());

                    for (int iii = 0; iii < zip.Entries.Count; iii++)
                    {
                        // Cancelling stops selection here, and the extraction loop below checks
                        // the same flag before each entry.
                        if (dataToRunProcess.CancelRunning == true)
                        {
                            break;
                        }
                        ZipEntry entry = zip[iii];
                        if (entry != null)
                        {
                            char[] charSeparators = new char[] { Convert.ToChar("/") };
                            // Directory entries end with a slash, so it is trimmed before
                            // splitting; otherwise Split would add an empty last segment and the
                            // depth checks would count one level too many. A file name such as
                            // "a/b/c.txt" gives [a, b, c.txt], with the file name as the last
                            // element.
                            string[] lineElements = entry.FileName.TrimEnd('/').Split(charSeparators);
                            char[] charSeparators1 = new char[] { Convert.ToChar(",") };
                            string[] lineElementsFolderFilter = null;
                            // FolderFilter is a comma-separated list. Each element is trimmed and
                            // compared case-insensitively with whole path segments, not with
                            // substrings.
                            if (FolderFilter.Length > 0)
                            {
                                lineElementsFolderFilter = FolderFilter.Split(charSeparators1);
                            }
                            if (lineElementsFolderFilter != null && lineElementsFolderFilter.Length > 0)
                            {
                                if (!folderFilterIsInclude)
                                {
                                    //if folder is on exclude-lictening then need to check all folders for match
                                    bool isAccepted = true;
                                    // An entry is dropped as soon as any segment, including the
                                    // file name, equals any filter element. With the filter "tmp",
                                    // the entry "a/TMP/x.txt" is skipped.
                                    for (int y = 0; y < lineElements.Length; y++)
                                    {
                                        for (int i = 0; i < lineElementsFolderFilter.Length; i++)
                                        {
                                            if (lineElements[y].ToLower() == lineElementsFolderFilter[i].Trim().ToLower())
                                            {
                                                isAccepted = false;
                                                break;
                                            }
                                        }
                                        if (isAccepted == false)
                                        {
                                            break;
                                        }
                                    }
                                    if (isAccepted == false)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Include mode requires every segment, including the final
                                    // file name, to equal some filter element; the first segment
                                    // without a match drops the entry. With the filter "a,b",
                                    // "a/b/" is kept, but "a/b/c.txt" is not, because "c.txt"
                                    // matches nothing.
                                    bool isAccepted = true;
                                    for (int j = 0; j < lineElements.Length; j++)
                                    {
                                        isAccepted = false;
                                        for (int i = 0; i < lineElementsFolderFilter.Length; i++)
                                        {
                                            if (lineElements[j].ToLower() == lineElementsFolderFilter[i].Trim().ToLower())
                                            {
                                                isAccepted = true;
                                                break;
                                            }
                                        }
                                        if (isAccepted == false)
                                        {
                                            break;
                                        }
                                    }
                                    if (isAccepted == false)
                                    {
                                        continue;
                                    }
                                }
                            }
                            // IncludeSubFolder 0, or any value other than 1 and 2, keeps every
                            // depth. For a directory the depth is its segment count; for a file it
                            // is the segment count minus the file name.
                            if (entry.IsDirectory == true)
                            {
                                if (IncludeSubFolder > 0)
                                {
                                    // Mode 2 keeps only top-level items: "a/" and "a/c.txt" pass,
                                    // while "a/b/" (2 segments) and "a/b/c.txt" (2 folders) are
                                    // skipped.
                                    if (IncludeSubFolder == 2)
                                    {
                                        if (lineElements.Length > 1)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (IncludeSubFolder == 1)
                                    {
                                        // Mode 1 compares the depth with SubFolderLevel. With
                                        // SubFolderLevel 2, the directory "a/b/c/" (3 segments) is
                                        // skipped, while the file "a/b/c.txt" (2 folders) is kept.
                                        if (lineElements.Length > SubFolderLevel)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (IncludeSubFolder > 0)
                                {
                                    if (IncludeSubFolder == 2)
                                    {
                                        if ((lineElements.Length - 1) > 1)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (IncludeSubFolder == 1)
                                    {
                                        if ((lineElements.Length - 1) > SubFolderLevel)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            if (entry.IsDirectory == true)
                            {
                                // A directory is queued only if no other entry name starts with
                                // its name, that is, when the archive holds nothing beneath it.
                                // Directories with entries under them are never queued themselves.
                                bool isUp = true;
                                for (int j = 0; j < zip.Entries.Count; j++)
                                {
                                    ZipEntry otherEntry = zip[j];
                                    if (entry.FileName != otherEntry.FileName)
                                    {
                                        if (otherEntry.FileName.StartsWith(entry.FileName))
                                        {
                                            isUp = false;
                                            break;
                                        }
                                    }
                                }
                                if (isUp == true)
                                {
                                    _StartNames.Add(entry.FileName);
                                    if (lineElements.Length > 1)
                                    {
                                        // The finish name joins SourceFolder, the last segment and
                                        // the full entry name. A single-segment entry records only
                                        // SourceFolder with a trailing backslash.
                                        _FinishNames.Add(SourceFolder + "\\" + lineElements[lineElements.Length - 1] + "\\" + entry.FileName);
                                    }
                                    else
                                    {
                                        _FinishNames.Add(SourceFolder + "\\");
                                    }
                                }
                            }
                            else
                            {
                                // Filter elements starting with "*." match by suffix once the
                                // asterisk is dropped, so "*.TXT" matches "report.txt". Other
                                // elements must equal the whole file name, ignoring case.
                                bool isAccepted = true;
                                char[] filterSeparators = new char[] { Convert.ToChar(",") };
                                string[] lineElementsFileFilter = null;
                                if (FileFilter.Length > 0)
                                {
                                    lineElementsFileFilter = FileFilter.Split(filterSeparators);
                                }
                                if (lineElementsFileFilter != null && lineElementsFileFilter.Length > 0)
                                {
                                    // Starting from the opposite of FileFilterIsInclude means that
                                    // in include mode a file is kept only on a match, and in
                                    // exclude mode it is kept unless some element matches. With an
                                    // empty FileFilter every file is accepted.
                                    isAccepted = !FileFilterIsInclude;
                                    for (int i = 0; i < lineElementsFileFilter.Length; i++)
                                    {
                                        if (lineElementsFileFilter[i].Trim().ToLower().StartsWith("*."))
                                        {
                                            if (lineElements[lineElements.Length - 1].ToLower().EndsWith(lineElementsFileFilter[i].Trim().ToLower().Substring(1)))
                                            {
                                                isAccepted = FileFilterIsInclude;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (lineElements[lineElements.Length - 1].ToLower() == lineElementsFileFilter[i].Trim().ToLower())
                                            {
                                                isAccepted = FileFilterIsInclude;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (isAccepted)
                                {
                                    _StartNames.Add(entry.FileName);
                                    if (lineElements.Length > 1)
                                    {
                                        _FinishNames.Add(SourceFolder + "\\" + lineElements[lineElements.Length - 1] + "\\" + entry.FileName);
                                    }
                                    else
                                    {
                                        _FinishNames.Add(SourceFolder + "\\");
                                    }
                                    // Only accepted files add to the file count and to the byte
                                    // total, and directories add to neither. The total uses the
                                    // uncompressed size, which later sets the progress bar maximum
                                    // for extraction.
                                    dataForResultTable.TotalFilesToCopy = dataForResultTable.TotalFilesToCopy + 1;
                                    dataToRunProcess.ALL_FILES_LENGTH = dataToRunProcess.ALL_FILES_LENGTH +
                                        Convert.ToUInt64(entry.UncompressedSize);
                                }
                            }
                        }
                    }
                }

                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message23"].ToString();
                LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message23"].ToString());

                // The maximum is capped at int.MaxValue, so a selection of more than 2 GB does not
                // overflow.
                dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, int.MaxValue));

                // This is the second pass: each queued name is looked up by name and extracted
                // under SourceFolder, silently overwriting existing files. Both catch blocks log
                // the message as a warning and move on to the next name, so one bad entry does not
                // stop the rest. The outer block also covers the lookup.
                for (int iii = 0; iii < _StartNames.Count; iii++)
                {
                    try
                    {
                        if (dataToRunProcess.CancelRunning == true)
                        {
                            break;
                        }
                        // A null result from the lookup is skipped rather than extracted.
                        ZipEntry queuedEntry = zip[_StartNames[iii]];
                        if (queuedEntry != null)
                        {
                            try
                            {
                                queuedEntry.Extract(SourceFolder, ExtractExistingFileAction.OverwriteSilently);
                            }
                            catch (Exception Ex)
                            {
                                LogWarning(Id, Ex.Message);
                                // do nothing (skip the file)
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        LogWarning(Id, Ex.Message);
                        // do nothing (skip the file)
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Downloads the archive named by CurrentDestinationZipName from CurrentDestinationPath
        /// into the local Tmp folder, using SFTP when ConnectionMode is 3 and FTP otherwise. It
        /// returns 0 when connecting or the remote directory check fails, and otherwise 1 or 2
        /// depending on exceptionOccurred, after disconnecting. A failed download is logged and
        /// sets IsWarning instead of returning 0. currentStep is passed by ref and advanced by one
        /// for the caller's step display.
        /// </summary>
        public byte StartRestoreFilesFromFtp_Zip(Server _server, bool _isCopyAsZip,
            int totalSteps, ref int currentStep, DataSet DS_Service_Locale, string currentLocale)
        {
            CopiedByteCount = 0;
            CurrentFileBytes = 0;
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(dataToRunProcess.ALL_FILES_LENGTH);
            ActiveServer = _server;
            bool exceptionOccurred = false;

            // Both clients are built and later both disposed, but only the one chosen by
            // ConnectionMode is configured, connected and disconnected.
            FTP FtpConn = new FTP("YOUR_LICENSE_USER",
                    "YOUR_FTP_LICENSE_KEY");
            FtpConn.FileProgressEvent +=
                        new FTP.TransferProgressChangedEventHandler(
                        OnFtpTransferProgress);
            SFTP SFtpConn = new SFTP("YOUR_LICENSE_USER",
                    "YOUR_SFTP_LICENSE_KEY");
            SFtpConn.FileProgressEvent +=
                        new SFTP.TransferProgressChangedEventHandler(
                        OnSftpTransferProgress);

            if (ConnectionMode == 3)  //'if FTP has SSH-protocol
            {
                SFtpConn.HostAddress = HostAddress;
                SFtpConn.Port = Port;
                SFtpConn.UserName = UserName;
                SFtpConn.Password = Password;
                // SftpProxyType 1 to 3 selects HTTP 1.1, HTTP 1.0 or SOCKS5. Any other positive
                // value keeps the library's proxy type but still sets host and port. Credentials
                // are sent to the proxy only when SftpProxyUseCredentials is set.
                if (SftpProxyType > 0)
                {
                    if (SftpProxyType == 1)
                    {
                        SFtpConn.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftpHTTP11;
                    }
                    else if (SftpProxyType == 2)
                    {
                        SFtpConn.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftpHTTP10;
                    }
                    else if (SftpProxyType == 3)
                    {
                        SFtpConn.Proxy.Type = KellermanSoftware.NetSFtpLibrary.ProxyType.ftpSOCKS5;
                    }
                    SFtpConn.Proxy.Host = SftpProxyHost;
                    SFtpConn.Proxy.Port = SftpProxyPort;
                    if (SftpProxyUseCredentials == true)
                    {
                        SFtpConn.Proxy.UserName = SftpProxyUserName;
                        SFtpConn.Proxy.Password = SftpProxyPassword;
                    }
                }
                // With these flags, a repeated download can replace an earlier local copy, even a
                // read-only one.
                SFtpConn.OverwriteFiles = true;
                SFtpConn.OverwriteReadOnlyFiles = true;
            }
            else   //'if FTP has FTP-protocol
            {
                FtpConn.HostAddress = HostAddress;
                FtpConn.Port = Port;
                FtpConn.UserName = UserName;
                FtpConn.Password = Password;

                FtpConn.UsePassive = UsePassive;
                // TransferModeCode 0 selects binary transfers and 1 selects ASCII; other codes
                // keep the library default. A zip archive needs binary mode to arrive byte for
                // byte.
                if (TransferModeCode == 0)
                {
                    FtpConn.UseBinary = true;
                }
                else if (TransferModeCode == 1)
                {
                    FtpConn.UseBinary = false;
                }
                //'if FTP has no SSL and no IMPLICIT SSL
                if (ConnectionMode == 0 || ConnectionMode == 2)
                {
                    FtpConn.EnableSSL = false;
                }
                    //'if FTP has EXPLICIT SSL only
                else if (ConnectionMode == 1)
                {
                    FtpConn.EnableSSL = true;
                }

                // FtpProxyType 1 to 6 maps to HTTP 1.1, SITE, USER, HTTP 1.0, SOCKS5 and SOCKS4.
                // The host, the port and the optional credentials are applied for any positive
                // type.
                if (FtpProxyType > 0)
                {
                    if (FtpProxyType == 1)
                    {
                        FtpConn.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpHTTP11;
                    }
                    else if (FtpProxyType == 2)
                    {
                        FtpConn.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpSITE;
                    }
                    else if (FtpProxyType == 3)
                    {
                        FtpConn.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpUSER;
                    }
                    else if (FtpProxyType == 4)
                    {
                        FtpConn.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpHTTP10;
                    }
                    else if (FtpProxyType == 5)
                    {
                        FtpConn.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpSOCKS5;
                    }
                    else if (FtpProxyType == 6)
                    {
                        FtpConn.Proxy.Type = KellermanSoftware.NetFtpLibrary.ProxyType.ftpSOCKS4;
                    }
                    FtpConn.Proxy.Host = FtpProxyHost;
                    FtpConn.Proxy.Port = FtpProxyPort;
                    if (FtpProxyUseCredentials == true)
                    {
                        FtpConn.Proxy.UserName = FtpProxyUserName;
                        FtpConn.Proxy.Password = FtpProxyPassword;
                    }
                }
                FtpConn.OverwriteFiles = true;
                FtpConn.OverwriteReadOnlyFiles = true;
            }

            try
            {
                if (ConnectionMode == 3)  //'if FTP has SSH-protocol
                {
                    // After connecting, the remote directory must exist; otherwise the server's
                    // last response is logged and 0 is returned. The inner try turns an exception
                    // from DirectoryExists into the same result.
                    SFtpConn.Connect();
                    SFtpConn.CalcHourDifference();
                    try
                    {
                        if (SFtpConn.DirectoryExists(dataToRunProcess.CurrentDestinationPath) == false)
                        {
                            LogErrorEntry(Id, SFtpConn.LastFtpResponse.ToString());
                            return 0;
                        }
                    }
                    catch
                    {
                        LogErrorEntry(Id, SFtpConn.LastFtpResponse.ToString());
                        return 0;
                    }
                    // The directory is made current on the server, though the later size and
                    // download calls still pass the full remote path.
                    SFtpConn.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    string aaa = SFtpConn.CurrentDirectory;
                }
                else
                {
                    FtpConn.Connect();
                    FtpConn.CalcHourDifference();
                    if (FtpConn.DirectoryExists(dataToRunProcess.CurrentDestinationPath) == false)
                    {
                        LogErrorEntry(Id, FtpConn.LastFtpResponse.ToString());
                        return 0;
                    }
                    FtpConn.CurrentDirectory = dataToRunProcess.CurrentDestinationPath;
                    string aaa = FtpConn.CurrentDirectory;
                }
            }
            catch (Exception Ex)
            {
                // Any exception from connecting, checking or changing directory is logged and
                // reported as 0.
                LogErrorEntry(Id, Ex.Message);
                return 0;
            }
            // If neither client ended up connected, the method returns 0 before any download is
            // attempted.
            if (FtpConn.IsConnected == false && SFtpConn.IsConnected == false)
            {
                return 0;
            }
            if (dataToRunProcess.CancelRunning == false)
            {
                // The progress bar is cleared so the download starts from an empty bar.
                dataForResultTable.ProgressbarMaximum = 0;
                dataForResultTable.ProgressbarValue = 0;
                currentStep = currentStep + 1; //step 1
                dataForResultTable.CurrentShortStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message17"].ToString();
                // With a template such as "Step %step% of %steps%", currentStep 0 and totalSteps 3
                // produce "Step 1 of 3". The incremented currentStep is also seen by the caller.
                dataForResultTable.CurrentShortStatus = dataForResultTable.CurrentShortStatus.Replace("%step%", currentStep.ToString());
                dataForResultTable.CurrentShortStatus = dataForResultTable.CurrentShortStatus.Replace("%steps%", totalSteps.ToString());
                LogInfo(Id, dataForResultTable.CurrentShortStatus);
                dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message18"].ToString();
                LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message18"].ToString());

                if (dataToRunProcess.CancelRunning == false)
                {
                    try
                    {
                        if (ConnectionMode == 3)  //'if FTP has SSH-protocol
                        {
                            // The remote file size becomes the progress total for the download.
                            dataToRunProcess.ALL_FILES_LENGTH = Convert.ToUInt64(
                                SFtpConn.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + dataToRunProcess.CurrentDestinationZipName));
                            // The local target is the Tmp folder that
                            // StartRestoreFilesFromFolder_Zip reads when _isCopyToFTP is set. The
                            // remote source joins path and name with a forward slash.
                            SFtpConn.DownloadFile(_server.Get_CommonAppDataPath() + @"\Tmp\" +
                                dataToRunProcess.CurrentDestinationZipName, dataToRunProcess.CurrentDestinationPath + "/" +
                                dataToRunProcess.CurrentDestinationZipName);
                        }
                        else
                        {
                            dataToRunProcess.ALL_FILES_LENGTH = Convert.ToUInt64(
                                FtpConn.GetFileSize(dataToRunProcess.CurrentDestinationPath + "/" + dataToRunProcess.CurrentDestinationZipName));
                            FtpConn.DownloadFile(_server.Get_CommonAppDataPath() + @"\Tmp\" +
                                dataToRunProcess.CurrentDestinationZipName, dataToRunProcess.CurrentDestinationPath + "/" +
                                dataToRunProcess.CurrentDestinationZipName);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // A failed size query or download is logged and marked as a warning; the
                        // method still disconnects and returns a non-zero result.
                        LogErrorEntry(Id, Ex.Message);
                        dataToRunProcess.IsWarning = true;
                    }
                    // The byte count left in CurrentFileBytes after the transfer is added to the
                    // running total.
                    CopiedByteCount += CurrentFileBytes;
                }
            }
            if (ConnectionMode == 3)  //'if FTP has SSH-protocol
            {
                SFtpConn.Disconnect();
            }
            else
            {
                FtpConn.Disconnect();
            }
            FtpConn.Dispose();
            SFtpConn.Dispose();
            // The value 1 or 2 is chosen from exceptionOccurred, while 0 comes only from the early
            // returns above.
            byte result = 0;
            if (exceptionOccurred == true)
            {
                result = 1;
            }
            else if (exceptionOccurred == false)
            {
                result = 2;
            }
            return result;
        }

        /// <summary>
        /// Handles extraction events: it passes cancellation through, recomputes the capped
        /// progress maximum, and shows overall progress as completed bytes plus the current entry's
        /// bytes.
        /// </summary>
        void OnExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Setting e.Cancel from the shared flag lets a cancel request stop extraction inside
            // an entry, not only between entries.
            e.Cancel = dataToRunProcess.CancelRunning;
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, int.MaxValue));
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_EntryBytesWritten)
            {
                try
                {
                    // e.BytesTransferred counts only the current entry's bytes, so the bar shows
                    // CopiedByteCount plus that count: 1000 bytes done and 250 written of this
                    // entry gives 1250. The update is skipped once the completed count reaches the
                    // maximum. An OverflowException from Convert.ToInt32 is swallowed, which
                    // leaves the previous value in place.
                    if (dataForResultTable.ProgressbarMaximum > CopiedByteCount)
                    {
                        dataForResultTable.ProgressbarValue = CopiedByteCount + Convert.ToInt32(e.BytesTransferred);
                        CurrentFileBytes = Convert.ToInt32(e.BytesTransferred);
                    }
                }
                catch
                {
                }
            }
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Extracting_AfterExtractEntry)
            {
                // After each file, its bytes move from CurrentFileBytes into CopiedByteCount, so
                // the next entry starts counting from zero. Directory entries are not counted as
                // copied files.
                if (e.CurrentEntry.IsDirectory == false)
                {
                    dataForResultTable.TotalFilesCopied = dataForResultTable.TotalFilesCopied + 1;
                    CopiedByteCount = CopiedByteCount + CurrentFileBytes;
                    CurrentFileBytes = 0;
                }
            }
        }


        /// <summary>
        /// Does the same bookkeeping as OnExtractProgress for events raised while an archive is
        /// saved. Bytes read of the current entry are shown on top of CopiedByteCount. After each
        /// written file entry, those bytes move into CopiedByteCount and the copied-file count
        /// rises.
        /// </summary>
        void OnSaveProgress(object sender, SaveProgressEventArgs e)
        {
            e.Cancel = dataToRunProcess.CancelRunning;
            dataForResultTable.ProgressbarMaximum = Convert.ToInt32(Math.Min(dataToRunProcess.ALL_FILES_LENGTH, int.MaxValue));
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_EntryBytesRead)
            {
                try
                {
                    if (dataForResultTable.ProgressbarMaximum > CopiedByteCount)
                    {
                        dataForResultTable.ProgressbarValue = CopiedByteCount + Convert.ToInt32(e.BytesTransferred);
                        CurrentFileBytes = Convert.ToInt32(e.BytesTransferred);
                    }
                }
                catch
                {
                }
            }
            if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_AfterWriteEntry)
            {
                if (e.CurrentEntry.IsDirectory == false)
                {
                    dataForResultTable.TotalFilesCopied = dataForResultTable.TotalFilesCopied + 1;
                    CopiedByteCount = CopiedByteCount + CurrentFileBytes;
                    CurrentFileBytes = 0;
                }
            }
        }
    }
}
