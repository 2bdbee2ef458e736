/*
 * Runs one scheduling pass each time a one-shot timer fires. The pass reloads the language setting
 * and, when the server's version number for the main data set has changed, brings the in-memory
 * tasks list in line with the task table by updating, removing and adding tasks. Each task is then
 * checked against the server's cancel, manual-start and startup lists, the stopping state and its
 * NextRunTime; a due task is marked running and its backup, restore or sync method is queued on
 * the thread pool. A status row for every task is written into taskStatusTable and saved to the
 * server. At the end the timer is restarted, or Windows is shut down once stopping is in progress
 * and no task is active.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Data;
using System.Timers;
using System.Data.SqlClient;
using System.Threading;
using Ionic.Zip;
using Verifide.ServiceUtils;

using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.Net.Mail;

namespace Aldaro {
    public partial class Aldaro : ServiceBase {

        #region Other Functions

        /// <summary>
        /// This is the timer function, parent of all backups.
        /// </summary>
        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e) {

            // The tick is skipped while cleaning is in progress. The one-shot timer is restarted
            // first, so scheduling goes on once the cleanup ends.
            if (isCleaning) { runTimer.Start(); return; }

            // isIdle stays false while the tick runs. At the end it is set to
            // noTaskRunning, which is true only if no task was running or started.
            isIdle = false;

            #region Kontrol Service language

            // The settings are read under locker_DS_Service_Settings. Copy() duplicates both
            // schema and rows, so serviceSettings stays readable after the lock is released even
            // if the server changes its own data set.
            Monitor.Enter(locker_DS_Service_Settings);
            try {
                // serviceSettings is replaced on every tick, so a setting changed on the server
                // takes effect at the next timer tick.
                serviceSettings = server.Get_DS_ServiceSettings().Copy();

                // Rows.Find looks up by the primary key of the first table and needs one to be
                // defined. Here it returns the row whose key is "Language", or null.
                DataRow drLanguage = serviceSettings.Tables[0].Rows.Find("Language");
                // When there is no Language row, messageTableName keeps the value it had from an
                // earlier tick.
                if (drLanguage != null) {
                    // The Value cell is turned into text with ToString(). A DBNull cell therefore
                    // gives an empty string rather than throwing.
                    messageTableName = drLanguage["Value"].ToString();
                }
            }
            finally {
                // The finally block releases the settings lock even if the fetch or the lookup
                // throws.
                Monitor.Exit(locker_DS_Service_Settings);
            }
            #endregion

            #region ds_Main değişmiş ise kontrol et
            // DS_Main_Number works as a change counter. The merge below costs tasks × rows
            // comparisons, and it runs only when the server's counter differs from the one stored
            // at the last merge. On ticks with no change, the existing tasks and their runtime
            // state are used as they are.
            if (DS_Main_Number != server._Get_DS_Main_Number) {
                // locker_DS_Main is held for the whole merge, including the wait for a removed
                // task's worker to stop further down.
                Monitor.Enter(locker_DS_Main);
                try {
                    taskTable = server.Get_DS_Main();
                    // The server's counter is stored right after the table is fetched. That pairs
                    // the stored number with the table this merge uses.
                    DS_Main_Number = server._Get_DS_Main_Number;

                    #region Task listemizden aktif listede olmayanları temizleme
                    // First pass over the in-memory tasks. Each task is matched to a table row by
                    // comparing its Id with the row's Id cell as text. A matched task gets every
                    // configuration column copied over. Its runtime objects, dataToRunProcess and
                    // dataForResultTable, are kept, so progress and history survive an edit.
                    for (int i = 0; i < tasks.Count; i++) {
                        bool isExistInMainDS = false;
                        for (int j = 0; j < taskTable.Tables[0].Rows.Count; j++) {
                            // The inner loop stops at the first row with a matching Id. If the
                            // table holds the same Id twice, only the first of those rows updates
                            // the task.
                            if (tasks[i].Id == taskTable.Tables[0].Rows[j]["Id"].ToString()) {
                                #region Aktif görevlerde güncelleme yapılacaklar geliyor...
                                // The Convert.To* calls throw on DBNull or on text that does not
                                // parse, so every numeric and boolean column must hold a value.
                                // String columns go through ToString() and turn DBNull into an
                                // empty string.
                                tasks[i].TaskDirection = Convert.ToByte(taskTable.Tables[0].Rows[j]["TaskDirection"]);
                                tasks[i].Name = taskTable.Tables[0].Rows[j]["Name"].ToString();
                                tasks[i].TaskType = Convert.ToByte(taskTable.Tables[0].Rows[j]["TaskType"]);
                                tasks[i].Enabled = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["Enabled"]);
                                tasks[i].SourceFolder = taskTable.Tables[0].Rows[j]["SourceFolder"].ToString();
                                tasks[i].IncludeSubFolder = Convert.ToByte(taskTable.Tables[0].Rows[j]["IncludeSubFolder"]);
                                tasks[i].SubFolderLevel = Convert.ToInt32(taskTable.Tables[0].Rows[j]["SubFolderLevel"]);
                                tasks[i].FolderFilter = taskTable.Tables[0].Rows[j]["FolderFilter"].ToString();
                                tasks[i].FolderFilterIsInclude = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["FolderFilterIsInclude"]);
                                tasks[i].FileFilter = taskTable.Tables[0].Rows[j]["FileFilter"].ToString();
                                tasks[i].FileFilterIsInclude = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["FileFilterIsInclude"]);
                                tasks[i].DestinationFolder = taskTable.Tables[0].Rows[j]["DestinationFolder"].ToString();
                                tasks[i].ArchiveFolder = taskTable.Tables[0].Rows[j]["archiveFolder"].ToString();
                                tasks[i].ActionIfDestinationFileExists = Convert.ToByte(taskTable.Tables[0].Rows[j]["ActionIfDestinationFileExists"]);
                                tasks[i].ZipCompression = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["zipCompression"]);
                                tasks[i].ZipCompressionQuality = Convert.ToByte(taskTable.Tables[0].Rows[j]["CompressionQuality"]);
                                tasks[i].ZipEncryptionMethod = Convert.ToByte(taskTable.Tables[0].Rows[j]["EncryptionMethod"]);
                                tasks[i].ZipPassword = taskTable.Tables[0].Rows[j]["zipPassword"].ToString();
                                tasks[i].DeleteIfNotExistsInSource = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["deleteIfNotExistsInSource"]);
                                tasks[i].DeleteIfCopyIsSuccesful = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["deleteIfCopyIsSuccesful"]);
                                tasks[i].DeleteEmptyFoldersFromDestination = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["deleteEmptyFoldersFromDestination"]);
                                tasks[i].DeleteEmptyFoldersFromSource = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["deleteEmptyFoldersFromSource"]);
                                tasks[i].SkipHidden = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["skipHidden"]);
                                tasks[i].SkipSystem = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["skipSystem"]);
                                tasks[i].SkipReadOnly = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["skipReadOnly"]);
                                tasks[i].SyncDirection = Convert.ToByte(taskTable.Tables[0].Rows[j]["syncDirection"]);
                                tasks[i].SyncDeleteNotExists = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["syncDeleteNotExists"]);
                                tasks[i].SyncMirrorAction = Convert.ToByte(taskTable.Tables[0].Rows[j]["syncMirrorAction"]);
                                tasks[i].Ftp_Dest_Protocol = Convert.ToByte(taskTable.Tables[0].Rows[j]["ftp_Dest_Protocol"]);
                                tasks[i].Ftp_Dest_HostAddress = taskTable.Tables[0].Rows[j]["ftp_Dest_HostAddress"].ToString(); 
                                tasks[i].Ftp_Dest_HostPort = Convert.ToInt32(taskTable.Tables[0].Rows[j]["ftp_Dest_HostPort"]);
                                tasks[i].Ftp_Dest_UserName = taskTable.Tables[0].Rows[j]["ftp_Dest_UserName"].ToString();
                                tasks[i].Ftp_Dest_UserPassword = taskTable.Tables[0].Rows[j]["ftp_Dest_UserPassword"].ToString();
                                tasks[i].Ftp_Dest_Location = taskTable.Tables[0].Rows[j]["ftp_Dest_Location"].ToString();
                                tasks[i].Ftp_Dest_IsPassiveMode = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["ftp_Dest_IsPassiveMode"]);
                                tasks[i].Ftp_Dest_TransferMode = Convert.ToByte(taskTable.Tables[0].Rows[j]["ftp_Dest_TransferMode"]);
                                tasks[i].Ftp_Dest_ProxyMethod = Convert.ToByte(taskTable.Tables[0].Rows[j]["ftp_Dest_ProxyMethod"]);
                                tasks[i].Ftp_Dest_ProxyHostname = taskTable.Tables[0].Rows[j]["ftp_Dest_ProxyHostname"].ToString();
                                tasks[i].Ftp_Dest_ProxyPort = Convert.ToInt32(taskTable.Tables[0].Rows[j]["ftp_Dest_ProxyPort"]);
                                tasks[i].Ftp_Dest_ProxyAuth = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["ftp_Dest_ProxyAuth"]);
                                tasks[i].Ftp_Dest_ProxyUsername = taskTable.Tables[0].Rows[j]["ftp_Dest_ProxyUsername"].ToString();
                                tasks[i].Ftp_Dest_ProxyPassword = taskTable.Tables[0].Rows[j]["ftp_Dest_ProxyPassword"].ToString();
                                tasks[i].SFtp_Dest_ProxyMethod = Convert.ToByte(taskTable.Tables[0].Rows[j]["sftp_Dest_ProxyMethod"]);
                                tasks[i].SFtp_Dest_ProxyHostname = taskTable.Tables[0].Rows[j]["sftp_Dest_ProxyHostname"].ToString();
                                tasks[i].SFtp_Dest_ProxyPort = Convert.ToInt32(taskTable.Tables[0].Rows[j]["sftp_Dest_ProxyPort"]);
                                tasks[i].SFtp_Dest_ProxyAuth = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["sftp_Dest_ProxyAuth"]);
                                tasks[i].SFtp_Dest_ProxyUsername = taskTable.Tables[0].Rows[j]["sftp_Dest_ProxyUsername"].ToString();
                                tasks[i].SFtp_Dest_ProxyPassword = taskTable.Tables[0].Rows[j]["sftp_Dest_ProxyPassword"].ToString();
                                tasks[i].SchedulerType = Convert.ToByte(taskTable.Tables[0].Rows[j]["SchedulerType"]);
                                tasks[i].SchedulerType0_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[j]["SchedulerType0_ExecuteEvery"]);
                                tasks[i].SchedulerType1_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[j]["SchedulerType1_ExecuteAt"]);
                                tasks[i].SchedulerType2_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[j]["SchedulerType2_ExecuteAt"]);
                                tasks[i].SchedulerType2_ExecuteEveryEnabled = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_ExecuteEveryEnabled"]);
                                tasks[i].SchedulerType2_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[j]["SchedulerType2_ExecuteEvery"]);
                                tasks[i].SchedulerType2_Day1 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day1"]);
                                tasks[i].SchedulerType2_Day2 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day2"]);
                                tasks[i].SchedulerType2_Day3 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day3"]);
                                tasks[i].SchedulerType2_Day4 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day4"]);
                                tasks[i].SchedulerType2_Day5 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day5"]);
                                tasks[i].SchedulerType2_Day6 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day6"]);
                                tasks[i].SchedulerType2_Day7 = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType2_Day7"]);
                                tasks[i].SchedulerType3_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[j]["SchedulerType3_ExecuteAt"]);
                                tasks[i].SchedulerType3_ExecuteEveryEnabled = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerType3_ExecuteEveryEnabled"]);
                                tasks[i].SchedulerType3_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[j]["SchedulerType3_ExecuteEvery"]);
                                tasks[i].SchedulerType3_Day = Convert.ToByte(taskTable.Tables[0].Rows[j]["SchedulerType3_Day"]);
                                tasks[i].SchedulerStartup = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerStartup"]);
                                tasks[i].SchedulerShutdown = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SchedulerShutdown"]);
                                tasks[i].EmailRecepients = taskTable.Tables[0].Rows[j]["EmailRecepients"].ToString();
                                tasks[i].EmailSubject = taskTable.Tables[0].Rows[j]["EmailSubject"].ToString();
                                tasks[i].EmailText = taskTable.Tables[0].Rows[j]["EmailText"].ToString();
                                tasks[i].EmailSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["EmailSucceed"]);
                                tasks[i].EmailWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["EmailWarning"]);
                                tasks[i].EmailPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["EmailPartly"]);
                                tasks[i].EmailFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["EmailFailed"]);
                                tasks[i].SoundSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SoundSucceed"]);
                                tasks[i].SoundWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SoundWarning"]);
                                tasks[i].SoundPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SoundPartly"]);
                                tasks[i].SoundFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SoundFailed"]);
                                tasks[i].SoundSucceedFile = taskTable.Tables[0].Rows[j]["SoundSucceedFile"].ToString();
                                tasks[i].SoundWarningFile = taskTable.Tables[0].Rows[j]["SoundWarningFile"].ToString();
                                tasks[i].SoundPartlyFile = taskTable.Tables[0].Rows[j]["SoundPartlyFile"].ToString();
                                tasks[i].SoundFailedFile = taskTable.Tables[0].Rows[j]["SoundFailedFile"].ToString();
                                tasks[i].TraySucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["TraySucceed"]);
                                tasks[i].TrayWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["TrayWarning"]);
                                tasks[i].TrayPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["TrayPartly"]);
                                tasks[i].TrayFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["TrayFailed"]);
                                tasks[i].TrayText = taskTable.Tables[0].Rows[j]["TrayText"].ToString();
                                tasks[i].SmsRecepients = taskTable.Tables[0].Rows[j]["SmsRecepients"].ToString();
                                tasks[i].SmsText = taskTable.Tables[0].Rows[j]["SmsText"].ToString();
                                tasks[i].SmsSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SmsSucceed"]);
                                tasks[i].SmsWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SmsWarning"]);
                                tasks[i].SmsPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SmsPartly"]);
                                tasks[i].SmsFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[j]["SmsFailed"]);
                                // The next run is worked out again from LastRunTimeToColculate,
                                // the reference time kept from earlier. A schedule edit therefore
                                // moves the upcoming run at once instead of after the next
                                // execution.
                                tasks[i].dataToRunProcess.NextRunTime = CalculateNextRun(tasks[i], tasks[i].dataToRunProcess.LastRunTimeToColculate);
                                #endregion
                                // Only tasks that reach this flag stay in the list. Every other
                                // task is removed by the block below.
                                isExistInMainDS = true;
                                break;
                            }
                        }
                        // The task's Id is no longer in the table. If its worker is running, it is
                        // first asked to cancel. The loop then waits until IsProcessRunning turns
                        // false, so the task is removed only after its worker has finished.
                        if (!isExistInMainDS) {
                            if (tasks[i].dataToRunProcess.IsProcessRunning)
                                tasks[i].dataToRunProcess.CancelRunning = true;
                            // The wait happens while locker_DS_Main is held and inside the timer
                            // callback. No further merge and no scheduling take place until the
                            // worker clears its running flag.
                            do {
                                //wait for process finish
                            } while (tasks[i].dataToRunProcess.IsProcessRunning);
                            // The removed task's log entries are deleted on the server before the
                            // object leaves the list.
                            server.Delete_TaskFromLogs(tasks[i].Id);
                            tasks.RemoveAt(i);
                            // RemoveAt shifts later items down by one, so i is stepped back to
                            // check the item that moved into this slot. Example: tasks [A, B, C]
                            // with B removed at i = 1 leaves C at index 1; i-- then the loop's i++
                            // brings i back to 1, so C is checked.
                            i--;
                        }
                    }
                    #endregion

                    #region Main DS de olup aktif listede görev olmayanları yeniden ekliyoruz
                    // Second pass over the table rows. Tasks that already existed were updated in
                    // the first pass, so only rows whose Id matches no task create a new
                    // TaskClass.
                    for (int i = 0; i < taskTable.Tables[0].Rows.Count; i++) {
                        bool isExist = false;
                        for (int j = 0; j < tasks.Count; j++) {
                            // New tasks are appended to tasks inside this loop. A second row with
                            // an Id just added therefore finds it and is skipped, so duplicate Ids
                            // yield one task built from the first such row.
                            if (tasks[j].Id == taskTable.Tables[0].Rows[i]["Id"].ToString()) {
                                isExist = true;
                                break;
                            }
                        }

                        if (!isExist) {
                            // A new task gets every configuration column set, in the same
                            // column-to-field mapping as the update block above.
                            TaskClass task = new TaskClass();
                            task.TaskDirection = Convert.ToByte(taskTable.Tables[0].Rows[i]["TaskDirection"]);
                            task.Id = taskTable.Tables[0].Rows[i]["Id"].ToString();
                            task.Name = taskTable.Tables[0].Rows[i]["Name"].ToString();
                            task.TaskType = Convert.ToByte(taskTable.Tables[0].Rows[i]["TaskType"]);
                            task.Enabled = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["Enabled"]);
                            task.SourceFolder = taskTable.Tables[0].Rows[i]["SourceFolder"].ToString();
                            task.IncludeSubFolder = Convert.ToByte(taskTable.Tables[0].Rows[i]["IncludeSubFolder"]);
                            task.SubFolderLevel = Convert.ToInt32(taskTable.Tables[0].Rows[i]["SubFolderLevel"]);
                            task.FolderFilter = taskTable.Tables[0].Rows[i]["FolderFilter"].ToString();
                            task.FolderFilterIsInclude = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["FolderFilterIsInclude"]);
                            task.FileFilter = taskTable.Tables[0].Rows[i]["FileFilter"].ToString();
                            task.FileFilterIsInclude = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["FileFilterIsInclude"]);
                            task.DestinationFolder = taskTable.Tables[0].Rows[i]["DestinationFolder"].ToString();
                            task.ArchiveFolder = taskTable.Tables[0].Rows[i]["archiveFolder"].ToString();
                            task.ActionIfDestinationFileExists = Convert.ToByte(taskTable.Tables[0].Rows[i]["ActionIfDestinationFileExists"]);
                            task.ZipCompression = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["zipCompression"]);
                            task.ZipCompressionQuality = Convert.ToByte(taskTable.Tables[0].Rows[i]["CompressionQuality"]);
                            task.ZipEncryptionMethod = Convert.ToByte(taskTable.Tables[0].Rows[i]["EncryptionMethod"]);
                            task.ZipPassword = taskTable.Tables[0].Rows[i]["zipPassword"].ToString();
                            task.DeleteIfNotExistsInSource = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteIfNotExistsInSource"]);
                            task.DeleteIfCopyIsSuccesful = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteIfCopyIsSuccesful"]);
                            task.DeleteEmptyFoldersFromDestination = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteEmptyFoldersFromDestination"]);
                            task.DeleteEmptyFoldersFromSource = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteEmptyFoldersFromSource"]);
                            task.SkipHidden = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["skipHidden"]);
                            task.SkipSystem = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["skipSystem"]);
                            task.SkipReadOnly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["skipReadOnly"]);
                            task.SyncDirection = Convert.ToByte(taskTable.Tables[0].Rows[i]["syncDirection"]);
                            task.SyncDeleteNotExists = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["syncDeleteNotExists"]);
                            task.SyncMirrorAction = Convert.ToByte(taskTable.Tables[0].Rows[i]["syncMirrorAction"]);
                            task.Ftp_Dest_Protocol = Convert.ToByte(taskTable.Tables[0].Rows[i]["ftp_Dest_Protocol"]);
                            task.Ftp_Dest_HostAddress = taskTable.Tables[0].Rows[i]["ftp_Dest_HostAddress"].ToString();
                            task.Ftp_Dest_HostPort = Convert.ToInt32(taskTable.Tables[0].Rows[i]["ftp_Dest_HostPort"]);
                            task.Ftp_Dest_UserName = taskTable.Tables[0].Rows[i]["ftp_Dest_UserName"].ToString();
                            task.Ftp_Dest_UserPassword = taskTable.Tables[0].Rows[i]["ftp_Dest_UserPassword"].ToString();
                            task.Ftp_Dest_Location = taskTable.Tables[0].Rows[i]["ftp_Dest_Location"].ToString();
                            task.Ftp_Dest_IsPassiveMode = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["ftp_Dest_IsPassiveMode"]);
                            task.Ftp_Dest_TransferMode = Convert.ToByte(taskTable.Tables[0].Rows[i]["ftp_Dest_TransferMode"]);
                            task.Ftp_Dest_ProxyMethod = Convert.ToByte(taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyMethod"]);
                            task.Ftp_Dest_ProxyHostname = taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyHostname"].ToString();
                            task.Ftp_Dest_ProxyPort = Convert.ToInt32(taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyPort"]);
                            task.Ftp_Dest_ProxyAuth = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyAuth"]);
                            task.Ftp_Dest_ProxyUsername = taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyUsername"].ToString();
                            task.Ftp_Dest_ProxyPassword = taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyPassword"].ToString();
                            task.SFtp_Dest_ProxyMethod = Convert.ToByte(taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyMethod"]);
                            task.SFtp_Dest_ProxyHostname = taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyHostname"].ToString();
                            task.SFtp_Dest_ProxyPort = Convert.ToInt32(taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyPort"]);
                            task.SFtp_Dest_ProxyAuth = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyAuth"]);
                            task.SFtp_Dest_ProxyUsername = taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyUsername"].ToString();
                            task.SFtp_Dest_ProxyPassword = taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyPassword"].ToString();
                            task.SchedulerType = Convert.ToByte(taskTable.Tables[0].Rows[i]["SchedulerType"]);
                            task.SchedulerType0_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType0_ExecuteEvery"]);
                            task.SchedulerType1_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType1_ExecuteAt"]);
                            task.SchedulerType2_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType2_ExecuteAt"]);
                            task.SchedulerType2_ExecuteEveryEnabled = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_ExecuteEveryEnabled"]);
                            task.SchedulerType2_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType2_ExecuteEvery"]);
                            task.SchedulerType2_Day1 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day1"]);
                            task.SchedulerType2_Day2 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day2"]);
                            task.SchedulerType2_Day3 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day3"]);
                            task.SchedulerType2_Day4 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day4"]);
                            task.SchedulerType2_Day5 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day5"]);
                            task.SchedulerType2_Day6 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day6"]);
                            task.SchedulerType2_Day7 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day7"]);
                            task.SchedulerType3_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType3_ExecuteAt"]);
                            task.SchedulerType3_ExecuteEveryEnabled = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType3_ExecuteEveryEnabled"]);
                            task.SchedulerType3_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType3_ExecuteEvery"]);
                            task.SchedulerType3_Day = Convert.ToByte(taskTable.Tables[0].Rows[i]["SchedulerType3_Day"]);
                            task.SchedulerStartup = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerStartup"]);
                            task.SchedulerShutdown = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerShutdown"]);
                            task.EmailRecepients = taskTable.Tables[0].Rows[i]["EmailRecepients"].ToString();
                            task.EmailSubject = taskTable.Tables[0].Rows[i]["EmailSubject"].ToString();
                            task.EmailText = taskTable.Tables[0].Rows[i]["EmailText"].ToString();
                            task.EmailSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailSucceed"]);
                            task.EmailWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailWarning"]);
                            task.EmailPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailPartly"]);
                            task.EmailFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailFailed"]);
                            task.SoundSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundSucceed"]);
                            task.SoundWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundWarning"]);
                            task.SoundPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundPartly"]);
                            task.SoundFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundFailed"]);
                            task.SoundSucceedFile = taskTable.Tables[0].Rows[i]["SoundSucceedFile"].ToString();
                            task.SoundWarningFile = taskTable.Tables[0].Rows[i]["SoundWarningFile"].ToString();
                            task.SoundPartlyFile = taskTable.Tables[0].Rows[i]["SoundPartlyFile"].ToString();
                            task.SoundFailedFile = taskTable.Tables[0].Rows[i]["SoundFailedFile"].ToString();
                            task.TraySucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TraySucceed"]);
                            task.TrayWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TrayWarning"]);
                            task.TrayPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TrayPartly"]);
                            task.TrayFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TrayFailed"]);
                            task.TrayText = taskTable.Tables[0].Rows[i]["TrayText"].ToString();
                            task.SmsRecepients = taskTable.Tables[0].Rows[i]["SmsRecepients"].ToString();
                            task.SmsText = taskTable.Tables[0].Rows[i]["SmsText"].ToString();
                            task.SmsSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsSucceed"]);
                            task.SmsWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsWarning"]);
                            task.SmsPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsPartly"]);
                            task.SmsFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsFailed"]);
                            // Runtime state is set up for a task that has never run: no current
                            // destination path or zip name, and LastRunStatus 0.
                            task.dataToRunProcess.CurrentDestinationPath = "";
                            task.dataToRunProcess.CurrentDestinationZipName = "";
                            task.dataForResultTable.LastRunStatus = 0;
                            // The reference time for scheduling is the moment the task was loaded.
                            // Its first NextRunTime is counted from then, not from any run before
                            // this service instance existed.
                            task.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                            task.dataToRunProcess.NextRunTime = CalculateNextRun(task, task.dataToRunProcess.LastRunTimeToColculate);
                            // The task becomes visible to the scheduling loop below in this same
                            // tick.
                            tasks.Add(task);
                        }
                    }
                    #endregion
                }
                finally {
                    // The finally block releases locker_DS_Main even if a row conversion throws
                    // halfway. In that case DS_Main_Number already holds the new counter value.
                    Monitor.Exit(locker_DS_Main);
                }
            }
            #endregion

            #region Servisin devredışı olup-olmadığını kontrol et

            // The answer is read once per tick. When it is false, no task starts and every running
            // task gets a cancel request in the loop below.
            bool isServiceWorking = server.GetStatusOfBackupProcess();

            #endregion

            #region Monitoring DS Clear
            // The status table is locked on the table object itself while its rows are removed.
            // One new row per task is added in the loop below, so the table always holds the
            // current set of tasks only.
            Monitor.Enter(taskStatusTable);
            try {
                taskStatusTable.Clear();
            }
            finally {
                Monitor.Exit(taskStatusTable);
            }



            #endregion

            // Both lists hold task Ids and are read once per tick, so a request made during the
            // loop is seen at the next tick. The cancel list only affects tasks that are already
            // running.
            string[] cancelList = server._Get_CancelList();
            // A manual-start entry is either a plain task Id or the seven-character prefix
            // "<%rst%>" followed by an Id, which asks for a restore.
            string[] manualList = server._Get_ManualStartList();
            // noTaskRunning is cleared when any task is found running or a task is started. It is
            // copied into isIdle at the end.
            bool noTaskRunning = true;

            #region Prevent Shutting Down
            // Once isServiceStopping is true it stays true, and the server is no longer asked. The
            // stopping state cannot be undone within the service's life.
            if (isServiceStopping == false) {
                isServiceStopping = server.GetStatusOfShutdownWindows();
            }
            #endregion

            #region Rutin Olayların Kontrol Edilmesi
            // activeTaskCount counts tasks that are running. While the timer is not paused, it
            // also counts every idle task that gets checked. With the timer paused it counts only
            // running tasks, which is what the shutdown test at the end relies on.
            activeTaskCount = 0;
            foreach (TaskClass task in tasks) {

                #region Preventable from Windows Backup System
                // When the backup process is disabled on the server, none of this block runs: no
                // task starts, none is counted, and running tasks are cancelled in the else branch
                // below.
                if (isServiceWorking) {

                    #region If Task is Running made all controls
                    // A running task counts as active and keeps the service from being idle.
                    // Nothing else is done with it apart from a possible cancel request below.
                    if (task.dataToRunProcess.IsProcessRunning) {
                        noTaskRunning = false;
                        activeTaskCount++;
                    }
                    #endregion

                    #region Execute Task
                    // Only idle tasks are looked at for starting, so a task is never queued twice
                    // at the same time.
                    if (!task.dataToRunProcess.IsProcessRunning) {
                        // isTimerPaused holds the stopping state from the previous tick. On the
                        // tick where stopping is first seen it is still false, so shutdown-flagged
                        // tasks can still be started on that tick.
                        if (!isTimerPaused) {
                            activeTaskCount++;
                            #region Cancel işlemleri
                            // A cancel request left over from an earlier run is cleared before the
                            // task may start again.
                            task.dataToRunProcess.CancelRunning = false;
                            #endregion

                            #region varsa manuel start komutunu başlat
                            // startupTaskIds is emptied after the loop, so each Id forces a run on
                            // one tick only. A match makes NextRunTime equal to now, which passes
                            // the due check below, and IsRestoreTaskNow false sends it to backup
                            // or sync.
                            if (startupTaskIds.Count > 0) {
                                foreach (string id in startupTaskIds) {
                                    if (id == task.Id) {
                                        task.dataToRunProcess.NextRunTime = DateTime.Now;
                                        task.dataToRunProcess.NextRunTime.AddTicks(-100);
                                        task.dataToRunProcess.IsRestoreTaskNow = false;
                                        break;
                                    }
                                }
                            }
                            #endregion

                            #region varsa manuel start komutunu başlat
                            // Manual requests are ignored while the service is stopping. The first
                            // entry that matches this task decides between restore and a normal
                            // run.
                            if (manualList.Length > 0 && !isServiceStopping) {
                                foreach (string listItem in manualList) {
                                    // An entry carrying the restore prefix is compared only after
                                    // the seven prefix characters are cut off. If it names another
                                    // task, continue moves on, so a restore entry is never read as
                                    // a plain Id. Example: the prefix plus "42" starts a restore
                                    // of task "42" and is skipped for task "7".
                                    if (listItem.StartsWith("<%rst%>"))
                                        if (listItem.Substring(7) == task.Id) {
                                            // NextRunTime is set to now so the due check below
                                            // passes. IsRestoreTaskNow then sends the task to the
                                            // restore methods instead of backup or sync.
                                            task.dataToRunProcess.NextRunTime = DateTime.Now;
                                            task.dataToRunProcess.NextRunTime.AddTicks(-100);
                                            task.dataToRunProcess.IsRestoreTaskNow = true;  //restore komutu
                                            break;
                                        }
                                        else
                                            continue;
                                    // A plain entry equal to the task's Id asks for a normal
                                    // backup or sync run right away.
                                    if (listItem == task.Id) {
                                        task.dataToRunProcess.NextRunTime = DateTime.Now;
                                        task.dataToRunProcess.NextRunTime.AddTicks(-100);
                                        task.dataToRunProcess.IsRestoreTaskNow = false;
                                        break;
                                    }
                                }
                            }
                            #endregion

                            //startup shutdown
                            if (isServiceStopping && task.SchedulerShutdown) {
                                // While stopping, every task set to run at shutdown is made due on
                                // each tick in which it is idle and the timer is not yet paused.
                                task.dataToRunProcess.NextRunTime = DateTime.Now;
                                task.dataToRunProcess.NextRunTime.AddTicks(-100);
                                task.dataToRunProcess.IsRestoreTaskNow = false;
                            }

                            // A task is due when NextRunTime falls on an earlier date, or falls
                            // today at or before the current time of day. In other words,
                            // NextRunTime is at or before now. Example: 23:00 yesterday checked at
                            // 01:00 is due; 00:30 tomorrow is not. While stopping, the same test
                            // applies but only to tasks with SchedulerShutdown.
                            if ((task.dataToRunProcess.NextRunTime.Date == DateTime.Today && task.dataToRunProcess.NextRunTime.TimeOfDay <= DateTime.Now.TimeOfDay && !isServiceStopping) || (task.dataToRunProcess.NextRunTime.Date < DateTime.Today && !isServiceStopping) ||
                                (task.dataToRunProcess.NextRunTime.Date == DateTime.Today && task.dataToRunProcess.NextRunTime.TimeOfDay <= DateTime.Now.TimeOfDay && isServiceStopping && task.SchedulerShutdown) || (task.dataToRunProcess.NextRunTime.Date < DateTime.Today && isServiceStopping && task.SchedulerShutdown)) {

                                #region Senkronize ediliyor..
                                // default(DateTime) lies on the earliest possible date, so it
                                // always passes the date test above. This check keeps a task with
                                // an unset NextRunTime from starting; the status row shows dashes
                                // for it.
                                if (task.dataToRunProcess.NextRunTime != default(DateTime)) {
                                    // The progress fields are reset before the run so the status
                                    // row does not show values from the previous run.
                                    task.dataForResultTable.CurrentShortStatus = "";
                                    task.dataForResultTable.CurrentShortStatus = "";
                                    task.dataForResultTable.ExecuteDuration = "";
                                    task.dataForResultTable.ProgressbarValue = 0;
                                    task.dataToRunProcess.IsWarning = false;
                                    // IsProcessRunning is set here, before the work item is
                                    // queued. The next tick then already treats the task as
                                    // running, even if the pool thread has not started yet.
                                    task.dataToRunProcess.IsProcessRunning = true;

                                    // The task's log on the server is cleared before every run, so
                                    // it only holds entries from the current run.
                                    server.Clear_DS_log(task.Id);   //her done processten önce clear ediliyor

                                    // A restore request is used up by clearing the flag. The
                                    // method is picked from TaskDirection (0 local folder, 1 FTP
                                    // per the inline notes) and from whether ZipCompression is on.
                                    if (task.dataToRunProcess.IsRestoreTaskNow) {
                                        task.dataToRunProcess.IsRestoreTaskNow = false;
                                        if (task.TaskDirection == 0 && task.ZipCompression == false) //Restore normal
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunRestoreFromFolder), task);
                                        if (task.TaskDirection == 0 && task.ZipCompression == true) //Restore ZipCompression
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunRestoreFromZip), task);
                                        else if (task.TaskDirection == 1 && task.ZipCompression == false) //Restore normal
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunRestoreFromFtp), task);
                                        else if (task.TaskDirection == 1 && task.ZipCompression == true) //Restore ZipCompression
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunRestoreFromFtpZip), task);
                                    }
                                    else if (task.TaskType < 100) {
                                        // TaskType below 100 marks a backup. The four backup
                                        // methods cover the combinations of TaskDirection 0 or 1
                                        // with ZipCompression off or on.
                                        if (task.TaskDirection == 0 && task.ZipCompression == false) //Normal local
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunFolderBackup), task);
                                        else if (task.TaskDirection == 0 && task.ZipCompression == true) //Zip local
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunZipBackup), task);
                                        else if (task.TaskDirection == 1 && task.ZipCompression == false) //Normal ftp
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunFtpBackup), task);
                                        else if (task.TaskDirection == 1 && task.ZipCompression == true)//Zip ftp
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(RunFtpZipBackup), task);
                                    }
                                    else {
                                        // TaskType 100 and above marks a sync. Only TaskDirection
                                        // picks the method, and ZipCompression plays no part.
                                        if (task.TaskDirection == 0) //Local Path
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(TaskExecutionOfSynchronizeLocal), task);
                                        else if (task.TaskDirection == 1)  //Ftp Dest
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(TaskExecutionOfSynchronizeFtp), task);
                                    }
                                    // Starting a task counts as activity, so the service is not
                                    // reported idle after this tick.
                                    noTaskRunning = false;
                                }
                                #endregion
                            }
                        }
                    }
                    else if (cancelList.Length > 0) {
                        // Reached only for a running task. If its Id is in the cancel list,
                        // CancelRunning is set and left for the running worker to act on. The task
                        // stays in the list until the worker clears IsProcessRunning.
                        foreach (string TaskId in cancelList) {
                            if (TaskId == task.Id) {
                                task.dataToRunProcess.CancelRunning = true;
                                break;
                            }
                        }
                    }
                    #endregion
                }
                else if (task.dataToRunProcess.IsProcessRunning) {
                    // With the backup process disabled, each running task is asked to cancel on
                    // every tick until it stops.
                    task.dataToRunProcess.CancelRunning = true;
                }
                #endregion

                #region Monitoring tablosu oluşturularak DS' ye ekleme
                // One row per task, whether or not it ran this tick. Together these rows form the
                // status table saved to the server.
                DataRow newRow = taskStatusTable.NewRow();
                newRow["TaskId"] = task.Id;
                newRow["Enabled"] = task.Enabled;
                newRow["IsBackuping"] = task.dataToRunProcess.IsProcessRunning;
                // The LastRunTime column holds the task kind as text, "sync" for TaskType 100 and
                // above and "backup" otherwise.
                if (task.TaskType >= 100)
                    newRow["LastRunTime"] = "sync";
                else
                    newRow["LastRunTime"] = "backup";
                // SchedulerType 4 is shown as "manually". A running task, or one with no
                // NextRunTime, shows dashes. Otherwise the time is formatted by DateTime.ToString
                // in the service's current culture.
                if (task.SchedulerType == 4)
                    newRow["NextRunTime"] = "manually";
                else if (task.dataToRunProcess.IsProcessRunning || task.dataToRunProcess.NextRunTime == default(DateTime))
                    newRow["NextRunTime"] = "----------";
                else
                    newRow["NextRunTime"] = task.dataToRunProcess.NextRunTime.ToString();
                // The result and progress columns are copied from dataForResultTable as they stand
                // at this moment, while the running worker may still be changing them.
                newRow["LastRunStatus"] = task.dataForResultTable.LastRunStatus;
                newRow["LastBackupStatus"] = task.dataForResultTable.LastBackupStatus;
                newRow["ProgressbarMaximum"] = task.dataForResultTable.ProgressbarMaximum;
                newRow["ProgressbarValue"] = task.dataForResultTable.ProgressbarValue;
                newRow["TotalFilesToCopy"] = task.dataForResultTable.TotalFilesToCopy;
                newRow["TotalFilesCopied"] = task.dataForResultTable.TotalFilesCopied;
                // For a running task, the elapsed time since LastRunTime is formatted as
                // [days:]hh:mm:ss. Example: 1 day 2 h 3 min 4 s gives "1:02:03:04"; 5 min 7 s
                // gives "00:05:07", because the null day part adds nothing to the string.
                if (task.dataToRunProcess.IsProcessRunning) {
                    TimeSpan dur = new TimeSpan();
                    // When LastRunTime is still default(DateTime), now is subtracted from itself
                    // instead, which gives a duration of about zero rather than thousands of
                    // years.
                    if (task.dataToRunProcess.LastRunTime == default(DateTime))
                        dur = TimeSpan.FromTicks(DateTime.Now.Ticks - DateTime.Now.Ticks);
                    else
                        dur = TimeSpan.FromTicks(DateTime.Now.Ticks - task.dataToRunProcess.LastRunTime.Ticks);
                    // The formatted duration is stored on the task, so the row of an idle task
                    // keeps showing the length of the last recorded run.
                    task.dataForResultTable.ExecuteDuration =
                        (dur.Days == 0 ? null : dur.Days + ":") +
                        dur.Hours.ToString("D2") + ":" +
                        dur.Minutes.ToString("D2") + ":" +
                        dur.Seconds.ToString("D2");
                }
                newRow["ExecuteDuration"] = task.dataForResultTable.ExecuteDuration;
                // A task that never ran has an empty duration, and "00:00:00" is shown in its
                // place.
                if (newRow["ExecuteDuration"].ToString() == "")
                    newRow["ExecuteDuration"] = "00:00:00";

                // Status texts are shown only while a run is in progress. An idle task's row gets
                // empty strings.
                if (task.dataToRunProcess.IsProcessRunning) {
                    newRow["CurrentStatus"] = task.dataForResultTable.CurrentStatus;
                    newRow["CurrentShortStatus"] = task.dataForResultTable.CurrentShortStatus;
                }
                else {
                    newRow["CurrentStatus"] = "";
                    newRow["CurrentShortStatus"] = "";
                }
                taskStatusTable.Rows.Add(newRow);
                // The whole status table is saved after each row is added, so the number of saves
                // grows with the number of tasks. A copy is handed over, so a client reading it is
                // not disturbed when the next tick clears the table.
                server.Save_DT_Results(taskStatusTable.Copy());
                #endregion
            }
            #endregion

            // Startup requests apply to one pass only. Clearing them here keeps them from forcing
            // the same tasks to run again on later ticks.
            startupTaskIds.Clear();
            // From the next tick on, a stopping service starts no new tasks and only counts the
            // ones still running.
            isTimerPaused = isServiceStopping;

            // isIdle becomes true only if no task was running and none was started in this pass.
            isIdle = noTaskRunning;
            // Shutdown waits until the timer is paused and nothing is counted as active. Example:
            // stopping is seen on tick N, shutdown tasks start and idle tasks are counted, so the
            // timer restarts. On later ticks only running tasks count, and the first tick that
            // finds none of them shuts Windows down. When the backup process is disabled no task
            // is counted, so running tasks do not delay this.
            if (isTimerPaused && activeTaskCount == 0) {
                // runTimer is not restarted on this path, so this pass is the last one scheduled.
                ShutdownWindows(ShutdownType.Shutdown);
            }
            else {
                // The timer is one-shot and is restarted only here and in the cleaning branch at
                // the top. A tick therefore never overlaps the next one, and the interval is
                // counted from the end of this pass.
                runTimer.Start();
            }
        }

        #endregion
    }
}
