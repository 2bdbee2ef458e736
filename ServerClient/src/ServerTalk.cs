/*
 * Keeps the program's task profiles, run log and run history as process-wide DataSets, each
 * guarded by its own lock object and stored as an XML file in the Db folder under the common
 * application data path. Static methods do the work under those locks, and instance methods
 * forward to them so a caller holding a MarshalByRefObject reference can reach them. Loads rebuild
 * the schema, then read the file and accept changes. Saves change the set, rewrite the whole file,
 * and then accept changes, or reject them if anything throws. Per-task queries copy matching rows
 * into a second scratch DataSet that is cleared and reused on every call.
 */
using System;
using System.IO;
using System.Data;
using System.Windows.Forms;

namespace ServerClient
{
    public partial class ServerTalk : MarshalByRefObject
    {
        /// <summary>
        /// Handler fields are static, so every instance of this class shares the same three
        /// handlers.
        /// </summary>
        private static delUserInfo userInfoHandler;
        private static delServerTalkToServer serverTalkToServerHandler;
        private static delCommand commandHandler;
        /// <summary>
        /// Cached result of Get_StartTrn. It is an instance field, so it survives between calls on
        /// the same object, and the method can return an earlier value unchanged.
        /// </summary>
        public int flag_start_trn = 0;
        public volatile bool flagtmr = false;
        /// <summary>
        /// Loaded lazily by Get_StartTrn through Get_ServiceSettings_ForClient when still null, and
        /// shared by all instances.
        /// </summary>
        public static DataSet DS_ServiceSettings = null;

