/*
 * Tests the WinForms client end to end against a server running in the same process. Script queues
 * steps keyed by form type. Each step runs from a timer tick once a visible form of that type is
 * open, so steps can answer modal dialogs that block the thread that opened them. Gui runs each
 * test body on an STA thread, connects MainForm through ConnectForm, and finds controls by name or
 * text. GuiService empties the server's data folder before each test and saves task rows.
 * FtpServer starts a local FTP process for the explorer and transfer tests, and all tests share
 * the non-parallel "gui" collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Threading;
using System.Windows.Forms;
using ServerClient;
using Xunit;

namespace Aldaro.Tests
{
    /// <summary>
    /// Drives the windows as a user does: each step waits for an open form of its type and acts
    /// on it from a WinForms timer, so steps reach modal dialogs too. A step that returns false
    /// is tried again on the next tick.
    /// </summary>
    internal class Script
    {
        /// <summary>
        /// Pending steps in order. Each pairs the form type it waits for with a callback whose
        /// false result means "not ready yet". Tick only ever looks at the head of the list, so a
        /// later step never runs before an earlier one.
        /// </summary>
        private readonly List<KeyValuePair<Type, Func<Form, bool>>> steps = new List<KeyValuePair<Type, Func<Form, bool>>>();
        /// <summary>
        /// A WinForms timer fires on the thread that created the Script. It keeps ticking inside a
        /// modal dialog's message loop, which is how steps reach dialogs opened by earlier steps.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// True from the moment a step is taken off the list until its BeginInvoke callback starts.
        /// This keeps a second tick from taking another step meanwhile, and Wait keeps pumping
        /// while it is set.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Set by the step that threw. Done wraps it and rethrows it on the thread that calls Done.
        /// </summary>
        public Exception Error;

        public Script Then<T>(Func<T, bool> step) where T : Form
        {
            // The wrapper casts back to T. Tick only passes forms that step.Key.IsInstanceOfType
            // accepts, so the cast always holds.
            steps.Add(new KeyValuePair<Type, Func<Form, bool>>(typeof(T), f => step((T)f)));
            return this;
        }

        public Script Then<T>(Action<T> step) where T : Form
        {
            // Action steps count as done on their first try and are never retried.
            return Then<T>(f => { step(f); return true; });
        }

        public Script Start()
        {
            // Steps are polled every 200 ms. Steps may be queued before their forms open, because
            // a step waits until a matching form appears.
            timer.Interval = 200;
            timer.Tick += Tick;
            timer.Start();
            return this;
        }

        /// <summary>
        /// The step runs through BeginInvoke and leaves the list first, so a click that opens a
        /// modal dialog holds neither the timer nor the next step.
        /// </summary>
        private void Tick(object sender, EventArgs e)
        {
            if (busy || steps.Count == 0)
                return;
            KeyValuePair<Type, Func<Form, bool>> step = steps[0];
            // Picks the last open, visible form of the step's type, so hidden forms are skipped.
            // Then<Form> matches any form, so such steps must check the title or type themselves
            // and return false otherwise.
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => step.Key.IsInstanceOfType(f) && f.Visible);
            if (form == null)
                return;
            // The step leaves the list before it runs. If it clicks something that opens a modal
            // dialog, ticks from that dialog's message loop then move on to the next step, which
            // can answer the dialog.
            busy = true;
            steps.RemoveAt(0);
            form.BeginInvoke(new MethodInvoker(delegate
            {
                try
                {
                    // Cleared before the step runs, because a step that opens a modal dialog only
                    // returns once the dialog closes, and later ticks must stay free in the
                    // meantime.
                    busy = false;
                    // A false result puts the step back at the head to try again on a later tick,
                    // for example while a list is still loading.
                    if (!step.Value(form))
                        steps.Insert(0, step);
                }
                catch (Exception ex)
                {
                    // On failure the remaining steps are dropped and every open form is closed.
                    // This ends any modal loops, so Wait and Gui.Run return instead of hanging
                    // until their time limits.
                    Error = ex;
                    steps.Clear();
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        f.Close();
                }
            }));
        }

        /// <summary>
        /// Pumps messages until every step has run.
        /// </summary>
        public void Wait()
        {
            // Waits at most 60 seconds. Any steps still queued after that make Done's Assert.Empty
            // fail.
            DateTime end = DateTime.Now.AddSeconds(60);
            while ((steps.Count > 0 || busy) && DateTime.Now < end)
            {
                // DoEvents lets the timer ticks and the BeginInvoke callbacks run on this thread
                // while it waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Done();
        }

        public void Done()
        {
            // Stops polling first, so no step fires after the test starts reading its results. A
            // recorded Error is reported ahead of any steps left unfinished.
            timer.Stop();
            if (Error != null)
                throw new Exception("A GUI step failed", Error);
            Assert.Empty(steps);
        }
    }

    internal static class Gui
    {
        /// <summary>
        /// Runs a test's windows on their own STA thread and rethrows what failed there.
        /// </summary>
        public static void Run(Action body)
        {
            // Captured by the lambda and read after Join, which carries a failure from the GUI
            // thread over to the test thread.
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception ex) { error = ex; }
            });
            // WinForms dialogs and the folder browser need a single-threaded apartment, which has
            // to be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Allows 90 seconds, which is longer than Script.Wait's 60, so a stalled script fails
            // inside Done with its own message before this Join gives up.
            Assert.True(thread.Join(TimeSpan.FromSeconds(90)), "the windows did not close");
            if (error != null)
                throw new Exception("GUI test failed", error);
        }

        /// <summary>
        /// Starts MainForm as the user does, connecting through ConnectForm to the in-process
        /// service on localhost:8500, runs the script beside the commands, then exits and frees
        /// the client's channel for the next test's MainForm.
        /// </summary>
        public static void WithMainForm(Script script, Action<MainForm> commands)
        {
            GuiFixture.CopyImagesToStartupPath();
            Run(() =>
            {
                // Started before MainForm is built. Done runs right after the constructor and
                // asserts the Connect click has already happened, so the constructor must show
                // ConnectForm and return only after it closes.
                Script connect = new Script().Then<ConnectForm>(f => Click(f, "Connect")).Start();
                MainForm main = new MainForm();
                connect.Done();
                main.Show();
                // Lets the shown form handle its pending messages before the script starts looking
                // for forms.
                Application.DoEvents();
                script.Start();
                // The commands run synchronously. A command that opens a modal form returns only
                // after the script's steps have closed that form.
                commands(main);
                script.Wait();
                // Read by reflection before exit so its channel can be unregistered after MainForm
                // closes. See Reset for why a leftover channel matters.
                Client client = (Client)Field(main, "_client");
                Command(main, "exitToolStripMenuItem");
                client.Unregistration();
            });
        }

        public static object Field(object owner, string name)
        {
            // Looks only at non-public instance fields declared on the object's runtime type. An
            // unknown name gives null, and the GetValue call then throws.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Clicks a MainForm menu item, after selecting the task of that name when one is given.
        /// </summary>
        public static void Command(MainForm main, string item, string task = null)
        {
            if (task != null)
            {
                ListView list = (ListView)Field(main, "listViewHost1");
                // Single throws unless exactly one task shows that text, so task names within a
                // test must be unique.
                list.Items.Cast<ListViewItem>().Single(i => i.Text == task).Selected = true;
                // Pumps messages so the list's selection handlers run before the menu click that
                // acts on the selected task.
                Application.DoEvents();
            }
            ((ToolStripItem)Field(main, item)).PerformClick();
        }

        public static T Find<T>(Control root, string nameOrText) where T : Control
        {
            // Searches depth first in Controls order and checks each control before its children,
            // so the first match wins. An empty nameOrText matches the first control of type T
            // whose Name or Text is empty, which the tests use to reach a form's only ListView or
            // TabControl.
            foreach (Control c in root.Controls)
            {
                if (c is T && (c.Name == nameOrText || c.Text == nameOrText))
                    return (T)c;
                T found = Find<T>(c, nameOrText);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static void Set(Control root, string name, string text)
        {
            // Matches name against Name or Text as Find does. If nothing matches, Find returns
            // null and setting Text throws.
            Find<Control>(root, name).Text = text;
        }

        public static void Click(Control root, string nameOrText)
        {
            // Finds the button by its Name or its caption, for example "OK" or "Download...".
            Find<Button>(root, nameOrText).PerformClick();
        }

        public static string Xor235(string text)
        {
            // XORs each UTF-16 code unit with 235. Applying it twice gives back the input, so
            // tests can compare stored values with the encoded plain text.
            return new string(text.Select(c => (char)(c ^ 235)).ToArray());
        }
    }

    /// <summary>
    /// One in-process ServerClient.Server on loopback, as the service runs it; a Remoting channel
    /// can be registered once a process. Each test starts on an empty data folder.
    /// </summary>
    internal static class GuiService
    {
        /// <summary>
        /// Built on first use and then shared by every test in the process.
        /// </summary>
        private static Server server;
        /// <summary>
        /// The server's data folder. Reset deletes it, and HistoryShowsTheNewestRunsAndClears reads
        /// history.xml straight from it.
        /// </summary>
        private static readonly string Db = Path.Combine(Application.CommonAppDataPath, "Db");

        public static Server Server
        {
            get
            {
                if (server == null)
                    server = new Server();
                return server;
            }
        }

        public static void Reset()
        {
            // A client left by a failed test would keep the next one from registering its own.
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                if (channel.ChannelName == "tcp")
                    ChannelServices.UnregisterChannel(channel);
            // Deleting the folder before the server calls below makes each test start from empty
            // data.
            if (Directory.Exists(Db))
                Directory.Delete(Db, true);
            Server.Get_DS_ServiceSettings();
            Server.Get_DS_History();
            Server.Save_DS_Main(new DataSet());
        }

        /// <summary>
        /// Saves tasks as the service keeps them; a row holds a value in every column.
        /// </summary>
        public static DataSet SaveTasks(params Action<DataRow>[] tasks)
        {
            // Starts from the tasks already saved and appends to them, so calls add to earlier
            // tasks rather than replacing them.
            DataSet main = Server.Get_DS_Main();
            foreach (Action<DataRow> fill in tasks)
            {
                DataRow row = main.Tables[0].NewRow();
                // Every column that is not auto-increment gets "" if it is a string, or else zero
                // converted to its type, so 0 becomes false for a bool column. The fill callback
                // then overrides the fields the test cares about.
                foreach (DataColumn dc in main.Tables[0].Columns)
                    if (!dc.AutoIncrement)
                        row[dc] = dc.DataType == typeof(string) ? (object)"" : Convert.ChangeType(0, dc.DataType);
                fill(row);
                main.Tables[0].Rows.Add(row);
            }
            // The returned DataSet keeps the rows in the order they were added, which tests use to
            // read ids back by position.
            Server.Save_DS_Main(main);
            return main;
        }

        public static DataRow Saved(string name)
        {
            // Single throws unless exactly one saved task has that name.
            return Server.Get_DS_Main().Tables[0].Rows.Cast<DataRow>().Single(r => r["Name"].ToString() == name);
        }

        public static string TempFolder()
        {
            // A GUID suffix gives each call a new, empty folder. Nothing in these tests deletes
            // it.
            string path = Path.Combine(Path.GetTempPath(), "aldaro-gui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// Debian's pyftpdlib on 127.0.0.1:2131, serving a fresh folder to user "u" / "p".
    /// </summary>
    internal class FtpServer : IDisposable
    {
        /// <summary>
        /// A new temp folder for each instance, served as the FTP root. Tests put remote files
        /// there directly and check uploads there.
        /// </summary>
        public readonly string Root = GuiService.TempFolder();
        private readonly Process process;

        public FtpServer()
        {
            // pyftpdlib's -w flag grants write access, so uploads and new folders are allowed.
            // Output and error are redirected and read asynchronously so the child process never
            // blocks on a full pipe.
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p 2131 -w -u u -P p -d \"" + Root + "\"")
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();
            // Polls up to 100 times at 100 ms intervals, about 10 seconds in all, until the port
            // accepts a connection. The first successful connect returns from the constructor.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", 2131))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception("pyftpdlib did not start");
        }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process is gone before the next test starts a
            // server on the same port 2131.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Keeps these tests from running at the same time, since they share one server, one Db folder,
    /// FTP port 2131 and the process-wide channel.
    /// </summary>
    [CollectionDefinition("gui", DisableParallelization = true)]
    public class GuiCollection { }

    [Collection("gui")]
    public class WindowsTests
    {
        public WindowsTests()
        {
            // xUnit builds a new instance for every test, so each test starts from the empty state
            // Reset sets up.
            GuiService.Reset();
        }

        [Fact]
        public void SettingsAreSavedAsTheServiceReadsThem()
        {
            Script script = new Script().Then<SettingsForm>(f =>
            {
                // Opened from the SMTP menu item, the settings dialog starts on its second tab,
                // which is index 1.
                Assert.Equal(1, Gui.Find<TabControl>(f, "").SelectedIndex);
                Gui.Set(f, "SmtpServer", "127.0.0.1");
                Gui.Find<NumericUpDown>(f, "SmtpPort").Value = 2525;
                Gui.Set(f, "SmtpPassword", "s3cret");
                Gui.Find<ComboBox>(f, "Language").SelectedItem = "ru-RU";
                Gui.Find<CheckBox>(f, "MinimizeAtStart").Checked = true;
                Gui.Click(f, "OK");
            });
            // The command opens the settings dialog modally, and the script fills it in and clicks
            // OK from inside that dialog.
            Gui.WithMainForm(script, main => Gui.Command(main, "sMTPSettingsToolStripMenuItem"));

            DataTable saved = GuiService.Server.Get_DS_ServiceSettings().Tables[0];
            // The password must be stored XORed with 235, while the port, language and checkbox
            // values are stored as plain text.
            Assert.Equal(Gui.Xor235("s3cret"), saved.Rows.Find("SmtpPassword")["Value"]);
            Assert.Equal("2525", saved.Rows.Find("SmtpPort")["Value"]);
            Assert.Equal("ru-RU", saved.Rows.Find("Language")["Value"]);
            Assert.True(bool.Parse(saved.Rows.Find("MinimizeAtStart")["Value"].ToString()));
            // The SMS key, left untouched in the dialog, stays empty.
            Assert.Equal("", saved.Rows.Find("SmsApiKey")["Value"]);
        }

        [Fact]
        public void MainWindowOpensWhenTheSettingsCannotBeFetched()
        {
            string db = Path.Combine(Application.CommonAppDataPath, "Db");
            string aside = db + "-aside";
            bool opened = false;
            GuiFixture.CopyImagesToStartupPath();
            Gui.Run(() =>
            {
                // While the GUI connects, the service's data folder is a file: it cannot read its
                // settings, and the call fails.
                Script connect = new Script().Then<ConnectForm>(f =>
                {
                    Directory.Move(db, aside);
                    File.WriteAllText(db, "");
                    Gui.Click(f, "Connect");
                }).Start();
                MainForm main;
                try
                {
                    main = new MainForm();
                }
                finally
                {
                    // The finally block puts the folder back even if MainForm's constructor
                    // throws, so later tests find the folder in place.
                    if (Directory.Exists(aside))
                    {
                        File.Delete(db);
                        Directory.Move(aside, db);
                    }
                }
                connect.Done();
                main.Show();
                Application.DoEvents();
                // Read on the GUI thread and asserted after Run, because Gui.Run only passes
                // exceptions back.
                opened = main.Visible;
                Client client = (Client)Gui.Field(main, "_client");
                Gui.Command(main, "exitToolStripMenuItem");
                client.Unregistration();
            });
            Assert.True(opened);
        }

        [Fact]
        public void HistoryShowsTheNewestRunsAndClears()
        {
            // Docs gets two runs and Other gets one. The form opened for Docs must list only
            // Docs's runs, newest first.
            DataSet main = GuiService.SaveTasks(r => r["Name"] = "Docs", r => r["Name"] = "Other");
            string id = main.Tables[0].Rows[0]["Id"].ToString();
            string otherId = main.Tables[0].Rows[1]["Id"].ToString();
            DateTime older = new DateTime(2026, 3, 1, 10, 0, 0);
            DateTime newer = new DateTime(2026, 3, 2, 11, 30, 0);
            GuiService.Server.Save_DS_History(id, older, 2, "/src", "/dst");
            GuiService.Server.Save_DS_History(id, newer, 4, "/src", "/dst2");
            GuiService.Server.Save_DS_History(otherId, newer, 2, "/other", "/other2");

            Script script = new Script().Then<HistoryForm>(f =>
            {
                ListView list = Gui.Find<ListView>(f, "");
                // The expected row texts are the run times formatted with DateTime.ToString in the
                // current culture, newer before older.
                Assert.Equal(new[] { newer.ToString(), older.ToString() }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // SubItems[3] holds the destination of the newest run, "/dst2".
                Assert.Equal("/dst2", list.Items[0].SubItems[3].Text);
                // Clear must empty the list at once. The check after the run shows it also removes
                // only Docs's rows from history.xml.
                Gui.Click(f, "Clear");
                Assert.Equal(0, list.Items.Count);
                f.Close();
            });
            Gui.WithMainForm(script, m => Gui.Command(m, "history_toolStripMenuItem", "Docs"));

            DataSet left = new DataSet();
            // Reads the file on disk rather than asking the server.
            left.ReadXml(Path.Combine(Application.CommonAppDataPath, "Db", "history.xml"));
            Assert.Equal(new[] { otherId }, left.Tables[0].Rows.Cast<DataRow>().Select(r => r["TaskId"].ToString()));
        }

        [Fact]
        public void FolderExplorerGoesIntoFoldersAndBackUp()
        {
            string destination = GuiService.TempFolder();
            // One subfolder and one file at the top of the destination. The listing is expected to
            // show the folder first.
            Directory.CreateDirectory(Path.Combine(destination, "2026-03-01"));
            File.WriteAllText(Path.Combine(destination, "2026-03-01", "report.txt"), "r");
            File.WriteAllText(Path.Combine(destination, "top.txt"), "t");
            GuiService.SaveTasks(r => { r["Name"] = "Docs"; r["DestinationFolder"] = destination; });

            Script script = new Script().Then<ExplorerFolderForm>(f =>
            {
                ListView list = Gui.Find<ListView>(f, "");
                Assert.Equal(new[] { "2026-03-01", "top.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Up is disabled while the list shows the task's destination folder itself.
                Assert.False(Gui.Find<Button>(f, "Up").Enabled);

                list.Items[0].Selected = true;
                // OnDoubleClick is protected, so it is invoked by reflection to raise the list's
                // DoubleClick on the selected folder, as a user's double click would.
                list.GetType().GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { EventArgs.Empty });
                Assert.Equal(new[] { "report.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

                Gui.Click(f, "Up");
                // Back at the top, both entries are listed again.
                Assert.Equal(2, list.Items.Count);
                f.Close();
            });
            Gui.WithMainForm(script, m => Gui.Command(m, "explorerToolStripMenuItem", "Docs"));
        }

        [Fact]
        public void FtpExplorerDownloadsAndUploadsAskingBeforeOverwriting()
        {
            using (FtpServer ftp = new FtpServer())
            {
                // The remote backup folder holds a.txt and day1/b.txt. The local folder has a
                // conflicting a.txt and an empty folder, so the download has to ask before
                // overwriting and the upload has to create the empty folder.
                Directory.CreateDirectory(Path.Combine(ftp.Root, "backup", "day1"));
                File.WriteAllText(Path.Combine(ftp.Root, "backup", "a.txt"), "remote a");
                File.WriteAllText(Path.Combine(ftp.Root, "backup", "day1", "b.txt"), "remote b");
                string local = GuiService.TempFolder();
                File.WriteAllText(Path.Combine(local, "a.txt"), "local a");
                Directory.CreateDirectory(Path.Combine(local, "empty"));
                GuiService.SaveTasks(r =>
                {
                    r["Name"] = "Ftp";
                    r["TaskDirection"] = 1;
                    r["SourceFolder"] = local;
                    r["ftp_Dest_HostAddress"] = "127.0.0.1";
                    r["ftp_Dest_HostPort"] = 2131;
                    r["ftp_Dest_UserName"] = "u";
                    r["ftp_Dest_UserPassword"] = "p";
                    r["ftp_Dest_IsPassiveMode"] = true;
                    r["ftp_Dest_Location"] = "/backup";
                });

                // Shared between steps so the last step can check the list that the first step
                // found.
                ListView list = null;
                Script script = new Script()
                    .Then<ExplorerFtpForm>(f =>
                    {
                        list = Gui.Find<ListView>(f, "");
                        // The list fills only after the form opens, so the step keeps retrying
                        // until it has items.
                        if (list.Items.Count == 0)
                            return false;
                        // The expected order puts the folder before the file.
                        Assert.Equal(new[] { "day1", "a.txt" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                        foreach (ListViewItem li in list.Items)
                            li.Selected = true;
                        Gui.Click(f, "Download...");
                        return true;
                    })
                    // The folder dialog starts in the task's source folder.
                    .Then<Form>(f => { if (f.Text != "Browse For Folder") return false; Gui.Click(f, "OK"); return true; })
                    .Then<DownloadUploadConfirmationForm>(f => Gui.Click(f, "Overwrite"))
                    .Then<ExplorerFtpForm>(f =>
                    {
                        // Waits until the download has written the nested file before starting the
                        // upload.
                        if (!File.Exists(Path.Combine(local, "day1", "b.txt")))
                            return false;
                        Gui.Click(f, "Upload folder...");
                        return true;
                    })
                    .Then<Form>(f => { if (f.Text != "Browse For Folder") return false; Gui.Click(f, "OK"); return true; })
                    .Then<ExplorerFtpForm>(f =>
                    {
                        // The upload counts as done once the local folder's name appears in the
                        // remote list.
                        if (!list.Items.Cast<ListViewItem>().Any(i => i.Text == Path.GetFileName(local)))
                            return false;
                        f.Close();
                        return true;
                    });
                Gui.WithMainForm(script, m => Gui.Command(m, "explorerToolStripMenuItem", "Ftp"));

                // Both downloaded files must hold the remote contents, including the overwritten
                // a.txt.
                Assert.Equal("remote a", File.ReadAllText(Path.Combine(local, "a.txt")));
                Assert.Equal("remote b", File.ReadAllText(Path.Combine(local, "day1", "b.txt")));
                // The upload sends the whole local folder under /backup under its own name. By
                // then it holds the downloaded files and the empty folder.
                string uploaded = Path.Combine(ftp.Root, "backup", Path.GetFileName(local));
                Assert.Equal("remote b", File.ReadAllText(Path.Combine(uploaded, "day1", "b.txt")));
                Assert.Equal("remote a", File.ReadAllText(Path.Combine(uploaded, "a.txt")));
                Assert.True(Directory.Exists(Path.Combine(uploaded, "empty")));
            }
        }

        /// <summary>
        /// Runs DownloadUploadProgressForm as ExplorerFtpForm does, on a client connected to the
        /// FTP server's root, and answers each message box, returning their texts.
        /// </summary>
        private static List<string> Transfer(List<string> files, List<string> folders, List<string> destinations, bool isDownload, string localPath)
        {
            // Filled on the GUI thread and read only after Gui.Run has joined that thread.
            List<string> boxes = new List<string>();
            Gui.Run(() =>
            {
                KellermanSoftware.NetFtpLibrary.FTP ftp = new KellermanSoftware.NetFtpLibrary.FTP("LICENSE_USER", "FTP_LICENSE_KEY")
                { HostAddress = "127.0.0.1", Port = 2131, UserName = "u", Password = "p", OverwriteFiles = true };
                KellermanSoftware.NetSFtpLibrary.SFTP sftp = new KellermanSoftware.NetSFtpLibrary.SFTP("LICENSE_USER", "SFTP_LICENSE_KEY");
                // Connects and moves to the root, so the remote names the tests pass are resolved
                // from the FTP root.
                ftp.Connect();
                ftp.CurrentDirectory = "/";
                // Records each message box once, even though a box stays open across several ticks
                // until its result takes effect.
                HashSet<Form> seen = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // Matches the box by its type name and reads its text from the private
                        // msgbox_text field.
                        if (f.GetType().Name == "MessageBoxForm" && f.Visible && f.IsHandleCreated && seen.Add(f))
                        {
                            lock (boxes)
                                boxes.Add((string)Gui.Field(f, "msgbox_text"));
                            // Setting DialogResult closes the modal box, which lets the transfer
                            // continue.
                            f.BeginInvoke((Action)(() => f.DialogResult = DialogResult.OK));
                        }
                    }
                };
                timer.Start();
                // ShowDialog blocks while the transfer runs, and the timer keeps ticking in the
                // dialog's message loop to answer any boxes.
                DownloadUploadProgressForm du = new DownloadUploadProgressForm(ref ftp, ref sftp, false, files, folders, destinations, isDownload, localPath);
                du.ShowDialog();
                du.Dispose();
                timer.Stop();
                ftp.Disconnect();
            });
            return boxes;
        }

        private static string ToBackslashPath(string path)
        {
            // Turns this platform's separator into backslashes, the form in which local paths are
            // passed to the transfer form here.
            return path.Replace(Path.DirectorySeparatorChar, '\\');
        }

        [Fact]
        public void TransferErrorsAreShownNotDropped()
        {
            using (FtpServer ftp = new FtpServer())
            {
                string local = GuiService.TempFolder();
                // The file was deleted on the server after it was listed.
                List<string> boxes = Transfer(new List<string> { "gone.txt" }, new List<string>(), new List<string>(), true, local);
                // Exactly one box: the failure is shown, and it is shown only once.
                Assert.Single(boxes);

                // The local file was deleted after it was chosen.
                boxes = Transfer(new List<string> { ToBackslashPath(Path.Combine(local, "deleted.txt")) }, new List<string>(), new List<string> { "" }, false, "");
                Assert.Single(boxes);
                // The box has to name the missing local file.
                Assert.Contains("deleted.txt", boxes[0]);
            }
        }

        [Fact]
        public void FolderDialogShowsANewFolderTheServerRefuses()
        {
            using (FtpServer ftp = new FtpServer())
            {
                // One remote folder, so the tree has a child node to select.
                Directory.CreateDirectory(Path.Combine(ftp.Root, "gone"));
                string shown = null;
                Script script = new Script()
                    .Then<FtpFolderDialogForm>(f =>
                    {
                        TreeView tree = Gui.Find<TreeView>(f, "treeView1");
                        // Waits until the tree's root and its first child have loaded.
                        if (tree.Nodes.Count == 0 || tree.Nodes[0].Nodes.Count == 0)
                            return false;
                        tree.SelectedNode = tree.Nodes[0].Nodes[0];
                        // Someone removes the folder on the server after it was listed, so the
                        // server refuses to go there.
                        Directory.Delete(Path.Combine(ftp.Root, "gone"));
                        // Asks for a new folder inside the deleted folder. The server's refusal
                        // must reach the user as a message box.
                        Gui.Click(f, "btnNewFolder");
                        return true;
                    })
                    .Then<NewFtpFolderForm>(f =>
                    {
                        // Single throws unless the dialog has exactly one TextBox among its direct
                        // children.
                        f.Controls.OfType<TextBox>().Single().Text = "new";
                        Gui.Click(f, "OK");
                    })
                    .Then<Form>(f =>
                    {
                        // Then<Form> matches any form, so the type name is what picks out the
                        // message box.
                        if (f.GetType().Name != "MessageBoxForm")
                            return false;
                        shown = (string)Gui.Field(f, "msgbox_text");
                        f.DialogResult = DialogResult.OK;
                        return true;
                    })
                    .Then<FtpFolderDialogForm>(f => Gui.Click(f, "btnCancel"));
                Gui.Run(() =>
                {
                    FtpFolderDialogForm dialog = new FtpFolderDialogForm(0, "127.0.0.1", 2131, "u", "p", true, 0, 0, "", 1080, false, "", "");
                    // Started on the GUI thread before ShowDialog, so its timer ticks inside the
                    // dialog's message loop.
                    script.Start();
                    dialog.ShowDialog();
                    dialog.Dispose();
                    // Done asserts that every step ran, including the final Cancel that closed the
                    // dialog.
                    script.Done();
                });
                Assert.NotNull(shown);
            }
        }

        [Fact]
        public void UploadedEmptyFolderThatExistsRemotelyLetsTheRestFollow()
        {
            using (FtpServer ftp = new FtpServer())
            {
                // The remote side already has up/empty, so the upload meets a folder that exists.
                Directory.CreateDirectory(Path.Combine(ftp.Root, "up", "empty"));
                string local = GuiService.TempFolder();
                Directory.CreateDirectory(Path.Combine(local, "empty"));
                File.WriteAllText(Path.Combine(local, "x.txt"), "x");
                // As ExplorerFtpForm sends a folder: the empty folder as its marker entry.
                List<string> boxes = Transfer(
                    new List<string> { ToBackslashPath(Path.Combine(local, "empty")) + "\\r234dedfghygdswertfer", ToBackslashPath(Path.Combine(local, "x.txt")) },
                    new List<string>(), new List<string> { "up/empty", "up" }, false, "");
                // No boxes appear and x.txt still arrives, so the existing folder does not stop
                // the rest of the upload.
                Assert.Empty(boxes);
                Assert.Equal("x", File.ReadAllText(Path.Combine(ftp.Root, "up", "x.txt")));
            }
        }
    }
}
