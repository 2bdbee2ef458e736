/*
 * Tests one Server and one Client joined in a single process, sharing them across all tests
 * through an xUnit collection fixture. Parallel runs are turned off, so tests run one at a time
 * against the same channel and the same data folder. Each test's constructor deletes the Db folder
 * and makes the server reload its stores, so every test starts from empty files. The tests cover
 * saving and loading task profiles and settings, damaged files, the per-task run log and history
 * and their row limits, task status, queues that empty when read, shared flags, extra clients and
 * the trial counters.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using System.Windows.Forms;
using ServerClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServerClient.Tests
{
    /// <summary>
    /// One Server and one Client for the whole run, joined over TCP Remoting on loopback as the
    /// service and the GUI join them (a channel can be registered only once per process).
    /// </summary>
    public class RemotingFixture
    {
        public readonly Server Server;
        public readonly Client Client;

        public RemotingFixture()
        {
            // The server is built first because Client's constructor connects to it. The name
            // "tests" stays taken for the whole run, which the taken-name test depends on.
            Server = new Server();
            Client = new Client("tests");
        }
    }

    /// <summary>
    /// The name given here must match the Collection attribute on RemotingTests, or xUnit will not
    /// inject the shared fixture.
    /// </summary>
    [CollectionDefinition("remoting")]
    public class RemotingCollection : ICollectionFixture<RemotingFixture> { }

    [Collection("remoting")]
    public class RemotingTests
    {
        private readonly Server server;
        private readonly Client client;
        /// <summary>
        /// The same folder the server writes to; the tests assert that db.xml, setttings.xml and
        /// log.xml appear here.
        /// </summary>
        private static readonly string Db = Path.Combine(Application.CommonAppDataPath, "Db");

        public RemotingTests(RemotingFixture fixture)
        {
            server = fixture.Server;
            client = fixture.Client;
            // Each test starts on a clean data folder; the stores reload from it.
            if (Directory.Exists(Db))
                Directory.Delete(Db, true);
            // Reloads settings, log, history and task status after the delete. Reading settings
            // from an empty folder recreates them with defaults.
            server.Get_DS_ServiceSettings();
            server.Get_DS_Log();
            server.Get_DS_History();
            server.Get_DS_CurrentTaskStatus();
        }

        /// <summary>
        /// Rows.Find needs a primary key on the setting name. GetChanges sends only the edited row
        /// back, and the server's copy then holds the new value.
        /// </summary>
        private void SetSetting(string key, string value)
        {
            DataSet settings = client.Get_DS_ServiceSettings();
            settings.Tables[0].Rows.Find(key)["Value"] = value;
            client.Save_DS_ServiceSettings(settings.GetChanges());
        }

        [Fact]
        public void TaskSavedByClientIsReadByServer()
        {
            // The counter goes up by exactly one for each successful Save_DS_Main; this is checked
            // after the save.
            int number = server._Get_DS_Main_Number;
            DataSet main = client.Get_DS_Main();
            Assert.Equal(0, main.Tables["Profile"].Rows.Count);
            DataRow row = main.Tables["Profile"].NewRow();
            row["Name"] = "Docs";
            row["SourceFolder"] = "/home/docs";
            main.Tables["Profile"].Rows.Add(row);

            Assert.True(client.Save_DS_Main(main));

            Assert.Equal(number + 1, server._Get_DS_Main_Number);
            DataTable read = server.Get_DS_Main().Tables["Profile"];
            Assert.Equal("Docs", read.Rows[0]["Name"]);
            Assert.Equal("/home/docs", read.Rows[0]["SourceFolder"]);
            Assert.True(File.Exists(Path.Combine(Db, "db.xml")));
        }

        [Fact]
        public void MissingOrDamagedTaskFileGivesEmptyProfileTable()
        {
            Assert.Equal(0, client.Get_DS_Main().Tables["Profile"].Rows.Count);
            // Truncated XML: the server still returns an empty Profile table with its full
            // 97-column schema rather than throwing.
            File.WriteAllText(Path.Combine(Db, "db.xml"), "<NewDataSet><Profile><Name>x</Na");
            DataTable table = server.Get_DS_Main().Tables["Profile"];
            Assert.Equal(0, table.Rows.Count);
            Assert.Equal(97, table.Columns.Count);
        }

        [Fact]
        public void SettingsAreCreatedWithDefaultsAndSavedByClient()
        {
            DataSet settings = client.Get_DS_ServiceSettings();
            Assert.Equal("en-US", settings.Tables[0].Rows.Find("Language")["Value"]);
            Assert.Equal("20", settings.Tables[0].Rows.Find("HistoryNumberRows")["Value"]);
            // Reading settings on a clean folder writes the settings file with its defaults.
            Assert.True(File.Exists(Path.Combine(Db, "setttings.xml")));

            SetSetting("SmtpServer", "mail.example.org");

            Assert.Equal("mail.example.org", server.Get_DS_ServiceSettings().Tables[0].Rows.Find("SmtpServer")["Value"]);
        }

        [Fact]
        public void DamagedSettingsFileIsReplacedByDefaults()
        {
            // A settings file that is not XML is replaced: the defaults come back and are written
            // out again.
            File.WriteAllText(Path.Combine(Db, "setttings.xml"), "not xml");
            DataSet settings = server.Get_DS_ServiceSettings();
            Assert.Equal("en-US", settings.Tables[0].Rows.Find("Language")["Value"]);
            Assert.Contains("Language", File.ReadAllText(Path.Combine(Db, "setttings.xml")));
        }

        [Fact]
        public void RunLogIsKeptPerTaskAndReadThroughResults()
        {
            // Element 0 of Get_DT_Results is this saved results table.
            DataTable results = new DataTable("Results");
            results.Columns.Add("TaskId", typeof(string));
            results.Rows.Add("1");
            server.Save_DT_Results(results);
            server.Save_DS_log("1", "10:00", "start", "start_stop");
            server.Save_DS_log("2", "10:00", "other", "info");
            server.Save_DS_log("1", "10:01", "copied", "info");
            server.Save_DS_log("1", "10:02", "done", "start_stop");

            // The request is {task id, rows to skip}. Task 1 has three lines (start, copied,
            // done), so skipping 1 leaves copied and done. Task 2's line is never included.
            object[] ret = client.Get_DT_Results(new object[] { "1", 1 });

            Assert.Equal("1", ((DataTable)ret[0]).Rows[0]["TaskId"]);
            DataTable log = ((DataSet)ret[1]).Tables[0];
            Assert.Equal(new[] { "copied", "done" }, log.Rows.Cast<DataRow>().Select(r => (string)r["Text"]));

            // Clearing removes only task 1's lines. Task 2's line survives, both in memory and in
            // log.xml.
            server.Clear_DS_log("1");
            Assert.Equal(0, ((DataSet)client.Get_DT_Results(new object[] { "1", 0 })[1]).Tables[0].Rows.Count);
            Assert.Equal(1, ((DataSet)client.Get_DT_Results(new object[] { "2", 0 })[1]).Tables[0].Rows.Count);
            Assert.Contains("other", File.ReadAllText(Path.Combine(Db, "log.xml")));
        }

        [Fact]
        public void ResultsRequestOfWrongShapeGivesNull()
        {
            // A request whose types are swapped (int, then string) returns null instead of
            // throwing.
            Assert.Null(client.Get_DT_Results(new object[] { 1, "1" }));
        }

        [Fact]
        public void HistoryKeepsNumberOfRowsFromSettingsAndIsCleared()
        {
            // With a limit of 2, three history rows for task 7 (days 1 to 3, status 2 to 4) keep
            // only days 2 and 3. Row 0 is day 2 and row 1 has status 4. Task 8's row does not
            // count toward task 7's limit.
            SetSetting("HistoryNumberRows", "2");
            server.Get_DS_ServiceSettings();
            DateTime first = new DateTime(2026, 1, 1, 8, 0, 0);
            for (int i = 0; i < 3; i++)
                server.Save_DS_History("7", first.AddDays(i), (byte)(2 + i), "/src", "/dst");
            server.Save_DS_History("8", first, 4, "/a", "/b");

            DataTable history = client.Get_DS_History("7").Tables[0];

            Assert.Equal(2, history.Rows.Count);
            // The DateTime column holds a file time stored as ulong, so it is cast back through
            // long before FromFileTime.
            Assert.Equal(first.AddDays(1), DateTime.FromFileTime((long)(ulong)history.Rows[0]["DateTime"]));
            Assert.Equal((byte)4, history.Rows[1]["Status"]);

            // Clear returns the emptied history. Reloading from disk afterwards shows the clear
            // was saved and that task 8 was untouched.
            Assert.Equal(0, client.Clear_DS_History("7").Tables[0].Rows.Count);
            server.Get_DS_History();
            Assert.Equal(0, client.Get_DS_History("7").Tables[0].Rows.Count);
            Assert.Equal(1, client.Get_DS_History("8").Tables[0].Rows.Count);
        }

        [Fact]
        public void HistoryAndLogStayWholeWhileLoadedAndWrittenAtOnce()
        {
            // The limit is raised to 1000 so all 150 rows are kept and the final counts can be
            // exact.
            SetSetting("HistoryNumberRows", "1000");
            server.Get_DS_ServiceSettings();
            const int n = 150;
            bool done = false;
            int nulls = 0;
            // Loads and reads history and log over and over while the main thread writes to both.
            // Any null from Get_DT_Results is counted.
            Task reader = Task.Run(() =>
            {
                // The flag is read and written through Volatile so the loop sees the stop signal
                // set by the writing thread.
                while (!System.Threading.Volatile.Read(ref done))
                {
                    server.Get_DS_History();
                    client.Get_DS_History("1");
                    server.Get_DS_Log();
                    if (client.Get_DT_Results(new object[] { "1", 0 }) == null)
                        nulls++;
                }
            });
            for (int i = 0; i < n; i++)
            {
                server.Save_DS_History("1", DateTime.Now, 2, "/src", "/dst");
                server.Save_DS_log("1", "10:00", "line " + i, "info");
            }
            System.Threading.Volatile.Write(ref done, true);
            Assert.True(reader.Wait(30000));

            // Beyond no null results, reloading from disk must give all 150 history rows and all
            // 150 log lines for task 1.
            Assert.Equal(0, nulls);
            server.Get_DS_History();
            Assert.Equal(n, client.Get_DS_History("1").Tables[0].Rows.Count);
            server.Get_DS_Log();
            Assert.Equal(n, ((DataSet)client.Get_DT_Results(new object[] { "1", 0 })[1]).Tables[0].Rows.Count);
        }

        [Fact]
        public void TaskStatusIsSavedAndReadBack()
        {
            DataSet status = server.Get_DS_CurrentTaskStatus();
            DataRow row = status.Tables[0].NewRow();
            row["TaskId"] = "3";
            row["CurrentDestFolder"] = "/backup/2026";
            // Written as an int; it reads back as a byte, so the column's type is applied on save
            // or on load.
            row["LastRunStatus"] = 2;
            status.Tables[0].Rows.Add(row);
            server.Save_DS_CurrentTaskStatus(status);

            DataRow read = server.Get_DS_CurrentTaskStatus().Tables[0].Rows[0];
            Assert.Equal("/backup/2026", read["CurrentDestFolder"]);
            Assert.Equal((byte)2, read["LastRunStatus"]);

            // Deleting task 3 from the logs also removes its row from the current task status.
            server.Delete_TaskFromLogs("3");
            Assert.Equal(0, server.Get_DS_CurrentTaskStatus().Tables[0].Rows.Count);
        }

        [Fact]
        public void AlarmQueuesAreEmptiedWhenRead()
        {
            // Each Get returns everything queued so far and empties the queue, so a second read
            // gives an empty array.
            server.Save_AlarmTray("Backup Docs finished");
            server.Save_AlarmSound("/sounds/ok.wav");

            Assert.Equal(new[] { "Backup Docs finished" }, client.Get_AlarmTray());
            Assert.Equal(new[] { "/sounds/ok.wav" }, client.Get_AlarmSound());
            Assert.Empty(client.Get_AlarmTray());
            Assert.Empty(client.Get_AlarmSound());
        }

        [Fact]
        public void CancelAndManualStartListsAreEmptiedWhenRead()
        {
            // Entries queued by the client are read by the server in the order saved, with their
            // text unchanged, including the <%rst%> prefix.
            client.Save_CancelList("5");
            client.Save_ManualStartList("6");
            client.Save_ManualStartList("<%rst%>7");

            Assert.Equal(new[] { "5" }, server._Get_CancelList());
            Assert.Equal(new[] { "6", "<%rst%>7" }, server._Get_ManualStartList());
            Assert.Empty(server._Get_CancelList());
            Assert.Empty(server._Get_ManualStartList());
        }

        [Fact]
        public void FlagsSetByClientAreSeenByServer()
        {
            client.StatusEmailNotification = true;
            client.StatusSmsNotification = false;
            Assert.True(server.StatusEmailNotification);
            Assert.False(server.StatusSmsNotification);

            // Get_DT_Results, even when called with null, sets the backup-process status back to
            // true.
            client.SetStatusOfBackupProcess(false);
            Assert.False(server.GetStatusOfBackupProcess());
            client.Get_DT_Results(null);
            Assert.True(server.GetStatusOfBackupProcess());

            // The shutdown flag set through the client is reported by both the server and the
            // client.
            client.ShutDownWindows();
            Assert.True(server.GetStatusOfShutdownWindows());
            Assert.True(client.GetStatusOfShutdownWindows());
        }

        [Fact]
        public void SecondClientInSameProcessConnectsAndTakenNameIsReported()
        {
            // Runs on a task with a 20-second wait so that a hanging connect fails the test
            // instead of blocking the run.
            Task<Client> second = Task.Run(() => new Client("second"));
            Assert.True(second.Wait(20000), "second client never connected");
            Assert.Equal(97, second.Result.Get_DS_Main().Tables["Profile"].Columns.Count);
            // Unregisters the second client so that later tests see only the fixture's client.
            second.Result.Unregistration();

            // The fixture's client still holds the name "tests", so a new Client with that name
            // throws RemotingException.
            Task<Exception> taken = Task.Run(() => Record.Exception(() => new Client("tests")));
            Assert.True(taken.Wait(20000), "client with a taken name never returned");
            Assert.IsType<RemotingException>(taken.Result);
        }

        [Fact]
        public void FreshInstallIsInTrialAndMadeUpCodeDoesNotRegister()
        {
            // On a fresh data folder Get_StartTrn is 0 and Get_Flagtmr is false. Saving a made-up
            // code leaves Get_StartTrn at 0.
            Assert.Equal(0, client.Get_StartTrn());
            Assert.False(client.Get_Flagtmr());

            SetSetting("Code", "AAAA-BBBB-CCCC-DDDD");

            Assert.Equal(0, client.Get_StartTrn());
        }
    }
}
