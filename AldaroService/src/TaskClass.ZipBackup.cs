/*
 * Builds or updates a zip archive from parallel lists of source paths and in-archive folders, and
 * separately copies files one by one through the Win32 CopyFileEx call on a worker thread. Both
 * public methods first copy their two lists into the shared SourcePaths and DestinationPaths
 * arrays, which are then read by index, so the two lists must stay in step. The zip path either
 * creates a new archive or reopens an existing one. When reopening, it can prune entries whose
 * source is gone and directory entries left empty, then adds or replaces entries and writes
 * everything in one Save. The copy path polls its worker thread, forwarding progress and turning
 * CancelRunning into the stop signals that the worker and CopyFileEx read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.IO;
using System.Threading;
using ServerClient;
using Ionic.Zip;

namespace Aldaro
{
    public partial class TaskClass
    {
        #region CopyFilesToDestinationZip
        /// <summary>
        /// Returns true only when Save completes and false when Save throws. The archive name is
        /// archiveFolder with its date placeholders replaced, or else the last component of
        /// localFolder, so localFolder "C:\Data\Docs" gives "Docs.zip". Non-FTP runs write into
        /// dataToRunProcess.CurrentDestinationPath, while FTP runs stage the file under the
        /// server's common app data "Tmp" folder. Whether that file already exists decides between
        /// building a fresh archive and updating it in place. A source path containing the marker
        /// string becomes a directory entry named after its second-to-last segment instead of a
        /// file.
        /// </summary>
        public Boolean StartCopyringFilesToFolderAsBackup_Zip(List<string> _StartNames, List<string> _FinishNames, ServerClient.Server _server, Boolean _isCopyToFTP, DataSet DS_Service_Locale, string currentLocale)
        {
            // i, j and k are shared by several loops below, and each loop sets its own start
            // value.
            int i, j, k;
            Boolean result = false;
            string DestinationZipFile = "";
            string DestinationZipName = "";

            // The byte counters start from zero on every run, and the server is stored on the
            // instance for the members that report progress.
            CopiedByteCount = 0;
            CurrentFileBytes = 0;
            ActiveServer = _server;

            // SourcePaths[index] pairs with DestinationPaths[index] everywhere below. A cancel
            // stops the filling early, leaving the remaining slots unset.
            SourcePaths = new string[_StartNames.Count];
            Int32 tmpIndex = 0;
            foreach (string m in _StartNames)
            {
                SourcePaths[tmpIndex] = m;
                tmpIndex++;
                if (dataToRunProcess.CancelRunning)
                {
                    break;
                }
            }
            DestinationPaths = new string[_FinishNames.Count];
            tmpIndex = 0;
            foreach (string n in _FinishNames)
            {
                DestinationPaths[tmpIndex] = n;
                tmpIndex++;
                if (dataToRunProcess.CancelRunning)
                {
                    break;
                }
            }

            if (!_isCopyToFTP)
            {
                if (archiveFolder.Length > 0)
                {
                    // Both branches yield two values: the full path used to open or save the
                    // archive, and the bare name recorded in CurrentDestinationZipName after a
                    // successful save.
                    string tmpTaskDestinationName = ReplaceDatePlaceholders(archiveFolder.Trim());
                    DestinationZipFile = dataToRunProcess.CurrentDestinationPath.Trim() + "\\" + tmpTaskDestinationName + ".zip";
                    DestinationZipName = tmpTaskDestinationName + ".zip";
                }
                else
                {
                    // FileInfo.Name is the last path component, so "C:\Data\Docs" yields "Docs".
                    FileInfo tmpFileInfo = new FileInfo(localFolder);
                    DestinationZipFile = dataToRunProcess.CurrentDestinationPath.Trim() + "\\" + tmpFileInfo.Name + ".zip";
                    DestinationZipName = tmpFileInfo.Name + ".zip";
                }
            }
            else
            {
                if (archiveFolder.Length > 0)
                {
                    string tmpTaskDestinationName = ReplaceDatePlaceholders(archiveFolder.Trim());
                    // FTP runs build the archive in a local staging folder rather than at the
                    // destination.
                    DestinationZipFile = _server.Get_CommonAppDataPath() + "\\Tmp\\" + tmpTaskDestinationName + ".zip";
                    DestinationZipName = tmpTaskDestinationName + ".zip";
                }
                else
                {
                    FileInfo tmpFileInfo = new FileInfo(localFolder);
                    DestinationZipFile = _server.Get_CommonAppDataPath() + "\\Tmp\\" + tmpFileInfo.Name + ".zip";
                    DestinationZipName = tmpFileInfo.Name + ".zip";
                }
            }
            FileInfo _checkZipFile = new FileInfo(DestinationZipFile);
            // A missing file leads to a brand-new archive; an existing one is reopened in the else
            // branch and updated.
            if (!_checkZipFile.Exists)
            {
                using (ZipFile ZipFile = new ZipFile())
                {
                    ZipFile.Name = DestinationZipFile;
                    // Entry names are encoded with the code page GetOEMCP returns, and the update
                    // branch reads with the same encoding so names read back the same way they
                    // were written.
                    ZipFile.ProvisionalAlternateEncoding = Encoding.GetEncoding(GetOEMCP());
                    // Compression and writing happen inside Save, and OnSaveProgress receives the
                    // progress events raised during it.
                    ZipFile.SaveProgress += new EventHandler<SaveProgressEventArgs>(this.OnSaveProgress);
                    // TempFileFolder sets where DotNetZip writes its temporary file while saving.
                    ZipFile.TempFileFolder = _server.Get_CommonAppDataPath() + "\\TmpZip";
                    // Password and encryption are applied only when zipPassword is non-empty. An
                    // EncryptionCode outside 0 to 3 leaves the library's encryption setting
                    // unchanged.
                    if (zipPassword.Length > 0)
                    {
                        ZipFile.Password = zipPassword;
                        switch (EncryptionCode)
                        {
                            case 0:
                                ZipFile.Encryption = EncryptionAlgorithm.None;
                                break;
                            case 1:
                                ZipFile.Encryption = EncryptionAlgorithm.PkzipWeak;
                                break;
                            case 2:
                                ZipFile.Encryption = EncryptionAlgorithm.WinZipAes128;
                                break;
                            case 3:
                                ZipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                                break;
                        }
                    }
                    // Codes 0 and 3 both map to None, 2 and 4 to BestSpeed, 1 to BestCompression,
                    // and 5 to 12 to Level2 through Level9. Any other value leaves the library
                    // default.
                    switch (CompressionCode)
                    {
                        case 0:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                            break;
                        case 1:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                            break;
                        case 2:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                            break;
                        case 3:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                            break;
                        case 4:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                            break;
                        case 5:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level2;
                            break;
                        case 6:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;
                            break;
                        case 7:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level4;
                            break;
                        case 8:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level5;
                            break;
                        case 9:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level6;
                            break;
                        case 10:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level7;
                            break;
                        case 11:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level8;
                            break;
                        case 12:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                            break;
                    }

                    // Entries are only queued here and nothing is written until Save. A failing
                    // path is logged as a warning and the loop moves on. A cancel stops adding,
                    // but the archive is still saved with what was queued.
                    for (int index = 0; index < SourcePaths.Length; index++)
                    {
                        try
                        {
                            char[] spliter = { System.Convert.ToChar("\\"), System.Convert.ToChar("/") };
                            // Splitting on both separators accepts either path style;
                            // "C:\a\b\marker" gives "b" as its second-to-last segment.
                            String[] folder_array = SourcePaths[index].Split(spliter);
                            if (folder_array.Length > 0)
                            {
                                // A marker path adds a directory entry named by the second-to-last
                                // segment, placed under DestinationPaths[index] when that is
                                // non-empty.
                                if (SourcePaths[index].Contains("34_dr_jjj_<s>545"))
                                {
                                    if (DestinationPaths[index].Length == 0)
                                    {
                                        ZipFile.AddDirectoryByName(folder_array[folder_array.Length - 2]);
                                    }
                                    else
                                    {
                                        ZipFile.AddDirectoryByName(DestinationPaths[index] + "\\" + folder_array[folder_array.Length - 2]);
                                    }
                                }
                                else
                                {
                                    // AddFile places the file inside the archive folder given by
                                    // DestinationPaths[index], and the entry's UncompressedSize is
                                    // added to the running ALL_FILES_LENGTH total.
                                    ZipEntry fileEntry = ZipFile.AddFile(SourcePaths[index], DestinationPaths[index]);
                                    dataToRunProcess.ALL_FILES_LENGTH += System.Convert.ToUInt64(fileEntry.UncompressedSize);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWarning(Id, ex.Message);
                        }
                        if (dataToRunProcess.CancelRunning)
                        {
                            break;
                        }
                    }
                    // The localized status is set and logged just before Save, because Save does
                    // the long-running compression.
                    dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message22"].ToString();
                    LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message22"].ToString());
                    try
                    {
                        ZipFile.Save();
                        result = true;
                        dataToRunProcess.CurrentDestinationZipName = DestinationZipName;
                    }
                    catch (Exception ex)
                    {
                        LogWarning(Id, ex.Message);
                        result = false;
                    }
                }
            }
            else
            {
                // The existing archive is read with the same OEM encoding used when it was
                // created. The password, encryption and compression settings below are set before
                // any entry is added in this session, so the added entries use them.
                using (ZipFile ZipFile = ZipFile.Read(DestinationZipFile, new ReadOptions { Encoding = Encoding.GetEncoding(GetOEMCP()) }))
                {
                    ZipFile.SaveProgress += new EventHandler<SaveProgressEventArgs>(this.OnSaveProgress);
                    ZipFile.TempFileFolder = _server.Get_CommonAppDataPath() + "\\TmpZip";
                    if (zipPassword.Length > 0)
                    {
                        ZipFile.Password = zipPassword;
                        switch (EncryptionCode)
                        {
                            case 0:
                                ZipFile.Encryption = EncryptionAlgorithm.None;
                                break;
                            case 1:
                                ZipFile.Encryption = EncryptionAlgorithm.PkzipWeak;
                                break;
                            case 2:
                                ZipFile.Encryption = EncryptionAlgorithm.WinZipAes128;
                                break;
                            case 3:
                                ZipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
                                break;
                        }
                    }
                    switch (CompressionCode)
                    {
                        case 0:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                            break;
                        case 1:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                            break;
                        case 2:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                            break;
                        case 3:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.None;
                            break;
                        case 4:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.BestSpeed;
                            break;
                        case 5:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level2;
                            break;
                        case 6:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level3;
                            break;
                        case 7:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level4;
                            break;
                        case 8:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level5;
                            break;
                        case 9:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level6;
                            break;
                        case 10:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level7;
                            break;
                        case 11:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level8;
                            break;
                        case 12:
                            ZipFile.CompressionLevel = Ionic.Zlib.CompressionLevel.Level9;
                            break;
                    }

                    // Pruning runs only for non-FTP runs with DeleteIfNotExistsInSource set, and
                    // only when the archive already has entries.
                    if (!_isCopyToFTP && DeleteIfNotExistsInSource)
                    {
                        if (ZipFile.Entries.Count > 0)
                        {
                            dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message4"].ToString();
                            LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message4"].ToString());
                            // This pass removes file entries whose source file no longer exists
                            // under SourceFolder, limited to entries that pass the folder, depth
                            // and file filters. Each continue below keeps the entry untouched.
                            for (i = 0; i < ZipFile.Entries.Count; i++)
                            {
                                ZipEntry entry = ZipFile[i];
                                if (entry != null)
                                {
                                    char[] spliter = { System.Convert.ToChar("/") };
                                    // Entry names are split on "/", the separator DotNetZip
                                    // writes. Every segment, the file name included, is
                                    // compared with the folder patterns below.
                                    String[] destination_folder_file_array = entry.FileName.Split(spliter);
                                    String[] folderPatternArray = null;
                                    // FolderFilter is comma-separated. Each pattern is trimmed and
                                    // compared case-insensitively against whole segments, with no
                                    // wildcards.
                                    if (FolderFilter.Length > 0)
                                    {
                                        char[] spliter2 = { Convert.ToChar(",") };
                                        folderPatternArray = FolderFilter.Split(spliter2);
                                    }
                                    if (folderPatternArray != null && folderPatternArray.Length > 0)
                                    {
                                        // In exclude mode an entry is spared when any of its
                                        // segments equals any pattern; with "bin, obj", the entry
                                        // "src/bin/x.dll" is spared.
                                        if (!folderFilterIsInclude)
                                        {
                                            Boolean _PassAnd = true;
                                            foreach (String destination_folder_file in destination_folder_file_array)
                                            {
                                                for (j = 0; j < folderPatternArray.Length; j++)
                                                {
                                                    if (destination_folder_file.ToLower() == folderPatternArray[j].Trim().ToLower())
                                                    {
                                                        _PassAnd = false;
                                                        break;
                                                    }
                                                }
                                                if (!_PassAnd)
                                                {
                                                    break;
                                                }
                                            }
                                            if (!_PassAnd)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            // In include mode every segment must equal some
                                            // pattern. Otherwise the entry is spared from the
                                            // removal check.
                                            Boolean _PassOr = true;
                                            foreach (String destination_folder_file in destination_folder_file_array)
                                            {
                                                _PassOr = false;
                                                for (j = 0; j < folderPatternArray.Length; j++)
                                                {
                                                    if (destination_folder_file.ToLower() == folderPatternArray[j].Trim().ToLower())
                                                    {
                                                        _PassOr = true;
                                                        break;
                                                    }
                                                }
                                                if (!_PassOr)
                                                {
                                                    break;
                                                }
                                            }
                                            if (!_PassOr)
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    // Directory names end with "/", so "a/b/" splits into "a", "b"
                                    // and an empty last segment, a length of 3. Mode 2 spares
                                    // directories whose length is above 1, mode 1 spares those
                                    // above SubFolderLevel, and 0 sets no depth limit.
                                    if (entry.IsDirectory)
                                    {
                                        if (IncludeSubFolder > 0)
                                        {
                                            if (IncludeSubFolder == 2 && destination_folder_file_array.Length > 1)
                                            {
                                                continue;
                                            }
                                            else if (IncludeSubFolder == 1 && destination_folder_file_array.Length > SubFolderLevel)
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For files the last segment is the name, so Length - 1 is
                                        // the folder depth. "a/b/c.txt" has depth 2, so it is
                                        // spared under mode 2, and under mode 1 when
                                        // SubFolderLevel is below 2.
                                        if (IncludeSubFolder > 0)
                                        {
                                            if ((IncludeSubFolder == 2 && destination_folder_file_array.Length - 1 > 1) || (IncludeSubFolder == 1 && destination_folder_file_array.Length - 1 > SubFolderLevel))
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    // Only file entries can be removed in this pass. Directory
                                    // entries fall through unchanged and are left to the
                                    // empty-folder pass.
                                    if (!entry.IsDirectory)
                                    {
                                        Boolean _FileFilterSuccess = true;
                                        String[] fileFilterArray = null;
                                        if (FileFilter.Length > 0)
                                        {
                                            char[] spliter2 = { Convert.ToChar(",") };
                                            fileFilterArray = FileFilter.Split(spliter2);
                                        }
                                        if (fileFilterArray != null && fileFilterArray.Length > 0)
                                        {
                                            // The result starts at the no-match outcome, so
                                            // include mode passes only names that match and
                                            // exclude mode passes only names that don't.
                                            _FileFilterSuccess = !FileFilterIsInclude;
                                            for (k = 0; k < fileFilterArray.Length; k++)
                                            {
                                                // A "*." pattern is a suffix test on the last
                                                // segment: "*.TXT" becomes ".txt" and matches
                                                // "notes.txt". Any other pattern must equal the
                                                // whole name.
                                                if (fileFilterArray[k].Trim().ToLower().StartsWith("*."))
                                                {
                                                    if (destination_folder_file_array[destination_folder_file_array.Length - 1].ToLower().EndsWith(fileFilterArray[k].Trim().ToLower().Substring(1)))
                                                    {
                                                        _FileFilterSuccess = FileFilterIsInclude;
                                                        break;
                                                    }
                                                }
                                                else if (destination_folder_file_array[destination_folder_file_array.Length - 1].ToLower() == fileFilterArray[k].Trim().ToLower())
                                                {
                                                    _FileFilterSuccess = FileFilterIsInclude;
                                                    break;
                                                }
                                            }
                                        }
                                        if (_FileFilterSuccess)
                                        {
                                            // The entry name is appended to SourceFolder, and the
                                            // entry is removed when no file exists at that path.
                                            if (!File.Exists(SourceFolder + "\\" + entry.FileName))
                                            {
                                                ZipFile.RemoveEntry(entry);
                                                // Removing shifts later entries down one place, so
                                                // stepping i back makes the next iteration read the
                                                // entry that moved into this slot.
                                                i--;
                                            }
                                        }
                                    }
                                }
                                if (dataToRunProcess.CancelRunning)
                                {
                                    break;
                                }
                            }
                        }

                        // This sits inside the pruning block, so empty folders are removed only
                        // when DeleteIfNotExistsInSource is also set.
                        if (!_isCopyToFTP && DeleteEmptyFoldersFromDestination && (ZipFile.Entries.Count > 0))
                        {
                            dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message10"].ToString();
                            LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message10"].ToString());
                            Boolean _stopSearch = false;
                            // Passes repeat until one finds nothing to remove, because removing a
                            // child can leave its parent empty. With only "a/" and "a/b/", the
                            // first pass removes "a/b/", the second removes "a/", and the third
                            // finds nothing and stops.
                            while (!_stopSearch)
                            {
                                List<ZipEntry> folderRemoveList = new List<ZipEntry>();
                                for (i = 0; i < ZipFile.Entries.Count; i++)
                                {
                                    ZipEntry entry = ZipFile[i];
                                    if (entry != null && entry.IsDirectory)
                                    {
                                        Boolean _isEmpty = true;
                                        // A directory counts as empty when no other entry's name
                                        // begins with its name. The trailing "/" keeps "a/" from
                                        // matching "ab/".
                                        for (j = 0; j < ZipFile.Entries.Count; j++)
                                        {
                                            ZipEntry otherEntry = ZipFile[j];
                                            if (entry.FileName != otherEntry.FileName)
                                            {
                                                if (otherEntry.FileName.StartsWith(entry.FileName))
                                                {
                                                    _isEmpty = false;
                                                    break;
                                                }
                                            }
                                        }
                                        if (_isEmpty)
                                        {
                                            folderRemoveList.Add(entry);
                                        }
                                    }
                                    if (dataToRunProcess.CancelRunning)
                                    {
                                        break;
                                    }
                                }
                                if (folderRemoveList.Count > 0)
                                {
                                    // Removal waits until the scan ends, so the indexes the scan
                                    // walks are never shifted mid-pass.
                                    foreach (ZipEntry z in folderRemoveList)
                                    {
                                        ZipFile.RemoveEntry(z);
                                        if (dataToRunProcess.CancelRunning)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    _stopSearch = true;
                                }
                            }
                        }
                    }

                    // This is the add-or-replace pass. The target name is the in-archive folder, a
                    // backslash and the last source segment, and it is used to look up an existing
                    // entry of the same name.
                    for (i = 0; i < SourcePaths.Length; i++)
                    {
                        try
                        {
                            char[] spliter = { System.Convert.ToChar("\\"), System.Convert.ToChar("/") };
                            String[] file_array = SourcePaths[i].Split(spliter);
                            if (file_array.Length > 0)
                            {
                                String ZipEntryTargetString = "";
                                if (DestinationPaths[i].Length > 0)
                                {
                                    ZipEntryTargetString = DestinationPaths[i] + "\\" + file_array[file_array.Length - 1];
                                }
                                else
                                {
                                    ZipEntryTargetString = file_array[file_array.Length - 1];
                                }
                                if (!SourcePaths[i].Contains("34_dr_jjj_<s>545"))
                                {
                                    if (ZipFile[ZipEntryTargetString] != null)
                                    {
                                        FileInfo _fi = new FileInfo(SourcePaths[i]);
                                        // Action 0 keeps the existing entry, 2 replaces it only
                                        // when the source is newer, 3 replaces it only when the
                                        // size differs, and any other value always replaces.
                                        // Replacing means removing the old entry so the AddFile
                                        // call below can add it again.
                                        switch (actionIfDestinationFileExists)
                                        {
                                            case 0:
                                                continue;
                                            case 2:
                                                TimeZone tzone = TimeZone.CurrentTimeZone;
                                                DateTime _fiTime = _fi.LastWriteTime;
                                                // The source time and the entry's stored time both
                                                // lose the daylight-saving delta of the current year
                                                // before they are compared.
                                                if (_fiTime.IsDaylightSavingTime())
                                                {
                                                    _fiTime -= tzone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                                }
                                                DateTime _zeTime = ZipFile[ZipEntryTargetString].LastModified;
                                                if (_zeTime.IsDaylightSavingTime())
                                                {
                                                    _zeTime -= tzone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                                }

                                                // An archived time equal to or later than the source
                                                // time keeps the entry.
                                                if (_zeTime >= _fiTime)
                                                {
                                                    continue;
                                                }
                                                break;
                                            case 3:
                                                // Equal uncompressed size alone is enough to keep
                                                // the entry.
                                                if (ZipFile[ZipEntryTargetString].UncompressedSize == _fi.Length)
                                                {
                                                    continue;
                                                }
                                                break;
                                        }
                                        ZipFile.RemoveEntry(ZipEntryTargetString);
                                    }
                                }
                                // A marker path adds its directory entry only when none exists
                                // yet. The lookup appends "/" because directory entry names end
                                // with it.
                                if (SourcePaths[i].Contains("34_dr_jjj_<s>545"))
                                {
                                    if (DestinationPaths[i].Length == 0)
                                    {
                                        if (ZipFile[file_array[file_array.Length - 2] + "/"] == null)
                                        {
                                            ZipFile.AddDirectoryByName(file_array[file_array.Length - 2]);
                                        }
                                    }
                                    else
                                    {
                                        if (ZipFile[DestinationPaths[i] + "\\" + file_array[file_array.Length - 2] + "/"] == null)
                                        {
                                            ZipFile.AddDirectoryByName(DestinationPaths[i] + "\\" + file_array[file_array.Length - 2]);
                                        }
                                    }
                                }
                                else
                                {
                                    // Only new files and files whose old entry was just removed
                                    // reach this call. Entries kept by actions 0, 2 and 3 skip it,
                                    // so ALL_FILES_LENGTH counts only files being written.
                                    ZipEntry fileEntry = ZipFile.AddFile(SourcePaths[i], DestinationPaths[i]);
                                    dataToRunProcess.ALL_FILES_LENGTH += System.Convert.ToUInt64(fileEntry.UncompressedSize);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWarning(Id, ex.Message);
                        }
                        if (dataToRunProcess.CancelRunning)
                        {
                            break;
                        }
                    }
                    // Save rewrites the archive with every removal and addition. result becomes
                    // true and the zip name is recorded only if Save completes.
                    dataForResultTable.CurrentStatus = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message22"].ToString();
                    LogInfo(Id, DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message22"].ToString());
                    try
                    {
                        ZipFile.Save();
                        result = true;
                        dataToRunProcess.CurrentDestinationZipName = DestinationZipName;
                    }
                    catch (Exception ex)
                    {
                        LogWarning(Id, ex.Message);
                        result = false;
                    }
                }
            }
            return result;
        }
        #endregion

        #region CopyFilesToDestination
        /// <summary>
        /// Unlike the zip method, this hands the copying to CopyFilesWorker on a separate thread
        /// and blocks until that thread ends, then returns copyResult. StopRequested and cancelFlag
        /// are reset before the start so a cancel from an earlier run does not carry over.
        /// </summary>
        public Boolean StartRestoreFilesFromFolder(List<string> _StartNames, List<string> _FinishNames, ServerClient.Server _server, DataSet DS_Service_Locale, string currentLocale)
        {
            ActiveServer = _server;
            SourcePaths = new string[_StartNames.Count];
            Int32 tmpIndex = 0;
            foreach (string m in _StartNames)
            {
                SourcePaths[tmpIndex] = m;
                tmpIndex++;
            }
            DestinationPaths = new string[_FinishNames.Count];
            tmpIndex = 0;
            foreach (string n in _FinishNames)
            {
                DestinationPaths[tmpIndex] = n;
                tmpIndex++;
            }
            StopRequested = 0;
            cancelFlag = false;
            Thread tmpStartCopyFileFromSourcetoDestinationThread = new Thread(CopyFilesWorker);
            // Thread.Start passes a single object, so the locale DataSet and table name are packed
            // into a two-element array, which CopyFilesWorker unpacks in the same order.
            Object tmpFileThreadInfo = new Object[2] { DS_Service_Locale, currentLocale };
            tmpStartCopyFileFromSourcetoDestinationThread.Start(tmpFileThreadInfo);
            // While the worker runs, this loop copies ALL_PROGRESS into the progress bar. On
            // CancelRunning it sets both stop signals: cancelFlag is passed by ref to CopyFileEx
            // so a copy in progress can be aborted, and StopRequested keeps the worker from
            // starting further files.
            while (tmpStartCopyFileFromSourcetoDestinationThread.IsAlive)
            {
                dataForResultTable.ProgressbarValue = dataToRunProcess.ALL_PROGRESS;
                if (dataToRunProcess.CancelRunning)
                {
                    cancelFlag = true;
                    StopRequested = 1;
                }
                // DoEvents processes pending window messages so the UI stays responsive while this
                // thread waits.
                System.Windows.Forms.Application.DoEvents();
            }
            return copyResult;
        }

        /// <summary>
        /// Runs on the worker thread and copies SourcePaths[index] to DestinationPaths[index] one
        /// pair at a time, with OnCopyProgress as the progress callback. A failed file is logged by
        /// its error code and does not stop the loop, and each success adds one to
        /// TotalFilesCopied.
        /// </summary>
        private void CopyFilesWorker(object arg)
        {
            Object[] arg_array = (Object[])arg;
            DataSet DS_Service_Locale = (DataSet)arg_array[0];
            string currentLocale = (string)arg_array[1];
            CopyProgressCallback copyFileExCallBack = new CopyProgressCallback(OnCopyProgress);
            for (int index = 0; index < SourcePaths.Length; index++)
            {
                // Once StopRequested is set, the remaining iterations pass without copying
                // anything.
                if (StopRequested == 0)
                {
                    FileInfo tmpFileInfo = new FileInfo(DestinationPaths[index]);
                    FileInfo tmpSoueceFileInfo = new FileInfo(SourcePaths[index]);
                    try
                    {
                        // An existing destination has its read-only flag and other attributes
                        // cleared so it can be overwritten. A failure here is ignored and the copy
                        // is still attempted.
                        if (tmpFileInfo.Exists)
                        {
                            tmpFileInfo.IsReadOnly = false;
                            tmpFileInfo.Attributes = FileAttributes.Normal;
                        }
                    }
                    catch (Exception)
                    { }
                    try
                    {
                        // The "\\?\" prefix passes both paths to Win32 in extended-length form,
                        // which lifts the usual path-length limit. GetLastError is read right
                        // after a failed call, before any other API call can change it.
                        bool copied = CopyFileEx(@"\\?\" + SourcePaths[index], @"\\?\" + DestinationPaths[index], copyFileExCallBack, 0, ref cancelFlag, 2);
                        lastErrorCode = copied ? 0 : TaskClass.GetLastError();
                        if (lastErrorCode != 0)
                        {
                            // Code 1235 is passed over without a log entry. Code 32 logs
                            // CRL_Message20 with the source and destination filled in, and any
                            // other code logs CRL_Message21, which also includes the code.
                            if (lastErrorCode == 1235)
                            {
                            }
                            else if (lastErrorCode == 32)
                            {
                                String tmpString = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message20"].ToString();
                                tmpString = tmpString.Replace("%sourcefile%", SourcePaths[index]);
                                tmpString = tmpString.Replace("%destinationfile%", DestinationPaths[index]);
                                LogWarning(Id, tmpString);
                            }
                            else
                            {
                                String tmpString = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message21"].ToString();
                                tmpString = tmpString.Replace("%errorcode%", lastErrorCode.ToString());
                                tmpString = tmpString.Replace("%sourcefile%", SourcePaths[index]);
                                tmpString = tmpString.Replace("%destinationfile%", DestinationPaths[index]);
                                LogWarning(Id, tmpString);
                            }
                        }
                        else
                        {
                            dataForResultTable.TotalFilesCopied += 1;
                        }
                    }
                    catch (Exception)
                    { }
                    // PRE_BYTES is reset after every attempted file, whether it succeeded or not,
                    // so the next file starts from zero.
                    dataToRunProcess.PRE_BYTES = 0;
                }
            }
        }
        #endregion
    }
}
