using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ServerClient;
using Xunit;

namespace Aldaro.Tests
{
    /// <summary>
    /// The GUI started as the program starts (Program.Main on its own UI thread), connected to
    /// the in-process Server on loopback (port 8500, as the service), shared by the tests of one
    /// class. A WinForms timer on the UI thread answers every dialog that opens (ConnectForm,
    /// message boxes, NagForm, ...) and records what it showed.
    /// </summary>
    public class GuiFixture : IDisposable
    {
        public readonly Server Server = GuiService.Server;
        public MainForm Main;
        public string DocsId, MirrorId;

        /// <summary>"FormType: text" of each dialog seen, in order.</summary>
        public readonly List<string> Seen = new List<string>();

        /// <summary>
        /// Answer for the next dialogs: null means OK (Yes in a Yes/No box); None means the
        /// function has acted on the dialog itself.
        /// </summary>
        public Func<Form, DialogResult?> Answer;

        private readonly HashSet<Form> handled = new HashSet<Form>();
        private readonly Thread ui;
        private Exception uiError;
        private bool connectBusy;
        private int connectTries;

        public GuiFixture()
        {
            CopyImagesToStartupPath();
            GuiService.Reset();
            Server.Get_DS_Log();
            DataTable tasks = GuiService.SaveTasks(r => r["Name"] = "Docs", r => { r["Name"] = "Mirror"; r["TaskType"] = 100; }).Tables[0];
            DocsId = tasks.Rows[0]["Id"].ToString();
            MirrorId = tasks.Rows[1]["Id"].ToString();
            string db = Path.Combine(Application.CommonAppDataPath, "Db");
            // Data files 40 days old: the trial has run out, so the GUI must nag at start.
            foreach (string f in Directory.GetFiles(db))
                File.SetLastWriteTime(f, DateTime.Today.AddDays(-40));

            ui = new Thread(() =>
            {
                var watch = new System.Windows.Forms.Timer { Interval = 100 };
                watch.Tick += Watch;
                watch.Start();
                try
                {
                    typeof(MainForm).Assembly.GetType("Aldaro.Program")
                        .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                }
                catch (Exception ex)
                {
                    uiError = ex;
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            try
            {
                Until(() => Main != null && Main.IsHandleCreated && Ui(() => List.Items.Count) == 2, 60000);
            }
            catch (TimeoutException)
            {
                throw new Exception("The main window did not come up; dialogs seen: " + string.Join("; ", Seen), uiError);
            }
        }

        /// <summary>
        /// MainForm loads its toolbar images from Application.StartupPath, which in a test run
        /// is the test host's folder: the placeholders built beside this assembly go there too.
        /// </summary>
        public static void CopyImagesToStartupPath()
        {
            string target = Path.Combine(Application.StartupPath, "Images");
            Directory.CreateDirectory(target);
            foreach (string png in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(new Uri(typeof(GuiFixture).Assembly.CodeBase).LocalPath), "Images")))
                File.Copy(png, Path.Combine(target, Path.GetFileName(png)), true);
        }

        public ListViewHost List => Field<ListViewHost>("listViewHost1");

        public T Field<T>(string name)
        {
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main);
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public T Ui<T>(Func<T> f) => (T)Main.Invoke(f);

        public void Ui(Action a) => Main.Invoke(a);

        /// <summary>Clicks a toolbar button or menu item of the main window, as a user does.</summary>
        public void Click(string item) => Ui(() => Field<ToolStripItem>(item).PerformClick());

        public void Select(string id)
        {
            Ui(() =>
            {
                foreach (ListViewItem li in List.Items)
                    li.Selected = li.SubItems[8].Text == id;
            });
        }

        public static void Until(Func<bool> cond, int ms = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!cond())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Thread.Sleep(50);
            }
        }

        public List<string> SeenSince(int count)
        {
            lock (Seen)
                return Seen.Skip(count).ToList();
        }

        private void Watch(object sender, EventArgs e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is MainForm)
                {
                    Main = (MainForm)f;
                    continue;
                }
                // Tray balloons come and go on their own.
                if (!f.Visible || !f.IsHandleCreated || f.GetType().Name == "BalloonWindow")
                    continue;
                if (f is ConnectForm)
                {
                    // First a port where nothing listens (the error is shown, the dialog stays),
                    // then the service's port.
                    if (!connectBusy && Application.OpenForms.Count == 1)
                    {
                        connectBusy = true;
                        f.BeginInvoke((Action)(() =>
                        {
                            Controls<NumericUpDown>(f, "numericUpDownPort").Value = connectTries++ == 0 ? 8599 : 8500;
                            Controls<Button>(f, "btnOK").PerformClick();
                            connectBusy = false;
                        }));
                    }
                    continue;
                }
                if (!handled.Add(f))
                    continue;
                string text = f.GetType().Name == "MessageBoxForm" ? Field<string>(f, "msgbox_text") : string.Join(" | ", f.Controls.OfType<Label>().Select(l => l.Text));
                lock (Seen)
                    Seen.Add(f.GetType().Name + ": " + text);
                DialogResult? answer = Answer?.Invoke(f);
                if (answer == DialogResult.None)
                    continue;
                f.BeginInvoke((Action)(() => f.DialogResult = answer ?? (f.GetType().Name == "MessageBoxForm" && Field<MessageBoxButtons>(f, "msgbox_buttons") == MessageBoxButtons.YesNo ? DialogResult.Yes : DialogResult.OK)));
            }
        }

        public static T Controls<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

        /// <summary>
        /// Exits as the user does and frees the client's channel for the next test's client.
        /// </summary>
        public void Dispose()
        {
            ServerTalk.flagShutDownWindows = false;
            Client client = Field<Client>("_client");
            Click("exitToolStripMenuItem");
            ui.Join(10000);
            client.Unregistration();
        }
    }
}
