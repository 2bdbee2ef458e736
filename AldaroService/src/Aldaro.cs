/*
 * Runs as a Windows service that loads scheduled file tasks and works out when each should next
 * run. OnStart pulls the task DataSet, the service settings and the saved task status from a
 * Server object. LoadTasks then turns every task row into a TaskClass, merges in that task's saved
 * status when a row exists, and asks CalculateNextRun for its first run time, counted from the
 * moment of loading. CalculateNextRun handles four schedule kinds: a fixed interval, a daily time,
 * chosen weekdays, and a day of the month, the last two with an optional repeat within the day.
 * After loading, CreateStatusTable defines the per-task status columns and two System.Timers
 * timers start, a one-shot after one second and a repeating one every six seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Timers;
using System.Windows.Forms;

using ServerClient;

namespace Aldaro
{
    public partial class Aldaro : ServiceBase
    {
        #region Imported Methods Added
        //LogOff
        public const int SE_PRIVILEGE_ENABLED = 0x00000002;
        /// <summary>
        /// ExecuteWindowsEx can only log off or shut down when the calling process has
        /// SeShutdownPrivilege enabled. Enabling it takes these calls in order: OpenProcessToken on
        /// GetCurrentProcess with TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, then LookupPrivilegeValue
        /// for this name's LUID, then AdjustTokenPrivileges with SE_PRIVILEGE_ENABLED set on that
        /// LUID.
        /// </summary>
        public const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        /// <summary>
        /// Mirrors the Windows constant for the one-element array at the end of TOKEN_PRIVILEGES,
        /// which holds a single LUID and attribute pair when only one privilege is changed.
        /// </summary>
        public const int ANYSIZE_ARRAY = 1;
        public const int TOKEN_QUERY = 0x00000008;
        public const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;

        /// <summary>
        /// The first argument is the Windows flag set choosing log off, shutdown or restart. A
        /// false return means the request was not started, for example when the shutdown privilege
        /// is not enabled.
        /// </summary>
        [DllImportAttribute("user32.dll")]
        public static extern bool ExitWindowsEx(uint shutDownType, string reason);

        /// <summary>
        /// Returns a pseudo-handle standing for the current process; it does not have to be closed
        /// and is only meaningful inside this process.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// On success the token handle is written into phtok; acc is the access mask, built from
        /// the TOKEN_ constants above.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        /// <summary>
        /// A null host means the local system. The privilege's LUID is written into pluid, a 64-bit
        /// value that matches the size of a Windows LUID.
        /// </summary>
        [DllImport("advapi32.dll")]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        /// <summary>
        /// With disall false the privileges in newst are applied. The prev and relen pointers may
        /// be IntPtr.Zero when the earlier token state is not wanted back.
        /// </summary>
        [DllImport("advapi32.dll", ExactSpelling = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokenPrivileges newst, int len, IntPtr prev, IntPtr relen);

        /// <summary>
        /// Returns the system's OEM code page identifier, the code page used for console and legacy
        /// text.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetOEMCP();
        #endregion

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on the explicit Dispose path (disposing true),
            // not from a finalizer; the base class is disposed in both cases.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Bucaup";
        }

        #endregion

        /// <summary>
        /// Filled in OnStart with the text of the "Language" setting's Value field; empty until
        /// then.
        /// </summary>
        string messageTableName = ""; 

        DataSet dataSet = new DataSet();
        /// <summary>
        /// LoadTasks appends the Id of each task whose SchedulerStartup flag is true, in row order;
        /// nothing here clears the list, so a second LoadTasks call would add the Ids again.
        /// </summary>
        List<string> startupTaskIds = new List<string>();
        
        public object locker_DS_Main = new object();
        DataSet scratchDataSet = new DataSet();

        /// <summary>
        /// One TaskClass per row of taskTable.Tables[0], in row order, appended by LoadTasks
        /// without clearing.
        /// </summary>
        List<TaskClass> tasks = new List<TaskClass>();
        /// <summary>
        /// Its columns come from CreateStatusTable; the code shown here adds no rows.
        /// </summary>
        DataTable taskStatusTable = new DataTable();

        /// <summary>
        /// Created in OnStart and used as the source of the task definitions, the service settings
        /// and the saved task status.
        /// </summary>
        Server server;
        /// <summary>
        /// Set from server.Get_DS_Main() in OnStart; LoadTasks reads one task per row of its first
        /// table.
        /// </summary>
        DataSet taskTable;
        /// <summary>
        /// The flags below are volatile because System.Timers.Timer raises Elapsed on thread-pool
        /// threads, so reads there must see writes made from other threads.
        /// </summary>
        private volatile bool isTimerPaused = false;
        private volatile bool isServiceStopping = false;
        private volatile int activeTaskCount = 0;
        private volatile bool isCleaning = false;
        private volatile bool isIdle = false;

        /// <summary>
        /// A one-shot timer: OnStart sets AutoReset to false, so Elapsed fires once per Start.
        /// </summary>
        System.Timers.Timer runTimer = new System.Timers.Timer();
        /// <summary>
        /// A repeating timer: OnStart sets AutoReset to true with a 6000 ms interval.
        /// </summary>
        System.Timers.Timer cleanupTimer = new System.Timers.Timer();
        /// <summary>
        /// A copy of the server's settings; rows are looked up with Rows.Find, which needs a
        /// primary key on the table, and the code keys them by setting name.
        /// </summary>
        DataSet serviceSettings;
        
        private volatile bool isTimerEnabled = true;

        /// <summary>
        /// Only the designer setup runs here; loading and timers wait for OnStart, which the
        /// service control manager calls when the service is started.
        /// </summary>
        public Aldaro()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters. The server must exist before taskTable and the settings are read, and
        /// LoadTasks needs taskTable. The timers start last, so their handlers never see an empty
        /// task list caused by this method.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            server = new Server();
            taskTable = server.Get_DS_Main();
            DS_Main_Number = server._Get_DS_Main_Number;
            // DataSet.Copy duplicates structure and data, so later changes to the server's
            // settings DataSet are not seen through serviceSettings.
            serviceSettings = server.Get_DS_ServiceSettings().Copy();
            // Rows.Find looks the row up by primary key and returns null when no such key exists;
            // the Value field's text becomes the message table name.
            DataRow dr = serviceSettings.Tables[0].Rows.Find("Language");
            messageTableName = dr["Value"].ToString();

            // This setting is optional: when its row is missing, or its Value converts to false,
            // the backup process status is left as it was.
            dr = serviceSettings.Tables[0].Rows.Find("RunAtWindowsStart");
            if (dr != null)
            {
                if (Convert.ToBoolean(dr["Value"]))
                {
                    server.SetStatusOfBackupProcess(true);
                }
            }

            // LoadTasks builds the task list, CreateStatusTable defines the status columns, and
            // FillMessageTables runs after both.
            LoadTasks();
            CreateStatusTable();
            FillMessageTables();

            // Setting Enabled to true already starts the timer; with AutoReset false, Elapsed is
            // raised once, about 1000 ms after the interval is set, on a thread-pool thread.
            runTimer.Enabled = true;
            runTimer.AutoReset = false;
            runTimer.Interval = 1000;
            runTimer.Elapsed += new ElapsedEventHandler(OnTimerElapsed);
            runTimer.Start();


            // The handler fires every 6 seconds until stopped. Because AutoReset is true, a
            // handler that runs longer than 6 seconds can overlap the next one on another thread.
            cleanupTimer.Enabled = true;
            cleanupTimer.AutoReset = true;
            cleanupTimer.Interval = 6000;
            cleanupTimer.Elapsed += new ElapsedEventHandler(OnCleanupElapsed);
            cleanupTimer.Start();
        }

        /// <summary>
        /// Stopping the timers prevents new Elapsed events but does not wait for a handler that is
        /// already running, and no task or server state is changed here.
        /// </summary>
        protected override void OnStop()
        {
            runTimer.Stop();
            cleanupTimer.Stop();
        }


        /// <summary>
        /// Builds the in-memory task list from the task DataSet, one TaskClass per row, then adds
        /// saved run state from the server's current status table and records which tasks run at
        /// startup.
        /// </summary>
        void LoadTasks()
        {
            // Fetched before the loop so every task can be matched against it; a null result is
            // allowed, and then the defaults set below stay in place.
            DS_CurrentTaskStatus = server.Get_DS_CurrentTaskStatus();
            for (int i = 0; i < taskTable.Tables[0].Rows.Count; i++)
            {
                TaskClass dataOfLocaTask = new TaskClass();

                // Each Convert.To* call throws on DBNull or on text it cannot parse, so one empty
                // numeric or boolean cell stops the whole load, while ToString on DBNull gives an
                // empty string. Column names whose case differs from the property names, such as
                // archiveFolder or zipCompression, still resolve, because DataRow name lookup
                // falls back to a case-insensitive match.
                dataOfLocaTask.TaskDirection = Convert.ToByte(taskTable.Tables[0].Rows[i]["TaskDirection"]);
                dataOfLocaTask.Id = taskTable.Tables[0].Rows[i]["Id"].ToString();
                dataOfLocaTask.Name = taskTable.Tables[0].Rows[i]["Name"].ToString();
                dataOfLocaTask.TaskType = Convert.ToByte(taskTable.Tables[0].Rows[i]["TaskType"]);
                dataOfLocaTask.Enabled = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["Enabled"]);
                dataOfLocaTask.SourceFolder = taskTable.Tables[0].Rows[i]["SourceFolder"].ToString();
                dataOfLocaTask.IncludeSubFolder = Convert.ToByte(taskTable.Tables[0].Rows[i]["IncludeSubFolder"]);
                dataOfLocaTask.SubFolderLevel = Convert.ToInt32(taskTable.Tables[0].Rows[i]["SubFolderLevel"]);
                dataOfLocaTask.FolderFilter = taskTable.Tables[0].Rows[i]["FolderFilter"].ToString();
                dataOfLocaTask.FolderFilterIsInclude = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["FolderFilterIsInclude"]);
                dataOfLocaTask.FileFilter = taskTable.Tables[0].Rows[i]["FileFilter"].ToString();
                dataOfLocaTask.FileFilterIsInclude = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["FileFilterIsInclude"]);
                dataOfLocaTask.DestinationFolder = taskTable.Tables[0].Rows[i]["DestinationFolder"].ToString();
                dataOfLocaTask.ArchiveFolder = taskTable.Tables[0].Rows[i]["archiveFolder"].ToString();
                dataOfLocaTask.ActionIfDestinationFileExists = Convert.ToByte(taskTable.Tables[0].Rows[i]["ActionIfDestinationFileExists"]);
                dataOfLocaTask.ZipCompression = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["zipCompression"]);
                // The quality and method values come from the CompressionQuality and
                // EncryptionMethod columns, which lack the zip prefix of the properties.
                dataOfLocaTask.ZipCompressionQuality = Convert.ToByte(taskTable.Tables[0].Rows[i]["CompressionQuality"]);
                dataOfLocaTask.ZipEncryptionMethod = Convert.ToByte(taskTable.Tables[0].Rows[i]["EncryptionMethod"]);
                dataOfLocaTask.ZipPassword = taskTable.Tables[0].Rows[i]["zipPassword"].ToString();
                dataOfLocaTask.DeleteIfNotExistsInSource = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteIfNotExistsInSource"]);
                dataOfLocaTask.DeleteIfCopyIsSuccesful = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteIfCopyIsSuccesful"]);
                dataOfLocaTask.DeleteEmptyFoldersFromDestination = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteEmptyFoldersFromDestination"]);
                dataOfLocaTask.DeleteEmptyFoldersFromSource = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["deleteEmptyFoldersFromSource"]);
                dataOfLocaTask.SkipHidden = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["skipHidden"]);
                dataOfLocaTask.SkipSystem = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["skipSystem"]);
                dataOfLocaTask.SkipReadOnly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["skipReadOnly"]);
                dataOfLocaTask.SyncDirection = Convert.ToByte(taskTable.Tables[0].Rows[i]["syncDirection"]);
                dataOfLocaTask.SyncDeleteNotExists = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["syncDeleteNotExists"]);
                dataOfLocaTask.SyncMirrorAction = Convert.ToByte(taskTable.Tables[0].Rows[i]["syncMirrorAction"]);

                // FTP destination settings; the port columns must hold values that fit an Int32.
                dataOfLocaTask.Ftp_Dest_Protocol = Convert.ToByte(taskTable.Tables[0].Rows[i]["ftp_Dest_Protocol"]);
                dataOfLocaTask.Ftp_Dest_HostAddress = taskTable.Tables[0].Rows[i]["ftp_Dest_HostAddress"].ToString();
                dataOfLocaTask.Ftp_Dest_HostPort = Convert.ToInt32(taskTable.Tables[0].Rows[i]["ftp_Dest_HostPort"]);
                dataOfLocaTask.Ftp_Dest_UserName = taskTable.Tables[0].Rows[i]["ftp_Dest_UserName"].ToString();
                dataOfLocaTask.Ftp_Dest_UserPassword = taskTable.Tables[0].Rows[i]["ftp_Dest_UserPassword"].ToString();
                dataOfLocaTask.Ftp_Dest_Location = taskTable.Tables[0].Rows[i]["ftp_Dest_Location"].ToString();
                dataOfLocaTask.Ftp_Dest_IsPassiveMode = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["ftp_Dest_IsPassiveMode"]);


                dataOfLocaTask.Ftp_Dest_TransferMode = Convert.ToByte(taskTable.Tables[0].Rows[i]["ftp_Dest_TransferMode"]);

                dataOfLocaTask.Ftp_Dest_ProxyMethod = Convert.ToByte(taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyMethod"]);
                dataOfLocaTask.Ftp_Dest_ProxyHostname = taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyHostname"].ToString();
                dataOfLocaTask.Ftp_Dest_ProxyPort = Convert.ToInt32(taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyPort"]);
                dataOfLocaTask.Ftp_Dest_ProxyAuth = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyAuth"]);
                dataOfLocaTask.Ftp_Dest_ProxyUsername = taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyUsername"].ToString();
                dataOfLocaTask.Ftp_Dest_ProxyPassword = taskTable.Tables[0].Rows[i]["ftp_Dest_ProxyPassword"].ToString();


                // SFTP proxy settings come from their own sftp_ columns, separate from the FTP
                // proxy ones above.
                dataOfLocaTask.SFtp_Dest_ProxyMethod = Convert.ToByte(taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyMethod"]);
                dataOfLocaTask.SFtp_Dest_ProxyHostname = taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyHostname"].ToString();
                dataOfLocaTask.SFtp_Dest_ProxyPort = Convert.ToInt32(taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyPort"]);
                dataOfLocaTask.SFtp_Dest_ProxyAuth = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyAuth"]);
                dataOfLocaTask.SFtp_Dest_ProxyUsername = taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyUsername"].ToString();
                dataOfLocaTask.SFtp_Dest_ProxyPassword = taskTable.Tables[0].Rows[i]["sftp_Dest_ProxyPassword"].ToString();


                // The time and interval fields are stored as tick counts (Int64). CalculateNextRun
                // turns each into a DateTime and uses only its hour, minute and second.
                dataOfLocaTask.SchedulerType = Convert.ToByte(taskTable.Tables[0].Rows[i]["SchedulerType"]);
                dataOfLocaTask.SchedulerType0_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType0_ExecuteEvery"]);
                dataOfLocaTask.SchedulerType1_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType1_ExecuteAt"]);
                dataOfLocaTask.SchedulerType2_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType2_ExecuteAt"]);
                dataOfLocaTask.SchedulerType2_ExecuteEveryEnabled = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_ExecuteEveryEnabled"]);
                dataOfLocaTask.SchedulerType2_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType2_ExecuteEvery"]);
                dataOfLocaTask.SchedulerType2_Day1 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day1"]);
                dataOfLocaTask.SchedulerType2_Day2 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day2"]);
                dataOfLocaTask.SchedulerType2_Day3 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day3"]);
                dataOfLocaTask.SchedulerType2_Day4 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day4"]);
                dataOfLocaTask.SchedulerType2_Day5 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day5"]);
                dataOfLocaTask.SchedulerType2_Day6 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day6"]);
                dataOfLocaTask.SchedulerType2_Day7 = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType2_Day7"]);
                dataOfLocaTask.SchedulerType3_ExecuteAt = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType3_ExecuteAt"]);
                dataOfLocaTask.SchedulerType3_ExecuteEveryEnabled = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerType3_ExecuteEveryEnabled"]);
                dataOfLocaTask.SchedulerType3_ExecuteEvery = Convert.ToInt64(taskTable.Tables[0].Rows[i]["SchedulerType3_ExecuteEvery"]);
                // A zero-based day-of-month index: CalculateNextRun runs on day SchedulerType3_Day
                // + 1, and it treats 31 as the last day of the month.
                dataOfLocaTask.SchedulerType3_Day = Convert.ToByte(taskTable.Tables[0].Rows[i]["SchedulerType3_Day"]);
                dataOfLocaTask.SchedulerStartup = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerStartup"]);
                dataOfLocaTask.SchedulerShutdown = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SchedulerShutdown"]);
                // The notification settings are copied as stored; nothing in this method acts on
                // them.
                dataOfLocaTask.EmailRecepients = taskTable.Tables[0].Rows[i]["EmailRecepients"].ToString();
                dataOfLocaTask.EmailSubject = taskTable.Tables[0].Rows[i]["EmailSubject"].ToString();
                dataOfLocaTask.EmailText = taskTable.Tables[0].Rows[i]["EmailText"].ToString();
                dataOfLocaTask.EmailSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailSucceed"]);
                dataOfLocaTask.EmailWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailWarning"]);
                dataOfLocaTask.EmailPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailPartly"]);
                dataOfLocaTask.EmailFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["EmailFailed"]);
                dataOfLocaTask.SoundSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundSucceed"]);
                dataOfLocaTask.SoundWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundWarning"]);
                dataOfLocaTask.SoundPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundPartly"]);
                dataOfLocaTask.SoundFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SoundFailed"]);
                dataOfLocaTask.SoundSucceedFile = taskTable.Tables[0].Rows[i]["SoundSucceedFile"].ToString();
                dataOfLocaTask.SoundWarningFile = taskTable.Tables[0].Rows[i]["SoundWarningFile"].ToString();
                dataOfLocaTask.SoundPartlyFile = taskTable.Tables[0].Rows[i]["SoundPartlyFile"].ToString();
                dataOfLocaTask.SoundFailedFile = taskTable.Tables[0].Rows[i]["SoundFailedFile"].ToString();
                dataOfLocaTask.TraySucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TraySucceed"]);
                dataOfLocaTask.TrayWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TrayWarning"]);
                dataOfLocaTask.TrayPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TrayPartly"]);
                dataOfLocaTask.TrayFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["TrayFailed"]);
                dataOfLocaTask.TrayText = taskTable.Tables[0].Rows[i]["TrayText"].ToString();
                dataOfLocaTask.SmsRecepients = taskTable.Tables[0].Rows[i]["SmsRecepients"].ToString();
                dataOfLocaTask.SmsText = taskTable.Tables[0].Rows[i]["SmsText"].ToString();
                dataOfLocaTask.SmsSucceed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsSucceed"]);
                dataOfLocaTask.SmsWarning = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsWarning"]);
                dataOfLocaTask.SmsPartly = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsPartly"]);
                dataOfLocaTask.SmsFailed = Convert.ToBoolean(taskTable.Tables[0].Rows[i]["SmsFailed"]);




                // The first run time is computed from the moment of loading; no saved last-run
                // time is read here.
                dataOfLocaTask.dataToRunProcess.LastRunTimeToColculate = DateTime.Now;
                dataOfLocaTask.dataToRunProcess.NextRunTime = CalculateNextRun(dataOfLocaTask, dataOfLocaTask.dataToRunProcess.LastRunTimeToColculate);

                // These defaults stand unless a saved status row for this task is found below.
                dataOfLocaTask.dataToRunProcess.CurrentDestinationPath = "";
                dataOfLocaTask.dataToRunProcess.CurrentDestinationZipName = "";
                dataOfLocaTask.dataToRunProcess.CurrentSourcePath = "";

                dataOfLocaTask.dataForResultTable.LastRunStatus = 0;


                // Only the first status row whose TaskId equals this task's Id is used: every
                // branch below breaks, so any later rows with the same TaskId are ignored.
                if (DS_CurrentTaskStatus != null)
                {
                    foreach (DataRow dr in DS_CurrentTaskStatus.Tables[0].Rows)
                    {
                        if (dr["TaskId"].ToString() == dataOfLocaTask.Id)
                        {
                            dataOfLocaTask.dataToRunProcess.CurrentDestinationPath = dr["CurrentDestFolder"].ToString();
                            dataOfLocaTask.dataToRunProcess.CurrentDestinationZipName = dr["CurrentZipName"].ToString();
                            dataOfLocaTask.dataToRunProcess.CurrentSourcePath = dr["CurrentSourcePath"].ToString();
                            dataOfLocaTask.dataForResultTable.LastBackupStatus = Convert.ToByte(dr["LastBackupStatus"]);
                            dataOfLocaTask.dataForResultTable.LastRunStatus = Convert.ToByte(dr["LastRunStatus"]);
                            dataOfLocaTask.dataForResultTable.ExecuteDuration = dr["ExecuteDuration"].ToString();
                            // A whatIsRuning value of 1 sets LastRunStatus to 1, and 2 sets it to
                            // 11. Any other value keeps the LastRunStatus just read from the row.
                            if (Convert.ToByte(dr["whatIsRuning"]) == 1)
                            {
                                dataOfLocaTask.dataForResultTable.LastRunStatus = 1;
                                break;
                            }
                            else if (Convert.ToByte(dr["whatIsRuning"]) == 2)
                            {
                                dataOfLocaTask.dataForResultTable.LastRunStatus = 11; //na cekanju
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }


                // Every row is added, whether or not the task is enabled; the startup list is kept
                // separately.
                tasks.Add(dataOfLocaTask);
                if (dataOfLocaTask.SchedulerStartup == true)
                {
                    startupTaskIds.Add(dataOfLocaTask.Id);
                }
            }

        }


        /// <summary>
        /// Returns the next run time for a task from a reference moment. Each stored time or
        /// interval is a tick count turned into a DateTime, and only its hour, minute and second
        /// are used. Any whole days and any fraction of a second are dropped. When no branch
        /// assigns nextTime, for example with a SchedulerType outside 0 to 3 or with no weekday
        /// chosen, the result is default(DateTime), which equals DateTime.MinValue.
        /// </summary>
        DateTime CalculateNextRun(TaskClass _task, DateTime _lastRunTime)
        {
            DateTime nextTime = new DateTime();

            // Fixed interval. For example, ticks for 1 h 30 min give a DateTime at 01:30:00, so a
            // last run at 10:00 gives 11:30. Ticks for 25 hours keep only 01:00, and an interval
            // of zero returns _lastRunTime itself.
            if (_task.SchedulerType == 0)
            {
                DateTime dtTest = new DateTime(_task.SchedulerType0_ExecuteEvery);
                nextTime = _lastRunTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
            }//scheduler type 0

            else if (_task.SchedulerType == 1)
            {
                // Daily at one time of day, inclusive of the exact moment. With ExecuteAt at
                // 09:00, a reference time of 08:00 gives today at 09:00, and 14:00 gives tomorrow
                // at 09:00, since TimeSpan(1, 9, 0, 0) adds one day.
                DateTime dtTest = new DateTime(_task.SchedulerType1_ExecuteAt);
                if (_lastRunTime.TimeOfDay <= new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second))
                {
                    nextTime = _lastRunTime.Date + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                }
                else
                {
                    nextTime = _lastRunTime.Date + new TimeSpan(1, dtTest.Hour, dtTest.Minute, dtTest.Second);
                }
            }//sheduler type 1
            else if (_task.SchedulerType == 2)
            {
                // -1 marks that no later chosen day was found; it stays -1 only when none of the
                // seven day flags is set.
                int daysToNextChosenDay = -1;
                bool isTodayChosen = false;
                // Weekly scheduling. SchedulerType2_Day1 is Monday through SchedulerType2_Day7 for
                // Sunday, as the Monday branch tests Day1 for today. Each branch sets
                // isTodayChosen when today is a chosen day. It sets daysToNextChosenDay to the day
                // offset, 1 to 7, of the nearest chosen day after today, checking today last so it
                // yields 7. For example, on a Wednesday with only Day5 (Friday) chosen,
                // daysToNextChosenDay is 2.
                if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Monday)
                {
                    if (_task.SchedulerType2_Day1)
                    {
                        isTodayChosen = true;
                    }

                    if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 7;
                    }
                }
                else if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Tuesday)
                {
                    if (_task.SchedulerType2_Day2)
                    {
                        isTodayChosen = true;
                    }
                    if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 7;
                    }
                }
                else if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Wednesday)
                {
                    if (_task.SchedulerType2_Day3)
                    {
                        isTodayChosen = true;
                    }
                    if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 7;
                    }
                }
                else if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Thursday)
                {
                    if (_task.SchedulerType2_Day4)
                    {
                        isTodayChosen = true;
                    }
                    if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 7;
                    }
                }
                else if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Friday)
                {
                    if (_task.SchedulerType2_Day5)
                    {
                        isTodayChosen = true;
                    }
                    if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 7;
                    }
                }
                else if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Saturday)
                {
                    if (_task.SchedulerType2_Day6)
                    {
                        isTodayChosen = true;
                    }
                    if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 7;
                    }
                }

                else if (_lastRunTime.Date.DayOfWeek == DayOfWeek.Sunday)
                {
                    if (_task.SchedulerType2_Day7)
                    {
                        isTodayChosen = true;
                    }
                    if (_task.SchedulerType2_Day1)
                    {
                        daysToNextChosenDay = 1;
                    }
                    else if (_task.SchedulerType2_Day2)
                    {
                        daysToNextChosenDay = 2;
                    }
                    else if (_task.SchedulerType2_Day3)
                    {
                        daysToNextChosenDay = 3;
                    }
                    else if (_task.SchedulerType2_Day4)
                    {
                        daysToNextChosenDay = 4;
                    }
                    else if (_task.SchedulerType2_Day5)
                    {
                        daysToNextChosenDay = 5;
                    }
                    else if (_task.SchedulerType2_Day6)
                    {
                        daysToNextChosenDay = 6;
                    }
                    else if (_task.SchedulerType2_Day7)
                    {
                        daysToNextChosenDay = 7;
                    }
                }

                // Every path in the weekly branch lands here. If today is one of the chosen days
                // and its time has not passed yet, the run is today. Otherwise it is today plus
                // daysToNextChosenDay days at the chosen time.
                if (isTodayChosen)
                {
                    // The comparison is inclusive. With ExecuteAt at 09:00 on a chosen day, a
                    // reference time of 08:00 or exactly 09:00 gives today at 09:00.
                    DateTime dtTest = new DateTime(_task.SchedulerType2_ExecuteAt);
                    if (_lastRunTime.TimeOfDay <= new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second))
                    {
                        nextTime = _lastRunTime.Date + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                    }
                    else
                    {
                        // The repeat interval only applies on a chosen day after ExecuteAt has
                        // passed. For example, with a last run on Monday at 22:30 and ExecuteEvery
                        // at 01:00, the result is 23:30 the same day. With ExecuteEvery at 02:00
                        // the sum would be Tuesday 00:30, so the next chosen day at ExecuteAt is
                        // used instead.
                        if (_task.SchedulerType2_ExecuteEveryEnabled)
                        {
                            DateTime dtTest2 = new DateTime(_task.SchedulerType2_ExecuteEvery);
                            // The interval is under one day, so an unchanged weekday means the sum
                            // still falls on the same date.
                            if ((_lastRunTime + new TimeSpan(dtTest2.Hour, dtTest2.Minute, dtTest2.Second)).DayOfWeek == _lastRunTime.Date.DayOfWeek)
                            {
                                nextTime = _lastRunTime + new TimeSpan(dtTest2.Hour, dtTest2.Minute, dtTest2.Second);
                            }
                            else
                            {
                                // Whenever isTodayChosen is true, the search also reaches
                                // today at offset 7, so daysToNextChosenDay is at least 1 here.
                                nextTime = _lastRunTime.Date + new TimeSpan(daysToNextChosenDay, dtTest.Hour, dtTest.Minute, dtTest.Second);
                            }
                        }
                        else
                        {
                            if (daysToNextChosenDay != -1)
                            {
                                nextTime = _lastRunTime.Date + new TimeSpan(daysToNextChosenDay, dtTest.Hour, dtTest.Minute, dtTest.Second);
                            }
                        }
                    }
                }
                else
                {
                    // On a day that is not chosen, the repeat interval is ignored and the run goes
                    // to the next chosen day at ExecuteAt. With no day chosen, nextTime keeps its
                    // default value.
                    if (daysToNextChosenDay != -1)
                    {
                        DateTime dtTest = new DateTime(_task.SchedulerType2_ExecuteAt);
                        nextTime = _lastRunTime.Date + new TimeSpan(daysToNextChosenDay, dtTest.Hour, dtTest.Minute, dtTest.Second);
                    }
                }
            }//scheduler type 2
            else if (_task.SchedulerType == 3)
            {
                // Monthly scheduling; a day value of 31 means the last day of whatever month it
                // is.
                if (_task.SchedulerType3_Day == 31)
                {
                    DateTime dtTest = new DateTime(_task.SchedulerType3_ExecuteAt);
                    // Today is the month's last day exactly when adding one day changes the month,
                    // which also holds at year end, when month 12 becomes 1.
                    if (_lastRunTime.Date.Month != _lastRunTime.Date.AddDays(1).Month)
                    {
                        // Here the test is strict, so a reference time exactly at ExecuteAt counts
                        // as passed and moves on to the repeat or next-month branch.
                        if (_lastRunTime.TimeOfDay < new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second))
                        {
                            nextTime = _lastRunTime.Date + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                        }
                        else if (_lastRunTime.TimeOfDay >= new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second))
                        {
                            if (_task.SchedulerType3_ExecuteEveryEnabled)
                            {
                                DateTime dtTest2 = new DateTime(_task.SchedulerType3_ExecuteEvery);

                                // The interval is under one day, so an unchanged day number means
                                // the repeat still falls on today.
                                if ((_lastRunTime + new TimeSpan(dtTest2.Hour, dtTest2.Minute, dtTest2.Second)).Day == _lastRunTime.Date.Day)
                                {
                                    nextTime = _lastRunTime + new TimeSpan(dtTest2.Hour, dtTest2.Minute, dtTest2.Second);
                                }
                                else
                                {
                                    // Starting from the last day of a month, adding a day gives
                                    // the 1st of the next month, one month more gives the 1st of
                                    // the month after, and stepping back a day gives the next
                                    // month's last day, whatever its length.
                                    nextTime = _lastRunTime.Date.AddDays(1);
                                    nextTime = nextTime.AddMonths(1).AddDays(-1);
                                    nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                                }
                            }
                            else
                            {
                                nextTime = _lastRunTime.Date.AddDays(1);
                                nextTime = nextTime.AddMonths(1).AddDays(-1);
                                nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                            }
                        }
                    }
                    else
                    {
                        // Not yet the last day: the 1st of this month plus one month, minus one
                        // day, is this month's last day. For example, on the 10th of a 30-day
                        // month this gives day 30 at ExecuteAt.
                        nextTime = new DateTime(_lastRunTime.Date.Year, _lastRunTime.Date.Month, 1);
                        nextTime = nextTime.AddMonths(1);
                        nextTime = nextTime.AddDays(-1);
                        nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                    }
                }
                else
                {
                    // The target is day SchedulerType3_Day + 1; for example, a value of 14 means
                    // the 15th. Once today is past that day, the run moves to the same day next
                    // month, and AddMonths clamps it to the last day when the next month is
                    // shorter. The Day < 31 test always holds in this branch.
                    if (_lastRunTime.Date.Day > Convert.ToInt32(_task.SchedulerType3_Day + 1) && _task.SchedulerType3_Day < 31)
                    {
                        DateTime dtTest = new DateTime(_task.SchedulerType3_ExecuteAt);
                        // Because today's day number is already past the target, the target day
                        // exists in the current month, so this constructor gets a valid day.
                        nextTime = new DateTime(_lastRunTime.Date.Year, _lastRunTime.Date.Month, Convert.ToInt32(_task.SchedulerType3_Day + 1));
                        nextTime = nextTime.AddMonths(1);
                        nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                    }
                    else if (_lastRunTime.Date.Day < Convert.ToInt32(_task.SchedulerType3_Day + 1) && _task.SchedulerType3_Day < 31)
                    {
                        DateTime dtTest = new DateTime(_task.SchedulerType3_ExecuteAt);
                        nextTime = new DateTime(_lastRunTime.Date.Year, _lastRunTime.Date.Month, Math.Min(Convert.ToInt32(_task.SchedulerType3_Day + 1), DateTime.DaysInMonth(_lastRunTime.Year, _lastRunTime.Month)));
                        nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                        // The month lacks the day and its last day's run is done: the chosen day of
                        // the next month, which always has it.
                        if (nextTime <= _lastRunTime)
                            nextTime = new DateTime(_lastRunTime.Date.Year, _lastRunTime.Date.Month, 1).AddMonths(1).AddDays(_task.SchedulerType3_Day) + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                    }
                    else if (_lastRunTime.Date.Day == Convert.ToInt32(_task.SchedulerType3_Day + 1))
                    {
                        DateTime dtTest = new DateTime(_task.SchedulerType3_ExecuteAt);
                        if (_lastRunTime.TimeOfDay < new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second))
                        {
                            nextTime = _lastRunTime.Date + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                        }
                        else if (_lastRunTime.TimeOfDay >= new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second))
                        {
                            if (_task.SchedulerType3_ExecuteEveryEnabled)
                            {
                                DateTime dtTest2 = new DateTime(_task.SchedulerType3_ExecuteEvery);
                                if ((_lastRunTime + new TimeSpan(dtTest2.Hour, dtTest2.Minute, dtTest2.Second)).Day == _lastRunTime.Date.Day)
                                {
                                    nextTime = _lastRunTime + new TimeSpan(dtTest2.Hour, dtTest2.Minute, dtTest2.Second);
                                }
                                else
                                {
                                    // AddMonths keeps the day number when the next month has it
                                    // and otherwise clamps to that month's last day.
                                    nextTime = new DateTime(_lastRunTime.Date.Year, _lastRunTime.Date.Month, Convert.ToInt32(_task.SchedulerType3_Day + 1));
                                    nextTime = nextTime.AddMonths(1);
                                    nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                                }
                            }
                            else
                            {
                                nextTime = new DateTime(_lastRunTime.Date.Year, _lastRunTime.Date.Month, Convert.ToInt32(_task.SchedulerType3_Day + 1));
                                nextTime = nextTime.AddMonths(1);
                                nextTime = nextTime + new TimeSpan(dtTest.Hour, dtTest.Minute, dtTest.Second);
                            }
                        }
                    }
                }
            }//scheduler type 3



            return nextTime;
        }
        /// <summary>
        /// Defines the 14 per-task status columns on an empty table; calling it a second time would
        /// throw DuplicateNameException, since the column names already exist. The run times are
        /// kept as strings rather than DateTime values.
        /// </summary>
        void CreateStatusTable()
        {
            taskStatusTable.Columns.Add("TaskId", typeof(string));
            taskStatusTable.Columns.Add("Enabled", typeof(bool));
            taskStatusTable.Columns.Add("IsBackuping", typeof(bool));
            taskStatusTable.Columns.Add("LastRunTime", typeof(string));
            taskStatusTable.Columns.Add("NextRunTime", typeof(string));
            // Holds the same byte codes LoadTasks places in dataForResultTable.LastRunStatus, such
            // as 0, 1 and 11.
            taskStatusTable.Columns.Add("LastRunStatus", typeof(byte));//enum
            taskStatusTable.Columns.Add("ProgressbarMaximum", typeof(int));
            taskStatusTable.Columns.Add("ProgressbarValue", typeof(int));
            taskStatusTable.Columns.Add("TotalFilesToCopy", typeof(int));
            taskStatusTable.Columns.Add("TotalFilesCopied", typeof(int));
            taskStatusTable.Columns.Add("ExecuteDuration", typeof(string));
            taskStatusTable.Columns.Add("CurrentStatus", typeof(string));
            taskStatusTable.Columns.Add("CurrentShortStatus", typeof(string));
            taskStatusTable.Columns.Add("LastBackupStatus", typeof(byte));

        }

    }
}