        /// <summary>
        /// Rebuilds the Profile schema on every call, so callers always get the columns below, even
        /// when db.xml is missing or holds fewer columns. Reset drops the previous tables and rows,
        /// and the set is then reloaded from the file.
        /// </summary>
        public static DataSet _Get_DS_Main()
        {
            lock (ServerTalk.locker_DS_Main)
            {
                if (DS_Main == null)
                {
                    DS_Main = new DataSet();
                }
                else
                {
                    DS_Main.Reset();
                }

                // The column order here is the order of each row's ItemArray, so code that copies
                // or indexes rows by position depends on it.
                DataTable table = new DataTable();
                table.Columns.Add("Id", typeof(long));
                table.TableName = "Profile";

                table.Columns.Add("TaskType", typeof(byte));

                table.Columns.Add("TaskDirection", typeof(byte)); // 0 = source to dest, 1 = dest to source

                table.Columns.Add("Name", typeof(string));
                table.Columns.Add("Enabled", typeof(Boolean));

                table.Columns.Add("SourceFolder", typeof(string));
                table.Columns.Add("IncludeSubFolder", typeof(byte)); // 0 = none, 1 - all, 2 - by level
                table.Columns.Add("SubFolderLevel", typeof(int));
                table.Columns.Add("FolderFilter", typeof(string));

                table.Columns.Add("FolderFilterIsInclude", typeof(Boolean));
                table.Columns.Add("FileFilter", typeof(string));
                table.Columns.Add("FileFilterIsInclude", typeof(Boolean));

                table.Columns.Add("DestinationFolder", typeof(string));

                table.Columns.Add("overwriteIsNewer", typeof(Boolean));
                table.Columns.Add("archiveFolder", typeof(string));
                table.Columns.Add("ActionIfDestinationFileExists", typeof(byte));

                table.Columns.Add("zipCompression", typeof(Boolean));
                table.Columns.Add("CompressionQuality", typeof(byte));
                table.Columns.Add("EncryptionMethod", typeof(byte));
                table.Columns.Add("zipPassword", typeof(string));

                table.Columns.Add("deleteIfNotExistsInSource", typeof(Boolean));
                table.Columns.Add("deleteIfCopyIsSuccesful", typeof(Boolean));
                table.Columns.Add("deleteEmptyFoldersFromDestination", typeof(Boolean));
                table.Columns.Add("deleteEmptyFoldersFromSource", typeof(Boolean));

                table.Columns.Add("skipSystem", typeof(Boolean));
                table.Columns.Add("skipHidden", typeof(Boolean));
                table.Columns.Add("skipReadOnly", typeof(Boolean));

                table.Columns.Add("syncDirection", typeof(byte)); //0 = source to dest, 1 = dest to source, 2 = bidirectional

                table.Columns.Add("syncDeleteNotExists", typeof(Boolean));
                table.Columns.Add("syncMirrorAction", typeof(byte)); // 0 = deleteInDestination, 1 = archive

                table.Columns.Add("ftp_Dest_Protocol", typeof(byte));
                table.Columns.Add("ftp_Dest_HostAddress", typeof(string));
                table.Columns.Add("ftp_Dest_HostPort", typeof(int));
                table.Columns.Add("ftp_Dest_UserName", typeof(string));
                table.Columns.Add("ftp_Dest_UserPassword", typeof(string));

                table.Columns.Add("ftp_Dest_Location", typeof(string));

                table.Columns.Add("ftp_Dest_IsPassiveMode", typeof(Boolean));
                table.Columns.Add("ftp_Dest_TransferMode", typeof(byte));

                table.Columns.Add("ftp_Dest_TimeZone", typeof(int));

                table.Columns.Add("ftp_Dest_ProxyMethod", typeof(byte));
                table.Columns.Add("ftp_Dest_ProxyHostname", typeof(string));
                table.Columns.Add("ftp_Dest_ProxyPort", typeof(int));
                table.Columns.Add("ftp_Dest_ProxyAuth", typeof(Boolean));
                table.Columns.Add("ftp_Dest_ProxyUsername", typeof(string));
                table.Columns.Add("ftp_Dest_ProxyPassword", typeof(string));

                table.Columns.Add("sftp_Dest_ProxyMethod", typeof(byte));
                table.Columns.Add("sftp_Dest_ProxyHostname", typeof(string));
                table.Columns.Add("sftp_Dest_ProxyPort", typeof(int));
                table.Columns.Add("sftp_Dest_ProxyAuth", typeof(Boolean));
                table.Columns.Add("sftp_Dest_ProxyUsername", typeof(string));
                table.Columns.Add("sftp_Dest_ProxyPassword", typeof(string));

                table.Columns.Add("SchedulerType", typeof(byte));

                table.Columns.Add("SchedulerType0_ExecuteEvery", typeof(long));
                table.Columns.Add("SchedulerType1_ExecuteAt", typeof(long));
                table.Columns.Add("SchedulerType2_ExecuteAt", typeof(long));
                table.Columns.Add("SchedulerType2_ExecuteEveryEnabled", typeof(Boolean));
                table.Columns.Add("SchedulerType2_ExecuteEvery", typeof(long));
                table.Columns.Add("SchedulerType2_Day1", typeof(Boolean));
                table.Columns.Add("SchedulerType2_Day2", typeof(Boolean));
                table.Columns.Add("SchedulerType2_Day3", typeof(Boolean));
                table.Columns.Add("SchedulerType2_Day4", typeof(Boolean));
                table.Columns.Add("SchedulerType2_Day5", typeof(Boolean));
                table.Columns.Add("SchedulerType2_Day6", typeof(Boolean));
                table.Columns.Add("SchedulerType2_Day7", typeof(Boolean));
                table.Columns.Add("SchedulerType3_ExecuteAt", typeof(long));
                table.Columns.Add("SchedulerType3_ExecuteEveryEnabled", typeof(Boolean));
                table.Columns.Add("SchedulerType3_ExecuteEvery", typeof(long));
                table.Columns.Add("SchedulerType3_Day", typeof(byte));
                table.Columns.Add("SchedulerType4_Manually", typeof(Boolean));
                table.Columns.Add("SchedulerStartup", typeof(Boolean));
                table.Columns.Add("SchedulerShutdown", typeof(Boolean));

                table.Columns.Add("EmailRecepients", typeof(string));
                table.Columns.Add("EmailSubject", typeof(string));
                table.Columns.Add("EmailText", typeof(string));
                table.Columns.Add("EmailSucceed", typeof(Boolean));
                table.Columns.Add("EmailWarning", typeof(Boolean));
                table.Columns.Add("EmailPartly", typeof(Boolean));
                table.Columns.Add("EmailFailed", typeof(Boolean));

                table.Columns.Add("SoundSucceed", typeof(Boolean));
                table.Columns.Add("SoundWarning", typeof(Boolean));
                table.Columns.Add("SoundPartly", typeof(Boolean));
                table.Columns.Add("SoundFailed", typeof(Boolean));
                table.Columns.Add("SoundSucceedFile", typeof(string));
                table.Columns.Add("SoundWarningFile", typeof(string));
                table.Columns.Add("SoundPartlyFile", typeof(string));
                table.Columns.Add("SoundFailedFile", typeof(string));

                table.Columns.Add("TraySucceed", typeof(Boolean));
                table.Columns.Add("TrayWarning", typeof(Boolean));
                table.Columns.Add("TrayPartly", typeof(Boolean));
                table.Columns.Add("TrayFailed", typeof(Boolean));
                table.Columns.Add("TrayText", typeof(string));

                table.Columns.Add("SmsRecepients", typeof(string));
                table.Columns.Add("SmsText", typeof(string));
                table.Columns.Add("SmsSucceed", typeof(Boolean));
                table.Columns.Add("SmsWarning", typeof(Boolean));
                table.Columns.Add("SmsPartly", typeof(Boolean));
                table.Columns.Add("SmsFailed", typeof(Boolean));

                // Id is the primary key and auto-increments, so rows added without an Id get the
                // next number, and Rows.Find can look a row up by Id.
                DataColumn[] idPK = new DataColumn[1];
                idPK[0] = table.Columns[0];
                idPK[0].AutoIncrement = true;
                table.PrimaryKey = idPK;

                DS_Main.Tables.Add(table);

                try
                {

                    // Any exception from reading the file or from the column fix-up loop below is
                    // swallowed. The set then keeps whatever rows were read before the throw, or
                    // none if db.xml is missing.
                    DS_Main.ReadXml(Application.CommonAppDataPath + "\\Db\\db.xml");

                    foreach (DataRow dr in DS_Main.Tables[0].Rows)
                    {
                        // An empty or DBNull value in deleteNotExists converts to an empty string
                        // and is replaced with false, so later code can read the value as a
                        // Boolean.
                        if (((dr["deleteNotExists"]).ToString() == ""))
                        {
                            dr["deleteNotExists"] = false;
                        }
                    }

                }
                catch
                {
                  
                }
                // Marks every loaded row Unchanged, giving a baseline that a later RejectChanges
                // returns to.
                DS_Main.AcceptChanges();

                return DS_Main;
            }
        }
        public DataSet Get_DS_Main()
        {
            return _Get_DS_Main();
        }

