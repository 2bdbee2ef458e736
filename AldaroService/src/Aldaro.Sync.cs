/*
 * Builds the lists of files that a synchronize task should copy, then runs local and FTP
 * synchronize tasks from start to finish. The recursive walkers read directories and apply the
 * task's folder filter, file filter, attribute skips and subfolder depth rules. Each accepted file
 * adds an entry to two parallel lists, StartNames for what to copy and FinishNames for where it
 * goes, and adds to the task's file count and total byte length. Each TaskExecution method zeroes
 * the task's counters, fills those lists and hands them to the task's copy method. It then sets
 * the next run time, derives the finish status from the counters, sends notifications, writes a
 * history record and clears the running flag. Many steps read dataToRunProcess.CancelRunning, so a
 * cancel stops listing or copying early and turns the result into Abort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.ServiceProcess;
using ServerClient;

namespace Aldaro
{
    public partial class Aldaro : ServiceBase
    {
        /// <summary>
        /// Walks a source tree with no filters or depth limit. It adds each file's full source path
        /// to StartNames and the matching full path under the destination to FinishNames, so each
        /// index holds one pair. Example: source a holding x.txt and b\y.txt, with destination z,
        /// gives the pairs a\x.txt to z\x.txt and a\b\y.txt to z\b\y.txt. A cancel is checked only
        /// on entry to each folder.
        /// </summary>
        private void getFileAndFolderList(string _sourceFolder, string _destinationFolder,
                                          ref TaskClass _taskInObject, ref List<string> StartNames,
                                          ref List<string> FinishNames)
        {
            var task = _taskInObject;
            if (task.dataToRunProcess.CancelRunning)
                return;

            var sourceDirectory = new DirectoryInfo(_sourceFolder);
            var destinationDirectory = new DirectoryInfo(_destinationFolder);

            // The destination folder is created during listing, before anything is copied, so
            // folders appear at the destination even if the source tree has no files or the run is
            // cancelled later.
            if (!destinationDirectory.Exists)
                destinationDirectory.Create();
            var files = sourceDirectory.GetFiles();

            foreach (var s in files)
            {
                StartNames.Add(sourceDirectory.FullName + "\\" + s.Name);
                FinishNames.Add(destinationDirectory.FullName + "\\" + s.Name);
                task.dataForResultTable.TotalFilesToCopy += 1;
                // ALL_FILES_LENGTH is zeroed at the start of each run and collects the byte size
                // of every listed file.
                task.dataToRunProcess.ALL_FILES_LENGTH = task.dataToRunProcess.ALL_FILES_LENGTH +
                                                         Convert.ToUInt64(s.Length);
            }
            var subDirectories = new DirectoryInfo(_sourceFolder).GetDirectories();

            foreach (var d in subDirectories)
            {
                // Each recursive call passes the same list references, so every level of the tree
                // appends to one shared pair of lists.
                getFileAndFolderList(d.FullName, _destinationFolder + "\\" + d.Name, ref task, ref StartNames,
                                     ref FinishNames);
            }

        }

        /// <summary>
        /// Filtered walk used by the FTP run. Unlike the simpler overload, FinishNames receives
        /// each file's destination folder rather than its full destination path, and an empty
        /// destination string makes those folder paths relative to the source root. The root call
        /// passes firstItteration true. level counts the folder levels entered and is shared by ref
        /// across the whole walk. Any exception inside a folder is logged as a warning and sets
        /// IsWarning. That ends work on that folder, while the caller's loop moves on to the next
        /// sibling.
        /// </summary>
        private void getFileAndFolderList(string _sourceFolder, string _destinationFolder,
                                          ref TaskClass _taskInObject, ref List<string> StartNames,
                                          ref List<string> FinishNames, bool firstItteration, ref int level)
        {
            TaskClass _task = _taskInObject;
            string[] destinationParts;

            // A cancel is checked on entry, per file and per subfolder, and entries already added
            // are kept.
            if (_task.dataToRunProcess.CancelRunning)
                return;

            try
            {
                DirectoryInfo sourceDirectory = new DirectoryInfo(_sourceFolder);
                // The folder filter is skipped for the root, so the starting folder is always
                // walked.
                if (!firstItteration)
                {
                    bool isAccepted = true;


                    // DIRECTORY CHECKING
                    string[] folderFilters = null;
                    // FolderFilter is a comma-separated list of folder names; an empty string
                    // means no filtering, so isAccepted stays true.
                    if (_task.FolderFilter.Length > 0)
                    {
                        char[] splitter = { Convert.ToChar(",") };
                        folderFilters = _task.FolderFilter.Split(splitter);
                    }
                    if (folderFilters != null && folderFilters.Length > 0)
                    {
                        // Include mode starts by rejecting and accepts only on a match; exclude
                        // mode starts by accepting and rejects on a match. Whole names are
                        // compared after trimming and without regard to case. Example: with
                        // FolderFilter "bin, obj" in exclude mode, a folder named OBJ is rejected
                        // and one named objects is kept.
                        isAccepted = !_task.FolderFilterIsInclude;
                        for (int a = 0; a < folderFilters.Length; a++)
                        {
                            if (sourceDirectory.Name.ToLower() == folderFilters[a].Trim().ToLower())
                            {
                                isAccepted = _task.FolderFilterIsInclude;
                                break;
                            }
                        }
                    }
                    // Returning here also skips every folder beneath, so a rejected folder removes
                    // its whole subtree from the lists.
                    if (!isAccepted)
                        return;
                }


                // Empty folders copying
                FileInfo[] files = sourceDirectory.GetFiles();
                DirectoryInfo[] subDirectories;
                char[] separator;

                // When empty destination folders are to be kept, a folder with no files of its own
                // gets an extra pair of entries. This happens even when the folder has subfolders,
                // and before the file filter runs.
                if (_task.DeleteEmptyFoldersFromDestination == false && files.Length == 0)
                {
                    separator = new char[] { Convert.ToChar("\\") };
                    // The destination is split on backslashes so that its last part, the folder's
                    // own name, can be taken.
                    destinationParts = _destinationFolder.Split(separator);
                    // The start entry joins the source folder path, a fixed marker string and that
                    // last part. The matching finish entry, built below, is the parent of the
                    // destination.
                    StartNames.Add(sourceDirectory.FullName + "\\" + "34_dr_jjj_<s>545" + destinationParts[destinationParts.Length - 1]);
                    string parentFolder = "";
                    int partIndex = 0;
                    // parentFolder rebuilds every part except the last, joined by backslashes.
                    // Example: out\sub\deep splits into three parts; the loop appends out\ and
                    // then sub, stops, and gives out\sub. A destination with only one part, such
                    // as a first-level folder in the FTP walk, leaves parentFolder empty.
                    if (destinationParts.Length > 1)
                    {
                        foreach (var ch in destinationParts)
                        {
                            if (partIndex == destinationParts.Length - 2)
                            {
                                parentFolder = parentFolder + ch;
                                break;
                            }
                            parentFolder = parentFolder + ch + "\\";
                            partIndex++;
                        }
                    }
                    FinishNames.Add(parentFolder);
                }


                // FILE CHECKING
                string[] fileFilters = null;
                // FileFilter uses the same comma-separated format. Entries starting with *. match
                // by extension and all others match the full file name, both without regard to
                // case.
                if (_task.FileFilter.Length > 0)
                {
                    char[] splitter = { Convert.ToChar(",") };
                    fileFilters = _task.FileFilter.Split(splitter);
                }


                foreach (FileInfo file in files)
                {
                    if (_task.dataToRunProcess.CancelRunning)
                        break;

                    bool isAccepted = true;
                    if (fileFilters != null && fileFilters.Length > 0)
                    {
                        isAccepted = !_task.FileFilterIsInclude;
                        for (int a = 0; a < fileFilters.Length; a++)
                        {
                            // For *.txt, Substring(1) gives .txt, which is compared with
                            // FileInfo.Extension, itself including the dot. A *. entry that does
                            // not match moves on to the next entry without a name comparison.
                            if (fileFilters[a].Trim().ToLower().StartsWith("*.") == true)
                            {
                                if (file.Extension.ToLower() == fileFilters[a].Trim().ToLower().Substring(1))
                                {
                                    isAccepted = _task.FileFilterIsInclude;
                                    break;
                                }
                                continue;
                            }
                            if (file.Name.ToLower() == fileFilters[a].Trim().ToLower())
                            {
                                isAccepted = _task.FileFilterIsInclude;
                                break;
                            }
                        }
                    }

                    if (isAccepted == true)
                    {
                        // Attribute skips apply only to files the name filter accepted. The check
                        // reads the flags as text, which names every set flag, such as "ReadOnly,
                        // Hidden", so a file with several flags is caught by any matching skip
                        // setting.
                        if (_task.SkipHidden && file.Attributes.ToString().Contains("Hidden"))
                            isAccepted = false;
                        else if (_task.SkipReadOnly && file.Attributes.ToString().Contains("ReadOnly"))
                            isAccepted = false;
                        else if (_task.SkipSystem && file.Attributes.ToString().Contains("System"))
                            isAccepted = false;
                    }

                    // Each accepted file adds one pair: its full source path and only the
                    // destination folder. It also adds one to TotalFilesToCopy and its size to
                    // ALL_FILES_LENGTH. In the FTP walk a file directly in the root gets an empty
                    // destination, and a file in sub\b gets sub\b.
                    if (isAccepted)
                    {
                        StartNames.Add(sourceDirectory.FullName + "\\" + file.Name);
                        FinishNames.Add(_destinationFolder);
                        _task.dataForResultTable.TotalFilesToCopy += 1;
                        _task.dataToRunProcess.ALL_FILES_LENGTH = _task.dataToRunProcess.ALL_FILES_LENGTH +
                                                                  Convert.ToUInt64(file.Length);
                    }
                }


                // SUB FOLDER CHECKING
                subDirectories = new DirectoryInfo(_sourceFolder).GetDirectories();

                // IncludeSubFolder 0 recurses without limit, and 1 recurses only while level is
                // below SubFolderLevel. Any other value lists only this folder's files.
                if (_task.IncludeSubFolder == 0)
                {
                    foreach (DirectoryInfo subDirectory in subDirectories)
                    {
                        if (_task.dataToRunProcess.CancelRunning)
                            break;

                        // With an empty destination, the child's relative path starts with its own
                        // name and has no leading backslash; otherwise the child's name is
                        // appended to the current destination.
                        if (_destinationFolder.Length == 0)
                            getFileAndFolderList(subDirectory.FullName, subDirectory.Name, ref _task, ref StartNames,
                                                 ref FinishNames, false, ref level);
                        else
                            getFileAndFolderList(subDirectory.FullName, _destinationFolder + "\\" + subDirectory.Name, ref _task,
                                                 ref StartNames, ref FinishNames, false, ref level);
                    }
                }
                else if (_task.IncludeSubFolder == 1 && level < _task.SubFolderLevel)
                {
                    // level rises once before all children are visited and falls afterwards, so it
                    // equals the depth of the folder whose children are being walked. Example with
                    // SubFolderLevel 2: the root walks at level 0 and raises it to 1, and each
                    // child raises it to 2. Grandchildren then see 2, which is not below 2, so
                    // their files are listed but their subfolders are not entered.
                    level++;
                    foreach (DirectoryInfo subDirectory in subDirectories)
                    {
                        if (_task.dataToRunProcess.CancelRunning)
                            break;

                        if (_destinationFolder.Length == 0)
                            getFileAndFolderList(subDirectory.FullName, subDirectory.Name, ref _task, ref StartNames,
                                                 ref FinishNames, false, ref level);
                        else
                            getFileAndFolderList(subDirectory.FullName, _destinationFolder + "\\" + subDirectory.Name, ref _task,
                                                 ref StartNames, ref FinishNames, false, ref level);
                    }
                    // Restoring level after the loop lets the next sibling folder start from the
                    // same depth.
                    level--;
                }
            }
            catch (Exception ex)
            {
                // Errors such as a folder that cannot be read end this folder's listing. The
                // warning flag later turns a complete copy into a Warning status instead of
                // Success.
                _task.dataToRunProcess.IsWarning = true;
                saveLogFile_Warning(_task.Id, ex.Message);
            }
        }


        /// <summary>
        /// Removes empty folders under a root, from the bottom up, and never removes the root
        /// itself. A folder with no files and no subfolders is deleted at once. Otherwise each
        /// child is handled first, and after each child the folder is read again, so it is deleted
        /// as soon as its last child is gone. Depth follows the same IncludeSubFolder and
        /// SubFolderLevel rules as listing. Any exception ends the call and nothing is logged.
        /// </summary>
        private void DeleteEmptyFolders(string _sourceFolder, ref TaskClass _taskInObject,
                                                               bool root, ref int level)
        {
            TaskClass _task = _taskInObject;

            try
            {

                DirectoryInfo directory = new DirectoryInfo(_sourceFolder);
                DirectoryInfo[] subDirectories = directory.GetDirectories();
                FileInfo[] files = directory.GetFiles();

                if (subDirectories.Length == 0 && files.Length == 0 && !root)
                {
                    directory.Delete();
                    return;
                }
                else if (subDirectories.Length > 0)
                {
                    foreach (var subDirectory in subDirectories)
                    {
                        if (_task.IncludeSubFolder == 0)
                        {
                            DeleteEmptyFolders(subDirectory.FullName, ref _task, false, ref level);
                        }
                        else if (_task.IncludeSubFolder == 1 && level < _task.SubFolderLevel)
                        {
                            // Here level is raised around each child rather than once per folder,
                            // but the depth reached is the same as in listing.
                            level++;
                            DeleteEmptyFolders(subDirectory.FullName, ref _task, false, ref level);
                            level--;
                        }

                        // Reassigning subDirectories does not change the foreach, which keeps
                        // enumerating the array read before the loop. The fresh reads only decide
                        // whether this folder has now become empty.
                        subDirectories = directory.GetDirectories();
                        files = directory.GetFiles();
                        if (subDirectories.Length == 0 && files.Length == 0 && !root)
                        {
                            directory.Delete();
                        }
                    }
                }


            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs one local synchronize task; the task arrives as object and is cast to TaskClass.
        /// The order of steps matters. Counters are zeroed before listing because the walkers add
        /// to them, and listing finishes before copying so the totals are complete. Status is
        /// derived only after copying, so both counts are final. IsProcessRunning is cleared last,
        /// after status, history and SaveTaskStatus.
        /// </summary>
        private void TaskExecutionOfSynchronizeLocal(object _taskInObject)
        {
            var task = (TaskClass) _taskInObject;

            SetRunningState(task, 1);

            task.dataToRunProcess.CurrentSourcePath = task.SourceFolder;
            // The destination is expanded once per run and kept in CurrentDestinationPath, which
            // the listing passes and the history record read.
            task.dataToRunProcess.CurrentDestinationPath =
                ExpandDatePlaceholders(task.DestinationFolder);

            var stepCount = 0;
            var currentStep = 0;
            // stepCount is fixed at 1 and currentStep becomes 1 before the status text is built,
            // so both %step% and %steps% become 1.
            stepCount = 1;

            // LastRunTime takes the scheduled time that started this run, before NextRunTime is
            // recalculated at the end.
            task.dataToRunProcess.LastRunTime = task.dataToRunProcess.NextRunTime;
            task.dataForResultTable.ExecuteDuration = "";
            task.dataForResultTable.CurrentStatus = "";
            task.dataForResultTable.ProgressbarMaximum = 100;
            task.dataForResultTable.ProgressbarValue = 0;
            // These counters live on the task object and carry over between runs, so they are
            // zeroed here before the walkers add to them.
            task.dataForResultTable.TotalFilesToCopy = 0;
            task.dataForResultTable.TotalFilesCopied = 0;
            task.dataToRunProcess.ALL_BYTES_SEND = 0;
            task.dataToRunProcess.ALL_FILES_LENGTH = 0;
            task.dataToRunProcess.ALL_PROGRESS = 0;
            task.dataToRunProcess.PRE_BYTES = 0;
            task.dataToRunProcess.PROGRESS = 0;


            var startNames = new List<string>();
            var finishNames = new List<string>();


            // Log texts come from the first row of the message table, one column per message.
            server.Save_DS_log(task.Id, DateTime.Now.ToString(), dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString(),
                               "start_stop");

            var sourcePath = "";
            var destinationPath = "";
            if (!task.dataToRunProcess.CancelRunning)
            {
                currentStep++;
                // The short status is built in three steps: the template is read, then %step% is
                // replaced, then %steps%.
                task.dataForResultTable.CurrentShortStatus =
                    dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                task.dataForResultTable.CurrentShortStatus =
                    task.dataForResultTable.CurrentShortStatus.Replace("%step%", currentStep.ToString());
                task.dataForResultTable.CurrentShortStatus =
                    task.dataForResultTable.CurrentShortStatus.Replace("%steps%", stepCount.ToString());
                server.Save_DS_log(task.Id, DateTime.Now.ToString(),
                                   task.dataForResultTable.CurrentShortStatus, "info");
                task.dataForResultTable.CurrentStatus =
                    dataSet.Tables[messageTableName].Rows[0]["CRL_Message16"].ToString();
                server.Save_DS_log(task.Id, DateTime.Now.ToString(),
                                   dataSet.Tables[messageTableName].Rows[0]["CRL_Message16"].ToString(), "info");

                // The lists are filled in up to two passes: source to destination unless
                // SyncDirection is 1, and destination to source unless it is 0. For SyncDirection 2
                // both sides end up in the same pair of lists. Each pass starts with level back at 0
                // so depth limits apply to each side separately.
                var level = 0;
                if (task.SyncDirection != 1)
                {
                    sourcePath = task.dataToRunProcess.CurrentSourcePath;
                    destinationPath = task.dataToRunProcess.CurrentDestinationPath;
                    CollectFiles(sourcePath, destinationPath, ref task, ref startNames, ref finishNames, true, ref level);
                }
                if (task.SyncDirection != 0)
                {
                    sourcePath = task.dataToRunProcess.CurrentDestinationPath;
                    destinationPath = task.dataToRunProcess.CurrentSourcePath;
                    level = 0;
                    CollectFiles(sourcePath, destinationPath, ref task, ref startNames, ref finishNames, true, ref level);
                }

                // A failure during copying is logged and raises a warning; the run still goes on to
                // scheduling, status and notifications.
                try
                {
                    // A cancel during listing skips copying entirely.
                    if (!task.dataToRunProcess.CancelRunning)
                    {
                        task.dataForResultTable.CurrentStatus =
                            dataSet.Tables[messageTableName].Rows[0]["CRL_Message6"].ToString();
                        server.Save_DS_log(task.Id, DateTime.Now.ToString(),
                                           dataSet.Tables[messageTableName].Rows[0]["CRL_Message6"].ToString(), "info");
                        // Copying starts only after both listing passes are done, so it receives
                        // the complete lists and the final TotalFilesToCopy.
                        task.StartCopyringFilesToFolderAsSync(startNames, finishNames, server, dataSet, messageTableName);

                        // A cancel raised during copying is logged as an error once the copy
                        // method returns.
                        if (task.dataToRunProcess.CancelRunning)
                            server.Save_DS_log(task.Id, DateTime.Now.ToString(),
                                               dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString(), "error");
                    }
                }
                catch (Exception ex)
                {
                    task.dataToRunProcess.IsWarning = true;
                    saveLogFile_Error(task.Id, ex.Message);
                }
            }

            // The summary is logged only when the run was not cancelled; %numfiles% gets the
            // listed count and %totalfiles% the copied count.
            if (!task.dataToRunProcess.CancelRunning)
            {
                server.Save_DS_log(task.Id, DateTime.Now.ToString(),
                                   dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString(), "start_stop");
                var resultText = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                resultText = resultText.Replace("%numfiles%", task.dataForResultTable.TotalFilesToCopy.ToString());
                resultText = resultText.Replace("%totalfiles%", task.dataForResultTable.TotalFilesCopied.ToString());
                saveLogFile_Info(task.Id, resultText);
            }

            // SchedulerType 4 gets a default DateTime as NextRunTime instead of a calculated one;
            // every other type schedules from the current time through CalculateNextRun.
            if (task.SchedulerType == 4)
            {
                task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                task.dataToRunProcess.NextRunTime = new DateTime();
            }
            else
            {
                task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                task.dataToRunProcess.NextRunTime =
                    CalculateNextRun(task, task.dataToRunProcess.LastRunTimeToColculate);
            }


            // The first matching branch wins. A cancel gives Abort whatever the counts. 10 listed
            // and 10 copied gives Success, or Warning if IsWarning was set during listing or
            // copying. 10 listed and 0 copied gives Failed, and 10 listed and 7 copied gives
            // Partly. With 0 listed and 0 copied the counts are equal, so the result is Success or
            // Warning. If no branch matches, LastRunStatus keeps its earlier value.
            if (task.dataToRunProcess.CancelRunning)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Abort;
            else if (
                task.dataForResultTable.TotalFilesToCopy == task.dataForResultTable.TotalFilesCopied &&
                !task.dataToRunProcess.IsWarning)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Success;
            else if (
                task.dataForResultTable.TotalFilesToCopy == task.dataForResultTable.TotalFilesCopied &&
                task.dataToRunProcess.IsWarning)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Warning;
            else if (task.dataForResultTable.TotalFilesToCopy > 0 &&
                     task.dataForResultTable.TotalFilesCopied == 0)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
            else if (task.dataForResultTable.TotalFilesToCopy > 0 &&
                     task.dataForResultTable.TotalFilesCopied > 0)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Partly;


            // Each channel is called when any of its four flags is set, and LastRunStatus is
            // already stored when these calls run.
            if (task.EmailSucceed || task.EmailWarning || task.EmailPartly || task.EmailFailed)
                SendStatusEmail(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                                task.dataForResultTable.TotalFilesCopied.ToString());

            if (task.SmsSucceed || task.SmsWarning || task.SmsPartly || task.SmsFailed)
                SendStatusSms(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                              task.dataForResultTable.TotalFilesCopied.ToString());

            if (task.TraySucceed || task.TrayWarning || task.TrayPartly || task.TrayFailed)
                ShowTrayAlarm(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                              task.dataForResultTable.TotalFilesCopied.ToString());

            if (task.SoundSucceed || task.SoundWarning || task.SoundPartly || task.SoundFailed)
                PlayAlarmSound(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                               task.dataForResultTable.TotalFilesCopied.ToString());

            // The history record is written with _isRestore false, so source and destination keep
            // their order.
            WriteLogToFile(task, false);

            SaveTaskStatus(task);

            // Clearing the flag last marks the run finished only after every result has been
            // stored.
            task.dataToRunProcess.IsProcessRunning = false;
        }

        /// <summary>
        /// Runs one FTP synchronize task with the same reset, scheduling, status and notification
        /// sequence as the local run, with the destination taken from Ftp_Dest_Location. Only the
        /// source-to-destination pass exists. With SyncDirection 1 nothing is listed, so the copy
        /// step gets empty lists and both counters stay 0, which gives Success or Warning.
        /// </summary>
        private void TaskExecutionOfSynchronizeFtp(object _taskInObject)
        {
            var task = (TaskClass) _taskInObject;

            SetRunningState(task, 1);

            task.dataToRunProcess.CurrentSourcePath = task.SourceFolder;
            task.dataToRunProcess.CurrentDestinationPath =
                ExpandDatePlaceholders(task.Ftp_Dest_Location);

            var stepCount = 0;
            var currentStep = 0;
            stepCount = 1;

            task.dataToRunProcess.LastRunTime = task.dataToRunProcess.NextRunTime;
            task.dataForResultTable.ExecuteDuration = "";
            task.dataForResultTable.CurrentStatus = "";
            task.dataForResultTable.ProgressbarMaximum = 100;
            task.dataForResultTable.ProgressbarValue = 0;
            task.dataForResultTable.TotalFilesToCopy = 0;
            task.dataForResultTable.TotalFilesCopied = 0;
            task.dataToRunProcess.ALL_BYTES_SEND = 0;
            task.dataToRunProcess.ALL_FILES_LENGTH = 0;
            task.dataToRunProcess.ALL_PROGRESS = 0;
            task.dataToRunProcess.PRE_BYTES = 0;
            task.dataToRunProcess.PROGRESS = 0;


            var startNames = new List<string>();
            var finishNames = new List<string>();

            server.Save_DS_log(task.Id, DateTime.Now.ToString(), dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString(),
                               "start_stop");

            var sourcePath = "";
            if (!task.dataToRunProcess.CancelRunning)
            {
                currentStep++;
                task.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                task.dataForResultTable.CurrentShortStatus =
                    task.dataForResultTable.CurrentShortStatus.Replace("%step%", currentStep.ToString());
                task.dataForResultTable.CurrentShortStatus =
                    task.dataForResultTable.CurrentShortStatus.Replace("%steps%", stepCount.ToString());
                server.Save_DS_log(task.Id, DateTime.Now.ToString(), task.dataForResultTable.CurrentShortStatus, "info");
                task.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message16"].ToString();
                server.Save_DS_log(task.Id, DateTime.Now.ToString(), dataSet.Tables[messageTableName].Rows[0]["CRL_Message16"].ToString(),
                                   "info");

                if (task.SyncDirection != 1)
                {
                    sourcePath = task.dataToRunProcess.CurrentSourcePath;
                    var level = 0;
                    // level starts fresh for this single pass. The empty destination pairs root
                    // files with an empty folder, and files in subfolders with relative paths such
                    // as sub or sub\b.
                    getFileAndFolderList(sourcePath, "", ref task, ref startNames, ref finishNames, true, ref level);
                }

                try
                {
                    if (!task.dataToRunProcess.CancelRunning)
                    {
                        // The FTP copy step receives the lists only after listing has completed.
                        task.StartCopyringFilesToFtp_AsSync(startNames, finishNames, server, dataSet, messageTableName);

                        if (task.dataToRunProcess.CancelRunning)
                            server.Save_DS_log(task.Id, DateTime.Now.ToString(),
                                               dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString(), "error");
                    }
                }
                catch (Exception ex)
                {
                    // A failure here is logged as an error, and the run continues to scheduling
                    // and status.
                    saveLogFile_Error(task.Id, ex.Message);
                }
            }

            if (!task.dataToRunProcess.CancelRunning)
            {
                server.Save_DS_log(task.Id, DateTime.Now.ToString(), dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString(),
                                   "start_stop");
                var resultText = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                resultText = resultText.Replace("%numfiles%", task.dataForResultTable.TotalFilesToCopy.ToString());
                resultText = resultText.Replace("%totalfiles%", task.dataForResultTable.TotalFilesCopied.ToString());
                saveLogFile_Info(task.Id, resultText);
            }

            if (task.SchedulerType == 4)
            {
                task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                task.dataToRunProcess.NextRunTime = new DateTime();
            }
            else
            {
                task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                task.dataToRunProcess.NextRunTime =
                    CalculateNextRun(task, task.dataToRunProcess.LastRunTimeToColculate);
            }


            // The same first-match status rules as in the local run.
            if (task.dataToRunProcess.CancelRunning)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Abort;
            else if (task.dataForResultTable.TotalFilesToCopy == task.dataForResultTable.TotalFilesCopied &&
                     !task.dataToRunProcess.IsWarning)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Success;
            else if (task.dataForResultTable.TotalFilesToCopy == task.dataForResultTable.TotalFilesCopied &&
                     task.dataToRunProcess.IsWarning)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Warning;
            else if (task.dataForResultTable.TotalFilesToCopy > 0 && task.dataForResultTable.TotalFilesCopied == 0)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
            else if (task.dataForResultTable.TotalFilesToCopy > 0 && task.dataForResultTable.TotalFilesCopied > 0)
                task.dataForResultTable.LastRunStatus = (int)FinishStatus.Partly;


            if (task.EmailSucceed || task.EmailWarning || task.EmailPartly || task.EmailFailed)
                SendStatusEmail(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                                task.dataForResultTable.TotalFilesCopied.ToString());

            if (task.SmsSucceed || task.SmsWarning || task.SmsPartly || task.SmsFailed)
                SendStatusSms(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                              task.dataForResultTable.TotalFilesCopied.ToString());
            if (task.TraySucceed || task.TrayWarning || task.TrayPartly || task.TrayFailed)
                ShowTrayAlarm(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                              task.dataForResultTable.TotalFilesCopied.ToString());

            if (task.SoundSucceed || task.SoundWarning || task.SoundPartly || task.SoundFailed)
                PlayAlarmSound(task, task.dataForResultTable.TotalFilesToCopy.ToString(),
                               task.dataForResultTable.TotalFilesCopied.ToString());

            WriteLogToFile(task, false);

            SaveTaskStatus(task);

            task.dataToRunProcess.IsProcessRunning = false;
        }


        /// <summary>
        /// Finds files that exist in the destination tree but not in the source, walking the
        /// destination rather than the source. For each destination file that passes the filters
        /// and attribute skips, it looks for the same name in the matching source folder. Only when
        /// the source has no such file does it add a pair: StartNames gets the absent source path
        /// and FinishNames the existing destination file. The folder filter tests destination
        /// folder names.
        /// </summary>
        private void CalculateMirrorSourceAndDestFiles(string _sourceFolder, string _destinationFolder,
                                            ref TaskClass _taskInObject, ref List<string> StartNames,
                                            ref List<string> FinishNames, bool firstItteration, ref int level)
        {
            TaskClass _task = _taskInObject;
            if (_task.dataToRunProcess.CancelRunning)
                return;

            // Both folders are built before the try, so the source folder need not exist. A
            // missing destination folder makes GetFiles throw, which lands in the catch.
            var sourceDirectory = new DirectoryInfo(_sourceFolder);
            var destinationDirectory = new DirectoryInfo(_destinationFolder);
            try
            {
                if (!firstItteration)
                {
                    bool isAccepted = true;


                    // DIRECTORY CHECKING
                    string[] folderFilters = null;
                    if (_task.FolderFilter.Length > 0)
                    {
                        char[] splitter = {Convert.ToChar(",")};
                        folderFilters = _task.FolderFilter.Split(splitter);
                    }
                    if (folderFilters != null && folderFilters.Length > 0)
                    {
                        isAccepted = !_task.FolderFilterIsInclude;
                        for (int a = 0; a < folderFilters.Length; a++)
                        {
                            if (destinationDirectory.Name.ToLower() == folderFilters[a].Trim().ToLower())
                            {
                                isAccepted = _task.FolderFilterIsInclude;
                                break;
                            }
                        }
                    }
                    if (!isAccepted)
                        return;
                }


                // FILE CHECKING
                var files = destinationDirectory.GetFiles();
                string[] fileFilters = null;
                if (_task.FileFilter.Length > 0)
                {
                    char[] splitter = {Convert.ToChar(",")};
                    fileFilters = _task.FileFilter.Split(splitter);
                }


                foreach (var s in files)
                {
                    bool isAccepted = true;
                    if (fileFilters != null && fileFilters.Length > 0)
                    {
                        isAccepted = !_task.FileFilterIsInclude;
                        for (int a = 0; a < fileFilters.Length; a++)
                        {
                            if (fileFilters[a].Trim().ToLower().StartsWith("*.") == true)
                            {
                                if (s.Extension.ToLower() == fileFilters[a].Trim().ToLower().Substring(1))
                                {
                                    isAccepted = _task.FileFilterIsInclude;
                                    break;
                                }
                                continue;
                            }
                            if (s.Name.ToLower() == fileFilters[a].Trim().ToLower())
                            {
                                isAccepted = _task.FileFilterIsInclude;
                                break;
                            }
                        }
                    }

                    if (isAccepted == true)
                    {
                        if (_task.SkipHidden && s.Attributes.ToString().Contains("Hidden"))
                            isAccepted = false;
                        else if (_task.SkipReadOnly && s.Attributes.ToString().Contains("ReadOnly"))
                            isAccepted = false;
                        else if (_task.SkipSystem && s.Attributes.ToString().Contains("System"))
                            isAccepted = false;
                    }

                    // Example: the destination holds old.txt and the source folder lacks it, so
                    // the pair is source\old.txt and destination\old.txt. A file found on both
                    // sides adds nothing.
                    if (isAccepted)
                    {
                        var destinationFile = new FileInfo(destinationDirectory.FullName + "\\" + s.Name);
                        if (destinationFile.Exists)
                        {
                            var sourceFile = new FileInfo(sourceDirectory.FullName + "\\" + s.Name);
                            if (!sourceFile.Exists)
                            {
                                StartNames.Add(sourceDirectory.FullName + "\\" + s.Name);
                                FinishNames.Add(destinationDirectory.FullName + "\\" + s.Name);
                                _task.dataForResultTable.TotalFilesToCopy += 1;
                                // The byte total uses the destination file's length, because the
                                // source file does not exist.
                                _task.dataToRunProcess.ALL_FILES_LENGTH = _task.dataToRunProcess.ALL_FILES_LENGTH +
                                                                          Convert.ToUInt64(s.Length);
                            }
                        }
                    }
                }


                // SUB FOLDER CHECKING
                var subDirectories = new DirectoryInfo(_destinationFolder).GetDirectories();

                // Same depth rules as the listing walk, applied to the destination's subfolders.
                // The matching source path is built from each subfolder's name. No cancel check
                // runs inside these loops, only on entry to each call.
                if (_task.IncludeSubFolder == 0)
                {
                    foreach (var subDirectory in subDirectories)
                    {
                        CalculateMirrorSourceAndDestFiles(_sourceFolder + "\\" + subDirectory.Name,
                                               _destinationFolder + "\\" + subDirectory.Name, ref _task, ref StartNames,
                                               ref FinishNames, false, ref level);
                    }
                }
                else if (_task.IncludeSubFolder == 1 && level < _task.SubFolderLevel)
                {
                    level++;
                    foreach (var subDirectory in subDirectories)
                    {
                        CalculateMirrorSourceAndDestFiles(_sourceFolder + "\\" + subDirectory.Name,
                                               _destinationFolder + "\\" + subDirectory.Name, ref _task, ref StartNames,
                                               ref FinishNames, false, ref level);
                    }
                    level--;
                }
            }
            catch (Exception ex)
            {
                // On any error the next run time is recalculated here, the same way the run
                // methods do at the end, and a warning is logged; the walk of this folder stops.
                if (_task.SchedulerType == 4)
                {
                    _task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    _task.dataToRunProcess.NextRunTime = new DateTime();
                }
                else
                {
                    _task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                    _task.dataToRunProcess.NextRunTime = CalculateNextRun(_task,
                                                                          _task.dataToRunProcess.LastRunTimeToColculate);
                }

                _task.dataToRunProcess.IsWarning = true;
                saveLogFile_Warning(_task.Id, ex.Message);
            }
        }

        /// <summary>
        /// Writes one history record for a finished run: the task id, the current time,
        /// LastRunStatus, the source path, and destination text built from task type, direction and
        /// zip settings.
        /// </summary>
        private void WriteLogToFile(object _taskInObject, bool _isRestore)
        {
            TaskClass task = (TaskClass) _taskInObject;

            string TaskId = task.Id;
            // Inside its own initializer the name DateTime already refers to this local, so the
            // current time is read through System.DateTime.
            DateTime DateTime = System.DateTime.Now;
            byte Result = task.dataForResultTable.LastRunStatus;
            string Source = task.dataToRunProcess.CurrentSourcePath;
            string Destination = "";

            if (task.TaskType < 100)
            {
                if (task.TaskDirection == 0 && !task.ZipCompression)
                    Destination = task.dataToRunProcess.CurrentDestinationPath;
                else if (task.TaskDirection == 0 && task.ZipCompression)
                    Destination = task.dataToRunProcess.CurrentDestinationPath + "\\" + task.dataToRunProcess.CurrentDestinationZipName;
                else if (task.TaskDirection == 1 && !task.ZipCompression)
                    Destination = "ftp://" + task.Ftp_Dest_UserName + "@" + task.Ftp_Dest_HostAddress + ":" + task.Ftp_Dest_HostPort + task.dataToRunProcess.CurrentDestinationPath;
                else if (task.TaskDirection == 1 && task.ZipCompression)
                    Destination = "ftp://" + task.Ftp_Dest_UserName + "@" + task.Ftp_Dest_HostAddress + ":" + task.Ftp_Dest_HostPort + task.dataToRunProcess.CurrentDestinationPath + "/" + task.dataToRunProcess.CurrentDestinationZipName;
            }
            else if (task.TaskType >= 100)
            {
                // Task types 100 and above ignore ZipCompression.
                if (task.TaskDirection == 0)
                    Destination = task.dataToRunProcess.CurrentDestinationPath;
                else if (task.TaskDirection == 1)
                    Destination = "ftp://" + task.Ftp_Dest_UserName + "@" + task.Ftp_Dest_HostAddress + ":" + task.Ftp_Dest_HostPort + task.dataToRunProcess.CurrentDestinationPath;
            }

            // For a restore, the two paths are passed in swapped order.
            if (!_isRestore)
                server.Save_DS_History(TaskId, DateTime, Result, Source, Destination);
            else
                server.Save_DS_History(TaskId, DateTime, Result, Destination, Source);
        }

        private void RunTask_SAVE_DS_History(string TaskId, DateTime DateTime, string Text, string Status)
        {
        }

        /// <summary>
        /// These log helpers differ only in category and timestamp. Each sends the current time as
        /// text, except saveLogFile_Info.
        /// </summary>
        private void saveLogFile_Start(string taskId, string text)
        {
            server.Save_DS_log(taskId, System.DateTime.Now.ToString(), text, "start_stop");
        }

        private void saveLogFile_Progress(string taskId, string text)
        {
            server.Save_DS_log(taskId, System.DateTime.Now.ToString(), text, "info");
        }

        /// <summary>
        /// No time text is sent for info entries written through this helper.
        /// </summary>
        private void saveLogFile_Info(string taskId, string text)
        {
            server.Save_DS_log(taskId, "", text, "info");
        }

        private void saveLogFile_Warning(string taskId, string text)
        {
            server.Save_DS_log(taskId, System.DateTime.Now.ToString(), text, "warning");
        }

        private void saveLogFile_Error(string taskId, string text)
        {
            server.Save_DS_log(taskId, System.DateTime.Now.ToString(), text, "error");
        }
    }
}
