/*
 * Runs one backup task in one of three ways (folder copy, zip, FTP) and can also ask Windows to
 * shut down through the token-privilege API. Each runner marks the task running and resolves its
 * source and destination. It builds two index-aligned lists of source and target names and hands
 * them to the task's copy method. Sources are deleted only when every file was copied without a
 * warning. The runner then sets the run status, computes the next run time, sends any
 * notifications, and writes the log and task status. User-visible texts come from row 0 of the
 * message table in dataSet, while dataToRunProcess and dataForResultTable carry progress, counters
 * and the cancel flag between the runner and the copy methods.
 */
using System.ServiceProcess;
using ServerClient;
using Ionic.Zip;
using System.IO;
using System.Collections.Generic;
using System;
using System.Net.Mail;
using Verifide.ServiceUtils;

namespace Aldaro
{
    public partial class Aldaro : ServiceBase
    {

        /// <summary>
        /// Enables the shutdown privilege on this process's own token and then calls ExitWindowsEx,
        /// because Windows refuses a shutdown or restart request from a process whose token does
        /// not have that privilege enabled.
        /// </summary>
        private void ShutdownWindows(ShutdownType type)
        {
            // Builds a single-entry token privileges record in place.
            TokenPrivileges tkp;
            // GetCurrentProcess returns a pseudo-handle for the calling process, so it does not
            // need to be closed; only the token handle opened from it is a real handle.
            IntPtr hproc = GetCurrentProcess();
            IntPtr htok = IntPtr.Zero;
            // The token is opened with adjust rights so its privileges can be changed, and with
            // query rights so they can be read.
            OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            // PrivilegeCount is 1 because the record holds exactly one Luid/Attributes pair, and
            // that entry is marked enabled.
            tkp.PrivilegeCount = 1; tkp.Luid = 0; tkp.Attributes = SE_PRIVILEGE_ENABLED;
            // Passing null as the system name looks the privilege up on the local machine and
            // writes its locally unique id straight into the record's Luid field.
            LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tkp.Luid);
            // false keeps every other privilege as it is, and the zero length and null pointers
            // mean the previous privilege state is not returned.
            AdjustTokenPrivileges(htok, false, ref tkp, 0, IntPtr.Zero,
            IntPtr.Zero);
            // The ShutdownType value is cast to uint and passed as the exit flags, so its numeric
            // values must match the flag values Windows expects; the text is the second argument.
            ExitWindowsEx((uint)type, "Win Api test");

        }

