/*
 * Runs backup tasks through the shared service fixture and checks each alert from the outside. It
 * looks at mail files written by a local SMTP server, a log kept by the SMS API server, the tray
 * and sound queues the GUI reads, and the service's output for the power-off call. Each test gets
 * its own temp folder holding a one-file source and a file named blocker that makes a run fail.
 * Servers are started through StartServer so Dispose can stop them, and settings are changed
 * through SetSettings before a task is saved and run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AldaroService.Tests
{
    /// <summary>
    /// Alerts after a run, through the running service: e-mail to Debian's aiosmtpd, SMS to the
    /// API stand-in in stubs/sms (reached through http_proxy), tray and sound queued for the GUI,
    /// and the machine shutdown after the shutdown tasks.
    /// </summary>
    [Collection("service")]
    public class AlertsTests : IDisposable
    {
        /// <summary>
        /// The port the SMTP server listens on. The refused-SMTP test uses 2599 instead, where
        /// nothing listens.
        /// </summary>
        private const int SmtpPort = 2525;
        private readonly ServiceFixture service;
        private readonly string dir;
        private readonly List<Process> servers = new List<Process>();

        public AlertsTests(ServiceFixture fixture)
        {
            service = fixture;
            dir = Path.Combine(Path.GetTempPath(), "aldaro-alerts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "src"));
            File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "blocker"), "a file where the destination folder should be");
        }

        /// <summary>
        /// Every task made here copies src into dst under this test's folder, and the callback sets
        /// the alert columns.
        /// </summary>
        private string SaveBackup(string name, Action<DataRow> alerts)
        {
            return service.SaveTask(name, row =>
            {
                row["SourceFolder"] = Path.Combine(dir, "src");
                row["DestinationFolder"] = Path.Combine(dir, "dst");
                alerts(row);
            });
        }

        private void SetSettings(params string[] keysAndValues)
        {
            DataSet settings = service.Client.Get_DS_ServiceSettings();
            for (int i = 0; i < keysAndValues.Length; i += 2)
                settings.Tables[0].Rows.Find(keysAndValues[i])["Value"] = keysAndValues[i + 1];
            // Only the changed rows are sent. Email and SMS notification are then switched on for
            // every test that changes settings.
            service.Client.Save_DS_ServiceSettings(settings.GetChanges());
            service.Client.StatusEmailNotification = true;
            service.Client.StatusSmsNotification = true;
        }

        /// <summary>The settings keep SmtpPassword and SmsApiKey XORed with 235.</summary>
        private static string Xor(string text)
        {
            return new string(text.Select(c => (char)(c ^ 235)).ToArray());
        }

        private void StartServer(int port, string args)
        {
            // Fails at once if something already answers on the port, since that process's replies
            // would be mistaken for this server's.
            Assert.False(ServiceFixture.PortAnswers(port), "port " + port + " is already in use");
            var server = Process.Start(new ProcessStartInfo("/usr/bin/python3", args) { UseShellExecute = false });
            servers.Add(server);
            // Waits up to 20 seconds for the new server to accept connections before the test goes
            // on.
            Assert.True(ServiceFixture.WaitUntil(() => ServiceFixture.PortAnswers(port), TimeSpan.FromSeconds(20)),
                "python3 " + args + " did not listen on " + port);
        }

        private string StartSmtp()
        {
            string maildir = Path.Combine(dir, "maildir");
            // aiosmtpd's Mailbox handler writes each message it receives as a file under the
            // maildir's new folder.
            StartServer(SmtpPort, "-m aiosmtpd -n -l 127.0.0.1:" + SmtpPort + " -c aiosmtpd.handlers.Mailbox " + maildir);
            return maildir;
        }

        private string StartSms()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary's folder until it reaches the folder that holds
            // stubs/sms/sms_api.py.
            while (!File.Exists(Path.Combine(root, "stubs", "sms", "sms_api.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            string log = Path.Combine(dir, "sms.jsonl");
            StartServer(ServiceFixture.SmsPort, Path.Combine(root, "stubs", "sms", "sms_api.py")
                + " --port " + ServiceFixture.SmsPort + " --log " + log);
            return log;
        }

        [Fact]
        public void EmailAlertReachesTheSmtpServerWithTokensReplaced()
        {
            string maildir = StartSmtp();
            SetSettings("SmtpServer", "127.0.0.1", "SmtpPort", SmtpPort.ToString(), "SmtpEmail", "aldaro@example.test",
                "SmtpAuthentication", "False", "SecureConnection", "No");
            string id = SaveBackup("Mail task", row =>
            {
                row["EmailSucceed"] = true;
                row["EmailRecepients"] = "one@example.test,two@example.test";
                row["EmailSubject"] = "Backup report";
                row["EmailText"] = "%task name%: %status%, %files% of %total files%";
            });

            Assert.Equal(2, service.RunAndWait(id));

            string newMail = Path.Combine(maildir, "new");
            Assert.True(ServiceFixture.WaitUntil(() => Directory.Exists(newMail) && Directory.GetFiles(newMail).Length > 0,
                TimeSpan.FromSeconds(20)), "no mail arrived:\n" + service.Log(id));
            string mail = File.ReadAllText(Directory.GetFiles(newMail).Single());
            // Both recipients from the comma-separated list are on a single message.
            Assert.Contains("X-RcptTo: one@example.test, two@example.test", mail);
            Assert.Contains("Subject: Backup report", mail);
            // Tokens are replaced: %status% becomes Done, and %files% and %total files% both
            // become 1 for the single copied file.
            Assert.Contains("Mail task: Done, 1 of 1", Body(mail));
        }

        private static string Body(string mail)
        {
            // The body starts after the first blank line. A base64 body is decoded; otherwise soft
            // line breaks ("=" followed by a newline) are removed.
            int start = mail.IndexOf("\n\n", StringComparison.Ordinal);
            string body = mail.Substring(start + 2).Trim();
            if (mail.IndexOf("Content-Transfer-Encoding: base64", StringComparison.OrdinalIgnoreCase) >= 0)
                return Encoding.UTF8.GetString(Convert.FromBase64String(body));
            return body.Replace("=\n", "");
        }

        [Fact]
        public void SmsAlertForAFailedRunReachesTheApi()
        {
            string log = StartSms();
            // The key is stored XORed, and the API must receive it decoded as key-123.
            SetSettings("SmsApiKey", Xor("key-123"));
            string id = service.SaveTask("Sms task", row =>
            {
                row["SourceFolder"] = Path.Combine(dir, "src");
                // A folder cannot be made below a file, so the run fails.
                row["DestinationFolder"] = Path.Combine(dir, "blocker", "dst");
                row["SmsFailed"] = true;
                row["SmsRecepients"] = "+100200300";
                row["SmsText"] = "%task name%: %status% & 1+1=2";
            });

            Assert.Equal(4, service.RunAndWait(id));

            Assert.True(File.Exists(log), "no SMS arrived:\n" + service.Log(id));
            string sms = File.ReadAllText(log);
            Assert.Contains("\"api_key\": \"key-123\"", sms);
            Assert.Contains("\"phone\": \"+100200300\"", sms);
            Assert.Contains("\"sender\": \"Aldaro\"", sms);
            // For the failed run %status% becomes Not done, and the & and + characters reach the
            // API unchanged.
            Assert.Contains("\"text\": \"Sms task: Not done & 1+1=2\"", sms);
        }

        [Fact]
        public void RefusedSmtpAndSmsErrorAnswerAreLoggedAndTheRunEnds()
        {
            StartSms();
            // Nothing listens on the SMTP port, and the SMS API answers an error for an empty key.
            SetSettings("SmtpServer", "127.0.0.1", "SmtpPort", "2599", "SmtpEmail", "aldaro@example.test",
                "SmtpAuthentication", "False", "SecureConnection", "No", "SmsApiKey", "");
            string id = SaveBackup("Refused alerts", row =>
            {
                row["EmailSucceed"] = true;
                row["EmailRecepients"] = "one@example.test";
                row["SmsSucceed"] = true;
                row["SmsRecepients"] = "+100200300";
                row["SmsText"] = "%status%";
            });

            Assert.Equal(2, service.RunAndWait(id));

            string runLog = service.Log(id);
            // Both failures are written to the run log, while the run's status is the same as for
            // the successful runs above.
            Assert.Contains("error: EMAIL ERROR (", runLog);
            Assert.Contains("error: SMS ERROR (recipient: +100200300, text: {\"error\"", runLog);
        }

        [Fact]
        public void UnreachableSmsApiIsLoggedWithTheErrorText()
        {
            // No SMS server is started in this test, so the API cannot be reached.
            SetSettings("SmsApiKey", Xor("key-123"));
            string id = SaveBackup("Unreachable sms", row =>
            {
                row["SmsSucceed"] = true;
                row["SmsRecepients"] = "+100200300";
                row["SmsText"] = "%status%";
            });

            Assert.Equal(2, service.RunAndWait(id));

            string runLog = service.Log(id);
            Assert.Contains("error: SMS ERROR (", runLog);
            // The logged error must not contain the unreplaced recipient token.
            Assert.DoesNotContain("%recepient%", runLog);
        }

        [Fact]
        public void TrayAndSoundAlertsAreQueuedForTheGui()
        {
            // Reads both queues once before the run, as the asserts below expect them to hold only
            // this run's entries.
            service.Client.Get_AlarmTray();
            service.Client.Get_AlarmSound();
            string id = SaveBackup("Tray task", row =>
            {
                row["TraySucceed"] = true;
                row["TrayText"] = "%task name%: %status% (%files%/%total files%)";
                row["SoundSucceed"] = true;
                row["SoundSucceedFile"] = "/usr/share/sounds/done.wav";
                row["SoundFailedFile"] = "/usr/share/sounds/failed.wav";
            });

            Assert.Equal(2, service.RunAndWait(id));

            Assert.Equal(new[] { "Tray task: Done (1/1)" }, service.Client.Get_AlarmTray());
            // Only the success sound is queued for a successful run.
            Assert.Equal(new[] { "/usr/share/sounds/done.wav" }, service.Client.Get_AlarmSound());
        }

        [Fact]
        public void ShutdownRunsTheShutdownTasksThenAsksWindowsToPowerOff()
        {
            try
            {
                string atShutdown = SaveBackup("At shutdown", row => row["SchedulerShutdown"] = true);
                string other = SaveBackup("Not at shutdown", row => { });
                // Waits until the service reports a status for the second task before the shutdown
                // request is sent.
                Assert.True(ServiceFixture.WaitUntil(() => service.Status(other) != null, TimeSpan.FromSeconds(30)));

                service.Client.ShutDownWindows();

                Assert.True(ServiceFixture.WaitUntil(() => service.Output.Contains("ExitWindowsEx: flags=1"), TimeSpan.FromSeconds(60)),
                    "ExitWindowsEx was not called:\n" + service.Output);
                // The shutdown task ran exactly once, and the other task never ran.
                Assert.Equal(1, service.Client.Get_DS_History(atShutdown).Tables[0].Rows.Count);
                Assert.Equal(0, service.Client.Get_DS_History(other).Tables[0].Rows.Count);
                Assert.True(File.Exists(Path.Combine(dir, "dst", "a.txt")));
            }
            finally
            {
                // The service stays paused after a shutdown request; the next tests need a fresh one.
                service.Restart();
            }
        }

        public void Dispose()
        {
            foreach (Process server in servers)
            {
                // A server may already have exited. WaitForExit makes sure its port is free before
                // the next test starts a server.
                if (!server.HasExited)
                    server.Kill();
                server.WaitForExit();
            }
            // Removes the whole per-test folder, including the maildir and the SMS log.
            Directory.Delete(dir, true);
        }
    }
}