        /// <summary>
        /// The shared reference is replaced by the caller's DataSet before the write and is not
        /// copied. If WriteXml throws, DS_Main already points at the caller's set, and
        /// RejectChanges then undoes that set's pending edits.
        /// </summary>
        public static bool _Save_DS_Main(DataSet _DS_Main)
        {
            lock (ServerTalk.locker_DS_Main)
            {
                try
                {
                    DS_Main = _DS_Main;
                    DS_Main.WriteXml(Application.CommonAppDataPath + "\\Db\\db.xml");

                    DS_Main.AcceptChanges();
                    // Goes up by one after each successful write only, so a changed number tells
                    // readers that the profiles were saved again.
                    DS_Main_Number++;
                    return true;
                }
                catch
                {
                    DS_Main.RejectChanges();
                    return false;
                }
            }
        }

        public bool Save_DS_Main(DataSet _DS_Main)
        {
            return _Save_DS_Main(_DS_Main);
        }

        /// <summary>
        /// Stores the caller's table by reference under the results lock; no copy is made.
        /// </summary>
        public static void Save_DT_Results(DataTable _DT_Results)
        {
            lock (ServerTalk.locker_DT_Results)
            {
                try
                {
                    DT_Results = _DT_Results;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// pregled activity reporta
        /// </summary>
        /// object[0] DT_Results (profili koji su u tku)
        /// object[1] _DS_Log (log od g konkretnog profila)
        public object[] Get_DT_Results(object par)
        {
            // Any exception, including a par that is not an object[] holding a string and then an
            // int, makes the method return null instead of the pair.
            try
            {

                // Each call sets backupProcess to true. SetStatusOfBackupProcess is the only shown
                // way to set it to another value.
                backupProcess = true;

                object[] ret = new object[2];

                // The two locks are always taken in this order, results first and then log. Code
                // that nests them the other way round could deadlock against this method.
                lock (ServerTalk.locker_DT_Results)
                lock (ServerTalk.locker_DS_Log)
                {
                    ret[0] = DT_Results;
                    // This check runs inside locker_DT_Results and locker_DS_Log; _Get_DS_Log takes
                    // locker_DS_Log again, which the same thread may do.
                    if (DS_Log == null)
                    {
                        _Get_DS_Log();
                    }
                    // When par is null the scratch log is not cleared. ret[1] then holds whatever
                    // rows the previous filtered call left in it.
                    if (par != null)
                    {
                        object[] par_array = (object[])par;
                        string taskId = (string)par_array[0];
                        int skipCount = (int)par_array[1];
                        
                        // _DS_Log is a shared scratch set, and the DataSet returned to one caller
                        // is cleared and refilled by the next call.
                        _DS_Log.Tables[0].Rows.Clear();
                        int c = 0;
                        for (int i = 0; i < DS_Log.Tables[0].Rows.Count; i++)
                        {
                            if (DS_Log.Tables[0].Rows[i]["TaskId"].ToString() == taskId)
                            {

                                c++;

                                // Rows are copied only after the first skipCount matches for this
                                // task are passed: with skipCount 50 and 120 matching rows, matches
                                // 51 to 120 are returned.
                                if (c > skipCount)
                                {
                                    DataRow newRow = _DS_Log.Tables[0].NewRow();
                                    // Copying through ItemArray makes a detached copy with the
                                    // same values, so the scratch row is separate from the log
                                    // row. This needs both tables to have the same columns in the
                                    // same order, which _Get_DS_Log ensures.
                                    newRow.ItemArray = DS_Log.Tables[0].Rows[i].ItemArray;
                                    _DS_Log.Tables[0].Rows.Add(newRow);


                                }
                            }
                        }
                    }
                    _DS_Log.AcceptChanges();
                    ret[1] = _DS_Log;
                }
                return ret;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Returns the shared scratch history set filled with only the rows whose TaskId matches;
        /// an unknown id gives an empty table. The next call to this method or to Clear_DS_History
        /// clears and refills the same object.
        /// </summary>
        public DataSet Get_DS_History(string _taskId)
        {
            lock (ServerTalk.locker_DS_History)
            {
            // On the first call the full history is loaded first, with _DS_History set up through
            // _Get_DS_History.
            if (DS_History == null)
            {
                _Get_DS_History();
            }

            _DS_History.Tables[0].Rows.Clear();
            for (int i = 0; i < DS_History.Tables[0].Rows.Count; i++)
            {
                if (DS_History.Tables[0].Rows[i]["TaskId"].ToString() == _taskId)
                {
                    DataRow newRow = _DS_History.Tables[0].NewRow();
                    newRow.ItemArray = DS_History.Tables[0].Rows[i].ItemArray;
                    _DS_History.Tables[0].Rows.Add(newRow);
                }
            }
            _DS_History.AcceptChanges();
            return _DS_History;
            }
        }

        /// <summary>
        /// Deletes one task's history rows, writes the remaining rows to history.xml, and then
        /// returns that task's filtered rows from what is left.
        /// </summary>
        public DataSet Clear_DS_History(string _taskId)
        {
            lock (ServerTalk.locker_DS_History)
            {
            if (DS_History == null)
            {
                _Get_DS_History();
            }
            _DS_History.Tables[0].Rows.Clear();
            foreach (DataRow row in DS_History.Tables[0].Rows)
            {
                if (row["TaskId"].ToString() == _taskId)
                {
                    row.Delete();
                }
            }
            // WriteXml runs before AcceptChanges and leaves out rows marked Deleted, so the file
            // holds only the remaining rows.
            DS_History.WriteXml(Application.CommonAppDataPath + "\\Db\\history.xml");
            DS_History.AcceptChanges();
            // The refill runs after AcceptChanges has removed the deleted rows, so it copies only
            // matching rows that were not deleted.
            for (int i = 0; i < DS_History.Tables[0].Rows.Count; i++)
            {
                if (DS_History.Tables[0].Rows[i]["TaskId"].ToString() == _taskId)
                {
                    DataRow newRow = _DS_History.Tables[0].NewRow();
                    newRow.ItemArray = DS_History.Tables[0].Rows[i].ItemArray;
                    _DS_History.Tables[0].Rows.Add(newRow);
                }
            }
            _DS_History.AcceptChanges();
            return _DS_History;
            }
        }


        /// <summary>
        /// Only sets a flag. Whatever acts on it reads it back through _GetStatusOfShutdownWindows.
        /// </summary>
        public void ShutDownWindows()
        {
            flagShutDownWindows = true;
        }

        public bool _GetStatusOfShutdownWindows()
        {
            return flagShutDownWindows;
        }

        public void SetStatusOfBackupProcess(bool value)
        {
            backupProcess = value;
        }

        /// <summary>
        /// Builds two sets with identical four-column Log schemas: DS_Log holds the full log, and
        /// _DS_Log is the scratch copy used by Get_DT_Results. Calling this again resets both, so
        /// any unsaved log rows in memory are dropped and the scratch set is emptied before log.xml
        /// is read again.
        /// </summary>
        public static DataSet _Get_DS_Log()
        {
            lock (ServerTalk.locker_DS_Log)
            {
                if (DS_Log == null)
                {
                    DS_Log = new DataSet();
                }
                else
                {
                    DS_Log.Reset();
                }
                // All four columns are strings, so DateTime and Status are stored exactly as the
                // caller formats them.
                DataTable table = new DataTable();
                table.TableName = "Log";
                table.Columns.Add("TaskId", typeof(string));
                table.Columns.Add("DateTime", typeof(string));
                table.Columns.Add("Text", typeof(string));
                table.Columns.Add("Status", typeof(string));

                DS_Log.Tables.Add(table);


                if (_DS_Log == null)
                {
                    _DS_Log = new DataSet();
                }
                else
                {
                    _DS_Log.Reset();
                }
                DataTable table2 = new DataTable();
                table2.TableName = "Log";
                table2.Columns.Add("TaskId", typeof(string));
                table2.Columns.Add("DateTime", typeof(string));
                table2.Columns.Add("Text", typeof(string));
                table2.Columns.Add("Status", typeof(string));

                _DS_Log.Tables.Add(table2);

            // Loading from file runs under the same lock.
            try
            {
                DS_Log.ReadXml(Application.CommonAppDataPath + "\\Db\\log.xml");
            }
            catch
            {
            }
            // If log.xml is missing or cannot be read, the exception is swallowed and DS_Log
            // starts with an empty Log table.
            DS_Log.AcceptChanges();
            return DS_Log;
            }
        }

        /// <summary>
        /// Removes every log row for one task id and rewrites log.xml. If the delete or the write
        /// throws, RejectChanges brings back the deleted rows in memory.
        /// </summary>
        public static void _Clear_DS_Log(string _TaskId)
        {
            if (DS_Log == null)
            {
                _Get_DS_Log();
            }
            lock (ServerTalk.locker_DS_Log)
            {
                if (DS_Log == null) return;
                try
                {
                // Rows loaded from file are Unchanged, so Delete only marks them Deleted and
                // leaves them in the collection. The row count therefore stays the same while the
                // index loop runs.
                for (int i = 0; i < DS_Log.Tables[0].Rows.Count; i++)
                {
                    if ((DS_Log.Tables[0].Rows[i]["TaskId"]).ToString() == _TaskId)
                    {
                        DS_Log.Tables[0].Rows[i].Delete();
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
        }

        /// <summary>
        /// Appends one row and rewrites the whole log.xml, so each saved entry costs a full-file
        /// write. The null check outside the lock loads the log on first use.
        /// </summary>
        public static void _Save_DS_Log(string _TaskId, string _DateTime, string _Text, string _Status)
        {
            if (DS_Log == null)
            {
                _Get_DS_Log();
            }
            lock (ServerTalk.locker_DS_Log)
            {
                try
                {
                    DataRow row = DS_Log.Tables[0].NewRow();
                    row["TaskId"] = _TaskId;
                    row["DateTime"] = _DateTime;
                    row["Text"] = _Text;
                    row["Status"] = _Status;
                    DS_Log.Tables[0].Rows.Add(row);
                    DS_Log.WriteXml(Application.CommonAppDataPath + "\\Db\\log.xml");
                    // After AcceptChanges the new row is Unchanged. If anything above throws,
                    // RejectChanges removes the row again, because it is the only pending change
                    // left since the last successful save.
                    DS_Log.AcceptChanges();
                }
                catch
                {
                    DS_Log.RejectChanges();
                }
            }
        }

        /// <summary>
        /// Instance entry point for remote callers; it loads the history through the static method
        /// and returns nothing.
        /// </summary>
        public void Get_DS_History()
        {
            _Get_DS_History();
        }

        /// <summary>
        /// Works out a status code in two stages. First the settings Code value is checked. If that
        /// leaves 0, file creation dates are checked next, which can set a value from -1 to -4.
        /// </summary>
        public int Get_StartTrn()
        {
            DateTime dt = new DateTime();
            // The settings are loaded once per process. Later calls use the cached static set.
            if (DS_ServiceSettings == null)
            {
                this.Get_ServiceSettings_ForClient();
            }
            // Rows.Find with a plain value needs a primary key on the settings table. The lookup
            // matches the key value "Code".
            DataRow row = DS_ServiceSettings.Tables[0].Rows.Find("Code");
            if (row != null)
            {
                // The stored value goes through Norma with 777 and then GetMd5Hex before
                // _Check_StartTrn gives the flag; if no "Code" row exists the flag keeps its last
                // value.
                flag_start_trn = _Check_StartTrn(GetMd5Hex(Norma(row["Value"].ToString(), 777)));
            }
            // The date stage runs only when the value is still 0, so a nonzero result from the
            // Code check skips it completely.
            if (flag_start_trn == 0)
            {
                DateTime d1 = new DateTime();
                // A missing file leaves its date as the default DateTime, which is
                // DateTime.MinValue.
                if (File.Exists(Application.CommonAppDataPath + "\\Db\\history.xml"))
                {
                    d1 = File.GetCreationTime(Application.CommonAppDataPath + "\\Db\\history.xml");
                }
                DateTime d2 = new DateTime();
                if (File.Exists(Application.CommonAppDataPath + "\\Db\\db.xml"))
                {
                    d2 = File.GetCreationTime(Application.CommonAppDataPath + "\\Db\\db.xml");
                }
                DateTime d3 = new DateTime();
                if (File.Exists(Application.CommonAppDataPath + "\\Db\\setttings.xml"))
                {
                    d3 = File.GetCreationTime(Application.CommonAppDataPath + "\\Db\\setttings.xml");
                }
                if ((d1 < d2) && (d1 < d3))
                {
                    dt = d1;
                }
                if ((d2 < d3) && (d2 < d1))
                {
                    dt = d2;
                }
                if ((d3 < d1) && (d3 < d2))
                {
                    dt = d3;
                }
                else
                {
                    dt = d3;
                }
                // The thresholds add up, at 14, 19, 24 and 29 days after dt. The checks run in
                // order, so the last one that passes sets the value. For example, with dt 30 days
                // before today, dt plus 14 and dt plus 19 are both past, and dt plus 29 is one day
                // ago, so the result is -4. With dt 20 days before today, only the first two
                // checks pass, and the result is -2.
                dt = dt.AddDays(14);
                if (dt < DateTime.Today)
                {
                    flag_start_trn = -1;
                }
                dt = dt.AddDays(5);
                if (dt < DateTime.Today)
                {
                    flag_start_trn = -2;
                }
                dt = dt.AddDays(5);
                if (dt < DateTime.Today)
                {
                    flag_start_trn = -3;
                }
                dt = dt.AddDays(5);
                if (dt < DateTime.Today)
                {
                    flag_start_trn = -4;
                }
            }
            // The value is stored in the field as well as returned, so it stays there until the
            // next call.
            return flag_start_trn;
        }
    }
}
