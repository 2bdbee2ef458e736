/*
 * Keeps the shared state of a .NET Remoting server object, whose statics are seen by every
 * instance: DataSets persisted as XML under Application.CommonAppDataPath\Db, string queues, and
 * flags. Each store has its own lock object, and its methods load, edit, write the file, then
 * AcceptChanges, rolling back with RejectChanges when a step throws. Producers add to the alarm,
 * cancel and manual-start lists, and pollers drain them by copying and clearing under the same
 * lock, so each entry is handed out once. Remote clients register callback delegates and are
 * reached through RaiseHostToClient, while calls from clients reach the server through delegates
 * the server assigns. Within this class only the settings getter creates the Db directory, so
 * history and status writes land in their catch blocks until it has run.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Runtime.Remoting.Lifetime;
using System.Security.Cryptography;

namespace ServerClient
{
    public partial class ServerTalk : MarshalByRefObject
    {
        /// <summary>
        /// One client's callback entry, keyed by the user id given at registration, with a
        /// countdown that starts at 10.
        /// </summary>
        private class ClientRegistration
        {
            private delCommsInfoId hostToClient;
            /// <summary>
            /// Countdown reset to 10 by ResetCounter and lowered by DecrementCounter; nothing here
            /// reads it directly.
            /// </summary>
            private int counter;
            private string userId = "";
            public ClientRegistration(string UserID, delCommsInfoId HostToClient){userId = UserID;hostToClient = HostToClient; counter = 10;}
            public string UserId {get { return userId; }}
            public delCommsInfoId HostToClient {get { return hostToClient; }}
            public void ResetCounter (){ counter = 10; }
            /// <summary>
            /// Returns false once the countdown drops below 1. From a fresh or reset value of 10,
            /// calls one to nine return true (9 down to 1) and the tenth returns false (0); later
            /// calls keep returning false as the value goes negative.
            /// </summary>
            public bool DecrementCounter() {
                counter--;
                if (counter < 1) return false;
                return true;
            }
        }
        /// <summary>
        /// Every registered client callback; read and changed only while registrationsLock is held.
        /// </summary>
        private static List<ClientRegistration> registrations = new List<ClientRegistration>();
        private static object registrationsLock = new object();
        /// <summary>
        /// Declared alongside the other locks but not taken by any method here.
        /// </summary>
        private static object syncRoot = new object();
        public static object locker_AlarmTray = new Object();
        public static object locker_AlarmSound = new Object();
        /// <summary>
        /// Pending tray and sound alarm texts, each guarded by its own locker object; the _Save_
        /// methods append and the Get_ methods drain.
        /// </summary>
        public static List <string> AlarmTrayList = new List <string>();
        public static List <string> AlarmSoundList = new List <string>();
        /// <summary>
        /// Plain static read by GetStatusOfShutdownWindows; nothing here sets it.
        /// </summary>
        public static bool flagShutDownWindows = false;
        /// <summary>
        /// Volatile so reads by GetStatusOfBackupProcess from other threads see the latest value
        /// written through _SetStatusOfBackupProcess without taking a lock.
        /// </summary>
        public static volatile bool backupProcess = false;
        /// <summary>
        /// Shared main DataSet, guarded by locker_DS_Main; DS_Main_Number below carries a counter
        /// that SendCommand callers pass along with commands.
        /// </summary>
        public static DataSet DS_Main = null;
        public static object locker_DS_Main = new Object();
        public static DataTable DT_Results = new DataTable();
        public static object locker_DT_Results = new Object();
        /// <summary>
        /// The log store used by _Delete_TaskFromLogs; it is expected to hold a loaded table before
        /// that method runs.
        /// </summary>
        public static DataSet DS_Log = null;
        public static DataSet _DS_Log = null;
        public static object locker_DS_Log = new Object();
        public static DataSet DS_History = null;
        /// <summary>
        /// Copy of the history schema that _Get_DS_History builds but never fills from disk.
        /// </summary>
        public static DataSet _DS_History = null;
        public static object locker_DS_History = new Object();
        /// <summary>
        /// Per-task limit on history rows, 20 until the settings getter reads a HistoryNumberRows
        /// value; volatile because the settings getter writes it and _Save_DS_History reads it.
        /// </summary>
        public static volatile int HistoryNumberRows = 20;
        public static DataSet DS_CurrentTaskStatus = null;
        public static object locker_DS_CurrentTaskStatus = new Object();
        /// <summary>
        /// Both task-id lists are locked on the list object itself rather than a separate locker.
        /// </summary>
        public static List <string> cancelList = new List <string>();
        public static List<string> manualStartList = new List<string>();
        public static volatile int DS_Main_Number = 1;

        /// <summary>
        /// Rebuilds DS_History from history.xml: either creates the DataSet or clears it with
        /// Reset, then defines the History table before ReadXml so loaded values take the declared
        /// column types. _DS_History gets the same empty schema.
        /// </summary>
        public static void _Get_DS_History()
        {
            DataTable dataTable;
            lock(locker_DS_History)
            {
            // Reset drops tables and data as well as rows, which is why the table is rebuilt on
            // both branches.
            if (DS_History == null)
            {
                DS_History = new DataSet();
            }
            else
            {
                DS_History.Reset();
            }

            dataTable = new DataTable();
            dataTable.TableName = "History";

                dataTable.Columns.Add("TaskId", typeof(string));
                dataTable.Columns.Add("DateTime", typeof(ulong));
                dataTable.Columns.Add("Status", typeof(byte));
                dataTable.Columns.Add("Source", typeof(string));
                dataTable.Columns.Add("Destination", typeof(string));
                DS_History.Tables.Add(dataTable);

            if (_DS_History == null)
            {
                _DS_History = new DataSet();
            }
            else
            {
                _DS_History.Reset();
            }

            dataTable = new DataTable();
            dataTable.TableName = "History";

                dataTable.Columns.Add("TaskId", typeof(string));
                dataTable.Columns.Add("DateTime", typeof(ulong));
                dataTable.Columns.Add("Status", typeof(byte));
                dataTable.Columns.Add("Source", typeof(string));
                dataTable.Columns.Add("Destination", typeof(string));
                _DS_History.Tables.Add(dataTable);
            // A missing or unreadable file is ignored and leaves an empty History table, so a
            // first run starts with no history.
            try
            {
                DS_History.ReadXml(Application.CommonAppDataPath + "\\Db\\history.xml");
            }
            catch { }

            // Marks loaded rows Unchanged so a later RejectChanges in the save or delete paths
            // returns to this loaded state instead of discarding the rows.
            DS_History.AcceptChanges();
            }
        }
        /// <summary>
        /// Appends one history row, trims that task's rows to HistoryNumberRows by deleting the
        /// earliest ones in table order, and rewrites history.xml. DS_History is loaded on first
        /// use, outside the lock, because _Get_DS_History takes the same lock itself.
        /// </summary>
        public static void _Save_DS_History(string _TaskId, DateTime _DateTime, byte _Status, string _Source, string _Destination)
        {
            if (DS_History == null)
            {
                _Get_DS_History();
            }

            lock(locker_DS_History)
            {

            try
            {
                var dataRow = DS_History.Tables[0].NewRow();
                dataRow["TaskId"] = _TaskId;
                // ToFileTime stores the time as 100-nanosecond ticks since 1601 UTC, converting
                // local time to UTC, which is why the column is numeric rather than DateTime.
                dataRow["DateTime"] = _DateTime.ToFileTime();
                dataRow["Status"] = _Status;
                dataRow["Source"] = _Source;
                dataRow["Destination"] = _Destination;
                DS_History.Tables[0].Rows.Add(dataRow);

                // Counts this task's rows including the row just added; rows for other tasks are
                // never touched.
                int number_of_item = 0;
                foreach (DataRow row in DS_History.Tables[0].Rows)
                {
                    if (row["TaskId"].ToString() == _TaskId)
                        number_of_item++;
                }

                // Example with the limit at 20: a task holding 20 rows gains a 21st, the count is
                // 21, and the loop deletes the first matching row in table order, lowering the
                // count to 20 and stopping. The newly added row sits last, so older rows go first.
                if (number_of_item > HistoryNumberRows)
                {
                    foreach (DataRow row in DS_History.Tables[0].Rows)
                    {
                        if (row["TaskId"].ToString() == _TaskId)
                        {
                            // Delete marks a loaded row as Deleted instead of removing it, so the
                            // foreach over Rows can continue.
                            row.Delete();
                            number_of_item--;
                            if (number_of_item <= HistoryNumberRows)
                                break;
                        }
                    }
                }

                // The file is written before AcceptChanges; WriteXml without a diffgram leaves out
                // rows marked Deleted, and AcceptChanges then removes them from memory.
                DS_History.WriteXml(Application.CommonAppDataPath + "\\Db\\history.xml");
                DS_History.AcceptChanges();
            }
            catch
            {
                // Any failure, such as a missing Db directory, undoes both the added row and the
                // trims, returning the table to its last accepted state.
                DS_History.RejectChanges();
            }

            }
        }
        /// <summary>
        /// Reloads the current-status table (named Log) from status.xml and returns the shared
        /// instance itself, so callers hold the same DataSet that later saves replace.
        /// </summary>
        public static DataSet _Get_DS_CurrentTaskStatus()
        {
            lock(locker_DS_CurrentTaskStatus)
            {
            if (DS_CurrentTaskStatus == null)
            {
                DS_CurrentTaskStatus = new DataSet();
            }
            else
            {
                DS_CurrentTaskStatus.Reset();
            }

            // The schema is defined before ReadXml so columns such as LastBackupStatus load as
            // byte and IsBackuping as bool.
            DataTable dataTable = new DataTable();
            dataTable.TableName = "Log";

                dataTable.Columns.Add("TaskId", typeof(string));
                dataTable.Columns.Add("CurrentDestFolder", typeof(string));
                dataTable.Columns.Add("CurrentZipName", typeof(string));
                dataTable.Columns.Add("CurrentSourcePath", typeof(string));
                dataTable.Columns.Add("LastBackupStatus", typeof(byte));
                dataTable.Columns.Add("LastRunStatus", typeof(byte));
                dataTable.Columns.Add("ExecuteDuration", typeof(string));
                dataTable.Columns.Add("whatIsRuning", typeof(byte));
                dataTable.Columns.Add("IsBackuping", typeof(bool));
                DS_CurrentTaskStatus.Tables.Add(dataTable);
            // A missing file leaves the table empty; the error is swallowed.
            try
            {
                DS_CurrentTaskStatus.ReadXml(Application.CommonAppDataPath +"\\Db\\status.xml");
            }
            catch { }

            DS_CurrentTaskStatus.AcceptChanges();
            return DS_CurrentTaskStatus;
            }
        }
        /// <summary>
        /// Adopts the caller's DataSet as the shared status store, then writes it to status.xml and
        /// accepts its changes.
        /// </summary>
        public static void _Save_DS_CurrentTaskStatus(DataSet _DS_CurrentTaskStatus)
        {
            lock(locker_DS_CurrentTaskStatus)
            {

            try
            {
                // From here on the shared field and the caller refer to one object, so later edits
                // by the caller change the shared store directly.
                DS_CurrentTaskStatus = _DS_CurrentTaskStatus;
                DS_CurrentTaskStatus.WriteXml(Application.CommonAppDataPath + "\\Db\\status.xml");
                DS_CurrentTaskStatus.AcceptChanges();
            }
            catch
            {
                // Rolls back the passed DataSet, which is now also the shared one, when the write
                // fails.
                DS_CurrentTaskStatus.RejectChanges();
            }

            }
        }
        /// <summary>
        /// Queues a tray alarm text for the next Get_AlarmTray poll; duplicates are kept.
        /// </summary>
        public static void _Save_AlarmTray(string _text)
        {
            lock (locker_AlarmTray)
            {
                AlarmTrayList.Add (_text);
            }
        }
        public static void _Save_AlarmSound(string _text)
        {
            lock (locker_AlarmSound)
            {
                AlarmSoundList.Add(_text);
            }
        }
        /// <summary>
        /// Drains the tray queue: copies it and clears it under one lock, so a text saved
        /// concurrently lands either in this result or in the next one, never both. With several
        /// pollers, only the first call after a save receives that text.
        /// </summary>
        public List<string> Get_AlarmTray()
        {
            List<string> result;
            lock (locker_AlarmTray)
            {
                result = new List<string>();
                foreach(string text in AlarmTrayList){
                    result.Add(text);
                }
                AlarmTrayList.Clear();
            }
            return result;
        }
        /// <summary>
        /// Same copy-and-clear drain as Get_AlarmTray, applied to the sound queue.
        /// </summary>
        public List<string> Get_AlarmSound()
        {
            List <string> result;
            lock (locker_AlarmSound)
            {
                result = new List<string>();
                foreach(string text in AlarmSoundList){
                    result.Add(text);
                }
                AlarmSoundList.Clear();
            }
            return result;
        }
        /// <summary>
        /// Instance method so remote clients can queue a cancel request; the server collects it
        /// through _Get_CancelList.
        /// </summary>
        public void _Save_CancelList(string taskId)
        {
            lock(cancelList)
            {
                cancelList.Add(taskId);
            }
        }
        /// <summary>
        /// Removes every row for taskId from the log, history and status stores in that order, each
        /// under its own lock and with its own file write. A failure in one store rolls back only
        /// that store, and the other stores are still processed.
        /// </summary>
        public static void _Delete_TaskFromLogs(string taskId)
        {
            lock(locker_DS_Log)
            {
            try
            {
            // Deleting Unchanged rows only marks them, so iterating Rows while deleting works;
            // AcceptChanges after the write removes them.
            foreach (DataRow row in DS_Log.Tables[0].Rows)
            {
                if (row["TaskId"].ToString() == taskId)
                {
                    row.Delete();
                }
            }
                DS_Log.WriteXml(Application.CommonAppDataPath + "\\Db\\log.xml");
            DS_Log.AcceptChanges();
            }
            catch
            {
                DS_Log.RejectChanges();
            }
            }
            // Only the history store is loaded on demand here; the log and status stores are used
            // as they stand.
            if (DS_History == null)
            {
                _Get_DS_History();
            }
            lock(locker_DS_History)
            {
            try
            {
            foreach (DataRow row in DS_History.Tables[0].Rows)
            {
                if (row["TaskId"].ToString() == taskId)
                {
                    row.Delete();
                }
            }
           DS_History.WriteXml(Application.CommonAppDataPath + "\\Db\\history.xml");
           DS_History.AcceptChanges();
           }
           catch
            {
                DS_History.RejectChanges();
            }
           }
            // Status rows are matched by TaskId just like the other stores, then status.xml is
            // rewritten.
            lock(locker_DS_CurrentTaskStatus)
            {
            try
            {
                foreach (DataRow row in DS_CurrentTaskStatus.Tables[0].Rows)
                {
                    if (row["TaskId"].ToString() == taskId)
                    {
                        row.Delete();
                    }
                }
                DS_CurrentTaskStatus.WriteXml(Application.CommonAppDataPath + "\\Db\\status.xml");
                DS_CurrentTaskStatus.AcceptChanges();
            }
            catch
            {
                DS_CurrentTaskStatus.RejectChanges();
            }
            }
        }
        /// <summary>
        /// Returns all queued cancel ids and empties the queue in one locked step, so each id is
        /// returned once; an empty queue gives an empty array.
        /// </summary>
        public static string[] _Get_CancelList()
        {
            string[] result;
            lock (cancelList)
            {
                result = cancelList.ToArray();
                cancelList.Clear();
            }
            return result;
        }
        /// <summary>
        /// Lets remote clients queue a manual start; the server drains it through
        /// _Get_ManualStartList.
        /// </summary>
        public void _Save_ManualStartList(string taskId)
        {
            lock (manualStartList)
            {
                manualStartList.Add(taskId);
            }
        }
        /// <summary>
        /// Copy-and-clear drain of manual start ids, mirroring _Get_CancelList.
        /// </summary>
        public static string[] _Get_ManualStartList()
        {
            string[] result;
            lock (manualStartList)
            {
                result = manualStartList.ToArray();
                manualStartList.Clear();
            }
            return result;
        }
        /// <summary>
        /// Exposes the base folder under which the Db, Tmp and TmpZip directories live.
        /// </summary>
        public static string Get_CommonAppDataPath()
        {
            return Application.CommonAppDataPath;
        }
        public static bool GetStatusOfShutdownWindows()
        {
            return flagShutDownWindows;
        }
        public static bool GetStatusOfBackupProcess()
        {
            return backupProcess;
        }
        /// <summary>
        /// Writes the volatile flag directly; no lock is needed for a single bool store.
        /// </summary>
        public static void _SetStatusOfBackupProcess(bool value)
        {
            ServerTalk.backupProcess = value;
        }

        //*** Service Settings
	    public static object locker_ServiceSettings = new Object();

        /// <summary>
        /// Every read of this property rebuilds the settings from setttings.xml: it makes sure the
        /// Db, TmpZip and Tmp folders exist, resets DS_ServiceSettings, defines a General Key/Value
        /// table, loads the file, and adds any missing keys with defaults. In-memory edits that
        /// were not saved are lost on each read.
        /// </summary>
        private static DataSet _Get_ServiceSettings
        {
            get
            {
                lock (locker_ServiceSettings)
                {
                    //**************************************************
                    //Ensure directories to exist
                    if (!Directory.Exists(Application.CommonAppDataPath + "\\Db"))
                        Directory.CreateDirectory(Application.CommonAppDataPath + "\\Db");

                    // CreateDirectory is only reached when the folder is absent, so repeated reads
                    // leave existing folders alone.
                    if (!Directory.Exists(Application.CommonAppDataPath + "\\TmpZip"))
                        Directory.CreateDirectory(Application.CommonAppDataPath + "\\TmpZip");

                    if (!Directory.Exists(Application.CommonAppDataPath + "\\Tmp"))
                        Directory.CreateDirectory(Application.CommonAppDataPath + "\\Tmp");
                    //**************************************************
                    //**************************************************
                    //Build the settings structure and read setttings.xml if it exists
                    if (DS_ServiceSettings == null)
                    {
                        DS_ServiceSettings = new DataSet();
                    }

                    else
                    {
                        // Reset clears the whole DataSet, including tables and the primary key, so
                        // both are defined again below.
                        DS_ServiceSettings.Reset();
                    }

                    var dataTable = new DataTable();
                    dataTable.TableName = "General";

                    dataTable.Columns.Add("Key", typeof(string));
                    dataTable.Columns.Add("Value", typeof(string));
                    DS_ServiceSettings.Tables.Add(dataTable);

                    // Making Key the primary key lets Rows.Find look up a setting by name below
                    // and makes a second row with the same Key fail to add.
                    var columns = new DataColumn[1];
                    columns[0] = DS_ServiceSettings.Tables[0].Columns[0];
                    DS_ServiceSettings.Tables[0].PrimaryKey = columns;

                    // When the file is missing the table stays empty, and every key below is then
                    // filled with its default and written out.
                    try
                    {
                        DS_ServiceSettings.ReadXml(Application.CommonAppDataPath + "\\Db\\setttings.xml");
                    }
                    catch { }
                    //**************************************************
                    //Fill missing elements with default values
                    try
                    {
                        // Set whenever a default is added, so the file is rewritten only when it
                        // lacked a key.
                        bool missing_element = false;
                        // Each key follows the same pattern: look it up by Key and add a row with
                        // the default when absent. Values go into a string column, so defaults
                        // given as bool or int, such as true or 20, are stored as their string
                        // forms.
                        var row = DS_ServiceSettings.Tables[0].Rows.Find("Language");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "Language";
                            newRow["Value"] = "en-US";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("Code");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "Code";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("ShowIconInSystemTray");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "ShowIconInSystemTray";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("ShowIconInTaskBar");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "ShowIconInTaskBar";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("RunAtWindowsStart");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "RunAtWindowsStart";
                            newRow["Value"] = false;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("ShowButtonText");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "ShowButtonText";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        // An existing value is copied into the static HistoryNumberRows, which
                        // bounds rows per task in _Save_DS_History; Convert.ToInt32 throws on text
                        // that is not a number, and that exception leaves through the catch below.
                        row = DS_ServiceSettings.Tables[0].Rows.Find("HistoryNumberRows");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "HistoryNumberRows";
                            newRow["Value"] = 20;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        else
                            HistoryNumberRows = Convert.ToInt32(row["Value"]);

                        row = DS_ServiceSettings.Tables[0].Rows.Find("OnCloseMinimizeInSystemTray");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "OnCloseMinimizeInSystemTray";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("MinimizeAtStart");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "MinimizeAtStart";
                            newRow["Value"] = false;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmtpServer");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmtpServer";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmtpPort");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmtpPort";
                            newRow["Value"] = 25;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmtpEmail");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmtpEmail";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmtpAuthentication");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmtpAuthentication";
                            newRow["Value"] = false;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmtpUser");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmtpUser";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmtpPassword");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmtpPassword";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SecureConnection");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SecureConnection";
                            newRow["Value"] = "No";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmsApiKey");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmsApiKey";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmsSender");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmsSender";
                            newRow["Value"] = "Aldaro";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmsLogin");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmsLogin";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        row = DS_ServiceSettings.Tables[0].Rows.Find("SmsPassword");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "SmsPassword";
                            newRow["Value"] = "";
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        // For the four global notification keys an existing value is copied into
                        // the matching static flag; when a key is missing, its default row is
                        // added and the static flag keeps whatever value it had.
                        row = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusEmailNotification");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "GlobalStatusEmailNotification";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        else
                            StatusEmailNotification = Convert.ToBoolean(row["Value"]);

                        row = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusSoundNotification");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "GlobalStatusSoundNotification";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        else
                            statusSoundNotification = Convert.ToBoolean(row["Value"]);

                        row = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusTrayNotification");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "GlobalStatusTrayNotification";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        else
                            statusTrayNotification = Convert.ToBoolean(row["Value"]);

                        row = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusSmsNotification");
                        if (row == null)
                        {
                            var newRow = DS_ServiceSettings.Tables[0].NewRow();
                            newRow["Key"] = "GlobalStatusSmsNotification";
                            newRow["Value"] = true;
                            DS_ServiceSettings.Tables[0].Rows.Add(newRow);
                            missing_element = true;
                            row = null;
                        }
                        else
                            StatusSmsNotification = Convert.ToBoolean(row["Value"]);

                        // Writes the file only when at least one default was added; a complete
                        // file is left unchanged on disk.
                        if (missing_element)
                        {
                            DS_ServiceSettings.WriteXml(Application.CommonAppDataPath + "\\Db\\setttings.xml");
                        }
                    }
                    catch (Exception e)
                    {
                        // Any lookup or conversion error leaves the property through this rethrow,
                        // so AcceptChanges and the return below are not reached.
                        throw e;
                    }
                    //**************************************************
                    DS_ServiceSettings.AcceptChanges();
                    // Returns the shared instance itself rather than a copy.
                    return DS_ServiceSettings;
                }
            }
        }

        /// <summary>
        /// Instance entry for remote clients; it takes the same lock the property takes, which
        /// Monitor allows because the lock is re-entrant on one thread.
        /// </summary>
        public DataSet Get_ServiceSettings_ForClient()
        {
            lock (locker_ServiceSettings)
            {
                return _Get_ServiceSettings;
            }
        }

        /// <summary>
        /// Static entry for server-side code, identical to the client entry apart from being
        /// static.
        /// </summary>
        public static DataSet Get_DS_ServiceSettings_ForServer()
        {
            lock (locker_ServiceSettings)
            {
                return _Get_ServiceSettings;
            }
        }

        /// <summary>
        /// Applies only rows the caller changed: each Modified row is found in the shared table by
        /// Key and its whole ItemArray is copied over. Rows the caller added, or whose key has no
        /// match, are ignored. Returns the updated shared DataSet, or null when the input is null
        /// or a step fails.
        /// </summary>
        public DataSet Save_DS_ServiceSettings(DataSet _DS_ServiceSettings)
        {
            lock (locker_ServiceSettings)
            {
               try
               {
                   if (_DS_ServiceSettings != null)
                   {
                        foreach (DataRow row2 in _DS_ServiceSettings.Tables[0].Rows)
                        {
                            // Works because a DataSet keeps each row's RowState when passed
                            // between client and server, so the edited rows still read as Modified
                            // here.
                            if (row2.RowState == DataRowState.Modified)
                            {
                                // Single quotes in the key are doubled so the key stays a single
                                // string literal in the Select filter; for example a key O'Brien
                                // becomes 'O''Brien'.
                                var array = DS_ServiceSettings.Tables[0].Select("Key IN ('" + row2["Key"].ToString().Replace("'", "''") + "')");
                                if (array.Length > 0)
                                {
                                    array[0].ItemArray = row2.ItemArray;
                                }
                            }
                        }

                       // Changes are accepted before the file is written, so the returned DataSet
                       // reports no pending changes.
                       DS_ServiceSettings.AcceptChanges();
                       DS_ServiceSettings.WriteXml(Application.CommonAppDataPath + "\\Db\\setttings.xml");
                       return DS_ServiceSettings;
                   }

                   else
                       return null;

               }
               catch
               {
                 // On failure the shared table is rolled back and null tells the caller nothing
                 // was saved.
                 DS_ServiceSettings.RejectChanges();
                 return null;
               }
            }
        }
        //***
        public void RegisterHostToClient(string UserID, delCommsInfoId htc)
        {
            // Adds the registration under the lock but raises NewUser after releasing it, so the
            // handler can call back into this class without waiting on the lock. Registering a
            // user id again adds a second entry, and both receive messages.
            lock (registrationsLock)
                registrations.Add(new ClientRegistration(UserID, htc));
            if (NewUser != null)
                NewUser(UserID);
        }

        //******
        //passed delegates
        public static delUserInfo NewUser
        {
            // Backing fields for these delegate properties are static, so a handler set once by
            // the server applies to every remoted instance.
            get { return userInfoHandler; }
            set { userInfoHandler = value; }
        }
        public static delServerTalkToServer ServerTalkToServer
        {
            get { return serverTalkToServerHandler; }
            set { serverTalkToServerHandler = value; }
        }
        /// <summary>
        /// Handler that SendCommand forwards to; it has to be set before a client sends a command.
        /// </summary>
        public static delCommand OrderToServer
        {
            get { return commandHandler; }
            set { commandHandler = value; }
        }

        /// <summary>
        /// Notification switches shared by every instance; volatile so writes from one thread are
        /// seen by others without locking.
        /// </summary>
        private static volatile bool statusEmailNotification = false;
        private static volatile bool statusSoundNotification = false;
        private static volatile bool statusTrayNotification = false;
        private static volatile bool statusSmsNotification = false;
        private static volatile bool notificationFlag = false;

        /// <summary>
        /// Instance properties let remote clients read and write the same static switches that the
        /// settings getter fills.
        /// </summary>
        public bool _StatusEmailNotification
        {
            get { return statusEmailNotification; }
            set { statusEmailNotification = value; }
        }
        public bool _StatusSoundNotification
        {
            get { return statusSoundNotification; }
            set { statusSoundNotification = value; }
        }
        public bool _StatusTrayNotification
        {
            get { return statusTrayNotification; }
            set { statusTrayNotification = value; }
        }
        public bool _StatusSmsNotification
        {
            get { return statusSmsNotification; }
            set { statusSmsNotification = value; }
        }

        /// <summary>
        /// Static access for server code, provided only for the email and SMS switches; the
        /// settings getter sets these through the properties and the other two through their
        /// fields.
        /// </summary>
        public static bool StatusEmailNotification
        {
            get { return statusEmailNotification; }
            set { statusEmailNotification = value; }
        }
        public static bool StatusSmsNotification
        {
            get { return statusSmsNotification; }
            set { statusSmsNotification = value; }
        }

        /// <summary>
        /// Delivers to every registration whose user id matches, or to all of them when UserID is
        /// "*". A non-null Message is sent as text together with the identifier; otherwise the
        /// DataSet is sent and the identifier is passed as null.
        /// </summary>
        public static void RaiseHostToClient(string UserID, string Message, DataSet Data, string identifier)
        {
            lock (registrationsLock)
            {
                // Callbacks run while registrationsLock is held, so RegisterHostToClient waits
                // until every callback here has returned.
                foreach (ClientRegistration item in registrations)
                    if (item.UserId == UserID || UserID  == "*")
                        if (item.HostToClient != null)
                        {
                            if (Message != null) item.HostToClient(new CommsInfo(Message), identifier);
                            else item.HostToClient(new CommsInfo(Data), null);
                        }
            }
        }
        /// <summary>
        /// Forwards only the text of the CommsInfo to the server handler; calling it before
        /// ServerTalkToServer is set throws NullReferenceException.
        /// </summary>
        public void SendMessageToServer(string UserID, CommsInfo Message)
        {
            ServerTalkToServer(UserID, Message.Message);
        }
        /// <summary>
        /// Passes the command straight to the server handler along with the caller's DS_Main
        /// number.
        /// </summary>
        public void SendCommand(Command cmd, object param, string Identifier, int DS_main_number)
        {
            OrderToServer(cmd, param, Identifier, DS_main_number);
        }
        /// <summary>
        /// Sets an initial lease time of zero, which in .NET Remoting gives the remoted object an
        /// unlimited lifetime so clients keep their reference. The lease can only be changed while
        /// it is still in its Initial state.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }

        /// <summary>
        /// Returns 1 only when the argument exactly equals the fixed string, otherwise 0.
        /// </summary>
        private int CheckKey(String strkey)
        {
            if (strkey == "6812131cf23059a5dc9bf659b2f37ad8")
                return 1;
            return 0;
        }

        /// <summary>
        /// Computes flag_start_trn by passing the stored Code setting, XOR-transformed by Norma and
        /// hashed by GetMd5Hex, to _Check_StartTrn. When that yields 0, it takes creation times of
        /// history.xml, db.xml and setttings.xml and may set flagtmr. Returns flagtmr, which
        /// otherwise keeps its earlier value.
        /// </summary>
        public bool Get_Flagtmr()
        {
            // Loads the settings first so the Code row can be found.
            if (DS_ServiceSettings == null)
            {
                Get_ServiceSettings_ForClient();
            }

            var row = DS_ServiceSettings.Tables[0].Rows.Find("Code");
            if (row != null)
            {
                // With no Code row, flag_start_trn keeps its previous value.
                flag_start_trn = _Check_StartTrn(GetMd5Hex(Norma(row["Value"].ToString(),777)));
            }

            if (flag_start_trn == 0)
            {
                DateTime f_history;
                // A missing file leaves its time at DateTime.MinValue, the default of new
                // DateTime().
                f_history = new DateTime();
                if(System.IO.File.Exists(Application.CommonAppDataPath + "\\Db\\history.xml"))
                {
                f_history = System.IO.File.GetCreationTime(Application.CommonAppDataPath + "\\Db\\history.xml");
                }
                DateTime f_db;
                f_db = new DateTime();
                if(System.IO.File.Exists(Application.CommonAppDataPath + "\\Db\\db.xml"))
                {
                f_db = System.IO.File.GetCreationTime(Application.CommonAppDataPath + "\\Db\\db.xml");
                }
                DateTime f_settings;
                f_settings = new DateTime();
                if(System.IO.File.Exists(Application.CommonAppDataPath + "\\Db\\setttings.xml"))
                {
                f_settings = System.IO.File.GetCreationTime(Application.CommonAppDataPath + "\\Db\\setttings.xml");
                }

                DateTime x;
                x = new DateTime();
                // The final if/else decides x on its own: x is f_settings when that is strictly
                // earlier than both other times, otherwise f_history, whatever the first two ifs
                // chose. Example: settings at 08:00 and history and db at 09:00 give f_settings;
                // equal settings and history times give f_history.
                if (f_history < f_db && f_history < f_settings)
                    x = f_history;

                if (f_db < f_settings && f_db < f_history)
                    x = f_db;

                if (f_settings < f_history && f_settings < f_db)
                    x = f_settings;
                else
                    x = f_history;

                    // AddDays(0) leaves x unchanged, so flagtmr is set only when the chosen
                    // creation time is later than midnight today; a time of 10:00 today qualifies,
                    // while any time yesterday does not.
                    if (x.AddDays(0) > DateTime.Today)
                    {
                        flagtmr = true;
                    }
            }
            return flagtmr;
        }

        /// <summary>
        /// Hashes the string with MD5 after encoding it with Encoding.Default, the system ANSI code
        /// page, so text outside that code page encodes lossily before hashing. The 16 hash bytes
        /// become 32 lowercase hex characters.
        /// </summary>
        private static string GetMd5Hex(string input)
        {
            System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
            byte[] bytes = Encoding.Default.GetBytes(input);
            byte[] hash = md5Hash.ComputeHash(bytes);

            // Create a new Stringbuilder to collect the bytes 
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data  
            // and format each one as a hexadecimal string. 
            for (int i = 0; i < hash.Length; i++)
            {
                // x2 renders each byte as two lowercase hex digits with zero padding; for example
                // byte 10 becomes 0a and byte 255 becomes ff.
                sBuilder.Append(hash[i].ToString("x2"));
            }

            // Return the hexadecimal string. 
            return sBuilder.ToString();
        }

        /// <summary>
        /// XORs each UTF-16 code unit of the text with key and rebuilds a string from the results,
        /// so the output has one character per input character when every result is a valid code
        /// point. With key 1, 'A' (65) becomes '@' (64).
        /// </summary>
        private string Norma(string text, int key)
        {
            string new_text = "";
            for (int i = 0; i < text.Length; i++)
            {
                int ch = Convert.ToInt32(text[i]);
                ch ^= key;
                // ConvertFromUtf32 throws when the XOR result falls in the surrogate range 0xD800
                // to 0xDFFF or above 0x10FFFF, so the key and the input characters together must
                // stay outside that range.
                new_text += Char.ConvertFromUtf32(ch);
            } return new_text;
        }

    }
}
