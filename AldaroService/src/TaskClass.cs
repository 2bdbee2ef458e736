/*
 * Copies lists of file pairs from source paths to destination paths on a worker thread with the
 * Windows CopyFileEx call, for backup runs and synchronize runs, and exposes the task's settings
 * as properties. Each Start method loads the pairs into the shared SourcePaths/DestinationPaths
 * arrays, resets the stop flags and starts RunBackupCopy or RunSyncCopy. It then polls until that
 * thread ends, copying overall progress into dataForResultTable and turning a CancelRunning
 * request into stop flags. For each existing destination, the worker either skips it and credits
 * its bytes to progress, or overwrites it, and it logs failed copies with localized message text.
 * OnCopyProgress runs during each copy, turning byte counts into per-file and overall percentages
 * in dataToRunProcess, and its return value lets StopRequested halt the copy in progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using ServerClient;
using Ionic.Zip;
using KellermanSoftware.NetFtpLibrary;
using Verifide.ServiceUtils;
using System.Runtime.InteropServices;
using System.Net.Mail;

namespace Aldaro
{
    public partial class TaskClass
    {
        #region "Service Local Variables"
        private const int NoneValue = 0;
        private const int OneValue = 1;
        private const int OneFlagValue = 1;
        private const int TwoValue = 2;
        private const int BaseValue = 4;
        private const int BufferSize = 4096;
        private const int ZeroValue = 0;
        private const int TwoStateValue = 2;
        private const int ThreeValue = 3;
        private const int FiveValue = 5;
        private const int EightValue = 8;
        private const int CompressionLevelCode = 11;
        private const int DefaultTimeoutSeconds = 13;
        private const int FifteenValue = 15;
        private const int MarkerLength = 16;
        private const int NineteenValue = 19;

        //TASKCLASS VARIABLES
        private volatile byte taskDirection;
        /// <summary>
        /// The byte and bool settings are volatile so that the copy worker thread reads current
        /// values; the long scheduler fields cannot be volatile in C#, and the string fields are
        /// plain references.
        /// </summary>
        private string id;
        private string name;
        private volatile byte taskType;
        private string localFolder;
        private volatile byte includeSubFolder;
        private string folderFilter;
        private string fileFilter;
        private string destinationFolder;
        private string archiveFolder;
        /// <summary>
        /// The code for what to do with an existing destination, read by RunBackupCopy: 0 skips, 2
        /// compares dates, 3 compares sizes, and any other value overwrites.
        /// </summary>
        private volatile byte actionIfDestinationFileExists;
        private volatile bool zipCompression;
        private volatile byte CompressionCode;
        private volatile byte EncryptionCode;
        private string zipPassword;
        private volatile bool deleteIfNotExistsInSource;
        private volatile bool deleteIfCopyIsSuccessful;
        private volatile bool deleteEmptyFoldersFromDestination;
        private volatile bool deleteEmptyFoldersFromSource;
        private volatile bool skipSystem;
        private volatile bool skipHidden;
        private volatile bool skipReadOnly;
        private volatile byte syncDirection;
        private volatile bool syncDeleteNotExists;
        /// <summary>
        /// The code for what to do with an existing destination, read by RunSyncCopy: 0 to 4 pick a
        /// skip rule, and any other value overwrites.
        /// </summary>
        private volatile byte syncMirrorAction;
        private volatile byte ConnectionMode;
        private volatile bool UsePassive;
        private volatile byte TransferModeCode;
        private volatile int ftpDestTimeZone;
        private volatile byte FtpProxyType;
        private volatile bool FtpProxyUseCredentials;
        private volatile byte SftpProxyType;
        private volatile bool SftpProxyUseCredentials;
        private volatile byte schedulerType;
        private long schedulerType0ExecuteEvery;
        private long schedulerType1ExecuteAt;
        private long schedulerType2ExecuteAt;
        private volatile bool schedulerType2ExecuteEveryEnabled;
        private long schedulerType2ExecuteEvery;
        private volatile bool schedulerType2Day1;
        private volatile bool schedulerType2Day2;
        private volatile bool schedulerType2Day3;
        private volatile bool schedulerType2Day4;
        private volatile bool schedulerType2Day5;
        private volatile bool schedulerType2Day6;
        private volatile bool schedulerType2Day7;
        private long schedulerType3ExecuteAt;
        private volatile bool schedulerType3ExecuteEveryEnabled;
        private long schedulerType3ExecuteEvery;
        private volatile byte schedulerType3Day;
        private volatile bool schedulerStartup;
        private volatile bool schedulerShutdown;
        private volatile bool emailSucceed;
        private volatile bool emailWarning;
        private volatile bool emailPartly;
        private volatile bool emailFailed;
        private volatile bool soundSucceed;
        private volatile bool soundWarning;
        private volatile bool soundPartly;
        private volatile bool soundFailed;
        private volatile bool traySucceed;
        private volatile bool trayWarning;
        private volatile bool trayPartly;
        private volatile bool trayFailed;
        private volatile bool smsSucceed;
        private volatile bool smsWarning;
        private volatile bool smsPartly;
        private volatile bool smsFailed;

        /// <summary>
        /// Holds 0 after a successful CopyFileEx call, or otherwise the GetLastError code, and it
        /// is overwritten for each file pair.
        /// </summary>
        private int lastErrorCode;
        private DataSet dataSet;
        private object syncLock;
        /// <summary>
        /// The value both Start methods return once their worker thread has finished.
        /// </summary>
        private bool copyResult;
        /// <summary>
        /// Set by each Start method to the server passed in, before the worker thread starts.
        /// </summary>
        private ServerClient.Server ActiveServer;
        //end of TASKCLASS VARIABLES

        //TASKCLASS VARIABLES FOR RUNNING
        public void CancelCopyringFiles()
        {
            // StopRequested is checked before each file and is also returned from OnCopyProgress,
            // so setting it to 1 asks CopyFileEx to stop the current copy, and the remaining pairs
            // are passed over.
            StopRequested = 1;
        }

        #region "CopyFileCallBackFunctionDLLImport"
        /// <summary>
        /// The wide-character CopyFileExW entry point. It calls the progress routine on the copying
        /// thread as bytes move and also reads the cancel flag passed by reference.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "CopyFileExW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool CopyFileEx([MarshalAs(UnmanagedType.LPWStr)]string src, [MarshalAs(UnmanagedType.LPWStr)]string dst,
           CopyProgressCallback lpProgressRoutine, int lpData, ref bool bCancel, uint dwCopyFlags);

        /// <summary>
        /// Called right after a failed CopyFileEx to get the numeric failure code that the log
        /// messages report.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetLastError();
        /// <summary>
        /// Returns the system's OEM code page; it is declared here with the other kernel32 imports.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int GetOEMCP();
        #endregion
        #region "CopyFileCallBackFunctionPrivateVariables"
        private int CurrentFileBytes;
        private int CopiedByteCount;
        /// <summary>
        /// Handed to CopyFileEx by reference, reset to false by each Start method, and set to true
        /// when CancelRunning is seen.
        /// </summary>
        private bool cancelFlag;
        /// <summary>
        /// SourcePaths and DestinationPaths are parallel arrays, so index i pairs a source with its
        /// destination. The loops run over SourcePaths.Length, so DestinationPaths must be at least
        /// that long.
        /// </summary>
        private string[] SourcePaths;
        private string[] DestinationPaths;
        /// <summary>
        /// 0 lets the copy continue; 1 stops the current CopyFileEx through the callback's return
        /// value and makes the copy loops skip every remaining pair.
        /// </summary>
        private int StopRequested; // Used to end method and return error values
        #endregion
        #region "CopyFileCallBackFunction"
        /// <summary>
        /// The progress routine given to CopyFileEx. It computes the current file's percentage from
        /// TotalBytesTransferred and TotalFileSize, and the whole run's percentage from the bytes
        /// added since the previous callback, then stores both in dataToRunProcess.
        /// </summary>
        private int OnCopyProgress(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, uint dwCallbackReason, IntPtr hSourceFile, IntPtr hDestinationFile, int lpData)
        {
            // Both percentages start at 0, so a zero-length file or a run with no total length
            // reports 0.
            double prog = 0;
            int progresvalue = 0;
            double allprog = 0;
            int allprogresvalue = 0;

            try
            {
                //single file progress
                if (TotalFileSize > 0)
                {
                    // Files under 100 bytes give a divisor of 0 through integer division, so they
                    // are shown as 1% instead of dividing by zero.
                    if ((TotalFileSize / 100) == 0)
                    {
                        prog = 1;
                    }
                    else
                    {
                        // Both operands are long, so the division truncates before the result
                        // becomes a double. For example, a 250,000-byte file with 99,999 bytes
                        // copied gives 99,999 / 2,500 = 39.
                        prog = TotalBytesTransferred / (TotalFileSize / 100);
                    }
                    progresvalue = Convert.ToInt32(Math.Round(prog));
                    // Caps the value at 100, because truncating the divisor can push the quotient
                    // past 100 near the end of a file. For example, 250 bytes of 250 gives 250 / 2
                    // = 125.
                    if (progresvalue > 100)
                    {
                        progresvalue = 100;
                    }
                }
                //end of single file progress

                //rotate more then once progress
                if (dataToRunProcess.ALL_FILES_LENGTH > 0)
                {
                    // Adds only the bytes moved since the last callback. For example, callbacks at
                    // 4,096 and then 8,192 bytes add 4,096 each time, because PRE_BYTES holds the
                    // previous count.
                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + TotalBytesTransferred - dataToRunProcess.PRE_BYTES;
                    if ((dataToRunProcess.ALL_FILES_LENGTH / 100) > 0)
                    {
                        // Overall percentage against the run's total length. For example, a total
                        // of 1,000,000 bytes gives a divisor of 10,000, and 250,000 bytes sent
                        // gives 25.
                        allprog = dataToRunProcess.ALL_BYTES_SEND / (dataToRunProcess.ALL_FILES_LENGTH / 100);
                    }
                    else
                    {
                        // A total under 100 bytes leaves a zero divisor, so the overall value is
                        // set to 1 instead.
                        allprog = 1;
                    }
                    allprogresvalue = Convert.ToInt32(Math.Round(allprog));
                    if (allprogresvalue > 100)
                    {
                        allprogresvalue = 100;
                    }
                }//end of rotate more then once progress
            }
            finally
            {
                // Runs even if a conversion throws, so dataToRunProcess always receives whatever
                // values were computed, which is 0 for any value not yet reached.
                dataToRunProcess.ALL_PROGRESS = allprogresvalue;
                dataToRunProcess.PROGRESS = progresvalue;
            }
            // Remembers this callback's byte count so the next callback for the same file adds
            // only the difference; the copy loops reset it to 0 between files.
            dataToRunProcess.PRE_BYTES = Convert.ToInt64(TotalBytesTransferred);

            // Returning StopRequested lets a value of 1 make CopyFileEx stop the copy in progress.
            return StopRequested;
        }

        #endregion

        //END OF TASKCLASS VARIABLES FOR RUNNING

        #endregion
        #region "Destructor"
        ~TaskClass()
        {
            // Runs on the finalizer thread when an instance is collected, and requests a further
            // full garbage collection.
            System.GC.Collect();
        }
        #endregion
        #region "Properties Section"
        //THIS ARE USED IN WHOLE THE TASK CLASS
        public byte TaskDirection { get { return taskDirection; } set { taskDirection = value; } }
        public string Id { get { return id; } set { id = value; } }
        public string Name { get { return name; } set { name = value; } }
        public byte TaskType { get { return taskType; } set { taskType = value; } }
        public bool Enabled { get { return enabled; } set { enabled = value; } }

        // COPY/MOVE/ARCHIVE+SOURCE SETTINGS
        public string SourceFolder { get { return localFolder; } set { localFolder = value; } }
        public byte IncludeSubFolder { get { return includeSubFolder; } set { includeSubFolder = value; } }
        public int SubFolderLevel { get { return subFolderLevel; } set { subFolderLevel = value; } }
        public string FolderFilter { get { return folderFilter; } set { folderFilter = value; } }
        public bool FolderFilterIsInclude { get { return folderFilterIsInclude; } set { folderFilterIsInclude = value; } }
        public string FileFilter { get { return fileFilter; } set { fileFilter = value; } }
        public bool FileFilterIsInclude { get { return fileFilterIsInclude; } set { fileFilterIsInclude = value; } }
        //COPY/MOVE/ARCHIVE+DESTINATION SETTINGS
        public string DestinationFolder { get { return destinationFolder; } set { destinationFolder = value; } }
        public string ArchiveFolder { get { return archiveFolder; } set { archiveFolder = value; } }
        public byte ActionIfDestinationFileExists { get { return actionIfDestinationFileExists; } set { actionIfDestinationFileExists = value; } }
        public bool ZipCompression { get { return zipCompression; } set { zipCompression = value; } }
        /// <summary>
        /// ZipCompressionQuality and ZipEncryptionMethod are stored in CompressionCode and
        /// EncryptionCode.
        /// </summary>
        public byte ZipCompressionQuality { get { return CompressionCode; } set { CompressionCode = value; } }
        public byte ZipEncryptionMethod { get { return EncryptionCode; } set { EncryptionCode = value; } }
        public string ZipPassword { get { return zipPassword; } set { zipPassword = value; } }
        public bool DeleteIfNotExistsInSource { get { return deleteIfNotExistsInSource; } set { deleteIfNotExistsInSource = value; } }
        public bool DeleteIfCopyIsSuccesful { get { return deleteIfCopyIsSuccessful; } set { deleteIfCopyIsSuccessful = value; } }
        public bool DeleteEmptyFoldersFromDestination { get { return deleteEmptyFoldersFromDestination; } set { deleteEmptyFoldersFromDestination = value; } }
        public bool DeleteEmptyFoldersFromSource { get { return deleteEmptyFoldersFromSource; } set { deleteEmptyFoldersFromSource = value; } }
        //SYNCHRONIZE SETTINGS
        public byte SyncDirection { get { return syncDirection; } set { syncDirection = value; } }
        public bool SyncDeleteNotExists { get { return syncDeleteNotExists; } set { syncDeleteNotExists = value; } }
        public byte SyncMirrorAction { get { return syncMirrorAction; } set { syncMirrorAction = value; } }
        //SKIP
        public bool SkipSystem { get { return skipSystem; } set { skipSystem = value; } }
        public bool SkipHidden { get { return skipHidden; } set { skipHidden = value; } }
        public bool SkipReadOnly { get { return skipReadOnly; } set { skipReadOnly = value; } }
        //FTP-DESTINATION
        public byte Ftp_Dest_Protocol { get { return ConnectionMode; } set { ConnectionMode = value; } }
        public string Ftp_Dest_HostAddress { get { return HostAddress; } set { HostAddress = value; } }
        public int Ftp_Dest_HostPort { get { return Port; } set { Port = value; } }
        public string Ftp_Dest_UserName { get { return UserName; } set { UserName = value; } }
        public string Ftp_Dest_UserPassword { get { return Password; } set { Password = value; } }
        public string Ftp_Dest_Location { get { return ftpDestLocation; } set { ftpDestLocation = value; } }
        public bool Ftp_Dest_IsPassiveMode { get { return UsePassive; } set { UsePassive = value; } }
        public byte Ftp_Dest_TransferMode { get { return TransferModeCode; } set { TransferModeCode = value; } }
        public int Ftp_Dest_TimeZone { get { return ftpDestTimeZone; } set { ftpDestTimeZone = value; } }
        public byte Ftp_Dest_ProxyMethod { get { return FtpProxyType; } set { FtpProxyType = value; } }
        public string Ftp_Dest_ProxyHostname { get { return FtpProxyHost; } set { FtpProxyHost = value; } }
        public int Ftp_Dest_ProxyPort { get { return FtpProxyPort; } set { FtpProxyPort = value; } }
        public bool Ftp_Dest_ProxyAuth { get { return FtpProxyUseCredentials; } set { FtpProxyUseCredentials = value; } }
        public string Ftp_Dest_ProxyUsername { get { return FtpProxyUserName; } set { FtpProxyUserName = value; } }
        public string Ftp_Dest_ProxyPassword { get { return FtpProxyPassword; } set { FtpProxyPassword = value; } }
        //SFTP-DESTINATION
        public byte SFtp_Dest_ProxyMethod { get { return SftpProxyType; } set { SftpProxyType = value; } }
        public string SFtp_Dest_ProxyHostname { get { return SftpProxyHost; } set { SftpProxyHost = value; } }
        public int SFtp_Dest_ProxyPort { get { return SftpProxyPort; } set { SftpProxyPort = value; } }
        public bool SFtp_Dest_ProxyAuth { get { return SftpProxyUseCredentials; } set { SftpProxyUseCredentials = value; } }
        public string SFtp_Dest_ProxyUsername { get { return SftpProxyUserName; } set { SftpProxyUserName = value; } }
        public string SFtp_Dest_ProxyPassword { get { return SftpProxyPassword; } set { SftpProxyPassword = value; } }
        //SCHEDULER
        public byte SchedulerType { get { return schedulerType; } set { schedulerType = value; } }
        public long SchedulerType0_ExecuteEvery { get { return schedulerType0ExecuteEvery; } set { schedulerType0ExecuteEvery = value; } }
        public long SchedulerType1_ExecuteAt { get { return schedulerType1ExecuteAt; } set { schedulerType1ExecuteAt = value; } }
        public long SchedulerType2_ExecuteAt { get { return schedulerType2ExecuteAt; } set { schedulerType2ExecuteAt = value; } }
        public bool SchedulerType2_ExecuteEveryEnabled { get { return schedulerType2ExecuteEveryEnabled; } set { schedulerType2ExecuteEveryEnabled = value; } }
        public long SchedulerType2_ExecuteEvery { get { return schedulerType2ExecuteEvery; } set { schedulerType2ExecuteEvery = value; } }
        public bool SchedulerType2_Day1 { get { return schedulerType2Day1; } set { schedulerType2Day1 = value; } }
        public bool SchedulerType2_Day2 { get { return schedulerType2Day2; } set { schedulerType2Day2 = value; } }
        public bool SchedulerType2_Day3 { get { return schedulerType2Day3; } set { schedulerType2Day3 = value; } }
        public bool SchedulerType2_Day4 { get { return schedulerType2Day4; } set { schedulerType2Day4 = value; } }
        public bool SchedulerType2_Day5 { get { return schedulerType2Day5; } set { schedulerType2Day5 = value; } }
        public bool SchedulerType2_Day6 { get { return schedulerType2Day6; } set { schedulerType2Day6 = value; } }
        public bool SchedulerType2_Day7 { get { return schedulerType2Day7; } set { schedulerType2Day7 = value; } }
        public long SchedulerType3_ExecuteAt { get { return schedulerType3ExecuteAt; } set { schedulerType3ExecuteAt = value; } }
        public bool SchedulerType3_ExecuteEveryEnabled { get { return schedulerType3ExecuteEveryEnabled; } set { schedulerType3ExecuteEveryEnabled = value; } }
        public long SchedulerType3_ExecuteEvery { get { return schedulerType3ExecuteEvery; } set { schedulerType3ExecuteEvery = value; } }
        public byte SchedulerType3_Day { get { return schedulerType3Day; } set { schedulerType3Day = value; } }
        public bool SchedulerStartup { get { return schedulerStartup; } set { schedulerStartup = value; } }
        public bool SchedulerShutdown { get { return schedulerShutdown; } set { schedulerShutdown = value; } }
        //EMAIl
        public string EmailRecepients { get { return emailRecipients; } set { emailRecipients = value; } }
        public string EmailSubject { get { return emailSubject; } set { emailSubject = value; } }
        public string EmailText { get { return emailText; } set { emailText = value; } }
        public bool EmailSucceed { get { return emailSucceed; } set { emailSucceed = value; } }
        public bool EmailWarning { get { return emailWarning; } set { emailWarning = value; } }
        public bool EmailPartly { get { return emailPartly; } set { emailPartly = value; } }
        public bool EmailFailed { get { return emailFailed; } set { emailFailed = value; } }
        //SOUND
        public bool SoundSucceed { get { return soundSucceed; } set { soundSucceed = value; } }
        public bool SoundWarning { get { return soundWarning; } set { soundWarning = value; } }
        public bool SoundPartly { get { return soundPartly; } set { soundPartly = value; } }
        public bool SoundFailed { get { return soundFailed; } set { soundFailed = value; } }
        public string SoundSucceedFile { get { return soundSucceedFile; } set { soundSucceedFile = value; } }
        public string SoundWarningFile { get { return soundWarningFile; } set { soundWarningFile = value; } }
        public string SoundPartlyFile { get { return soundPartlyFile; } set { soundPartlyFile = value; } }
        public string SoundFailedFile { get { return soundFailedFile; } set { soundFailedFile = value; } }
        //TRAY
        public bool TraySucceed { get { return traySucceed; } set { traySucceed = value; } }
        public bool TrayWarning { get { return trayWarning; } set { trayWarning = value; } }
        public bool TrayPartly { get { return trayPartly; } set { trayPartly = value; } }
        public bool TrayFailed { get { return trayFailed; } set { trayFailed = value; } }
        public string TrayText { get { return trayText; } set { trayText = value; } }
        //SMS
        public string SmsRecepients { get { return smsRecipients; } set { smsRecipients = value; } }
        public string SmsText { get { return smsText; } set { smsText = value; } }
        public bool SmsSucceed { get { return smsSucceed; } set { smsSucceed = value; } }
        public bool SmsWarning { get { return smsWarning; } set { smsWarning = value; } }
        public bool SmsPartly { get { return smsPartly; } set { smsPartly = value; } }
        public bool SmsFailed { get { return smsFailed; } set { smsFailed = value; } }
        //END OF PROPERTIES FOR CONFIGURATION FILE TASKS
        #endregion
        //FOR BACKUP METHOD
        public bool StartCopyringFilesToFolderAsBackup(List<string> _StartNames, List<string> _FinishNames, ServerClient.Server _server, DataSet DS_Service_Locale, string currentLocale)
        {
            ActiveServer = _server;
            // The lists are copied into arrays that the worker reads, so later changes to the
            // caller's lists do not reach a run already in progress.
            SourcePaths = new string[_StartNames.Count];
            for (int i = 0; i < SourcePaths.Length; i++)
            {
                SourcePaths[i] = _StartNames[i];
            }

            DestinationPaths = new string[_FinishNames.Count];
            for (int i = 0; i < DestinationPaths.Length; i++)
            {
                DestinationPaths[i] = _FinishNames[i];
            }

            // Both signals must be cleared before the thread starts. Otherwise a cancel from an
            // earlier run would leave StopRequested at 1, and the new run would skip every file.
            StopRequested = 0;
            cancelFlag = false;
            Thread _thread = new Thread(RunBackupCopy);
            // Thread.Start accepts a single object, so the locale DataSet and the locale name are
            // packed into an array that RunBackupCopy unpacks.
            object[] arr = new object[2];
            arr[0] = DS_Service_Locale;
            arr[1] = currentLocale;
            _thread.Start(arr);
            // Polls with no pause until the worker ends. Unlike the sync variant, this loop does
            // not call DoEvents.
            while (_thread.IsAlive)
            {
                dataForResultTable.ProgressbarValue = dataToRunProcess.ALL_PROGRESS;

                // Sets both stop signals: cancelFlag for CopyFileEx, and StopRequested for the
                // progress callback and the per-file check.
                if (dataToRunProcess.CancelRunning == true)
                {
                    cancelFlag = true;
                    StopRequested = 1;
                }
            }
            return copyResult;
        }

        /// <summary>
        /// Worker thread body for backups. For each pair it checks StopRequested, applies the
        /// ActionIfDestinationFileExists rule to an existing destination, then copies with
        /// CopyFileEx and logs failures with localized text. Skipped files still count as copied
        /// and add to progress.
        /// </summary>
        private void RunBackupCopy(object arg)
        {
            // Unpacks the locale DataSet and the locale name in the same order
            // StartCopyringFilesToFolderAsBackup packed them.
            object[] arr = (object[])arg; // all needed datas
            DataSet DS_Service_Locale = (DataSet)arr[0];
            string currentLocale = (string)arr[1];

            // One delegate instance is created and kept in a local for the whole loop, so it stays
            // referenced while native code calls back into it.
            CopyProgressCallback cpr = new CopyProgressCallback(OnCopyProgress);
            for (int i = 0; i < SourcePaths.Length; i++)

            {
                // Once a stop is requested, the remaining iterations do nothing and the loop runs
                // to its end without copying.
                if (StopRequested == 0)
                {

                    System.IO.FileInfo targetFile = new System.IO.FileInfo(DestinationPaths[i]);
                    System.IO.FileInfo sourceFile = new System.IO.FileInfo(SourcePaths[i]);
                    // Any exception while reading the files' details or changing attributes is
                    // swallowed, and the copy is still attempted.
                    try
                    {
                        if (targetFile.Exists)
                        {
                            // Skip rule: the file's share of the total is added straight to
                            // ALL_PROGRESS, and its bytes are added to ALL_BYTES_SEND. For
                            // example, a 2,000-byte file out of 10,000 adds 100 * 2,000 / 10,000 =
                            // 20. Max(…, 1) avoids dividing by zero when the total is 0.
                            if (ActionIfDestinationFileExists == 0) // SKIP
                            {
                                dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                dataForResultTable.TotalFilesCopied++;
                                continue; // go to next file
                            }
                            else if (ActionIfDestinationFileExists == 2) // DATE
                            {
                                // Both write times are local times. For example, a source written
                                // at 14:00 during daylight saving with a one-hour delta becomes
                                // 13:00, a target at 13:30 outside daylight saving stays 13:30,
                                // and because 13:30 >= 13:00 the file is skipped.
                                System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
                                System.DateTime lastWriteTime = sourceFile.LastWriteTime;
                                // Determine if this time is during daylight saving time.
                                if (lastWriteTime.IsDaylightSavingTime())
                                {
                                    // Takes the daylight-saving delta for the current year off
                                    // both times before comparing them, and the file is skipped
                                    // when the target is at least as new.
                                    lastWriteTime = lastWriteTime - localZone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                }
                                System.DateTime lastWriteTime2 = targetFile.LastWriteTime;
                                if (lastWriteTime2.IsDaylightSavingTime())
                                {
                                    lastWriteTime2 = lastWriteTime2 - localZone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                }
                                // Equal times also skip, so only a source strictly newer than the
                                // target is copied.
                                if (lastWriteTime2 >= lastWriteTime)
                                {
                                    dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                    dataForResultTable.TotalFilesCopied++;
                                    continue; // go to next file
                                }
                            }
                            else if (ActionIfDestinationFileExists == 3) // SIZE
                            {
                                // Equal lengths are enough to skip; the file contents are not
                                // compared.
                                if (targetFile.Length == sourceFile.Length)
                                {
                                    dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                    dataForResultTable.TotalFilesCopied++;
                                    continue; // go to next file
                                }
                            }
                            // An existing destination that was not skipped has its read-only and
                            // other attributes cleared, so the copy can replace it.
                            targetFile.IsReadOnly = false;
                            targetFile.Attributes = FileAttributes.Normal;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // The \\?\ prefix makes Windows use extended-length path handling, which
                        // expects absolute paths. cancelFlag is passed by reference and the
                        // progress routine is cpr.
                        bool copied = CopyFileEx(@"\\?\" + SourcePaths[i], @"\\?\" + DestinationPaths[i], cpr, 0, ref cancelFlag, 2);

                        // Records 0 on success, or the GetLastError code on failure, so the
                        // branches below can tell the two apart.
                        lastErrorCode = copied ? 0 : GetLastError();

                        if (lastErrorCode != 0)
                        {
                            // Code 1235 is passed over without a log entry or a copied count.
                            if (lastErrorCode == 1235)
                            {
                                //nothing to do
                            }
                            else if (lastErrorCode == 32) // The process cannot access the file because it is being used by another process
                            {
                                string logtext;
                                // Reads the message text from row 0 of the table named by
                                // currentLocale, then fills in %sourcefile% and %destinationfile%.
                                // A missing table or column throws, and the catch below swallows
                                // it.
                                logtext = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message20"].ToString();
                                logtext = logtext.Replace("%sourcefile%", SourcePaths[i]);
                                logtext = logtext.Replace("%destinationfile%", DestinationPaths[i]);
                                LogWarning(Id, logtext);
                            }
                            else
                            {
                                string logtext;
                                // Generic failure message; %errorcode% is filled in with
                                // lastErrorCode as well as the two paths.
                                logtext = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message21"].ToString();
                                logtext = logtext.Replace("%errorcode%", lastErrorCode.ToString());
                                logtext = logtext.Replace("%sourcefile%", SourcePaths[i]);
                                logtext = logtext.Replace("%destinationfile%", DestinationPaths[i]);
                                LogWarning(Id, logtext);
                            }                            
                        }
                        else
                        {
                            // Counts only successful copies; failed copies are logged and not
                            // counted.
                            dataForResultTable.TotalFilesCopied++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // The next file's first callback must start its difference from 0. For
                    // example, if the last file ended at 8,192 and the next file's first callback
                    // reports 4,096, leaving PRE_BYTES in place would subtract 4,096 from
                    // ALL_BYTES_SEND.
                    dataToRunProcess.PRE_BYTES = 0; // very important !!!
                }
            }
        }

        //For sync methods
        public bool StartCopyringFilesToFolderAsSync(List<string> _StartNames, List<string> _FinishNames, ServerClient.Server _server, DataSet DS_Service_Locale, string currentLocale)
        {
            ActiveServer = _server;
            SourcePaths = new string[_StartNames.Count];
            for (int i = 0; i < SourcePaths.Length; i++)
            {
                SourcePaths[i] = _StartNames[i];
            }

            DestinationPaths = new string[_FinishNames.Count];
            for (int i = 0; i < DestinationPaths.Length; i++)
            {
                DestinationPaths[i] = _FinishNames[i];
            }

            StopRequested = 0;
            cancelFlag = false;
            // The worker thread reads the same shared arrays and stop flags that were just reset
            // above.
            Thread _thread = new Thread(RunSyncCopy);
            object[] arr = new object[2];
            arr[0] = DS_Service_Locale;
            arr[1] = currentLocale;
            _thread.Start(arr);
            while (_thread.IsAlive)
            {
                dataForResultTable.ProgressbarValue = dataToRunProcess.ALL_PROGRESS;

                // Sets both stop signals: cancelFlag for CopyFileEx, and StopRequested for the
                // progress callback and the check before each file.
                if (dataToRunProcess.CancelRunning == true)
                {
                    cancelFlag = true;
                    StopRequested = 1;
                }
                // Processes pending window messages on the polling thread while the copy runs.
                System.Windows.Forms.Application.DoEvents();
            }
            return copyResult;
        }

        /// <summary>
        /// Worker thread body for synchronize runs. It matches RunBackupCopy except that
        /// SyncMirrorAction decides when an existing destination is skipped, and skipped files
        /// still count as copied and add to progress.
        /// </summary>
        private void RunSyncCopy(object arg)
        {
            object[] arr = (object[])arg; // all needed datas
            DataSet DS_Service_Locale = (DataSet)arr[0];
            string currentLocale = (string)arr[1];

            // Created once for the whole loop, so the delegate stays referenced across every
            // CopyFileEx call.
            CopyProgressCallback cpr = new CopyProgressCallback(OnCopyProgress);

            for (int i = 0; i < SourcePaths.Length; i++)

            {
                // After a stop is requested, the remaining pairs are passed over.
                if (StopRequested == 0)
                {

                    System.IO.FileInfo targetFile = new System.IO.FileInfo(DestinationPaths[i]);
                    System.IO.FileInfo sourceFile = new System.IO.FileInfo(SourcePaths[i]);

                    try
                    {
                        if (targetFile.Exists) 
                        {

                            // Mode 0 skips any destination that already exists, whatever its date
                            // or size.
                            if (SyncMirrorAction == 0) // SYNCHRONIZE
                            {
                                dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                dataForResultTable.TotalFilesCopied++;
                                continue; // go to next file
                            }
                            else if (SyncMirrorAction == 1) // OVERWRITE OLDER FILES
                            {
                                // Mode 1 applies the same daylight-saving adjustment as the backup
                                // date rule, but skips only when the target is strictly newer, so
                                // equal times are copied again.
                                System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
                                System.DateTime lastWriteTime = sourceFile.LastWriteTime;
                                // Determine if this time is during daylight saving time.
                                if (lastWriteTime.IsDaylightSavingTime())
                                {
                                    lastWriteTime = lastWriteTime - localZone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                }
                                System.DateTime lastWriteTime2 = targetFile.LastWriteTime;
                                // Determine if this time is during daylight saving time.
                                if (lastWriteTime2.IsDaylightSavingTime())
                                {
                                    lastWriteTime2 = lastWriteTime2 - localZone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                }

                                // For example, a target at 13:30 and a source at 13:00 after
                                // adjustment is skipped, while two files both at 13:00 are
                                // overwritten.
                                if (lastWriteTime2 > lastWriteTime)
                                {
                                    dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                    dataForResultTable.TotalFilesCopied++;// we have overwrited this is part of the copying               
                                    continue; // go to next file
                                }
                            }
                            else if (SyncMirrorAction == 2) // OVERWRITE NEWER FILES
                            {

                                // Mode 2 is the reverse of mode 1: it skips when the target is
                                // strictly older, and copies when the target is newer or has the
                                // same time.
                                System.TimeZone localZone = System.TimeZone.CurrentTimeZone;
                                System.DateTime lastWriteTime = sourceFile.LastWriteTime;
                                // Determine if this time is during daylight saving time.
                                if (lastWriteTime.IsDaylightSavingTime())
                                {
                                    lastWriteTime = lastWriteTime - localZone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                }
                                System.DateTime lastWriteTime2 = targetFile.LastWriteTime;
                                // Determine if this time is during daylight saving time.
                                if (lastWriteTime2.IsDaylightSavingTime())
                                {
                                    lastWriteTime2 = lastWriteTime2 - localZone.GetDaylightChanges(DateTime.Now.Year).Delta;
                                }

                                if (lastWriteTime2 < lastWriteTime)
                                {
                                    dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                    dataForResultTable.TotalFilesCopied++;// we have overwrited this is part of the copying               
                                    continue; // go to next file
                                }
                            }
                            else if (SyncMirrorAction == 3) // LARGER FILE
                            {
                                // Mode 3 skips when the target is larger. For example, a
                                // 5,000-byte target and a 4,000-byte source is skipped, while
                                // equal sizes are overwritten.
                                if (targetFile.Length > sourceFile.Length)
                                {
                                    dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                    dataForResultTable.TotalFilesCopied++;// we have overwrited this is part of the copying               
                                    continue; // go to next file
                                }
                            }
                            else if (SyncMirrorAction == 4) // SMALLER FILE
                            {
                                // Mode 4 skips when the target is smaller. For example, a
                                // 3,000-byte target and a 4,000-byte source is skipped, while
                                // equal sizes are overwritten.
                                if (targetFile.Length < sourceFile.Length)
                                {
                                    dataToRunProcess.ALL_PROGRESS += System.Convert.ToInt32((100 * sourceFile.Length) / System.Math.Max(System.Convert.ToInt64(dataToRunProcess.ALL_FILES_LENGTH), 1));
                                    dataToRunProcess.ALL_BYTES_SEND = dataToRunProcess.ALL_BYTES_SEND + sourceFile.Length;
                                    dataForResultTable.TotalFilesCopied++;// we have overwrited this is part of the copying               
                                    continue; // go to next file
                                }
                            }
                            // Clears attributes on an existing destination that was not skipped,
                            // so CopyFileEx can overwrite it.
                            targetFile.IsReadOnly = false;
                            targetFile.Attributes = FileAttributes.Normal;

                        }
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // Same call as in the backup path: extended-length paths, the shared
                        // cancel flag and the same progress routine.
                        bool copied = CopyFileEx(@"\\?\" + SourcePaths[i], @"\\?\" + DestinationPaths[i], cpr, 0, ref cancelFlag, 2);

                        lastErrorCode = copied ? 0 : GetLastError();

                        if (lastErrorCode != 0)
                        {
                            // Code 1235 is passed over without a log entry or a copied count.
                            if (lastErrorCode == 1235)
                            {
                                //nothing to do
                            }
                            else if (lastErrorCode == 32) // The process cannot access the file because it is being used by another process
                            {
                                string logtext;
                                // Localized message for code 32, taken from row 0 of the
                                // currentLocale table; a missing table or column throws into the
                                // catch below.
                                logtext = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message20"].ToString();
                                logtext = logtext.Replace("%sourcefile%", SourcePaths[i]);
                                logtext = logtext.Replace("%destinationfile%", DestinationPaths[i]);
                                LogWarning(Id, logtext);

                            }
                            else
                            {
                                string logtext;
                                // The generic message gets the error code and both paths.
                                logtext = DS_Service_Locale.Tables[currentLocale].Rows[0]["CRL_Message21"].ToString();
                                logtext = logtext.Replace("%errorcode%", lastErrorCode.ToString());
                                logtext = logtext.Replace("%sourcefile%", SourcePaths[i]);
                                logtext = logtext.Replace("%destinationfile%", DestinationPaths[i]);
                                LogWarning(Id, logtext);
                            }
                        }
                        else
                        {
                            // Counts only successful copies.
                            dataForResultTable.TotalFilesCopied++;// we have overwrited this is part of the copying
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Resets the byte baseline so the next file's first progress callback does not
                    // subtract the previous file's final count from ALL_BYTES_SEND.
                    dataToRunProcess.PRE_BYTES = 0; // very important !!!
                }

            }
        }
    }
}