        /// <summary>
        /// Runs a plain folder-to-folder backup. It creates the destination path, optionally
        /// mirrors deletions from source to destination, collects the files, copies them, and
        /// optionally deletes the sources and their empty folders. The Object parameter fits a
        /// thread-start signature, but the argument must be a TaskClass.
        /// </summary>
        private void RunFolderBackup(Object _taskInObject)
        {


            // A non-TaskClass argument makes this cast throw before any state is touched.
            TaskClass cur = (TaskClass)_taskInObject;

            // Sets the running state with value 1 before any logging or file work;
            // IsProcessRunning is cleared only at the very end of this method.
            SetRunningState(cur, 1);


            saveLogFile_Start(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            cur.dataToRunProcess.CurrentSourcePath = cur.SourceFolder;
            // Only the destination goes through ExpandDatePlaceholders; the expanded text is what
            // gets created, mirrored and copied into, while the source path is used as configured.
            cur.dataToRunProcess.CurrentDestinationPath = ExpandDatePlaceholders(cur.DestinationFolder);


            // Set when the destination cannot be created; it blocks mirroring, collecting and
            // copying, and later forces the Failed status unless the run was cancelled.
            bool isBreakAndNotCopy = false;
            #region Create the path
            try
            {
                // The level-by-level creation below runs only when the full destination is
                // missing.
                DirectoryInfo dirDest = new DirectoryInfo(cur.dataToRunProcess.CurrentDestinationPath);
                if (!dirDest.Exists)
                {
                    // The path is split on backslashes and rebuilt one level at a time. For
                    // example, D:\Backup\Daily gives D:, D:\Backup, D:\Backup\Daily, and each
                    // missing level is created. For \\server\share\dir the two empty leading parts
                    // are skipped, "\\server" is skipped as the server name, and creation starts
                    // at "\\server\share".
                    String[] pathFolders = cur.dataToRunProcess.CurrentDestinationPath.Split(System.Convert.ToChar("\\"));
                    String currentScanPath = null;
                    foreach (String folderName in pathFolders)
                    {
                        // The first part starts the accumulated path and later parts are appended
                        // with a backslash, so the empty parts of a UNC path build up "\\" before
                        // the server name is added.
                        if (currentScanPath == null)
                            currentScanPath = folderName;
                        else
                            currentScanPath = currentScanPath + "\\" + folderName;
                        // A leading separator or a share's server name is no folder to make.
                        if (folderName.Length == 0 || currentScanPath == "\\\\" + folderName)
                            continue;

                        // Each level is checked separately, so folders that already exist are left
                        // alone and only the missing tail of the path is created.
                        DirectoryInfo currentFolder = new DirectoryInfo(currentScanPath);

                        if (!currentFolder.Exists)
                            currentFolder.Create();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while checking or creating folders lands here, including access
                // denied and an unreachable share. The failing path is appended to the logged
                // error text.
                isBreakAndNotCopy = true;
                saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message2"].ToString() + " " + cur.dataToRunProcess.CurrentDestinationPath);
            }
            #endregion


            // The step total shown to the user counts the copy plus each enabled optional step.
            // For example, with both delete options on, steps is 3: mirroring is step 1 of 3,
            // preparing is 2 of 3 and source deletion is 3 of 3.
            int steps = 0;
            int singleStep = 0;
            steps = steps + 1;

            if (cur.DeleteIfCopyIsSuccesful)
            {
                steps = steps + 1;
            }
            if (cur.DeleteIfNotExistsInSource)
            {
                steps = steps + 1;
            }

            // Records the scheduled time that triggered this run as the last run time, before the
            // next run time is recomputed at the end.
            cur.dataToRunProcess.LastRunTime = cur.dataToRunProcess.NextRunTime;
            cur.dataForResultTable.ExecuteDuration = "";
            cur.dataForResultTable.CurrentStatus = "";

            // Both per-run holders are reset so counters, progress and the cancel or warning flags
            // from an earlier run do not leak into this one.
            cur.dataForResultTable.ResetToDefault();
            cur.dataToRunProcess.ResetToDefault();
            // StartNames holds source file paths and FinishNames holds the matching destination
            // paths at the same index; the mirror loop and the copy method both rely on that
            // pairing.
            List<string> StartNames = new List<string>();

            List<string> FinishNames = new List<string>();

            int currentIndex = 0;

            if (!isBreakAndNotCopy)
            {

                #region Delete if not Exists in Source
                // A cancel already requested skips the mirror step, but collection below still
                // runs.
                if (!cur.dataToRunProcess.CancelRunning)
                {

                    if (cur.DeleteIfNotExistsInSource)
                    {
                        singleStep = singleStep + 1;

                        // Placeholders are replaced in order. With singleStep 1 and steps 3,
                        // "%step%" becomes 1 and then "%steps%" becomes 3. Replacing "%step%"
                        // first does not touch "%steps%", because that text has "s" before its
                        // closing percent sign.
                        cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                        cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
                        cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());

                        saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);

                        cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message4"].ToString();

                        saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message4"].ToString());

                        currentIndex = 0;
                        StartNames.Clear();

                        FinishNames.Clear();

                        // The mirror version of the list builder fills the two aligned lists so
                        // that each destination file can be checked against the source file it
                        // would come from.
                        CalculateMirrorSourceAndDestFiles(cur.dataToRunProcess.CurrentSourcePath, cur.dataToRunProcess.CurrentDestinationPath, ref cur, ref StartNames, ref FinishNames, true, ref currentIndex);

                        // With no pairs, the progress maximum is left as it was and the deletion
                        // loop is skipped.
                        if (StartNames.Count > 0)
                        {
                            cur.dataForResultTable.ProgressbarMaximum = StartNames.Count;
                            for (int z = 0; z < StartNames.Count; z++)
                            {

                                // A destination file is removed only when its paired source is
                                // gone and the destination copy still exists, so files present on
                                // both sides are kept.
                                if (!System.IO.File.Exists(StartNames[z]))
                                {
                                    if (System.IO.File.Exists(FinishNames[z]))
                                    {
                                        try
                                        {
                                            FileInfo orgFile = new FileInfo(FinishNames[z]);
                                            // The read-only flag and other attributes are cleared
                                            // first, because FileInfo.Delete throws on a read-only
                                            // file.
                                            orgFile.IsReadOnly = false;
                                            orgFile.Attributes = FileAttributes.Normal;
                                            orgFile.Delete();
                                        }
                                        catch
                                        {
                                            // A failed mirror delete is logged as a warning, but
                                            // it does not set IsWarning, so it does not change the
                                            // final status.
                                            saveLogFile_Warning(cur.Id, "warning");
                                        }
                                    }
                                }
                                cur.dataForResultTable.ProgressbarValue += 1;
                            }


                        }

                        // Empty destination folders are pruned only after the mirror deletions,
                        // which is what can leave a folder empty, and only if no cancel has
                        // arrived.
                        if (!cur.dataToRunProcess.CancelRunning && cur.DeleteEmptyFoldersFromDestination)
                        {

                            cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message10"].ToString();

                            saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message10"].ToString());

                            currentIndex = 0;
                            DeleteEmptyFolders(cur.dataToRunProcess.CurrentDestinationPath, ref cur, true, ref currentIndex);
                        }
                    }
                }
                #endregion



                #region Prepare files to copy
                // Preparing the copy list is always counted as a step, even when the mirror step
                // did not run.
                singleStep = singleStep + 1;

                cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
                cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());

                saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);
                // The holders are reset again, so progress and counters left by the mirror step do
                // not carry into the copy phase.
                cur.dataForResultTable.ResetToDefault();
                cur.dataToRunProcess.ResetToDefault();

                cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString();
                saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString());

