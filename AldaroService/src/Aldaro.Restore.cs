/*
 * Runs one task's job for five kinds of work: a zip backup sent to FTP, and restores from a
 * folder, a local zip, an FTP zip and plain FTP. Each runner casts its argument to TaskClass,
 * marks it running, clears the run state and then hands the file work to TaskClass methods,
 * passing the server, the message DataSet and the message table name. Progress and log text come
 * from row 0 of that message table, with %step%, %steps%, %numfiles% and %totalfiles% replaced by
 * live values. Each runner finishes by logging a summary, setting NextRunTime, turning
 * TotalFilesToCopy, TotalFilesCopied, IsWarning and CancelRunning into LastRunStatus, saving
 * results and clearing IsProcessRunning. In this file CollectFiles is called only by the folder
 * restore, to build its paired source and destination lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.ServiceProcess.Design;
using System.Configuration.Install;
using System.ComponentModel;
using System.Data.Common;
using System.Data.OleDb;

using System.IO;

using Ionic.Zip;

namespace Aldaro
{
    public partial class Aldaro : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Zips the source files and sends the zip to the FTP location, then can delete the source
        /// files and empty folders. The stages run in order and each later one is gated: the upload
        /// needs the zip stage to return true, and deletion needs no cancel, every counted file
        /// copied and no warning.
        /// </summary>
        private void RunFtpZipBackup(object _taskInObject)
        {
            // The cast throws InvalidCastException if the argument is not a TaskClass; nothing
            // below guards against that.
            TaskClass taskInObject = (TaskClass)_taskInObject;
            // The backup runner passes 1 here, while every restore runner in this file passes 2.
            SetRunningState(taskInObject, 1);

            taskInObject.dataToRunProcess.CurrentSourcePath = taskInObject.SourceFolder;
            // The FTP destination goes through ExpandDatePlaceholders once per run, so every stage
            // of this run uses the same resolved path.
            taskInObject.dataToRunProcess.CurrentDestinationPath = ExpandDatePlaceholders(taskInObject.Ftp_Dest_Location);

            // NumOfSteps is counted before any work so every %steps% substitution shows the same
            // total: 2, or 3 when DeleteIfCopyIsSuccesful is set.
            int NumOfSteps = 0;
            int Step = 0;

            NumOfSteps = NumOfSteps + 1;        // for Orginize 

            NumOfSteps = NumOfSteps + 1;        //Naijem Mishtane

            if (taskInObject.DeleteIfCopyIsSuccesful == true)
            {
                NumOfSteps = NumOfSteps + 1;    // for Delete
            }


            // Depth counter shared by reference with the tree walk; it starts at 0 so
            // subfolder-level limits are counted from the source root.
            int level = 0;

            //Reset all 
            taskInObject.dataToRunProcess.LastRunTime = taskInObject.dataToRunProcess.NextRunTime;
            // ExecuteDuration and CurrentStatus are cleared before ResetToDefault. Everything
            // below assumes the counters start from their defaults, because CollectFiles and
            // getFileAndFolderList only add to them.
            taskInObject.dataForResultTable.ExecuteDuration = "";
            taskInObject.dataForResultTable.CurrentStatus = "";
            taskInObject.dataForResultTable.ResetToDefault();
            taskInObject.dataToRunProcess.ResetToDefault();

            // Parallel name lists filled by the tree walk; StartNames also drives the deletion
            // stage, so the files deleted are exactly those listed here.
            List<String> StartNames = new List<String>();
            List<String> FinishNames = new List<String>();

            //-------- Orginize -----------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            // All user-facing text is read from row 0 of the message table; the column picks the
            // message and placeholders are filled in with Replace.
            Step = Step + 1;


            taskInObject.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
            // Example: with deletion enabled, Step is 1 and NumOfSteps is 3, so %step% becomes 1
            // and %steps% becomes 3.
            taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%step%", Step.ToString());
            taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%steps%", NumOfSteps.ToString());
            

            saveLogFile_Progress(taskInObject.Id, taskInObject.dataForResultTable.CurrentShortStatus);
            taskInObject.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString();
            saveLogFile_Progress(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message5"].ToString());

            StartNames.Clear();
            FinishNames.Clear();
            // Fills StartNames and FinishNames from the source tree; an empty string is passed
            // where CollectFiles would get a destination folder.
            getFileAndFolderList(taskInObject.dataToRunProcess.CurrentSourcePath, "", ref taskInObject, ref StartNames, ref FinishNames, true, ref level);

            // Stays false unless the zip call returns true, so a cancel before the call or an
            // exception inside it also skips the upload stage and its temp-file cleanup.
            bool CopyToFolderIsSuccess = false;
            try
            {
                if (taskInObject.dataToRunProcess.CancelRunning == false)
                {
                    // Packs the listed files into the temporary zip using the two parallel name
                    // lists.
                    CopyToFolderIsSuccess = taskInObject.StartCopyringFilesToFolderAsBackup_Zip(StartNames, FinishNames, server, true, dataSet, messageTableName);
                    // Zeroing TotalFilesCopied makes the final ladder report Failed when files
                    // were pending, e.g. 10 to copy and 0 copied, and it also blocks the delete
                    // stage, which needs the two counts to be equal.
                    if (CopyToFolderIsSuccess == false) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }

                    // Cancellation can arrive while the call is running, so it is checked again
                    // afterwards to log the abort message.
                    if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                }
            }
            catch (Exception ex) 
            {
                // If the exception came from inside the zip call the flag is still false and the
                // count is cleared; if it came after a true return, the copied count is kept.
                if (CopyToFolderIsSuccess == false) { taskInObject.dataForResultTable.TotalFilesCopied = 0; } 
                // The exception text is appended to the generic error message and not rethrown, so
                // the run still reaches the finish block.
                saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message); 
            }


            //-------- Naijem Mishtane -----------------------
            if (CopyToFolderIsSuccess == true)
            {
                // The upload result is a byte; only 0 is treated as failure here.
                byte ZipIsSuccess = 0;
                try
                {
                    if (taskInObject.dataToRunProcess.CancelRunning == false)
                    {

                        // Step is passed by reference, so the upload call can change it, and the
                        // delete stage continues numbering from whatever value comes back.
                        ZipIsSuccess = taskInObject.StartCopyringFilesToFtp_AsBackup_Zip(server, false, NumOfSteps, ref Step, dataSet, messageTableName);
                        // A zero result clears TotalFilesCopied for the same reasons as after the
                        // zip stage: the status becomes Failed and deletion is skipped.
                        if (ZipIsSuccess == 0) { taskInObject.dataForResultTable.TotalFilesCopied = 0; } 

                        if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                    }
                }
                catch (Exception ex) 
                {
                    if (ZipIsSuccess == 0) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }
                    saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message); 
                }
                // The temporary zip under the common app-data Tmp folder is removed after the
                // upload attempt whether it worked or not; any delete error is swallowed.
                try { System.IO.File.Delete(server.Get_CommonAppDataPath() + "\\" + "Tmp" + "\\" + taskInObject.dataToRunProcess.CurrentDestinationZipName); }
                catch { }
            }

            //-------- Delete -----------------------
            if (taskInObject.dataToRunProcess.CancelRunning == false)
            {
                // Deletion is considered only when the run was not cancelled, every counted file
                // was copied and no warning was raised. Example: 10 to copy with 10 copied and
                // IsWarning false goes ahead; 10 with 9, or any warning, leaves the source files
                // alone.
                if (taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied && taskInObject.dataToRunProcess.IsWarning == false)
                {
                    // The same flag is tested twice: this check only posts the step message, and
                    // the next one does the deleting.
                    if (taskInObject.DeleteIfCopyIsSuccesful == true)
                    {
                        Step = Step + 1;
                        taskInObject.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message3"].ToString();
                        taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%step%", Step.ToString());
                        taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%steps%", NumOfSteps.ToString());

                        saveLogFile_Progress(taskInObject.Id, taskInObject.dataForResultTable.CurrentShortStatus);
                    }


                    if (taskInObject.DeleteIfCopyIsSuccesful == true)
                    {
                        taskInObject.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString();
                        saveLogFile_Progress(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message7"].ToString());
                        // The bar's maximum is the full list length, and ProgressbarValue is
                        // raised for every entry, including files that no longer exist.
                        taskInObject.dataForResultTable.ProgressbarMaximum = StartNames.Count;

                        FileInfo f_;
                        foreach (String FilePathAndName in StartNames)
                        {
                            // Cancel is checked per file, so a cancel during deletion takes effect
                            // before the next file.
                            if (taskInObject.dataToRunProcess.CancelRunning == false)
                            {
                                f_ = new FileInfo(FilePathAndName);
                                // A file that is already gone at delete time is skipped without a
                                // warning.
                                if (f_.Exists == true)
                                {
                                    // Read-only and other attributes are cleared first because a
                                    // read-only file cannot be deleted; any failure sets
                                    // IsWarning, which turns a would-be Success into Warning in
                                    // the status ladder.
                                    try { f_.IsReadOnly = false; f_.Attributes = FileAttributes.Normal; f_.Delete(); }
                                    catch { taskInObject.dataToRunProcess.IsWarning = true; saveLogFile_Warning(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message8"].ToString().Replace("%filename%", FilePathAndName)); }
                                }
                            }
                            else
                            {
                                // On cancel the abort is logged and the loop stops at once; the
                                // remaining files stay in place and the bar stops short.
                                saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString());
                                break;
                            }
                            taskInObject.dataForResultTable.ProgressbarValue += 1;
                        }


                        //-------- Delete Empty Folder --------------------------------
                        if ((taskInObject.dataToRunProcess.CancelRunning == false) && (taskInObject.DeleteEmptyFoldersFromSource == true))
                        {
                            // Empty-folder removal runs only when the deletion loop finished
                            // without a cancel and DeleteEmptyFoldersFromSource is set.
                            taskInObject.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message14"].ToString();
                            saveLogFile_Progress(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message14"].ToString());
                            // level is reset because DeleteEmptyFolders walks the tree again from
                            // the root, using the same depth counting as the collection pass.
                            level = 0;

                            // Starts at the source root with firstItteration true, like the
                            // collection call, and with level back at 0.
                            DeleteEmptyFolders(taskInObject.dataToRunProcess.CurrentSourcePath, ref taskInObject, true, ref level);
                        }
                    }
                    // The bar is forced to 100 of 100 whenever the success gate passed, even when
                    // no deletion was configured.
                    taskInObject.dataForResultTable.ProgressbarMaximum = 100;
                    taskInObject.dataForResultTable.ProgressbarValue = 100;
                }

            }
            //-------- Finish ------------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());
            {
                String MessageStr = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                // %numfiles% receives TotalFilesToCopy and %totalfiles% receives TotalFilesCopied.
                MessageStr = MessageStr.Replace("%numfiles%", taskInObject.dataForResultTable.TotalFilesToCopy.ToString()); MessageStr = MessageStr.Replace("%totalfiles%", taskInObject.dataForResultTable.TotalFilesCopied.ToString());
                // The summary is skipped on cancel; the abort was already logged where it was
                // detected.
                if (taskInObject.dataToRunProcess.CancelRunning == false) { saveLogFile_Info(taskInObject.Id, MessageStr); };

                // SchedulerType 4 gets NextRunTime set to DateTime.MinValue; every other type has
                // CalculateNextRun compute it from the current time, which is also stored in
                // LastRunTimeToColculate.
                if (taskInObject.SchedulerType == 4) { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = System.DateTime.MinValue; }
                else { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = CalculateNextRun(taskInObject, taskInObject.dataToRunProcess.LastRunTimeToColculate ); }

                // First match wins: cancel gives Abort; equal counts give Success, or Warning if
                // IsWarning is set; pending files with none copied give Failed; some copied gives
                // Partly. Example: 10 and 4 is Partly, 0 and 0 is Success. If no branch matches,
                // e.g. 0 to copy but some copied, LastRunStatus keeps its current value.
                if (taskInObject.dataToRunProcess.CancelRunning == true) { taskInObject.dataForResultTable.LastRunStatus = (int) FinishStatus.Abort; }
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == false)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.Success;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == true)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.Warning;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied == 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.Failed;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied > 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.Partly;


                // Only the backup runner copies the result into LastBackupStatus.
                taskInObject.dataForResultTable.LastBackupStatus = taskInObject.dataForResultTable.LastRunStatus;

                // Each notification channel is called when any of its four flags is set; the final
                // status is not checked here, and both counts are passed as strings.
                if ((taskInObject.EmailSucceed == true) || (taskInObject.EmailWarning == true) || (taskInObject.EmailPartly == true) || (taskInObject.EmailFailed == true))
                { SendStatusEmail(taskInObject, taskInObject.dataForResultTable.TotalFilesToCopy.ToString(), taskInObject.dataForResultTable.TotalFilesCopied.ToString()); }

                if ((taskInObject.SmsSucceed == true) || (taskInObject.SmsWarning == true) || (taskInObject.SmsPartly == true) || (taskInObject.SmsFailed == true))
                { SendStatusSms(taskInObject, taskInObject.dataForResultTable.TotalFilesToCopy.ToString(), taskInObject.dataForResultTable.TotalFilesCopied.ToString()); }


                if ((taskInObject.TraySucceed == true) || (taskInObject.TrayWarning == true) || (taskInObject.TrayPartly == true) || (taskInObject.TrayFailed == true))
                { ShowTrayAlarm(taskInObject, taskInObject.dataForResultTable.TotalFilesToCopy.ToString(), taskInObject.dataForResultTable.TotalFilesCopied.ToString()); }

                if ((taskInObject.SoundSucceed == true) || (taskInObject.SoundWarning == true) || (taskInObject.SoundPartly == true) || (taskInObject.SoundFailed == true))
                { PlayAlarmSound(taskInObject, taskInObject.dataForResultTable.TotalFilesToCopy.ToString(), taskInObject.dataForResultTable.TotalFilesCopied.ToString()); }


                // The log and task status are written before IsProcessRunning is cleared, so the
                // task still shows as running while its results are saved.
                WriteLogToFile(taskInObject, false); SaveTaskStatus(taskInObject);

                taskInObject.dataToRunProcess.IsProcessRunning = false;

            }

        }


        /// <summary>
        /// Copies files from CurrentDestinationPath back into CurrentSourcePath: makes sure the
        /// target folder exists, collects the file pairs with CollectFiles, restores them with
        /// StartRestoreFilesFromFolder and records a restore status.
        /// </summary>
        private void RunRestoreFromFolder(object _taskInObject)
        {
            TaskClass taskInObject = (TaskClass)_taskInObject;
            SetRunningState(taskInObject, 2);
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());



            #region :: Ensure if Folder Exist
            // Any error while checking or creating the folders is ignored, and the run continues
            // regardless.
            try
            {
                // The folder checked and created here is CurrentSourcePath, which is the restore
                // target further down.
                System.IO.DirectoryInfo sourceFolder = new System.IO.DirectoryInfo(taskInObject.dataToRunProcess.CurrentSourcePath);
                if (sourceFolder.Exists == false)
                {
                    // Builds the path one segment at a time and creates each missing level.
                    // Example: D:\Data\Set1 is checked as D:, then D:\Data, then D:\Data\Set1.
                    string[] SourceFolderParts = taskInObject.dataToRunProcess.CurrentSourcePath.Split(System.Convert.ToChar("\\"));
                    
                    string CheckUnKnowDirectory = "";
                    foreach (string CurrentDirectory in SourceFolderParts)
                    {
                        if (CheckUnKnowDirectory.Length == 0) CheckUnKnowDirectory = CurrentDirectory;
                        else CheckUnKnowDirectory = CheckUnKnowDirectory + "\\" + CurrentDirectory;
                        System.IO.DirectoryInfo sourceFolder_ = new System.IO.DirectoryInfo(CheckUnKnowDirectory);

                        if (sourceFolder_.Exists == false)
                        {
                            sourceFolder_.Create(); 
                        }

                    }

                }
            }
            catch (Exception) { }
            #endregion


            {
                int NumOfSteps = 0;
                int Step = 0;


                // Only one step is counted for a folder restore, so %steps% shows 1.
                NumOfSteps = NumOfSteps + 1;        // for Orginize 


                //Reset all 
                {
                    taskInObject.dataToRunProcess.LastRunTime = taskInObject.dataToRunProcess.NextRunTime;
                    taskInObject.dataForResultTable.ExecuteDuration = "";
                    taskInObject.dataForResultTable.CurrentStatus = "";
                    // The task state is reset here, and again inside the block below after the
                    // step message is posted.
                    taskInObject.dataForResultTable.ResetToDefault();
                    taskInObject.dataToRunProcess.ResetToDefault();

                    List<String> StartNames = new List<String>();
                    List<String> FinishNames = new List<String>();

                    //-------- Orginize -----------------------
                    {
                        int level = 0;

                        Step = Step + 1;

                        // The restore runners use CRL_Message17 for the step line, where the
                        // backup runner uses CRL_Message3.
                        taskInObject.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message17"].ToString();
                        taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%step%", Step.ToString());
                        taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%steps%", NumOfSteps.ToString());
                        saveLogFile_Progress(taskInObject.Id, taskInObject.dataForResultTable.CurrentShortStatus);



                        //Reset all 
                        taskInObject.dataForResultTable.ResetToDefault();
                        taskInObject.dataToRunProcess.ResetToDefault();


                        taskInObject.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message15"].ToString();
                        saveLogFile_Progress(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message15"].ToString());
                        StartNames.Clear();
                        FinishNames.Clear();

                        // The arguments are swapped relative to a backup: files are read from
                        // CurrentDestinationPath and mapped into CurrentSourcePath, so StartNames
                        // holds the backup copies and FinishNames their restore targets.
                        CollectFiles(taskInObject.dataToRunProcess.CurrentDestinationPath, taskInObject.dataToRunProcess.CurrentSourcePath, ref taskInObject, ref StartNames, ref FinishNames, true, ref level);


                        // An exception here sets IsWarning instead of clearing TotalFilesCopied,
                        // so the counts gathered so far still decide between RestoreWarning,
                        // RestoreFailed and RestorePartly.
                        try
                        {
                            // Collection stops early on cancel; the copy is then skipped and the
                            // run ends as RestoreAbort.
                            if (taskInObject.dataToRunProcess.CancelRunning == false)
                            {
                                taskInObject.dataForResultTable.CurrentStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message6"].ToString();
                                saveLogFile_Progress(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message6"].ToString());

                                // A true return is recorded as IsWarning, which can only move the
                                // final status from RestoreSuccess to RestoreWarning, because the
                                // ladder reads IsWarning only when the counts are equal.
                                if (taskInObject.StartRestoreFilesFromFolder(StartNames, FinishNames, server, dataSet, messageTableName) == true)
                                {
                                    taskInObject.dataToRunProcess.IsWarning = true;
                                }

                                if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                            }
                        }
                        catch (Exception ex) { taskInObject.dataToRunProcess.IsWarning = true; saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message); }
                    }






                    //-------- Finish ------------------------
                    saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());
                    {
                        String MessageStr = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                        MessageStr = MessageStr.Replace("%numfiles%", taskInObject.dataForResultTable.TotalFilesToCopy.ToString()); MessageStr = MessageStr.Replace("%totalfiles%", taskInObject.dataForResultTable.TotalFilesCopied.ToString());
                        if (taskInObject.dataToRunProcess.CancelRunning == false) { saveLogFile_Info(taskInObject.Id, MessageStr); };

                        if (taskInObject.SchedulerType == 4) { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = System.DateTime.MinValue; }
                        else { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = CalculateNextRun(taskInObject, taskInObject.dataToRunProcess.LastRunTimeToColculate); }


                        // Same first-match ladder as the backup runner, mapped to the Restore
                        // values: e.g. 20 collected and 20 copied with no warning gives
                        // RestoreSuccess, and 20 and 7 gives RestorePartly.
                        if (taskInObject.dataToRunProcess.CancelRunning == true) { taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreAbort; }
                        else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == false)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreSuccess;
                        else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == true)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreWarning;
                        else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied == 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreFailed;
                        else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied > 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestorePartly;


                        // Restore runs save through SaveRunResult and pass true to WriteLogToFile,
                        // where the backup runner passes false and calls SaveTaskStatus.
                        SaveRunResult(taskInObject); WriteLogToFile(taskInObject, true);

                        taskInObject.dataToRunProcess.IsProcessRunning = false;


                    }
                }


            }
        }

        /// <summary>
        /// Restores from a local zip in a single step. No file list is collected first: the empty
        /// StartNames and FinishNames lists go straight to StartRestoreFilesFromFolder_Zip.
        /// </summary>
        private void RunRestoreFromZip(object _taskInObject)
        {
            TaskClass taskInObject = (TaskClass)_taskInObject;
            SetRunningState(taskInObject, 2);


            int NumOfSteps = 0;
            int Step = 0;

            NumOfSteps = NumOfSteps + 1;        // for Orginize 




            //Reset all 
            taskInObject.dataToRunProcess.LastRunTime = taskInObject.dataToRunProcess.NextRunTime;
            // ExecuteDuration and CurrentStatus are cleared here, but ResetToDefault runs only
            // after the step message is posted.
            taskInObject.dataForResultTable.ExecuteDuration = "";
            taskInObject.dataForResultTable.CurrentStatus = "";

            List<String> StartNames = new List<String>();
            List<String> FinishNames = new List<String>();

            //-------- Orginize -----------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            Step = Step + 1;


            taskInObject.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message17"].ToString();
            taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%step%", Step.ToString());
            taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%steps%", NumOfSteps.ToString());
            saveLogFile_Progress(taskInObject.Id, taskInObject.dataForResultTable.CurrentShortStatus);


            taskInObject.dataForResultTable.ResetToDefault();
            taskInObject.dataToRunProcess.ResetToDefault();

            StartNames.Clear();
            FinishNames.Clear();

            // Stays false on cancel or when the call throws; the ladder below then reports
            // RestoreFailed unless one of the equal-count checks matched first.
            bool CopyToFolderIsSuccess = false;
            // The catch only logs and leaves TotalFilesCopied as it is; the CopyToFolderIsSuccess
            // test in the ladder covers the failure.
            try
            {
                if (taskInObject.dataToRunProcess.CancelRunning == false)
                {
                    // Called with false as its fourth argument; the FTP zip restore calls the same
                    // method with true.
                    CopyToFolderIsSuccess = taskInObject.StartRestoreFilesFromFolder_Zip(StartNames, FinishNames, server, false, dataSet, messageTableName);
                    if (CopyToFolderIsSuccess == false) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }

                    if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                }
            }
            catch (Exception ex) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message); }





            //-------- Finish ------------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());
            {
                String MessageStr = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                MessageStr = MessageStr.Replace("%numfiles%", taskInObject.dataForResultTable.TotalFilesToCopy.ToString()); MessageStr = MessageStr.Replace("%totalfiles%", taskInObject.dataForResultTable.TotalFilesCopied.ToString());
                if (taskInObject.dataToRunProcess.CancelRunning == false) { saveLogFile_Info(taskInObject.Id, MessageStr); };

                if (taskInObject.SchedulerType == 4) { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = System.DateTime.MinValue; }
                else { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = CalculateNextRun(taskInObject, taskInObject.dataToRunProcess.LastRunTimeToColculate); }



                // RestoreFailed here also covers CopyToFolderIsSuccess being false even when
                // nothing was counted, but the equal-count checks come first, so 0 to copy and 0
                // copied still gives RestoreSuccess or RestoreWarning.
                if (taskInObject.dataToRunProcess.CancelRunning == true) { taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreAbort; }
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == false)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreSuccess;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == true)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreWarning;
                else if (((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied == 0)) || (CopyToFolderIsSuccess == false)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreFailed;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied > 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestorePartly;


                SaveRunResult(taskInObject); WriteLogToFile(taskInObject, true);

                taskInObject.dataToRunProcess.IsProcessRunning = false;

            }

        }





        /// <summary>
        /// Downloads a zip from FTP and restores from it, as two numbered steps. Any temp zip with
        /// the same name is removed before the download, and the temp zip is removed again after
        /// the restore stage, whatever happened.
        /// </summary>
        private void RunRestoreFromFtpZip(object _taskInObject)
        {
            TaskClass taskInObject = (TaskClass)_taskInObject;
            SetRunningState(taskInObject, 2);

            int NumOfSteps = 0;
            int Step = 0;


            // NumOfSteps is 2; Step starts at 0 and goes to the download by reference, and the
            // restore step then adds one to whatever comes back.
            NumOfSteps = NumOfSteps + 1;        // for Get zip file
            NumOfSteps = NumOfSteps + 1;        // for Restore




            //Reset all 
            taskInObject.dataToRunProcess.LastRunTime = taskInObject.dataToRunProcess.NextRunTime;
            taskInObject.dataForResultTable.ExecuteDuration = "";
            taskInObject.dataForResultTable.CurrentStatus = "";
            taskInObject.dataForResultTable.ResetToDefault();
            taskInObject.dataToRunProcess.ResetToDefault();

            List<String> StartNames = new List<String>();
            List<String> FinishNames = new List<String>();

            //-------- Orginize -----------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            StartNames.Clear();
            FinishNames.Clear();


            //---------- Delete Zip file From CommonAppDataPath\Tmp folder If exist --------------
            try { System.IO.File.Delete(server.Get_CommonAppDataPath() + "\\" + "Tmp" + "\\" + taskInObject.dataToRunProcess.CurrentDestinationZipName); }
            catch { }

            //-------- Naijem Mishtane -----------------------
            byte ZipIsSuccess = 0;
            // A zero result or an exception means there is no zip to restore from:
            // TotalFilesCopied is cleared and the restore stage below is skipped.
            try
            {
                if (taskInObject.dataToRunProcess.CancelRunning == false)
                {
                    ZipIsSuccess = taskInObject.StartRestoreFilesFromFtp_Zip(server, false, NumOfSteps, ref Step, dataSet, messageTableName);
                    if (ZipIsSuccess == 0) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }

                    if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                }

            }
            catch (Exception ex)
            {
                if (ZipIsSuccess == 0) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }
                saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message);
                // The catch also removes the temp zip; the later delete tries again, and
                // File.Delete does nothing when the file is already gone.
                try { System.IO.File.Delete(server.Get_CommonAppDataPath() + "\\" + "Tmp" + "\\" + taskInObject.dataToRunProcess.CurrentDestinationZipName); }
                catch { }
            }



            bool RestoreIsSuccess = false;
            // The restore stage runs only when the download returned a nonzero result.
            if (ZipIsSuccess != 0)
            {
                //-------- Restore -----------------------
                Step = Step + 1;
                taskInObject.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message17"].ToString();
                taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%step%", Step.ToString());
                taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%steps%", NumOfSteps.ToString());
                saveLogFile_Progress(taskInObject.Id, taskInObject.dataForResultTable.CurrentShortStatus);





                RestoreIsSuccess = false;
                try
                {
                    if (taskInObject.dataToRunProcess.CancelRunning == false)
                    {
                        // The name lists are still empty here and are passed as they are, with
                        // true as the fourth argument.
                        RestoreIsSuccess = taskInObject.StartRestoreFilesFromFolder_Zip(StartNames, FinishNames, server, true, dataSet, messageTableName);
                        if (RestoreIsSuccess == false) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }

                        if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                    }
                }
                catch (Exception ex)
                {
                    if (RestoreIsSuccess == false) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }
                    saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message);
                }


            }

            // Runs on every path after the two stages; any delete error is ignored.
            try { System.IO.File.Delete(server.Get_CommonAppDataPath() + "\\" + "Tmp" + "\\" + taskInObject.dataToRunProcess.CurrentDestinationZipName); }
            catch { }

            //-------- Finish ------------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());
            {
                String MessageStr = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                MessageStr = MessageStr.Replace("%numfiles%", taskInObject.dataForResultTable.TotalFilesToCopy.ToString()); MessageStr = MessageStr.Replace("%totalfiles%", taskInObject.dataForResultTable.TotalFilesCopied.ToString());
                if (taskInObject.dataToRunProcess.CancelRunning == false) { saveLogFile_Info(taskInObject.Id, MessageStr); };

                if (taskInObject.SchedulerType == 4) { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = System.DateTime.MinValue; }
                else { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = CalculateNextRun(taskInObject, taskInObject.dataToRunProcess.LastRunTimeToColculate); }



                // First-match restore ladder: e.g. 5 expected and 0 copied after a failed download
                // gives RestoreFailed, and 5 and 5 with no warning gives RestoreSuccess.
                if (taskInObject.dataToRunProcess.CancelRunning == true) { taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreAbort; }
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == false)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreSuccess;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == true)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreWarning;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied == 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreFailed;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied > 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestorePartly;


                SaveRunResult(taskInObject); WriteLogToFile(taskInObject, true);

                taskInObject.dataToRunProcess.IsProcessRunning = false;


            }
        }

        /// <summary>
        /// Restores directly from FTP in one step. StartRestoreFilesFromFtp gets the empty name
        /// lists, the step counters and the message table, and returns a byte that is treated as
        /// failure when 0.
        /// </summary>
        private void RunRestoreFromFtp(object _taskInObject)
        {
            TaskClass taskInObject = (TaskClass)_taskInObject;
            SetRunningState(taskInObject, 2);

            int NumOfSteps = 0;
            int Step = 0;


            NumOfSteps = NumOfSteps + 1;        // for Orginize 




            //Reset all 
            taskInObject.dataToRunProcess.LastRunTime = taskInObject.dataToRunProcess.NextRunTime;
            taskInObject.dataForResultTable.ExecuteDuration = "";
            taskInObject.dataForResultTable.CurrentStatus = "";
            taskInObject.dataForResultTable.ResetToDefault();
            taskInObject.dataToRunProcess.ResetToDefault();

            List<String> StartNames = new List<String>();
            List<String> FinishNames = new List<String>();

            //-------- Orginize -----------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message1"].ToString());
            Step = Step + 1;


            taskInObject.dataForResultTable.CurrentShortStatus = dataSet.Tables[messageTableName].Rows[0]["CRL_Message17"].ToString();
            taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%step%", Step.ToString());
            taskInObject.dataForResultTable.CurrentShortStatus = taskInObject.dataForResultTable.CurrentShortStatus.Replace("%steps%", NumOfSteps.ToString());
            saveLogFile_Progress(taskInObject.Id, taskInObject.dataForResultTable.CurrentShortStatus);




            byte RestoreIsSuccess = 0;
            try
            {
                if (taskInObject.dataToRunProcess.CancelRunning == false)
                {
                    // Step is passed by reference, so the restore call can change the step
                    // numbering it reports.
                    RestoreIsSuccess = taskInObject.StartRestoreFilesFromFtp(StartNames, FinishNames, server, false, NumOfSteps, ref Step, dataSet, messageTableName);
                    // A zero result clears TotalFilesCopied, so pending files end as
                    // RestoreFailed, e.g. 8 expected and 0 copied.
                    if (RestoreIsSuccess == 0) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }

                    if (taskInObject.dataToRunProcess.CancelRunning == true) { saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message9"].ToString()); }
                }

            }
            catch (Exception ex)
            {
                if (RestoreIsSuccess == 0) { taskInObject.dataForResultTable.TotalFilesCopied = 0; }
                saveLogFile_Error(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message13"].ToString() + " " + ex.Message);
            }


            //-------- Finish ------------------------
            saveLogFile_Start(taskInObject.Id, dataSet.Tables[messageTableName].Rows[0]["CRL_Message11"].ToString());
            {
                String MessageStr = dataSet.Tables[messageTableName].Rows[0]["CRL_Message12"].ToString();
                MessageStr = MessageStr.Replace("%numfiles%", taskInObject.dataForResultTable.TotalFilesToCopy.ToString()); MessageStr = MessageStr.Replace("%totalfiles%", taskInObject.dataForResultTable.TotalFilesCopied.ToString());
                // The summary is skipped on cancel; the abort was already logged where it was
                // detected.
                if (taskInObject.dataToRunProcess.CancelRunning == false) { saveLogFile_Info(taskInObject.Id, MessageStr); };

                if (taskInObject.SchedulerType == 4) { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = System.DateTime.MinValue; }
                else { taskInObject.dataToRunProcess.LastRunTimeToColculate = System.DateTime.Now; taskInObject.dataToRunProcess.NextRunTime = CalculateNextRun(taskInObject, taskInObject.dataToRunProcess.LastRunTimeToColculate); }



                // Same first-match ladder as the other restore runners; a cancel always wins and
                // gives RestoreAbort.
                if (taskInObject.dataToRunProcess.CancelRunning == true) { taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreAbort; }
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == false)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreSuccess;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy == taskInObject.dataForResultTable.TotalFilesCopied) && (taskInObject.dataToRunProcess.IsWarning == true)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreWarning;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied == 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestoreFailed;
                else if ((taskInObject.dataForResultTable.TotalFilesToCopy > 0) && (taskInObject.dataForResultTable.TotalFilesCopied > 0)) taskInObject.dataForResultTable.LastRunStatus = (int)FinishStatus.RestorePartly;




                SaveRunResult(taskInObject); WriteLogToFile(taskInObject, true);

                // Cleared last, after SaveRunResult and WriteLogToFile have run.
                taskInObject.dataToRunProcess.IsProcessRunning = false;

            }


        }
        /// <summary>
        /// Walks a folder tree and adds each file that passes the folder filter, file filter and
        /// attribute checks to StartNames, with its mapped path under _destinationFolder added to
        /// FinishNames. It also adds to TotalFilesToCopy and ALL_FILES_LENGTH, and creates
        /// destination folders for accepted subfolders as it goes.
        /// </summary>
        private void CollectFiles(String _sourceFolder, String _destinationFolder, ref TaskClass _taskInObject, ref List<String> StartNames, ref List<String> FinishNames, bool firstItteration, ref int level)
        {
            TaskClass taskInObject = _taskInObject;
            // Checked on entry to every folder, so a cancel stops the walk at the next folder.
            if (taskInObject.dataToRunProcess.CancelRunning == true) { return; }

            DirectoryInfo sourceFolder = new System.IO.DirectoryInfo(_sourceFolder);
            DirectoryInfo destinationFolder = new System.IO.DirectoryInfo(_destinationFolder);
            // Any exception in this folder, such as access denied from GetFiles, sets IsWarning
            // and logs its message; files already added stay in the lists, and each recursive call
            // has its own catch, so sibling folders are still walked.
            try
            {
                // The root folder skips the folder filter and is never created; filtering and
                // creation apply only to subfolders.
                if (firstItteration == false)
                {
                    bool FolderCanCopy = true;
                    {
                        String[] folderFilters = null;

                        // FolderFilter is a comma list matched against the folder's own name,
                        // trimmed and case-insensitive.
                        if ((taskInObject.FolderFilter).Length > 0)
                        { folderFilters = (taskInObject.FolderFilter).Split(System.Convert.ToChar(",")); }

                        if ((folderFilters != null) && (folderFilters.Length > 0))
                        {
                            // Include mode starts at false and a match turns it on; exclude mode
                            // starts at true and a match turns it off. Example: with FolderFilter
                            // "bin, obj" in exclude mode, a folder named Bin is skipped along with
                            // everything beneath it.
                            FolderCanCopy = (taskInObject.FolderFilterIsInclude == true) ? false : true;

                            for (System.Int32 j = 0; j < folderFilters.Length; j++)
                            {
                                if (sourceFolder.Name.ToLower() == folderFilters[j].Trim().ToLower()) { FolderCanCopy = taskInObject.FolderFilterIsInclude == true ? true : false; break; }
                            }
                        }
                    }
                    // Returning here skips the folder's files and its whole subtree.
                    if (FolderCanCopy == false) { return; }

                    // Destination folders are created during collection, so an accepted folder
                    // with no accepted files still ends up created.
                    if (destinationFolder.Exists == false) { destinationFolder.Create(); }
                }



                FileInfo[] getFilesInfo = sourceFolder.GetFiles();

                #region ::  Make File Filter


                String[] fileFilters = null;
                if ((taskInObject.FileFilter).Length > 0)
                { fileFilters = (taskInObject.FileFilter).Split(System.Convert.ToChar(",")); }
                #endregion

                foreach (FileInfo file in getFilesInfo)
                {
                    bool FileCanCopy = true;

                    #region :: Check Include Exclude ...

                    // destinationFolder is the caller's path plus this subfolder's name, so the
                    // mapped path keeps the same relative layout.
                    String FullFinishFileName = destinationFolder.FullName + "\\" + file.Name;
                    FileInfo FullFinishFileInfo = new FileInfo(FullFinishFileName);

                    if ((fileFilters != null) && (fileFilters.Length > 0))
                    {
                        // Same include and exclude logic as the folder filter, applied to each
                        // file.
                        FileCanCopy = (taskInObject.FileFilterIsInclude == true) ? false : true;

                        for (System.Int32 k = 0; k < fileFilters.Length; k++)
                        {
                            // An entry starting with *. matches on extension: "*.LOG" becomes
                            // ".log" and is compared with the lowercased Extension. Any other
                            // entry must equal the whole file name, so a pattern like "a*.txt" is
                            // compared literally.
                            if (fileFilters[k].Trim().ToLower().StartsWith("*."))
                            {
                                if (file.Extension.ToLower() != fileFilters[k].Trim().ToLower().Substring(1)) { continue; }
                                FileCanCopy = (taskInObject.FileFilterIsInclude == true) ? true : false; break;
                            }
                            else if (file.Name.ToLower() == fileFilters[k].Trim().ToLower()) { FileCanCopy = (taskInObject.FileFilterIsInclude == true) ? true : false; break; }
                        }
                    }
                    #endregion



                    #region :: By File Atrribute Option

                    if (FileCanCopy == true)
                    {
                        // Attribute checks run only for files that passed the name filter and look
                        // for the flag's name in the attribute string; the else-if chain stops at
                        // the first reason to skip.
                        if (((taskInObject.SkipHidden) == true) && (file.Attributes.ToString().Contains(FileAttributes.Hidden.ToString()) == true)) { FileCanCopy = false; }
                        else if (((taskInObject.SkipReadOnly) == true) && (file.Attributes.ToString().Contains(FileAttributes.ReadOnly.ToString()) == true)) { FileCanCopy = false; }
                        else if (((taskInObject.SkipSystem) == true) && (file.Attributes.ToString().Contains(FileAttributes.System.ToString()) == true)) { FileCanCopy = false; }
                    }
                    #endregion






                    if (FileCanCopy == true)
                    {
                        // Source and destination are added together, so index i in both lists
                        // always describes the same file.
                        StartNames.Add(sourceFolder.FullName + "\\" + file.Name);
                        FinishNames.Add(destinationFolder.FullName + "\\" + file.Name);
                        taskInObject.dataForResultTable.TotalFilesToCopy += 1;
                        // File.Length is converted to UInt64 and summed as the run's total byte
                        // count.
                        taskInObject.dataToRunProcess.ALL_FILES_LENGTH += System.Convert.ToUInt64(file.Length);
                    }
                }


                {
                    DirectoryInfo[] getSubDirectoryInfoList = new System.IO.DirectoryInfo(_sourceFolder).GetDirectories();

                    // IncludeSubFolder 0 recurses to any depth without touching level; 1 recurses
                    // only while level is below SubFolderLevel; any other value collects this
                    // folder's files only.
                    if (taskInObject.IncludeSubFolder == 0)
                    {
                        foreach (DirectoryInfo SubDir in getSubDirectoryInfoList)
                        {
                            CollectFiles(SubDir.FullName, _destinationFolder + "\\" + SubDir.Name, ref taskInObject, ref StartNames, ref FinishNames, false, ref level);
                        }
                    }
                    else if ((taskInObject.IncludeSubFolder == 1) && (level < taskInObject.SubFolderLevel))
                    {
                        // level is raised before descending and lowered after, so it tracks depth.
                        // Example: with SubFolderLevel 2 the root is walked at level 0, its
                        // children at 1 and its grandchildren at 2, and the grandchildren go no
                        // deeper.
                        level = level + 1;
                        foreach (DirectoryInfo SubDir in getSubDirectoryInfoList)
                        {
                            CollectFiles(SubDir.FullName, _destinationFolder + "\\" + SubDir.Name, ref taskInObject, ref StartNames, ref FinishNames, false, ref level);
                        }
                        level = level - 1;
                    }
                }



            }
            catch (Exception ex) { taskInObject.dataToRunProcess.IsWarning = true; saveLogFile_Warning(taskInObject.Id, ex.Message); }
        }

    }
}
