/*
 * Helpers that a task run uses around its work: they expand date and time tokens in a destination
 * path, record each task's state in the shared DS_CurrentTaskStatus dataset, and send completion
 * alerts by email, SMS, tray text and sound. The three status methods share that dataset under
 * locker_DS_CurrentTaskStatus and push the whole dataset to the server after every change.
 * SetRunningState marks a task as running, and SaveTaskStatus or SaveRunResult record the outcome
 * and set whatIsRuning back to 0. The four alert methods each take the finished task plus the
 * total-files and files strings, act only when LastRunStatus is above 1 and the task's flag for
 * that status and channel is set, and fill the same %...% placeholders. Email and SMS read SMTP
 * and SMS settings from serviceSettings, which is loaded once and guarded by
 * locker_DS_Service_Settings.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.IO;
using System.Data;
using ServerClient;
using Verifide.ServiceUtils;
using System.Net.Mail;
using System.Net;

namespace Aldaro
{
  public partial class Aldaro : ServiceBase
  {
    /// <summary>
    /// Replaces each token found in destPath with the current date or time part and returns the
    /// result. Replace is ordinal and case-sensitive, so *M (month) and *m (minute) stay distinct.
    /// The replacements insert only digits, so a later check never matches text produced by an
    /// earlier one. Tokens not present are skipped, and a path with no tokens comes back unchanged.
    /// </summary>
    private string ExpandDatePlaceholders(string destPath)
    {
      string tmp = "";
      // *Y4 is the full four-digit year.
      if (destPath.Contains("*Y4"))
      {
        tmp = DateTime.Today.Year.ToString();
        destPath = destPath.Replace("*Y4", tmp);
      }
      if (destPath.Contains("*Y2"))
      {
        tmp = DateTime.Today.Year.ToString();
        // Dropping the first two characters of a four-digit year leaves its last two digits, so
        // year 2031 gives 31.
        tmp = tmp.Substring(2);
        destPath = destPath.Replace("*Y2", tmp);
      }
      if (destPath.Contains("*M"))
      {
        tmp = DateTime.Today.Month.ToString();
        // Zero-pads to two digits, so month 3 becomes 03.
        if (tmp.Length == 1) tmp = "0" + tmp;
        destPath = destPath.Replace("*M", tmp);
      }
      if (destPath.Contains("*D"))
      {
        tmp = DateTime.Today.Day.ToString();
        if (tmp.Length == 1) tmp = "0" + tmp;
        destPath = destPath.Replace("*D", tmp);
      }
      if (destPath.Contains("*W"))
      {
        // Day of week is numbered from Sunday = 1 through Saturday = 7.
        if (DateTime.Today.DayOfWeek == DayOfWeek.Sunday) tmp = "1";
        else if (DateTime.Today.DayOfWeek == DayOfWeek.Monday) tmp = "2";
        else if (DateTime.Today.DayOfWeek == DayOfWeek.Tuesday) tmp = "3";
        else if (DateTime.Today.DayOfWeek == DayOfWeek.Wednesday) tmp = "4";
        else if (DateTime.Today.DayOfWeek == DayOfWeek.Thursday) tmp = "5";
        else if (DateTime.Today.DayOfWeek == DayOfWeek.Friday) tmp = "6";
        else if (DateTime.Today.DayOfWeek == DayOfWeek.Saturday) tmp = "7";
        destPath = destPath.Replace("*W", tmp);
      }
      if (destPath.Contains("*N"))
      {
        tmp = DateTime.Today.DayOfYear.ToString();
        // Day of year is padded to three digits: 7 becomes 007, 45 becomes 045, and 200 stays as
        // it is.
        if (tmp.Length == 1) tmp = "00" + tmp;
        else if (tmp.Length == 2) tmp = "0" + tmp;
        destPath = destPath.Replace("*N", tmp);
      }
      if (destPath.Contains("*h"))
      {
        // The date tokens above read DateTime.Today, while the hour, minute and second tokens read
        // DateTime.Now. Every token reads the clock separately.
        tmp = DateTime.Now.Hour.ToString();
        if (tmp.Length == 1) tmp = "0" + tmp;
        destPath = destPath.Replace("*h", tmp);
      }
      if (destPath.Contains("*m"))
      {
        tmp = DateTime.Now.Minute.ToString();
        if (tmp.Length == 1) tmp = "0" + tmp;
        destPath = destPath.Replace("*m", tmp);
      }
      if (destPath.Contains("*s"))
      {
        tmp = DateTime.Now.Second.ToString();
        if (tmp.Length == 1) tmp = "0" + tmp;
        destPath = destPath.Replace("*s", tmp);
      }

      return destPath;
    }

    /// <summary>
    /// Marks a task as running by storing syncOrBackupOrRestore in its whatIsRuning column. If the
    /// task has no row yet, it adds one with empty paths and zero statuses. The lookup, the write
    /// and the save all happen under one lock, so the status methods never interleave their edits
    /// or saves.
    /// </summary>
    private void SetRunningState(object _taskInObject, byte syncOrBackupOrRestore/*0-backup, 1-restore, 2-sync*/)
    {
      TaskClass inObject = (TaskClass)_taskInObject;

      lock (locker_DS_CurrentTaskStatus)
      {
        bool isFound = false;
        for (int i = 0; i < DS_CurrentTaskStatus.Tables[0].Rows.Count; i++)
        {
          // Rows are matched by comparing the row's TaskId, converted to a string, with the task's
          // Id. Only the first match is updated.
          if (inObject.Id == DS_CurrentTaskStatus.Tables[0].Rows[i]["TaskId"].ToString())
          {
            DS_CurrentTaskStatus.Tables[0].Rows[i]["whatIsRuning"] = syncOrBackupOrRestore;

            isFound = true;
            break;
          }
        }

        if (!isFound)
        {
          DataRow dr = DS_CurrentTaskStatus.Tables[0].NewRow();

          dr["TaskId"] = inObject.Id;
          // A new row gets empty strings and zeros here. SaveTaskStatus later overwrites these on
          // the same row. ExecuteDuration is not set, so it keeps the column default.
          dr["CurrentDestFolder"] = "";
          dr["CurrentZipName"] = "";
          dr["CurrentSourcePath"] = "";
          dr["LastBackupStatus"] = 0;
          dr["LastRunStatus"] = 0;
          dr["whatIsRuning"] = syncOrBackupOrRestore;

          DS_CurrentTaskStatus.Tables[0].Rows.Add(dr);
        }
        // The whole dataset is sent to the server while the lock is still held, so the saved copy
        // matches the edit just made.
        server.Save_DS_CurrentTaskStatus(DS_CurrentTaskStatus);
      }
    }

    //backup
    private void SaveTaskStatus(object _taskInObject)
    {
      // Records a finished backup. It copies the current destination folder, zip name, source
      // path, both statuses and the duration into the task's row, or into a new row. It then
      // clears whatIsRuning to 0.
      TaskClass inObject = (TaskClass)_taskInObject;

      lock (locker_DS_CurrentTaskStatus)
      {
        bool isFound = false;
        for (int i = 0; i < DS_CurrentTaskStatus.Tables[0].Rows.Count; i++)
        {
          if (inObject.Id == DS_CurrentTaskStatus.Tables[0].Rows[i]["TaskId"].ToString())
          {
            DS_CurrentTaskStatus.Tables[0].Rows[i]["CurrentDestFolder"] = inObject.dataToRunProcess.CurrentDestinationPath;
            DS_CurrentTaskStatus.Tables[0].Rows[i]["CurrentZipName"] = inObject.dataToRunProcess.CurrentDestinationZipName;
            DS_CurrentTaskStatus.Tables[0].Rows[i]["CurrentSourcePath"] = inObject.dataToRunProcess.CurrentSourcePath;
            DS_CurrentTaskStatus.Tables[0].Rows[i]["LastBackupStatus"] = inObject.dataForResultTable.LastBackupStatus;
            DS_CurrentTaskStatus.Tables[0].Rows[i]["LastRunStatus"] = inObject.dataForResultTable.LastRunStatus;
            DS_CurrentTaskStatus.Tables[0].Rows[i]["ExecuteDuration"] = inObject.dataForResultTable.ExecuteDuration;

            // Setting whatIsRuning to 0 marks the task as no longer running. The same value is
            // also passed in for backup when SetRunningState marks a start.
            DS_CurrentTaskStatus.Tables[0].Rows[i]["whatIsRuning"] = 0;
            isFound = true;
            break;
          }
        }

        if (!isFound)
        {
          DataRow dr = DS_CurrentTaskStatus.Tables[0].NewRow();

          dr["TaskId"] = inObject.Id;
          dr["CurrentDestFolder"] = inObject.dataToRunProcess.CurrentDestinationPath;
          dr["CurrentZipName"] = inObject.dataToRunProcess.CurrentDestinationZipName;
          dr["CurrentSourcePath"] = inObject.dataToRunProcess.CurrentSourcePath;
          dr["LastBackupStatus"] = inObject.dataForResultTable.LastBackupStatus;
          dr["LastRunStatus"] = inObject.dataForResultTable.LastRunStatus;
          dr["ExecuteDuration"] = inObject.dataForResultTable.ExecuteDuration;

          dr["whatIsRuning"] = 0;

          DS_CurrentTaskStatus.Tables[0].Rows.Add(dr);

        }
        server.Save_DS_CurrentTaskStatus(DS_CurrentTaskStatus);
      }
    }

    //restore and sync
    private void SaveRunResult(object _taskInObject)
    {
      // Records a finished restore or sync. Only LastRunStatus, ExecuteDuration and whatIsRuning
      // change on an existing row, so the folder, zip, source and LastBackupStatus values from the
      // last backup are kept.
      TaskClass inObject = (TaskClass)_taskInObject;

      lock (locker_DS_CurrentTaskStatus)
      {
        bool isFound = false;
        for (int i = 0; i < DS_CurrentTaskStatus.Tables[0].Rows.Count; i++)
        {
          if (inObject.Id == DS_CurrentTaskStatus.Tables[0].Rows[i]["TaskId"].ToString())
          {
            DS_CurrentTaskStatus.Tables[0].Rows[i]["LastRunStatus"] = inObject.dataForResultTable.LastRunStatus;
            DS_CurrentTaskStatus.Tables[0].Rows[i]["ExecuteDuration"] = inObject.dataForResultTable.ExecuteDuration;

            DS_CurrentTaskStatus.Tables[0].Rows[i]["whatIsRuning"] = 0;
            isFound = true;
            break;
          }
        }

        if (!isFound)
        {
          DataRow dr = DS_CurrentTaskStatus.Tables[0].NewRow();

          dr["TaskId"] = inObject.Id;
          // A row created here has blank paths, and LastBackupStatus is left at the column
          // default.
          dr["CurrentDestFolder"] = "";
          dr["CurrentZipName"] = "";
          dr["CurrentSourcePath"] = "";
          dr["LastRunStatus"] = inObject.dataForResultTable.LastRunStatus;
          dr["ExecuteDuration"] = inObject.dataForResultTable.ExecuteDuration;

          dr["whatIsRuning"] = 0;

          DS_CurrentTaskStatus.Tables[0].Rows.Add(dr);

        }
        server.Save_DS_CurrentTaskStatus(DS_CurrentTaskStatus);
      }
    }

    private void SendStatusEmail(object _taskInObject, String _totalFiles, String _files)
    {
      // The server-wide email switch is checked before anything else. When it is off, nothing is
      // read or sent.
      if (!server.StatusEmailNotification)
        return;

      TaskClass inObject = (TaskClass)_taskInObject;

      // Any exception in this block, such as a missing settings row, an unparsable port or a bad
      // address, ends the method through the empty catch at the end. No mail is sent and nothing
      // is logged for it.
      try
      {
        //  enumSaveStatus
        //  0 - fail
        //  1 - successful
        //  2 - succ / warn
        //  3 - warn
        //  4 - fail
        //  5 - partly
        if (inObject.dataForResultTable.LastRunStatus > 1)
        {
          lock (locker_DS_Service_Settings)
          {
            // Service settings are fetched and copied once, on the first alert, then reused by
            // later email and SMS alerts under the same lock.
            if (serviceSettings == null)
              serviceSettings = server.Get_DS_ServiceSettings().Copy();

            String statusMessage = "";
            //  2 - succ / warn
            //  3 - warn
            //  4 - fail
            //  5 - partly
            if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success)
            {
              // Each status has its own message text from the message table. Failed uses
              // Status_Message4 and Partly uses Status_Message3. A status that matches none of the
              // four leaves the %status% text empty.
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message1"].ToString();
            }
            else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message2"].ToString();
            }
            else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message4"].ToString();
            }
            else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message3"].ToString();
            }

            // The task's email template has its placeholders replaced in order; %total files% is
            // replaced before %files%.
            String newBody = inObject.EmailText;
            newBody = newBody.Replace("%date%", DateTime.Now.ToShortDateString());
            newBody = newBody.Replace("%time%", DateTime.Now.ToShortTimeString());
            newBody = newBody.Replace("%task name%", inObject.Name);
            newBody = newBody.Replace("%status%", statusMessage);
            newBody = newBody.Replace("%total files%", _totalFiles);
            newBody = newBody.Replace("%files%", _files);

            // Mail goes out only if the task opted in for this exact status, for example a Warning
            // status with EmailWarning set.
            if ((inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success && inObject.EmailSucceed) ||
                (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning && inObject.EmailWarning) ||
                (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed && inObject.EmailFailed) ||
                (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly && inObject.EmailPartly))
            {
              // An empty settings table skips sending without any log entry.
              if (serviceSettings.Tables[0].Rows.Count != 0)
              {
                //Send Email
                DataRow drSS = serviceSettings.Tables[0].Rows.Find("SmtpServer");
                String smtpServer = drSS["Value"].ToString();
                drSS = serviceSettings.Tables[0].Rows.Find("SmtpPort");
                int port = int.Parse(drSS["Value"].ToString());
                SmtpClient smtpClient = new SmtpClient(smtpServer, port);
                drSS = serviceSettings.Tables[0].Rows.Find("SmtpAuthentication");
                // Credentials are set only when SmtpAuthentication parses as true. The stored
                // password is passed through XorTransform with key 235 before use.
                if (bool.Parse(drSS["Value"].ToString()))
                {
                  drSS = serviceSettings.Tables[0].Rows.Find("SmtpUser");
                  String userName = drSS["Value"].ToString();
                  drSS = serviceSettings.Tables[0].Rows.Find("SmtpPassword");
                  String password = drSS["Value"].ToString();
                  password = XorTransform(password, 235);
                  smtpClient.Credentials = new NetworkCredential(userName, password);
                }
                drSS = serviceSettings.Tables[0].Rows.Find("SecureConnection");
                // SSL is turned on only for the exact text "Ssl"; any other value leaves it off.
                if (drSS["Value"].ToString() == "Ssl") smtpClient.EnableSsl = true;

                drSS = serviceSettings.Tables[0].Rows.Find("SmtpEmail");
                String from = drSS["Value"].ToString();
                // Without a sender address, the method returns without sending and without
                // logging.
                if (from == null || from == "")
                  return;

                String to = null;
                int ind = 0;
                MailMessage mailMessage = new MailMessage();
                drSS = serviceSettings.Tables[0].Rows.Find("SmtpEmail");

                // Recipients are split on commas without trimming. An empty entry, for example
                // from a trailing comma, makes MailAddress throw, and the outer catch drops the
                // whole message.
                String[] recepients = inObject.EmailRecepients.Split(Convert.ToChar(","));
                if (recepients.Length < 1) return;
                foreach (String recepient in recepients)
                {
                  // The first recipient also sets From, Subject, plain-text Body and UTF-8
                  // encoding. Later recipients are only added to the To list, so all recipients
                  // share one message.
                  if (ind == 0)
                  {
                    to = recepient;

                    mailMessage.From = new MailAddress(from);
                    mailMessage.To.Add(new MailAddress(to));
                    mailMessage.Subject = inObject.EmailSubject;
                    mailMessage.IsBodyHtml = false;
                    mailMessage.Body = newBody;
                    mailMessage.BodyEncoding = Encoding.UTF8;
                  }
                  else
                  {
                    mailMessage.To.Add(new MailAddress(recepient));
                  }
                  ind++;
                }

                // Only SmtpException is logged here; any other exception from Send reaches the
                // outer empty catch.
                try { smtpClient.Send(mailMessage); }
                catch (SmtpException smtpEx)
                {
                  String exceptionMessage = null;
                  // The log text prefers the inner exception's message, which usually holds the
                  // underlying cause. It falls back to the SMTP exception's own message, then to a
                  // fixed text.
                  if (smtpEx.InnerException != null)
                  {
                    exceptionMessage = smtpEx.InnerException.Message.ToString();
                  }
                  else if (smtpEx.Message != null)
                  {
                    exceptionMessage = smtpEx.Message;
                  }
                  else
                  {
                    exceptionMessage = "Unknown problem while sending E-mail!";
                  }
                  String emailStatusMessage1 = dataSet.Tables[messageTableName].Rows[0]["Email_Message1"].ToString();
                  emailStatusMessage1 = emailStatusMessage1.Replace("%text%", exceptionMessage);

                  saveLogFile_Error(inObject.Id, "" + emailStatusMessage1);
                }
              }
            }
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Sends the status text by SMS to each recipient through an HTTP form post. It follows the
    /// same status filtering and placeholder filling as SendStatusEmail, but checks the server's
    /// SMS switch and the task's Sms flags.
    /// </summary>
    private void SendStatusSms(object _taskInObject, String _totalFiles, String _files)
    {
      if (!server.StatusSmsNotification)
        return;

      TaskClass inObject = (TaskClass)_taskInObject;

      // As with email, errors outside the per-recipient block end the method silently through the
      // empty catch.
      try
      {
        if (inObject.dataForResultTable.LastRunStatus > 1)
        {
          lock (locker_DS_Service_Settings)
          {
            if (serviceSettings == null)
              serviceSettings = server.Get_DS_ServiceSettings().Copy();

            String statusMessage = "";
            //  2 - succ / warn
            //  3 - warn
            //  4 - fail
            //  5 - partly
            if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message1"].ToString();
            }
            else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message2"].ToString();
            }
            else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message4"].ToString();
            }
            else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly)
            {
              statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message3"].ToString();
            }

            String newBody = inObject.SmsText;
            newBody = newBody.Replace("%date%", DateTime.Now.ToShortDateString());
            newBody = newBody.Replace("%time%", DateTime.Now.ToShortTimeString());
            newBody = newBody.Replace("%task name%", inObject.Name);
            newBody = newBody.Replace("%status%", statusMessage);
            newBody = newBody.Replace("%total files%", _totalFiles);
            newBody = newBody.Replace("%files%", _files);

            if ((inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success && inObject.SmsSucceed) ||
                (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning && inObject.SmsWarning) ||
                (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed && inObject.SmsFailed) ||
                (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly && inObject.SmsPartly))
            {
              // Unlike the email path, the row count is not checked first. A missing SmsApiKey row
              // throws and is swallowed by the outer catch. The key is passed through XorTransform
              // before use.
              DataRow drSS = serviceSettings.Tables[0].Rows.Find("SmsApiKey");
              String smtpApiKey = drSS["Value"].ToString();
              smtpApiKey = XorTransform(smtpApiKey, 235);

              String senderName = "Aldaro";
              String[] recepients = inObject.SmsRecepients.Split(Convert.ToChar(","));
              if (recepients.Length < 1) return;
              // Each recipient gets its own request and its own try/catch, so one failed number
              // does not stop the rest.
              foreach (String recepient in recepients)
              {
                try
                {
                  // The key, trimmed phone number and text are URL-escaped for the form body. The
                  // sender name is inserted as it stands.
                  String url = "format=json&api_key=" + Uri.EscapeDataString(smtpApiKey) + "&phone=" + Uri.EscapeDataString(recepient.Trim()) + "&sender=" + senderName.Trim() + "&text=" + Uri.EscapeDataString(newBody);
                  UTF8Encoding encoding = new UTF8Encoding();
                  byte[] data = encoding.GetBytes(url);

                  // Prepare web request...
                  HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create("http://api.unisender.com/en/api/sendSms");
                  myRequest.Method = "POST";
                  myRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                  myRequest.ContentLength = data.Length;
                  // The body bytes must be written and the request stream closed before
                  // GetResponse is called.
                  Stream newStream = myRequest.GetRequestStream();
                  // Send the data.
                  newStream.Write(data, 0, data.Length);
                  newStream.Close();
                  newStream.Dispose();

                  // Get response
                  HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();
                  StreamReader reader = new StreamReader(myResponse.GetResponseStream(), Encoding.UTF8);
                  String strResult = reader.ReadToEnd().ToString();
                  reader.Close();
                  myResponse.Close();

                  // A response that arrives but contains the word "error" counts as a failure. It
                  // is logged with the recipient and the raw response text.
                  if (strResult.Contains("error"))
                  {
                    String smsStatusMessage1 = dataSet.Tables[messageTableName].Rows[0]["SMS_Message1"].ToString();
                    smsStatusMessage1 = smsStatusMessage1.Replace("%recepient%", recepient);
                    smsStatusMessage1 = smsStatusMessage1.Replace("%text%", strResult);

                    saveLogFile_Error(inObject.Id, "" + smsStatusMessage1);
                  }
                }
                catch (Exception ex)
                {
                  // The log for this failure does not include the recipient; only the exception
                  // message fills %text%.
                  String smsStatusMessage1 = dataSet.Tables[messageTableName].Rows[0]["SMS_Message2"].ToString();
                  smsStatusMessage1 = smsStatusMessage1.Replace("%text%", ex.Message);

                  saveLogFile_Error(inObject.Id, "" + smsStatusMessage1);
                }
              }

            }
          }
        }
      }
      catch { }
    }

    /// <summary>
    /// Passes the filled tray text to the server for display when the task opted in for this status
    /// on the tray channel. There is no global switch and no try/catch here, so exceptions reach
    /// the caller.
    /// </summary>
    private void ShowTrayAlarm(object _taskInObject, String _totalFiles, String _files)
    {
      TaskClass inObject = (TaskClass)_taskInObject;

      //  enumSaveStatus
      //  0 - fail
      //  1 - successful
      //  2 - succ / warn
      //  3 - warn
      //  4 - fail
      //  5 - partly
      if (inObject.dataForResultTable.LastRunStatus > 1)
      {
        String statusMessage = "";
        //  2 - succ / warn
        //  3 - warn
        //  4 - fail
        //  5 - partly
        if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success)
        {
          statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message1"].ToString();
        }
        else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning)
        {
          statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message2"].ToString();
        }
        else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed)
        {
          statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message4"].ToString();
        }
        else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly)
        {
          statusMessage = dataSet.Tables[messageTableName].Rows[0]["Status_Message3"].ToString();
        }

        // The tray template is filled with the same placeholders and values as the email and SMS
        // text.
        String newBody = inObject.TrayText;
        newBody = newBody.Replace("%date%", DateTime.Now.ToShortDateString());
        newBody = newBody.Replace("%time%", DateTime.Now.ToShortTimeString());
        newBody = newBody.Replace("%task name%", inObject.Name);
        newBody = newBody.Replace("%status%", statusMessage);
        newBody = newBody.Replace("%total files%", _totalFiles);
        newBody = newBody.Replace("%files%", _files);

        if ((inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success && inObject.TraySucceed) ||
            (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning && inObject.TrayWarning) ||
            (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed && inObject.TrayFailed) ||
            (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly && inObject.TrayPartly))
        {
          server.Save_AlarmTray(newBody);
        }
      }
    }

    /// <summary>
    /// Picks the task's sound file for this status and passes that path to the server. This happens
    /// only when the matching Sound flag is set and the status is above 1. The file path is not
    /// checked here.
    /// </summary>
    private void PlayAlarmSound(object _taskInObject, String _totalFiles, String _files)
    {
      TaskClass inObject = (TaskClass)_taskInObject;

      String soundFile = "";
      //  enumSaveStatus
      //  0 - fail
      //  1 - successful
      //  2 - succ / warn
      //  3 - warn
      //  4 - fail
      //  5 - partly
      if (inObject.dataForResultTable.LastRunStatus > 1)
      {
        // A status above 1 that matches none of the four leaves soundFile empty. None of the flag
        // checks below can pass for such a status, so nothing is saved.
        if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success)
        {
          soundFile = inObject.SoundSucceedFile;
        }
        else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning)
        {
          soundFile = inObject.SoundWarningFile;
        }
        else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed)
        {
          soundFile = inObject.SoundFailedFile;
        }
        else if (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly)
        {
          soundFile = inObject.SoundPartlyFile;
        }

        if ((inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Success && inObject.SoundSucceed) ||
            (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Warning && inObject.SoundWarning) ||
            (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Failed && inObject.SoundFailed) ||
            (inObject.dataForResultTable.LastRunStatus == (int)FinishStatus.Partly && inObject.SoundPartly))
        {
          server.Save_AlarmSound(soundFile);
        }
      }
    }

  }
}