                StartNames.Clear();
                FinishNames.Clear();

                // Fills the aligned source/destination lists that the copy method and the later
                // source deletion both use.
                CollectFiles(cur.dataToRunProcess.CurrentSourcePath, cur.dataToRunProcess.CurrentDestinationPath, ref cur, ref StartNames, ref FinishNames, true, ref currentIndex);

                #endregion
            }
            #region Copying files to destination
            // This try covers the copy, the source deletion and the folder pruning; an exception
            // anywhere in them is turned into a warning and a logged error.
            try
            {
                if (!isBreakAndNotCopy)
                {

                    if (!cur.dataToRunProcess.CancelRunning)
                    {
                        //Start copy files and folders

                        cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message6"].ToString();

                        saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message6"].ToString());

                        // Copies the paired lists into the destination. The checks below read
                        // TotalFilesToCopy, TotalFilesCopied, CancelRunning and IsWarning after
                        // this call.
                        cur.StartCopyringFilesToFolderAsBackup(StartNames, FinishNames, server, dataSet, messageTableName);

                        if (!cur.dataToRunProcess.CancelRunning)
                        {
                            // Sources are deleted only if nothing was cancelled, every collected
                            // file was copied, no warning was raised and the delete option is on.
                            // For example, 10 of 10 copied with no warning qualifies, but 9 of 10
                            // does not.
                            if (cur.dataForResultTable.TotalFilesToCopy == cur.dataForResultTable.TotalFilesCopied)
                            {
                                if (!cur.dataToRunProcess.IsWarning)
                                {
                                    if (cur.DeleteIfCopyIsSuccesful)
                                    {
                                        // This step appears only when source deletion is enabled,
                                        // matching the extra count added to steps at the start.
                                        singleStep = singleStep + 1;

                                        cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                                        cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
                                        cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());

                                        saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);
                                    }
                                    if (cur.DeleteIfCopyIsSuccesful)
                                    {
                                        cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString();

                                        saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString());

                                        //Delete the source files
                                        cur.dataForResultTable.ProgressbarMaximum = StartNames.Count;



                                        // Deletes each source file that still exists. A cancel
                                        // during the loop logs the cancel text once and stops,
                                        // leaving the remaining sources in place.
                                        foreach (String newFileName in StartNames)
                                        {
                                            if (!cur.dataToRunProcess.CancelRunning)
                                            {
                                                FileInfo orgFile = new FileInfo(newFileName);
                                                if (orgFile.Exists)
                                                {
                                                    try
                                                    {
                                                        // Attributes are cleared for the same read-only
                                                        // reason as in the mirror step.
                                                        orgFile.IsReadOnly = false;
                                                        orgFile.Attributes = FileAttributes.Normal;
                                                        orgFile.Delete();
                                                    }
                                                    catch
                                                    {
                                                        // A source that cannot be deleted sets IsWarning,
                                                        // which turns an otherwise full copy into the
                                                        // Warning status; the file name replaces %filename%
                                                        // in the logged text.
                                                        cur.dataToRunProcess.IsWarning = true;
                                                        saveLogFile_Warning(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message8"].ToString().Replace("%filename%", newFileName));
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                                                break;
                                            }
                                            cur.dataForResultTable.ProgressbarValue += 1;

                                        }



                                        // Empty source folders are pruned only after the file
                                        // deletions, which is what can leave them empty.
                                        if (!cur.dataToRunProcess.CancelRunning && cur.DeleteEmptyFoldersFromSource)
                                        {
                                            currentIndex = 0;
                                            DeleteEmptyFolders(cur.dataToRunProcess.CurrentSourcePath, ref cur, true, ref currentIndex);
                                        }
                                        // Progress is set to 100 of 100 after source deletion,
                                        // replacing the per-file count used during the loop.
                                        cur.dataForResultTable.ProgressbarMaximum = 100;
                                        cur.dataForResultTable.ProgressbarValue = 100;
                                    }
                                }
                            }
                        }
                        // Logs the cancel text once when a cancel was seen during or after the
                        // copy.
                        if (cur.dataToRunProcess.CancelRunning)
                        {
                            saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here marks the run as warned, but the file counters keep their
                // values, so a full count still gives Warning and a short count gives Failed or
                // Partly.
                cur.dataToRunProcess.IsWarning = true;
                saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message);
            }
            #endregion
            {


                // The closing block runs in every case, including a failed path, a cancel or an
                // exception, so status, notifications and the running flag are always updated.
                saveLogFile_Start(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());



                // %numfiles% is filled with TotalFilesToCopy and %totalfiles% with
                // TotalFilesCopied.
                string resultText = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                resultText = resultText.Replace("%numfiles%", cur.dataForResultTable.TotalFilesToCopy.ToString());
                resultText = resultText.Replace("%totalfiles%", cur.dataForResultTable.TotalFilesCopied.ToString());


                // The count summary is not logged for a cancelled run; the cancel text has already
                // been logged.
                if (!cur.dataToRunProcess.CancelRunning)
                {
                    saveLogFile_Info(cur.Id, resultText);
                }


                //generate time to the next run
                if (cur.SchedulerType == 4)
                {
                    // For scheduler type 4 the next run time is cleared to default(DateTime)
                    // instead of being computed.
                    cur.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    cur.dataToRunProcess.NextRunTime = default(DateTime);
                }
                else
                {
                    cur.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    // The next run is computed from the finish time of this run, not from the time
                    // it was scheduled to start.
                    cur.dataToRunProcess.NextRunTime = CalculateNextRun(cur, cur.dataToRunProcess.LastRunTimeToColculate);
                }

                #region Success/iserror/warnning or canceled

                
                // Status checks are ordered: cancel wins over a failed path, which wins over the
                // counts. For example, a cancelled run with 10 of 10 copied is still Abort.
                if (cur.dataToRunProcess.CancelRunning)
                {//canceled                   
                    cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Abort;
                }
                else if (isBreakAndNotCopy)
                {
                    //error                   
                    cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
                }
                else if (cur.dataForResultTable.TotalFilesToCopy == cur.dataForResultTable.TotalFilesCopied)//success or warning
                {
                    if (!cur.dataToRunProcess.IsWarning)
                    {
                        //success                      
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Success;
                    }
                    else
                    {
                        //warning                          
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Warning;
                    }
                }
                else
                {
                    // For example, 10 to copy and 0 copied gives Failed, and 10 to copy with 4
                    // copied gives Partly. If neither test holds, for instance 0 to copy with a
                    // nonzero copied count, LastRunStatus keeps the value it already had.
                    if (cur.dataForResultTable.TotalFilesToCopy > 0 && cur.dataForResultTable.TotalFilesCopied == 0)
                    {
                        //Error                         
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
                    }
                    else if (cur.dataForResultTable.TotalFilesToCopy > 0 && cur.dataForResultTable.TotalFilesCopied > 0)
                    {
                        //partitial                        
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Partly;
                    }

                }
                #endregion
                // LastBackupStatus is kept the same as the status just computed.
                cur.dataForResultTable.LastBackupStatus = cur.dataForResultTable.LastRunStatus;

                #region endProcess
                // Each channel is called when any of its four outcome flags is set; the counts are
                // passed as strings and the callee receives the task with its status already set.
                if (cur.EmailSucceed || cur.EmailWarning || cur.EmailPartly || cur.EmailFailed)
                    SendStatusEmail(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());

                if (cur.SmsSucceed || cur.SmsWarning || cur.SmsPartly || cur.SmsFailed)
                    SendStatusSms(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #region Alert Message
                if (cur.TraySucceed || cur.TrayWarning || cur.TrayPartly || cur.TrayFailed)
                    ShowTrayAlarm(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #endregion
                #region Play the sound
                if (cur.SoundSucceed || cur.SoundWarning || cur.SoundPartly || cur.SoundFailed)
                    PlayAlarmSound(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #endregion

                // The log file and task status are written before the running flag is cleared, so
                // they reflect the finished run.
                WriteLogToFile(cur, false);
                SaveTaskStatus(cur);

                // Cleared last, so the task counts as running until every notification, log and
                // status write above has finished.
                cur.dataToRunProcess.IsProcessRunning = false;
                #endregion
            }
        }

        /// <summary>
        /// Runs a zip backup. It creates the destination path, collects source files with an empty
        /// destination root, and hands the list to a single zip copy call whose bool result decides
        /// success. It then optionally deletes the sources and their empty folders. The closing
        /// status and notification block is the same as for the folder backup.
        /// </summary>
        private void RunZipBackup(Object _taskInObject)
        {


            TaskClass cur = (TaskClass)_taskInObject;

            SetRunningState(cur, 1);


            saveLogFile_Start(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            cur.dataToRunProcess.CurrentSourcePath = cur.SourceFolder;
            // The destination is date-expanded the same way as in the folder backup before it is
            // created.
            cur.dataToRunProcess.CurrentDestinationPath = ExpandDatePlaceholders(cur.DestinationFolder);


            // Same meaning as in the folder backup: a failed path creation skips all copying and
            // gives the Failed status.
            bool isBreakAndNotCopy = false;
            #region Create the path
            try
            {
                DirectoryInfo dirDest = new DirectoryInfo(cur.dataToRunProcess.CurrentDestinationPath);
                if (!dirDest.Exists)
                {
                    // Rebuilds the destination one backslash-separated level at a time, skipping
                    // empty parts and a UNC server name, exactly as in the folder backup.
                    String[] pathFolders = cur.dataToRunProcess.CurrentDestinationPath.Split(System.Convert.ToChar("\\"));
                    String currentScanPath = null;
                    foreach (String folderName in pathFolders)
                    {
                        if (currentScanPath == null)
                            currentScanPath = folderName;
                        else
                            currentScanPath = currentScanPath + "\\" + folderName;
                        // A leading separator or a share's server name is no folder to make.
                        if (folderName.Length == 0 || currentScanPath == "\\\\" + folderName)
                            continue;

                        DirectoryInfo currentFolder = new DirectoryInfo(currentScanPath);

                        if (!currentFolder.Exists)
                            currentFolder.Create();
                    }
                }
            }
            catch (Exception)
            {
                // A path creation failure is logged with the path, and every later step except the
                // closing block is skipped.
                isBreakAndNotCopy = true;
                saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message2"].ToString() + " " + cur.dataToRunProcess.CurrentDestinationPath);
            }
            #endregion

            #region Copying files to destination
            // Declared outside the try so the catch can still tell whether the zip finished before
            // an exception.
            bool isZipCopied = false;
            if (!isBreakAndNotCopy)
            {
                // Here steps is 1 or 2: collecting, plus source deletion when enabled. There is no
                // mirror step in this mode.
                int steps = 0;
                int singleStep = 0;
                steps = steps + 1;
                if (cur.DeleteIfCopyIsSuccesful)
                {
                    steps = steps + 1;
                }

                int currentIndex = 0;

                // Set before the reset below, as in the folder backup; the per-run holders are
                // reset only after the first progress message.
                cur.dataToRunProcess.LastRunTime = cur.dataToRunProcess.NextRunTime;
                cur.dataForResultTable.ExecuteDuration = "";
                cur.dataForResultTable.CurrentStatus = "";

                List<string> StartNames = new List<string>();

                List<string> FinishNames = new List<string>();

                #region Prepare files to copy
                singleStep = singleStep + 1;

                cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
                cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());

                saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);
                cur.dataForResultTable.ResetToDefault();
                cur.dataToRunProcess.ResetToDefault();

                cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString();
                saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString());

                StartNames.Clear();

                FinishNames.Clear();
                // An empty destination root is passed, so FinishNames is built relative to that
                // root rather than to a destination folder.
                getFileAndFolderList(cur.dataToRunProcess.CurrentSourcePath, "", ref cur, ref StartNames, ref FinishNames, true, ref currentIndex);
                #endregion

                try
                {
                    if (!cur.dataToRunProcess.CancelRunning)
                    {
                        #region no warning
                        // A false result forces TotalFilesCopied to 0. For example, with 5
                        // collected files and a failed zip the counts are 5 and 0, which blocks
                        // source deletion and gives the Failed status.
                        isZipCopied = cur.StartCopyringFilesToFolderAsBackup_Zip(StartNames, FinishNames, server, false, dataSet, messageTableName);
                        if (isZipCopied == false)
                            cur.dataForResultTable.TotalFilesCopied = 0;

                        if (cur.dataToRunProcess.CancelRunning)
                        {
                            saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // If the exception came before the zip reported success, the copied count is
                    // zeroed so the run cannot pass as complete.
                    if (isZipCopied == false)
                        cur.dataForResultTable.TotalFilesCopied = 0;

                    saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message);
                }

                // Source deletion needs no cancel, equal counts and no warning; the zip result
                // already acts through the zeroed count.
                if (!cur.dataToRunProcess.CancelRunning && cur.dataForResultTable.TotalFilesToCopy == cur.dataForResultTable.TotalFilesCopied && !cur.dataToRunProcess.IsWarning)
                {
                    if (cur.DeleteIfCopyIsSuccesful)
                    {
                        singleStep = singleStep + 1;

                        cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                        cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
                        cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());

                        saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);
                    }
                    if (cur.DeleteIfCopyIsSuccesful)
                    {
                        cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString();

                        saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString());

                        //Delete the source files
                        cur.dataForResultTable.ProgressbarMaximum = StartNames.Count;



                        foreach (String newFileName in StartNames)
                        {
                            if (!cur.dataToRunProcess.CancelRunning)
                            {
                                // Entries containing this marker text are skipped, so they are
                                // never deleted and do not advance the progress bar.
                                if (newFileName.Contains("34_dr_jjj_<s>545"))
                                    continue;
                                FileInfo orgFile = new FileInfo(newFileName);
                                if (orgFile.Exists)
                                {
                                    try
                                    {
                                        orgFile.IsReadOnly = false;
                                        orgFile.Attributes = FileAttributes.Normal;
                                        orgFile.Delete();
                                    }
                                    catch
                                    {
                                        cur.dataToRunProcess.IsWarning = true;
                                        // An undeletable source sets IsWarning, which turns the
                                        // final status into Warning.
                                        saveLogFile_Warning(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message8"].ToString().Replace("%filename%", newFileName));
                                    }
                                }
                            }
                            else
                            {
                                saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                                break;
                            }
                            cur.dataForResultTable.ProgressbarValue += 1;

                        }



                        // Folder pruning here logs its own status text before it starts, unlike
                        // the folder backup, which prunes source folders without a separate
                        // message.
                        if (!cur.dataToRunProcess.CancelRunning && cur.DeleteEmptyFoldersFromSource)
                        {
                            cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message14"].ToString();

                            saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message14"].ToString());
                            currentIndex = 0;
                            DeleteEmptyFolders(cur.dataToRunProcess.CurrentSourcePath, ref cur, true, ref currentIndex);
                        }
                    }
                    // Progress is set to full whenever the success condition held, whether or not
                    // source deletion ran.
                    cur.dataForResultTable.ProgressbarMaximum = 100;
                    cur.dataForResultTable.ProgressbarValue = 100;
                }
            }
            #endregion
            {


                // The closing block runs even after a failed path creation, so the Failed status
                // and its notifications are still produced.
                saveLogFile_Start(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());



                string resultText = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                resultText = resultText.Replace("%numfiles%", cur.dataForResultTable.TotalFilesToCopy.ToString());
                // The same placeholders as in the folder backup are filled with the to-copy and
                // copied counts.
                resultText = resultText.Replace("%totalfiles%", cur.dataForResultTable.TotalFilesCopied.ToString());


                if (!cur.dataToRunProcess.CancelRunning)
                {
                    saveLogFile_Info(cur.Id, resultText);
                }


                //generate time to the next run
                if (cur.SchedulerType == 4)
                {
                    // Scheduler type 4 clears the next run time, and every other type computes it
                    // from now.
                    cur.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    cur.dataToRunProcess.NextRunTime = default(DateTime);
                }
                else
                {
                    cur.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    cur.dataToRunProcess.NextRunTime = CalculateNextRun(cur, cur.dataToRunProcess.LastRunTimeToColculate);
                }

                #region Success/iserror/warnning or canceled

                // Same ordering as the folder backup: cancel, then path failure, then the counts
                // with IsWarning.
                if (cur.dataToRunProcess.CancelRunning)
                {//canceled                   
                    cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Abort;
                }
                else if (isBreakAndNotCopy)
                {
                    //error                   
                    cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
                }
                else if (cur.dataForResultTable.TotalFilesToCopy == cur.dataForResultTable.TotalFilesCopied)//success or warning
                {
                    if (!cur.dataToRunProcess.IsWarning)
                    {
                        //success                      
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Success;
                    }
                    else
                    {
                        //warning                          
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Warning;
                    }
                }
                else
                {
                    // Counts that are unequal but match neither test leave LastRunStatus
                    // unchanged.
                    if (cur.dataForResultTable.TotalFilesToCopy > 0 && cur.dataForResultTable.TotalFilesCopied == 0)
                    {
                        //Error                         
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
                    }
                    else if (cur.dataForResultTable.TotalFilesToCopy > 0 && cur.dataForResultTable.TotalFilesCopied > 0)
                    {
                        //partitial                        
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Partly;
                    }

                }
                #endregion
                // LastBackupStatus is kept the same as the run status.
                cur.dataForResultTable.LastBackupStatus = cur.dataForResultTable.LastRunStatus;

                #region endProcess
                // Notification channels fire when any of their outcome flags is set, after the
                // status is final.
                if (cur.EmailSucceed || cur.EmailWarning || cur.EmailPartly || cur.EmailFailed)
                    SendStatusEmail(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());

                if (cur.SmsSucceed || cur.SmsWarning || cur.SmsPartly || cur.SmsFailed)
                    SendStatusSms(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #region Alert Message
                if (cur.TraySucceed || cur.TrayWarning || cur.TrayPartly || cur.TrayFailed)
                    ShowTrayAlarm(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #endregion
                #region Play the sound
                if (cur.SoundSucceed || cur.SoundWarning || cur.SoundPartly || cur.SoundFailed)
                    PlayAlarmSound(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #endregion

                // Log and task status are written before the running flag is cleared.
                WriteLogToFile(cur, false);
                SaveTaskStatus(cur);

                // The running flag is cleared last, as in the folder backup.
                cur.dataToRunProcess.IsProcessRunning = false;
                #endregion
            }
        }

        /// <summary>
        /// Runs an FTP backup. It has no destination folder creation, so a run never fails on the
        /// path. Source files are collected with an empty destination root and uploaded by the
        /// task's FTP copy method. Sources are deleted only after a complete upload with no
        /// warning. The closing status and notification block is the same as in the other runners.
        /// </summary>
        private void RunFtpBackup(Object _taskInObject)
        {


            TaskClass cur = (TaskClass)_taskInObject;

            SetRunningState(cur, 1);


            cur.dataToRunProcess.CurrentSourcePath = cur.SourceFolder;
            // The destination is the date-expanded FTP location, not DestinationFolder.
            cur.dataToRunProcess.CurrentDestinationPath = ExpandDatePlaceholders(cur.Ftp_Dest_Location);


            int steps = 0;
            int singleStep = 0;
            // Starts at 2 because preparing and the FTP copy are both counted, plus 1 if source
            // deletion is on; for example, with deletion enabled the upload code receives steps 3.
            steps = steps + 1;
            steps = steps + 1;

            if (cur.DeleteIfCopyIsSuccesful)
            {
                steps = steps + 1;
            }
            // IsWarning is cleared explicitly, and the reset calls below follow.
            cur.dataToRunProcess.IsWarning = false;

            cur.dataToRunProcess.LastRunTime = cur.dataToRunProcess.NextRunTime;
            cur.dataForResultTable.ExecuteDuration = "";
            cur.dataForResultTable.CurrentStatus = "";

            cur.dataForResultTable.ResetToDefault();
            cur.dataToRunProcess.ResetToDefault();

            List<string> StartNames = new List<string>();

            List<string> FinishNames = new List<string>();



            int currentIndex = 0;
            #region Prepare files to copy
            // The start message is logged after the reset here, while the other two runners log it
            // before resetting.
            saveLogFile_Start(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            singleStep = singleStep + 1;

            cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
            cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
            cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());



            saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);
            cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString();
            saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString());

            StartNames.Clear();
            FinishNames.Clear();

            // Collects source files with an empty destination root, as in the zip backup.
            getFileAndFolderList(cur.dataToRunProcess.CurrentSourcePath, "", ref cur, ref StartNames, ref FinishNames, true, ref currentIndex);

            #endregion




            #region Copying files to destination
            // Holds the byte result of the FTP copy. Any nonzero value counts as completed; 0
            // means not completed and zeroes the copied count.
            byte isCopyComplited = 0;
            try
            {

                if (!cur.dataToRunProcess.CancelRunning)
                {
                    // singleStep is passed by ref along with steps, so the copy method can advance
                    // the step counter shown in later status texts.
                    isCopyComplited = cur.StartCopyringFilesToFtp_AsBackup(StartNames, FinishNames, server, false, steps, ref singleStep, dataSet, messageTableName);
                    if (isCopyComplited == 0)
                        cur.dataForResultTable.TotalFilesCopied = 0;

                    if (cur.dataToRunProcess.CancelRunning)
                    {
                        saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                    }
                }

            }
            catch (Exception ex)
            {
                // If the exception came before a completed result, the copied count is forced to 0
                // so the run reads as Failed or Partly.
                if (isCopyComplited == 0)
                    cur.dataForResultTable.TotalFilesCopied = 0;

                saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message);
            }

            // Unlike the zip backup, this also requires a nonzero copy result, so source deletion
            // needs both a completed upload and equal counts.
            if (!cur.dataToRunProcess.CancelRunning && isCopyComplited > 0 && cur.dataForResultTable.TotalFilesToCopy == cur.dataForResultTable.TotalFilesCopied && !cur.dataToRunProcess.IsWarning)
            {
                if (cur.DeleteIfCopyIsSuccesful)
                {
                    singleStep = singleStep + 1;

                    cur.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                    cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%step%", singleStep.ToString());
                    cur.dataForResultTable.CurrentShortStatus = cur.dataForResultTable.CurrentShortStatus.Replace("%steps%", steps.ToString());

                    saveLogFile_Progress(cur.Id, cur.dataForResultTable.CurrentShortStatus);
                }
                if (cur.DeleteIfCopyIsSuccesful)
                {
                    cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString();

                    saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString());

                    //Delete the source files
                    cur.dataForResultTable.ProgressbarMaximum = StartNames.Count;



                    foreach (String newFileName in StartNames)
                    {
                        // Marker entries are skipped before the cancel check, so a cancel is
                        // noticed only on the next entry without the marker, and skipped entries
                        // do not move the progress bar.
                        if (newFileName.Contains("34_dr_jjj_<s>545"))
                            continue;

                        if (!cur.dataToRunProcess.CancelRunning)
                        {
                            FileInfo orgFile = new FileInfo(newFileName);
                            if (orgFile.Exists)
                            {
                                try
                                {
                                    orgFile.IsReadOnly = false;
                                    orgFile.Attributes = FileAttributes.Normal;
                                    orgFile.Delete();
                                }
                                catch
                                {
                                    // An undeletable source sets IsWarning, so the final status
                                    // becomes Warning instead of Success.
                                    cur.dataToRunProcess.IsWarning = true;
                                    saveLogFile_Warning(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message8"].ToString().Replace("%filename%", newFileName));
                                }
                            }
                        }
                        else
                        {
                            saveLogFile_Error(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                            break;
                        }
                        cur.dataForResultTable.ProgressbarValue += 1;

                    }



                    // Empty source folders are pruned only after deletion finished without a
                    // cancel.
                    if (!cur.dataToRunProcess.CancelRunning && cur.DeleteEmptyFoldersFromSource)
                    {
                        cur.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message14"].ToString();

                        saveLogFile_Progress(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message14"].ToString());
                        currentIndex = 0;
                        DeleteEmptyFolders(cur.dataToRunProcess.CurrentSourcePath, ref cur, true, ref currentIndex);
                    }
                }
                // Progress is set to full whenever the success condition held, whether or not
                // deletion ran.
                cur.dataForResultTable.ProgressbarMaximum = 100;
                cur.dataForResultTable.ProgressbarValue = 100;
            }
            #endregion

            {

                // The closing block runs for every outcome, including a cancel or an exception
                // during the upload.
                saveLogFile_Start(cur.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());



                string resultText = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                resultText = resultText.Replace("%numfiles%", cur.dataForResultTable.TotalFilesToCopy.ToString());
                resultText = resultText.Replace("%totalfiles%", cur.dataForResultTable.TotalFilesCopied.ToString());


                // The count summary is skipped for a cancelled run.
                if (!cur.dataToRunProcess.CancelRunning)
                {
                    saveLogFile_Info(cur.Id, resultText);
                }


                //generate time to the next run
                if (cur.SchedulerType == 4)
                {
                    // Scheduler type 4 clears the next run time; other types compute it from the
                    // finish time.
                    cur.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    cur.dataToRunProcess.NextRunTime = default(DateTime);
                }
                else
                {
                    cur.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    cur.dataToRunProcess.NextRunTime = CalculateNextRun(cur, cur.dataToRunProcess.LastRunTimeToColculate);
                }

                #region Success/iserror/warnning or canceled

                // There is no path-failure case here, so only a cancel or the counts decide the
                // status.
                if (cur.dataToRunProcess.CancelRunning)
                {//canceled                   
                    cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Abort;
                }
                else if (cur.dataForResultTable.TotalFilesToCopy == cur.dataForResultTable.TotalFilesCopied)//success or warning
                {
                    if (!cur.dataToRunProcess.IsWarning)
                    {
                        //success                      
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Success;
                    }
                    else
                    {
                        //warning                          
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Warning;
                    }
                }
                else
                {
                    // For example, 8 to copy and 0 copied gives Failed, and 8 to copy with 3
                    // copied gives Partly; other unequal counts leave the status unchanged.
                    if (cur.dataForResultTable.TotalFilesToCopy > 0 && cur.dataForResultTable.TotalFilesCopied == 0)
                    {
                        //Error                         
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
                    }
                    else if (cur.dataForResultTable.TotalFilesToCopy > 0 && cur.dataForResultTable.TotalFilesCopied > 0)
                    {
                        //partitial                        
                        cur.dataForResultTable.LastRunStatus = (int)FinishStatus.Partly;
                    }

                }
                #endregion
                // LastBackupStatus is kept the same as the status just computed.
                cur.dataForResultTable.LastBackupStatus = cur.dataForResultTable.LastRunStatus;

                #region endProcess
                // Notifications fire only after the status is final, so each channel sees this
                // run's outcome.
                if (cur.EmailSucceed || cur.EmailWarning || cur.EmailPartly || cur.EmailFailed)
                    SendStatusEmail(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());

                if (cur.SmsSucceed || cur.SmsWarning || cur.SmsPartly || cur.SmsFailed)
                    SendStatusSms(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #region Alert Message
                if (cur.TraySucceed || cur.TrayWarning || cur.TrayPartly || cur.TrayFailed)
                    ShowTrayAlarm(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #endregion
                #region Play the sound
                if (cur.SoundSucceed || cur.SoundWarning || cur.SoundPartly || cur.SoundFailed)
                    PlayAlarmSound(cur, cur.dataForResultTable.TotalFilesToCopy.ToString(), cur.dataForResultTable.TotalFilesCopied.ToString());
                #endregion

                // Log and task status are written before the running flag is cleared.
                WriteLogToFile(cur, false);
                SaveTaskStatus(cur);

                // Cleared last, so the task stays marked running until all reporting and saving
                // above is done.
                cur.dataToRunProcess.IsProcessRunning = false;
                #endregion
            }
        }
    }
}
