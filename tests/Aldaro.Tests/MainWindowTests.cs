/*
 * Checks the main window against one GUI that GuiFixture starts once for the class, so the tests
 * share its two tasks (Docs and Mirror), its log of dialogs and the service's state. Each test
 * picks a task with Select and clicks an item through the fixture. It then asserts what the Server
 * holds, or what the UI thread reports through Ui. Dialogs are answered by the fixture's Answer
 * function. Reading the manual-start and cancel lists empties them, and the constructor uses that
 * to start each test with both lists empty.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ProgressODoom;
using ServerClient;
using Xunit;

namespace Aldaro.Tests
{
    /// <summary>
    /// The main window's jobs, each driven through its own toolbar button or menu item and
    /// checked on the service side (the in-process Server) or on screen.
    /// </summary>
    [Collection("gui")]
    public class MainWindowTests : IClassFixture<GuiFixture>
    {
        private readonly GuiFixture gui;
        private readonly Server server;

        public MainWindowTests(GuiFixture fixture)
        {
            gui = fixture;
            server = fixture.Server;
            // Each test starts with the default answers (OK, or Yes in a Yes/No box) and with the
            // shutdown flag cleared.
            gui.Answer = null;
            ServerTalk.flagShutDownWindows = false;
            // Reading these lists empties them, as the exact-list assertions below depend on, so
            // starts and cancels queued by an earlier test are dropped here.
            server._Get_ManualStartList();
            server._Get_CancelList();
        }

        [Fact]
        public void StartConnectsThroughConnectFormAfterRetryAndNagsOnExpiredTrial()
        {
            // Seen is appended to from the fixture's timer on the UI thread, hence the lock. Both
            // entries come from start-up: first the failed try on port 8599, where nothing
            // listens, then the nag caused by the fixture aging the data files 40 days.
            lock (gui.Seen)
            {
                Assert.StartsWith("MessageBoxForm: Could not connect to the service at localhost:8599", gui.Seen[0]);
                Assert.Equal("NagForm: The trial period of Aldaro has ended." + Environment.NewLine + Environment.NewLine
                    + "Please buy a licence and enter your registration code (Help > Registration) to go on using Aldaro.", gui.Seen[1]);
            }
            Assert.True(gui.Ui(() => gui.Main.Visible));
            // Docs and Mirror are the two tasks the fixture seeded, in that order.
            Assert.Equal(new[] { "Docs", "Mirror" }, gui.Ui(() => gui.List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            Assert.Equal(new[] { "Backup", "Sync" }, gui.Ui(() => gui.List.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray()));
        }

        /// <summary>
        /// Builds a results table shaped as the service reports it, with one row per seeded task
        /// and values in column order. Docs has 250 of 1000 done, so its bar should read 25 %;
        /// running goes to IsBackuping and lastRunStatus goes to LastRunStatus.
        /// </summary>
        private DataTable Results(bool running, byte lastRunStatus)
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "TaskId", "LastRunTime", "NextRunTime", "ExecuteDuration", "CurrentStatus", "CurrentShortStatus" })
                t.Columns.Add(c, typeof(string));
            t.Columns.Add("Enabled", typeof(bool));
            t.Columns.Add("IsBackuping", typeof(bool));
            t.Columns.Add("LastRunStatus", typeof(byte));
            t.Columns.Add("LastBackupStatus", typeof(byte));
            foreach (string c in new[] { "ProgressbarMaximum", "ProgressbarValue", "TotalFilesToCopy", "TotalFilesCopied" })
                t.Columns.Add(c, typeof(int));
            t.Rows.Add(gui.DocsId, "backup", "manually", "00:00:07", "Copying report.txt", "Copying", true, running, lastRunStatus, (byte)1, 1000, 250, 4, 1);
            t.Rows.Add(gui.MirrorId, "sync", "----------", "00:00:00", "", "", true, false, (byte)0, (byte)0, 0, 0, 0, 0);
            return t;
        }

        [Fact]
        public void TaskListShowsLiveProgressStatusAndLog()
        {
            gui.Select(gui.DocsId);
            server.Save_DS_log(gui.DocsId, "2026-12-14 10:00:00", "Backup started", "start_stop");
            server.Save_DT_Results(Results(true, 0));
            // The progress bar embedded in column 3 of row 0, the Docs row.
            ProgressBarEx bar = gui.Ui(() => (ProgressBarEx)gui.List.GetEmbeddedControl(3, 0));
            // The list updates from the service asynchronously, so this waits for the caption; 250
            // of 1000 gives 25.
            GuiFixture.Until(() => gui.Ui(() => bar.Text) == "Copying (25 %)");
            Assert.Equal(25, gui.Ui(() => bar.Value));
            // The NextRunTime value manually is shown capitalised.
            Assert.Equal("Manually", gui.Ui(() => gui.List.Items[0].SubItems[2].Text));
            // While the selected task runs, Stop is offered in the menu, the toolbar and the list's own menu.
            Assert.True(gui.Ui(() => gui.Field<ToolStripItem>("stopToolStripMenuItem").Enabled));
            Assert.True(gui.Ui(() => gui.Field<ToolStripItem>("toolStripButton5").Enabled));
            Assert.True(gui.Ui(() => gui.Field<ToolStripItem>("stop_ToolStripMenuItem").Enabled));
            // Run is disabled while the selected task runs.
            Assert.False(gui.Ui(() => gui.Field<ToolStripItem>("toolStripButton4").Enabled));
            // The log line saved above appears in listView2, prefixed with >>> and two spaces.
            GuiFixture.Until(() => gui.Ui(() => gui.Field<ListView>("listView2").Items.Cast<ListViewItem>().Any(i => i.SubItems[1].Text == ">>>  Backup started")));

            // With the task no longer running and LastRunStatus 2, the bar reads Completed and
            // fills to its Maximum, even though ProgressbarValue is still 250.
            server.Save_DT_Results(Results(false, 2));
            GuiFixture.Until(() => gui.Ui(() => bar.Text) == "Completed");
            Assert.True(gui.Ui(() => gui.Field<ToolStripItem>("toolStripButton4").Enabled));
            Assert.False(gui.Ui(() => gui.Field<ToolStripItem>("stop_ToolStripMenuItem").Enabled));
            Assert.Equal(gui.Ui(() => bar.Maximum), gui.Ui(() => bar.Value));
        }

        [Fact]
        public void RunQueuesTheSelectedTask()
        {
            gui.Select(gui.MirrorId);
            gui.Click("toolStripButton4");
            // The first read empties the queue, so the second read, after the tray Run, holds only
            // the new entry.
            Assert.Equal(new[] { gui.MirrorId }, server._Get_ManualStartList());
            // The tray menu's Run does the same.
            gui.Click("runToolStripMenuItem1");
            Assert.Equal(new[] { gui.MirrorId }, server._Get_ManualStartList());
        }

        [Fact]
        public void RunAllQueuesEveryTask()
        {
            gui.Click("toolStripButton12");
            // Only the membership of the queue is checked, not its order.
            Assert.Equal(new[] { gui.DocsId, gui.MirrorId }, server._Get_ManualStartList().OrderBy(x => x).ToArray());
        }

        [Fact]
        public void StopCancelsTheSelectedTask()
        {
            gui.Select(gui.DocsId);
            gui.Click("stopToolStripMenuItem");
            Assert.Equal(new[] { gui.DocsId }, server._Get_CancelList());
        }

        [Fact]
        public void RestoreAsksThenQueuesTaggedIdAndIsRefusedAfterShutdownRequest()
        {
            gui.Select(gui.DocsId);
            int seen = gui.Seen.Count;
            gui.Click("toolStripButton1");
            Assert.Equal(new[] { "MessageBoxForm: Restore the files of the selected task from its destination?" }, gui.SeenSince(seen));
            // The default Yes to the question queues the Id with the <%rst%> tag in front, not the
            // bare Id a Run queues.
            Assert.Equal(new[] { "<%rst%>" + gui.DocsId }, server._Get_ManualStartList());

            // Answering No to the question queues nothing.
            gui.Answer = f => DialogResult.No;
            gui.Click("toolStripButton1");
            Assert.Empty(server._Get_ManualStartList());

            gui.Answer = null;
            // After the shutdown request, Restore and Run are each refused with the same message
            // and nothing is queued.
            gui.Click("shutDowntoolStripMenuItem1");
            Assert.True(server.GetStatusOfShutdownWindows());
            seen = gui.Seen.Count;
            gui.Click("toolStripButton1");
            gui.Click("toolStripButton4");
            string refused = "MessageBoxForm: The computer will shut down after the current tasks. No task can be started now.";
            Assert.Equal(new[] { refused, refused }, gui.SeenSince(seen));
            Assert.Empty(server._Get_ManualStartList());
        }

        [Fact]
        public void CloneAddsNumberedCopyAndDeleteRemovesItOnTheService()
        {
            gui.Select(gui.DocsId);
            gui.Click("cloneProfileToolStripMenuItem");
            // The clone takes the first free numbered name and a new Id; the list grows to three
            // rows, selects the clone and gives it its own bar in row 2.
            DataRow clone = server.Get_DS_Main().Tables[0].Select("Name = 'Docs (1)'").Single();
            Assert.NotEqual(gui.DocsId, clone["Id"].ToString());
            Assert.Equal(3, gui.Ui(() => gui.List.Items.Count));
            Assert.Equal("Docs (1)", gui.Ui(() => gui.List.SelectedItems[0].Text));
            Assert.IsType<ProgressBarEx>(gui.Ui(() => gui.List.GetEmbeddedControl(3, 2)));

            // A No to the delete question keeps all three rows on the service.
            gui.Answer = f => DialogResult.No;
            gui.Click("deleteProfileToolStripMenuItem");
            Assert.Equal(3, server.Get_DS_Main().Tables[0].Rows.Count);

            gui.Answer = null;
            gui.Click("deleteProfileToolStripMenuItem");
            Assert.Empty(server.Get_DS_Main().Tables[0].Select("Name = 'Docs (1)'"));
            Assert.Equal(new[] { "Docs", "Mirror" }, gui.Ui(() => gui.List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));
            // The clone's row and its embedded bar both go.
            Assert.Null(gui.Ui(() => gui.List.GetEmbeddedControl(3, 2)));
        }

        [Fact]
        public void NotificationTogglesFlipTheServiceFlagsAndSaveThem()
        {
            // Each tuple holds the toolbar button, the service setting it saves, and the menu item
            // whose check mark mirrors that setting.
            foreach (var t in new[] { Tuple.Create("toolStripButton9", "GlobalStatusSoundNotification", "SoundNtfToolStripMenuItem"),
                Tuple.Create("toolStripButton10", "GlobalStatusTrayNotification", "trayNtfToolStripMenuItem"),
                Tuple.Create("toolStripButton8", "GlobalStatusEmailNotification", "emailNtfToolStripMenuItem"),
                Tuple.Create("toolStripButton15", "GlobalStatusSmsNotification", "smsNtfToolStripMenuItem") })
            {
                bool before = gui.Ui(() => ((ToolStripMenuItem)gui.Field<ToolStripItem>(t.Item3)).Checked);
                gui.Click(t.Item1);
                // The stored value is compared with the text of the flipped bool, with case
                // ignored.
                Assert.Equal((!before).ToString(), server.Get_DS_ServiceSettings().Tables[0].Rows.Find(t.Item2)["Value"].ToString(), ignoreCase: true);
                Assert.Equal(!before, gui.Ui(() => ((ToolStripMenuItem)gui.Field<ToolStripItem>(t.Item3)).Checked));
                // The second click restores the setting, so the shared GUI is left as it was
                // found.
                gui.Click(t.Item1);
                Assert.Equal(before.ToString(), server.Get_DS_ServiceSettings().Tables[0].Rows.Find(t.Item2)["Value"].ToString(), ignoreCase: true);
            }
        }

        [Fact]
        public void TrayAlertFromTheServiceIsShownAsBalloon()
        {
            // Turns tray notification on only if it is off, and leaves it on.
            if (!gui.Ui(() => ((ToolStripMenuItem)gui.Field<ToolStripItem>("trayNtfToolStripMenuItem")).Checked))
                gui.Click("toolStripButton10");
            server.Save_AlarmTray("Task Docs finished");
            // The fixture skips BalloonWindow forms, so the balloon is neither answered nor added
            // to Seen; it is looked up among the open forms by its text instead.
            GuiFixture.Until(() => gui.Ui(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "BalloonWindow" && f.Text == "Task Docs finished")));
        }

        [Fact]
        public void MadeUpRegistrationCodeIsStoredButDoesNotRegister()
        {
            int seen = gui.Seen.Count;
            // Fills in and submits the registration form itself, then returns None so that the
            // fixture does not also set its DialogResult; every other dialog gets null and is
            // answered OK.
            gui.Answer = f =>
            {
                if (!(f is RegForm))
                    return null;
                GuiFixture.Controls<TextBox>(f, "textBoxCode").Text = "ABCD-1234-EFGH-5678";
                // Clicked through BeginInvoke, so the click runs after this Answer has returned to
                // the fixture.
                f.BeginInvoke((Action)(() => GuiFixture.Controls<Button>(f, "btnOK").PerformClick()));
                return DialogResult.None;
            };
            gui.Click("registrationToolStripMenuItem");
            Assert.Equal("MessageBoxForm: The registration code is not valid.", gui.SeenSince(seen).Last());
            string stored = server.Get_DS_ServiceSettings().Tables[0].Rows.Find("Code")["Value"].ToString();
            // The stored code has the input's length but not its text, so the code is not stored
            // as typed.
            Assert.Equal("ABCD-1234-EFGH-5678".Length, stored.Length);
            Assert.NotEqual("ABCD-1234-EFGH-5678", stored);
            // A rejected code leaves flagTr at zero or below, and About still reports a trial.
            Assert.True(gui.Field<int>("flagTr") <= 0);

            seen = gui.Seen.Count;
            gui.Answer = null;
            gui.Click("aboutToolStripMenuItem");
            Assert.StartsWith("AboutForm: Aldaro 1.0.0 | Trial version", gui.SeenSince(seen).Single());
        }

        [Fact]
        public void ProgressBarsFollowTheirCellWhenAColumnIsResized()
        {
            // A bar sits on its cell when it starts one pixel right of the cell's left edge and is
            // two pixels narrower than the column; the bar in row 1 is the one checked.
            Func<bool> onCell = () => gui.Ui(() =>
            {
                Control bar = gui.List.GetEmbeddedControl(3, 1);
                return bar.Left == gui.List.Items[1].SubItems[3].Bounds.Left + 1 && bar.Width == gui.List.Columns[3].Width - 2;
            });
            GuiFixture.Until(onCell);
            int left = gui.Ui(() => gui.List.GetEmbeddedControl(3, 1).Left);
            // Widening column 2 by 40 pushes column 3 to the right, so the bar must move by the
            // same 40 pixels.
            gui.Ui(() => gui.List.Columns[2].Width += 40);
            GuiFixture.Until(onCell);
            Assert.Equal(left + 40, gui.Ui(() => gui.List.GetEmbeddedControl(3, 1).Left));
        }
    }
}
