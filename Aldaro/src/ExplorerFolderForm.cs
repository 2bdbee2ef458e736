/*
 * Finds the task's row by Name in the first table of DS_Main, skipping deleted rows, and takes its
 * DestinationFolder as the root. ShowFolder is the only method that fills the list, records
 * currentFolder and sets the Up button's state. Double-click, Up and Refresh all route through it.
 * Icons come from the shared FileIconCollection, whose SmallImageList backs the list view.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Aldaro
{
    /// <summary>
    /// Browses a task's destination folder: its folders and files, into a folder by double-click
    /// and back up with Up, never above the destination itself.
    /// </summary>
    public class ExplorerFolderForm : System.Windows.Forms.Form
    {
        private string rootFolder = "";
        private string currentFolder = "";
        private FileIconCollection col;

        private TextBox tbPath;
        private Button btnUp;
        private Button btnRefresh;
        private ListView listView1;

        public ExplorerFolderForm(DataSet DS_Main, string taskName, ref FileIconCollection col)
        {
            this.col = col;
            // The first matching row wins. If no row matches, rootFolder stays empty and the title
            // ends in " - ".
            foreach (DataRow row in DS_Main.Tables[0].Rows)
            {
                if (row.RowState != DataRowState.Deleted && row["Name"].ToString() == taskName)
                {
                    rootFolder = row["DestinationFolder"].ToString();
                    break;
                }
            }
            InitializeComponent();
            this.listView1.SmallImageList = col.SmallImageList;
            this.Text = taskName + " - " + rootFolder;
            ShowFolder(rootFolder);
        }

        private void InitializeComponent()
        {
            this.tbPath = new TextBox();
            this.btnUp = new Button();
            this.btnRefresh = new Button();
            this.listView1 = new ListView();
            this.SuspendLayout();

            this.btnUp.Location = new Point(8, 8);
            this.btnUp.Size = new Size(60, 23);
            this.btnUp.Text = "Up";
            this.btnUp.Click += new EventHandler(btnUp_Click);
            this.btnRefresh.Location = new Point(72, 8);
            this.btnRefresh.Size = new Size(60, 23);
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Click += new EventHandler(btnRefresh_Click);
            this.tbPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.tbPath.Location = new Point(138, 9);
            this.tbPath.Size = new Size(494, 20);
            this.tbPath.ReadOnly = true;

            this.listView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.listView1.Location = new Point(8, 38);
            this.listView1.Size = new Size(624, 380);
            this.listView1.View = View.Details;
            this.listView1.FullRowSelect = true;
            this.listView1.Columns.Add("Name", 300);
            this.listView1.Columns.Add("Size", 100, HorizontalAlignment.Right);
            this.listView1.Columns.Add("Modified", 180);
            this.listView1.DoubleClick += new EventHandler(listView1_DoubleClick);

            this.ClientSize = new Size(640, 426);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.tbPath);
            this.Controls.Add(this.listView1);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Folders first, then files; a folder's item is tagged with its full path.
        /// </summary>
        private void ShowFolder(string folder)
        {
            listView1.BeginUpdate();
            listView1.Items.Clear();
            try
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                foreach (DirectoryInfo sub in di.GetDirectories())
                {
                    ListViewItem li = new ListViewItem(sub.Name);
                    li.SubItems.Add("");
                    li.SubItems.Add(sub.LastWriteTime.ToString());
                    // The Tag marks a folder item. Double-click navigates only when Tag is set, so
                    // a file item, whose Tag stays null, does nothing.
                    li.Tag = sub.FullName;
                    li.ImageIndex = col.GetIconIndex(sub.FullName, true);
                    listView1.Items.Add(li);
                }
                foreach (FileInfo fi in di.GetFiles())
                {
                    ListViewItem li = new ListViewItem(fi.Name);
                    li.SubItems.Add(fi.Length.ToString("N0"));
                    li.SubItems.Add(fi.LastWriteTime.ToString());
                    li.ImageIndex = col.GetIconIndex(fi.FullName, false);
                    listView1.Items.Add(li);
                }
                // This runs only after both listings succeed. On an error the path box and the Up
                // state still describe the previous folder, even though the list may be partly
                // filled or empty.
                currentFolder = di.FullName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            listView1.EndUpdate();
            tbPath.Text = currentFolder;
            // Up is disabled at the root, and also while no folder has loaded yet, when
            // currentFolder is still empty.
            btnUp.Enabled = currentFolder != "" && !SamePath(currentFolder, rootFolder);
        }

        private static bool SamePath(string a, string b)
        {
            try
            {
                // Both sides are made absolute and lose trailing separators, so C:\Data and
                // C:\Data\ compare equal. The comparison is case-sensitive, and a path that
                // GetFullPath rejects counts as different.
                return Path.GetFullPath(a).TrimEnd('/', '\\') == Path.GetFullPath(b).TrimEnd('/', '\\');
            }
            catch
            {
                return false;
            }
        }

        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0 && listView1.SelectedItems[0].Tag != null)
            {
                ShowFolder((string)listView1.SelectedItems[0].Tag);
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            // Parent is null at a drive root, and then nothing happens.
            DirectoryInfo parent = new DirectoryInfo(currentFolder).Parent;
            if (parent != null)
            {
                ShowFolder(parent.FullName);
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Before any folder has loaded, Refresh retries the root.
            ShowFolder(currentFolder == "" ? rootFolder : currentFolder);
        }
    }
}
