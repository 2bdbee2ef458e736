/*
 * Drives the task editors that MainForm opens and checks the task rows they leave in the
 * in-process service. Each test seeds tasks through GuiService and builds a Script of steps in the
 * order the forms should appear: the editor, any message box, then the editor again. It then
 * starts the main window with the menu command that opens the editor and reads the saved row back
 * by task name. A step written as Func<Form, bool> returns false when the open form is not yet the
 * one it expects, such as a message box or an FTP tree that is still empty, and returns true once
 * it has acted.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Aldaro.Tests
{
    /// <summary>
    /// The task editors, opened from MainForm and saved by it to the in-process service: what
    /// they save is what the service's task loader reads.
    /// </summary>
    [Collection("gui")]
    public class EditorTests
    {
        public EditorTests()
        {
            GuiService.Reset();
        }

        [Fact]
        public void NewBackupTaskGetsAUniqueNameAndAValueInEveryColumn()
        {
            // A task already holds the default name, so the editor must propose the next free one,
            // numbered (2).
            GuiService.SaveTasks(r => r["Name"] = "New backup task");
            Script script = new Script().Then<ProfileBackupForm>(f =>
            {
                Assert.Equal("New backup task (2)", Gui.Find<TextBox>(f, "Name").Text);
                Gui.Set(f, "SourceFolder", "/home/docs");
                Gui.Set(f, "DestinationFolder", "/mnt/backup");
                Gui.Find<CheckBox>(f, "zipCompression").Checked = true;
                Gui.Set(f, "zipPassword", "pw");
                Gui.Find<ComboBox>(f, "SchedulerType").SelectedIndex = 1;
                Gui.Find<DateTimePicker>(f, "SchedulerType1_ExecuteAt").Value = DateTime.Today.AddHours(2.5);
                Gui.Click(f, "OK");
            });
            Gui.WithMainForm(script, m => Gui.Command(m, "backupToolStripMenuItem"));

            DataRow row = GuiService.Saved("New backup task (2)");
            // Every column must hold a value, not DBNull, because the service's task loader reads
            // each one; fields the test never touched must still be filled.
            foreach (DataColumn dc in row.Table.Columns)
                Assert.False(row.IsNull(dc), dc.ColumnName + " is empty");
            // Both are 0 for a backup to a local folder; the sync-to-FTP test below expects 100
            // and 1.
            Assert.Equal((byte)0, row["TaskType"]);
            Assert.Equal((byte)0, row["TaskDirection"]);
            Assert.Equal("/home/docs", row["SourceFolder"]);
            Assert.Equal(true, row["zipCompression"]);
            Assert.Equal("pw", row["zipPassword"]);
            // The schedule time is stored as ticks in a long: Today plus 2.5 hours comes back with
            // a TimeOfDay of 2:30:00, and the date part is not checked.
            Assert.Equal(new TimeSpan(2, 30, 0), new DateTime((long)row["SchedulerType1_ExecuteAt"]).TimeOfDay);
        }

        [Fact]
        public void EditedTaskChangesInPlaceAndRefusesATakenName()
        {
            // Seeds two tasks, Docs at row 0 and Reports at row 1; the Id of Reports is kept to
            // prove that the edit does not make a new row.
            DataSet main = GuiService.SaveTasks(r => r["Name"] = "Docs", r =>
            {
                r["Name"] = "Reports";
                r["SourceFolder"] = "/home/reports";
                r["DestinationFolder"] = "/mnt/reports";
            });
            long id = (long)main.Tables[0].Rows[1]["Id"];
            Script script = new Script()
                .Then<ProfileBackupForm>(f =>
                {
                    // Docs is the other seeded task's name. The FileFilter set here must survive
                    // the refused save and be stored with the later one.
                    Gui.Set(f, "Name", "Docs");
                    Gui.Set(f, "FileFilter", "*.doc");
                    Gui.Click(f, "OK");
                })
                // The name is taken: a message, and the editor stays open.
                .Then<Form>(f => { if (!f.GetType().Name.Contains("MessageBox")) return false; Gui.Click(f, "OK"); return true; })
                .Then<ProfileBackupForm>(f =>
                {
                    // A free name now, so this second OK is the one that saves.
                    Gui.Set(f, "Name", "Docs 2");
                    Gui.Click(f, "OK");
                });
            Gui.WithMainForm(script, m => Gui.Command(m, "profilePropertiesToolStripMenuItem", "Reports"));

            // Still two rows: the edit replaced Reports in place, keeping its Id, rather than
            // adding a task.
            Assert.Equal(2, GuiService.Server.Get_DS_Main().Tables[0].Rows.Count);
            DataRow row = GuiService.Saved("Docs 2");
            Assert.Equal(id, (long)row["Id"]);
            Assert.Equal("*.doc", row["FileFilter"]);
        }

        [Fact]
        public void BackupTaskWithoutItsFoldersIsNotSaved()
        {
            // Matches only a message box, presses its OK and reports true; for any other form it
            // returns false and leaves that form alone.
            Func<Form, bool> message = f => { if (!f.GetType().Name.Contains("MessageBox")) return false; Gui.Click(f, "OK"); return true; };
            // Three OKs: with neither folder, and with only the source, the editor answers with a
            // message and stays open; only with both folders is the task saved.
            Script script = new Script()
                .Then<ProfileBackupForm>(f => Gui.Click(f, "OK"))
                .Then(message)
                .Then<ProfileBackupForm>(f =>
                {
                    Gui.Set(f, "SourceFolder", "/home/docs");
                    Gui.Click(f, "OK");
                })
                .Then(message)
                .Then<ProfileBackupForm>(f =>
                {
                    Gui.Set(f, "DestinationFolder", "/mnt/backup");
                    Gui.Click(f, "OK");
                });
            Gui.WithMainForm(script, m => Gui.Command(m, "backupToolStripMenuItem"));

            // Nothing was seeded here, so the default name has no (2) suffix, unlike in the first
            // test.
            Assert.Equal("/mnt/backup", GuiService.Saved("New backup task")["DestinationFolder"]);
        }

        [Fact]
        public void SyncTaskTakesAnFtpFolderMadeInTheFolderDialog()
        {
            // The FtpServer is disposed at the end of the block; the folder made through the
            // dialog is checked on its disk under ftp.Root.
            using (FtpServer ftp = new FtpServer())
            {
                Script script = new Script()
                    .Then<ProfileSyncForm>(f =>
                    {
                        Gui.Set(f, "Name", "Mirror");
                        Gui.Set(f, "SourceFolder", "/home/docs");
                        Gui.Find<RadioButton>(f, "rbFtp").Checked = true;
                        Gui.Set(f, "ftp_Dest_HostAddress", "127.0.0.1");
                        Gui.Find<NumericUpDown>(f, "ftp_Dest_HostPort").Value = 2131;
                        Gui.Set(f, "ftp_Dest_UserName", "u");
                        Gui.Set(f, "ftp_Dest_UserPassword", "p");
                        // Index 2 is stored unchanged as the syncDirection byte.
                        Gui.Find<ComboBox>(f, "syncDirection").SelectedIndex = 2;
                        Gui.Click(f, "btnFtpBrowse");
                    })
                    .Then<FtpFolderDialogForm>(f =>
                    {
                        // The FTP tree fills after the dialog opens, so the step returns false
                        // until a root node exists, then selects that node as the parent of the
                        // new folder.
                        TreeView tree = Gui.Find<TreeView>(f, "treeView1");
                        if (tree.Nodes.Count == 0)
                            return false;
                        tree.SelectedNode = tree.Nodes[0];
                        Gui.Click(f, "btnNewFolder");
                        return true;
                    })
                    .Then<NewFtpFolderForm>(f =>
                    {
                        // The new-folder dialog has a single TextBox, which is found by its type
                        // rather than by its name.
                        f.Controls.OfType<TextBox>().Single().Text = "incoming";
                        Gui.Click(f, "OK");
                    })
                    .Then<FtpFolderDialogForm>(f =>
                    {
                        // Waits until the dialog has selected the folder it just made before
                        // choosing it; the saved location is then /incoming.
                        if (Gui.Find<TreeView>(f, "treeView1").SelectedNode.Text != "incoming")
                            return false;
                        Gui.Click(f, "btnSelect");
                        return true;
                    })
                    .Then<ProfileSyncForm>(f => Gui.Click(f, "OK"));
                Gui.WithMainForm(script, m => Gui.Command(m, "syncToolStripMenuItem"));

                Assert.True(Directory.Exists(Path.Combine(ftp.Root, "incoming")));
                DataRow row = GuiService.Saved("Mirror");
                // TaskType 100 is the value the fixture gives Mirror, which the main list shows as
                // Sync.
                Assert.Equal((byte)100, row["TaskType"]);
                Assert.Equal((byte)1, row["TaskDirection"]);
                Assert.Equal("/incoming", row["ftp_Dest_Location"]);
                Assert.Equal((byte)2, row["syncDirection"]);
            }
        }
    }
}
