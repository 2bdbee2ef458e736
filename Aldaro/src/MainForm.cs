/*
 * Main window of a client that talks to a task service through a ServerClient.Client. The
 * constructor first runs a connect dialog, then reads the service settings to pick the UI culture,
 * and only then builds the controls. After the form is shown, a one-second UI timer queues DoWork
 * on the thread pool. DoWork fetches task results and log rows, and UpdateResults marshals back to
 * the UI thread to redraw the task list, the per-row progress bars, the detail bar and the log
 * list. The readyToGetNextUpdate flag keeps at most one such fetch in flight. Menu, toolbar and
 * tray handlers edit the shared DS_Main and DS_ServiceSettings data sets, save them through the
 * client, and commit on success or roll back on failure.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Media;

using Aldaro.Properties;
using ServerClient;
using System.Timers;

namespace Aldaro
{
    public partial class MainForm : Form
    {
        private String clientName = "";
        /// <summary>
        /// Number of history rows handed to HistoryForm. It is 20 until a "HistoryNumberRows" row
        /// is found in the service settings, in the constructor or after the settings dialog opened
        /// by toolStripButton6. It is static and volatile, so any code in the process reads the
        /// current value.
        /// </summary>
        public static volatile int HistoryNumberRows = 20;
        /// <summary>
        /// True only when the connect dialog returned OK and a client was obtained. MainForm_Load
        /// closes the form when it is false, so nothing else here runs against a null _client.
        /// </summary>
        private volatile bool connectToServiceStatus = false;
        /// <summary>
        /// Value returned by Get_StartTrn, refreshed after registration and forced to -1 by
        /// timerTmr_Tick. A negative value makes MainForm_Shown open NagForm. The value is also
        /// passed to AboutForm.
        /// </summary>
        private volatile int flagTr = 0;
        /// <summary>
        /// Gate between the UI thread and the worker. A tick or selection change clears it before
        /// queuing DoWork, and DoWork sets it again when it finishes, so fetches never overlap even
        /// when the service is slower than the one-second timer.
        /// </summary>
        private volatile bool readyToGetNextUpdate = true;
        /// <summary>
        /// Set before Close() whenever the form must really exit. MainForm_FormClosing then skips
        /// both the minimize-to-tray check and the confirmation prompt.
        /// </summary>
        private bool fagAppExit = false;
        /// <summary>
        /// True while the window is hidden in the tray by MainForm_Resize. ShowWindow acts only
        /// when it is set, so restoring an ordinary window does nothing.
        /// </summary>
        private bool minimizedToTray = false;
        /// <summary>
        /// System file icons loaded once in MainForm_Load and passed by reference to every explorer
        /// window, so each window does not load them again.
        /// </summary>
        private FileIconCollection col;

        /// <summary>
        /// Guards the DS_Log reference and its reads. DoWork swaps it on a pool thread, and
        /// UpdateResults reads it on the UI thread.
        /// </summary>
        public static object locker_DS_Log = new object();

        /// <summary>
        /// Service client taken from the connect dialog. Every task, settings, run, stop, alarm and
        /// shutdown call goes through it.
        /// </summary>
        private ServerClient.Client _client;

        /// <summary>
        /// Task definitions. Each row has at least Id, Name, TaskType and TaskDirection. It is
        /// fetched lazily by Load_ListViewHost1 and edited in place by the profile dialogs before
        /// Save_DS_Main.
        /// </summary>
        DataSet DS_Main;
        /// <summary>
        /// Latest per-task status table written by DoWork. UpdateResults matches its TaskId column
        /// against the hidden id sub-item of each list row.
        /// </summary>
        DataTable DT_Results;
        /// <summary>
        /// Latest log rows for the selected task, replaced wholesale by each DoWork call. It stays
        /// null until the first successful fetch.
        /// </summary>
        DataSet DS_Log;
        /// <summary>
        /// Key/value settings table. Rows.Find looks settings up by key ("Language",
        /// "ShowIconInTaskBar", "OnCloseMinimizeInSystemTray", and so on) and reads the "Value"
        /// column. It starts as an empty DataSet, so Tables[0] throws until the service supplies
        /// one.
        /// </summary>
        DataSet DS_ServiceSettings = new DataSet();

        /// <summary>
        /// Scratch references reused by Load_ListViewHost1. Each loop pass overwrites them with a
        /// new bar and new painters, so after loading they only point at the bar of the last row.
        /// </summary>
        private ProgressODoom.ProgressBarEx taskProgressBar;
        private ProgressODoom.PlainBackgroundPainter plainBackgroundPainterTaskProgressBar;
        private ProgressODoom.JavaProgressPainter javaProgressPainterTaskProgressBar;
        private ProgressODoom.StyledBorderPainter styledBorderPainterTaskProgressBar;

        /// <summary>
        /// Lets UpdateResults marshal itself onto the UI thread through Control.Invoke.
        /// </summary>
        private delegate void UpdateResultsDelegate();

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the alarm handlers can
        /// block on sleeps and sound playback without freezing the window.
        /// </summary>
        System.Timers.Timer timerAlarmTrayNotifications = new System.Timers.Timer();
        System.Timers.Timer timerAlarmSoundNotifications = new System.Timers.Timer();

        /// <summary>
        /// Construction order matters. The connection and the settings come first because they pick
        /// the UI culture, and InitializeComponent must run after that so the designer resources
        /// load in that culture.
        /// </summary>
        public MainForm()
        {               
            // When the dialog does not return OK, the form is still built (in English) but
            // connectToServiceStatus stays false, and MainForm_Load then closes it.
            ConnectForm conFrm = new ConnectForm();
            if (conFrm.ShowDialog() == DialogResult.OK)
            {
                _client = conFrm.GetClient;
                clientName = conFrm.GetClientName;
                conFrm.Dispose();
                connectToServiceStatus = true;
            }
            else
            {
                // Shown before any controls exist, so the message text comes from resources in the
                // culture the thread started with.
                MessageBox.Show(Resources.Common_Message4, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            if (connectToServiceStatus)
            {
                
                // A failed settings fetch is swallowed and leaves the empty DataSet in place,
                // which sends culture selection down the fallback branch below.
                try
                {
                    DS_ServiceSettings = _client.Get_DS_ServiceSettings();
                }
                catch { }

                // Culture selection. The "Language" setting picks one of five cultures, and any
                // other value means en-US. Without that row, or without any settings at all, the
                // thread's CurrentCulture name is matched against the same five, again falling
                // back to en-US. Example: CurrentCulture "fr-FR" with no Language row gives an
                // en-US UI.
                if (DS_ServiceSettings != null && DS_ServiceSettings.Tables.Count > 0)
                {
                    // Rows.Find needs a primary key on the settings table. Convert.ToInt32 throws
                    // on a non-numeric value, and nothing here catches that.
                    System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("HistoryNumberRows");
                    if (rowDS_ServiceSettings != null)
                    { HistoryNumberRows = Convert.ToInt32(rowDS_ServiceSettings["Value"]); }

                    // Only exact culture names match. For example, "ru" alone falls to the en-US
                    // branch.
                    rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("Language");
                    if (rowDS_ServiceSettings != null)
                    {
                        if (rowDS_ServiceSettings["Value"].ToString() == "ru-RU")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
                        }
                        else if (rowDS_ServiceSettings["Value"].ToString() == "en-US")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                        }
                        else if (rowDS_ServiceSettings["Value"].ToString() == "it-IT")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
                        }
                        else if (rowDS_ServiceSettings["Value"].ToString() == "pt-PT")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
                        }
                        else if (rowDS_ServiceSettings["Value"].ToString() == "de-DE")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                        }
                        else
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                        }
                    }
                    else
                    {
                        // The Language row is missing, so the culture is taken from the thread's
                        // formatting culture rather than from the service.
                        if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "ru-RU")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
                        }
                        else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                        }
                        else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "it-IT")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
                        }
                        else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "pt-PT")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
                        }
                        else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "de-DE")
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                        }
                        else
                        {
                            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                        }
                    }
                }
                else
                {
                    // Same mapping as the branch above, used when the service returned no settings
                    // tables at all.
                    if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "ru-RU")
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
                    }
                    else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "en-US")
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                    }
                    else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "it-IT")
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("it-IT");
                    }
                    else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "pt-PT")
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("pt-PT");
                    }
                    else if (System.Threading.Thread.CurrentThread.CurrentCulture.Name == "de-DE")
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
                    }
                    else
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                    }
                }


                // ComponentResourceManager.ApplyResources inside InitializeComponent reads
                // CurrentUICulture, so the culture must already be set here.
                InitializeComponent();

                // Each notification button gets an on or off icon, and its menu item gets a check
                // mark, from the client's current flag. This overrides the Checked = true that the
                // designer sets on all four menu items. Image.FromFile throws if the file is
                // missing under Images, and that failure escapes the constructor.
                if (_client.StatusEmailNotification)
                {
                    toolStripButton8.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "emailntfon32.png"));
                    emailNtfToolStripMenuItem.Checked = true;
                }
                else
                {
                    toolStripButton8.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "emailntfoff32.png"));
                    emailNtfToolStripMenuItem.Checked = false;
                }
                if (_client.StatusSmsNotification)
                {
                    toolStripButton15.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "smsntfon32.png"));
                    smsNtfToolStripMenuItem.Checked = true;
                }
                else
                {
                    toolStripButton15.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "smsntfoff32.png"));
                    smsNtfToolStripMenuItem.Checked = false;
                }
                if (_client.StatusSoundNotification)
                {
                    toolStripButton9.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "soundntfon32.png"));
                    SoundNtfToolStripMenuItem.Checked = true;
                }
                else
                {
                    toolStripButton9.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "soundntfoff32.png"));
                    SoundNtfToolStripMenuItem.Checked = false;
                }
                if (_client.StatusTrayNotification)
                {
                    toolStripButton10.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "trayntfon32.png"));
                    trayNtfToolStripMenuItem.Checked = true;
                }
                else
                {
                    toolStripButton10.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "trayntfoff32.png"));
                    trayNtfToolStripMenuItem.Checked = false;
                }


                // These two calls run before the alarm timers start, and their returned lists are
                // discarded.
                _client.Get_AlarmTray();
                _client.Get_AlarmSound();

                // Both alarm timers poll every 3000 ms. Their handlers stop the timer while they
                // work and restart it afterwards, so the interval counts from the end of one
                // batch.
                timerAlarmTrayNotifications.Interval = 3000;
                timerAlarmTrayNotifications.Enabled = true;
                timerAlarmTrayNotifications.Elapsed += new System.Timers.ElapsedEventHandler(timerAlarmTrayNotifications_Tick);
                timerAlarmTrayNotifications.Start();

                timerAlarmSoundNotifications.Interval = 3000;
                timerAlarmSoundNotifications.Enabled = true;
                timerAlarmSoundNotifications.Elapsed += new System.Timers.ElapsedEventHandler(timerAlarmSoundNotifications_Tick);
                timerAlarmSoundNotifications.Start();
            }    
            else
            {
                // Without a connection there are no settings, so the UI is forced to en-US before
                // the controls are built.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                InitializeComponent();
            }

            // Toolbar images load from the Images folder next to the executable on both paths,
            // overwriting whatever the resources supplied.
            toolStripSplitButton1.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "addtask32.png"));
            toolStripButton1.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "restore32.png"));
            toolStripButton2.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "edittask32.png"));
            toolStripButton3.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "deletetask32.png"));
            toolStripButton4.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "start32.png"));
            toolStripButton5.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "stop32.png"));
            toolStripButton6.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "settings.png"));
            toolStripButton7.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "help32.png"));
            toolStripButton11.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "explorer32.png"));
            toolStripButton12.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "start_all32.png"));
            toolStripButton13.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "taskhistory32.png"));
        }              

        private void profileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs before the first paint. It applies the display settings, loads the file icons and
        /// honours "MinimizeAtStart". The task list itself is filled later, in MainForm_Shown.
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            // The form is closing because no connection was made. fagAppExit makes
            // MainForm_FormClosing skip the tray and confirmation logic.
            if (!connectToServiceStatus)
            {
                fagAppExit = true;
                Close();
                return;
            }

            // Runs before the window appears, so the taskbar and tray choices take effect on first
            // show.
            ApplyCommonSettings();

            

            col = FileIconCollection.GetSystemFileIcons();
            

            // A missing settings table or a non-boolean value throws here and is swallowed, so the
            // window opens normally.
            try
            {
                System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("MinimizeAtStart");
                if (rowDS_ServiceSettings != null)
                {
                    if (Convert.ToBoolean(rowDS_ServiceSettings["Value"]))
                    {
                        WindowState = FormWindowState.Minimized;
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Rebuilds the task list from DS_Main. For each task it creates one row with nine
        /// sub-items and embeds a new ProgressBarEx in column 3. Every save, delete and clone
        /// handler calls it after committing, and it clears the current selection, which is why
        /// those callers reselect by name afterwards.
        /// </summary>
        private void Load_ListViewHost1()
        {
            List<ListViewItem> lst = new List<ListViewItem>();
            listViewHost1.BeginUpdate();
            
            // Embedded bars are tracked separately from the items, so they are removed by row
            // index before Items.Clear. Otherwise old bars would stay attached to rows that no
            // longer exist.
            if (listViewHost1.Items.Count > 0)
            {
                for (int i = 0; i < listViewHost1.Items.Count; i++)
                {
                    
                    if (listViewHost1.GetEmbeddedControl(3, i) as ProgressODoom.ProgressBarEx != null)
                    {
                        listViewHost1.RemoveEmbeddedControl(listViewHost1.GetEmbeddedControl(3, i));
                    }

                }
            }

            listViewHost1.Items.Clear();
            // DS_Main is fetched from the service only on the first call. Later calls redraw the
            // in-memory set, which the handlers keep in step with the service through
            // Save_DS_Main.
            if(DS_Main == null)
            {
                DS_Main = _client.Get_DS_Main();
            }

            // Iterating a copy keeps the loop independent of any row-state changes on the live
            // table.
            DataTable DT_Temp_Main = DS_Main.Tables[0].Copy();
            // Alternates the row colour. The first row keeps the default background, the second
            // gets WhiteSmoke, the third the default again, and so on.
            bool flagDarkInterval = false;
            foreach (DataRow row in DT_Temp_Main.Rows)
            {
                ListViewItem li = new ListViewItem();
                li.Text = row["Name"].ToString();

                // Sub-item layout used throughout the form: 1 type text (later the last-run text),
                // 2 next run, 3 progress-bar slot, 4 short status, 5 running flag "0"/"1", 6
                // TaskType, 7 LastBackupStatus, 8 Id. The list has only four columns, so indexes 4
                // to 8 are hidden storage read by the handlers.
                li.ImageIndex = 0;    
                li.SubItems.Add("");
                li.SubItems.Add("");
                li.SubItems.Add("");
                li.SubItems.Add("");
                li.SubItems.Add("");
                li.SubItems.Add(row["TaskType"].ToString());
                li.SubItems.Add("");
                li.SubItems.Add(row["Id"].ToString());

                // TaskType 100 and above gets the Dt_Message1 label. Those are the same tasks that
                // profilePropertiesToolStripMenuItem_Click opens in ProfileSyncForm. Lower values
                // get Dt_Message2 and ProfileBackupForm.
                if (Convert.ToInt32(row["TaskType"]) >= 100)
                {
                    li.SubItems[1].Text = Resources.Dt_Message1;
                }
                else
                {
                    li.SubItems[1].Text = Resources.Dt_Message2;
                }

                if (flagDarkInterval == false)
                {
                    flagDarkInterval = true;
                    li.BackColor = Color.Empty;
                }
                else
                {
                    flagDarkInterval = false;
                    li.BackColor = Color.WhiteSmoke;
                }

                lst.Add(li);
            }
            listViewHost1.Items.AddRange(lst.ToArray());

            // Each row gets its own bar and painter objects, because UpdateResults recolours
            // painters per row. Shared painters would make every bar show the last colour set.
            for (int i = 0; i < listViewHost1.Items.Count; i++)
            {

                taskProgressBar = new ProgressODoom.ProgressBarEx();
                this.plainBackgroundPainterTaskProgressBar = new ProgressODoom.PlainBackgroundPainter();
                this.styledBorderPainterTaskProgressBar = new ProgressODoom.StyledBorderPainter();
                this.styledBorderPainterTaskProgressBar.Border3D = System.Windows.Forms.Border3DStyle.Flat;
                this.javaProgressPainterTaskProgressBar = new ProgressODoom.JavaProgressPainter();
                this.taskProgressBar.BackgroundPainter = this.plainBackgroundPainterTaskProgressBar;
                this.taskProgressBar.BorderPainter = this.styledBorderPainterTaskProgressBar;
                this.taskProgressBar.ProgressPainter = this.javaProgressPainterTaskProgressBar;

                this.taskProgressBar.BackColor = Color.Gray;
                this.taskProgressBar.ForeColor = Color.Navy;
                this.taskProgressBar.Value = 0;
                this.plainBackgroundPainterTaskProgressBar.Color = Color.White;
                this.javaProgressPainterTaskProgressBar.Color = Color.Gray;
                listViewHost1.AddEmbeddedControl(this.taskProgressBar, 3, listViewHost1.Items[i].Index);

            }
            // EndUpdate ends the batch started above. Refresh then repaints so the embedded bars
            // line up with the new rows.
            listViewHost1.EndUpdate();
            listViewHost1.Refresh();
        }

        /// <summary>
        /// Opens the edit dialog for the selected task. The dialog type is chosen by TaskType, and
        /// the dialog edits DS_Main directly for the task with the selected name. After OK the
        /// whole set is saved. On success the changes are committed, the list is rebuilt and the
        /// edited task is found again by name. A false result or an exception rolls back every
        /// pending edit.
        /// </summary>
        private void profilePropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listViewHost1.SelectedItems.Count > 0)
            {
                 // SubItems[6] holds the raw TaskType. Convert.ToInt32 of a non-numeric text would
                 // throw outside the try block.
                 if (Convert.ToInt32(listViewHost1.SelectedItems[0].SubItems[6].Text) >= 100)
                {
                    ProfileSyncForm psFrm = new ProfileSyncForm(true, DS_Main, listViewHost1.SelectedItems[0].Text);
                    if (psFrm.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            // The full DS_Main is sent. AcceptChanges only after a true result
                            // keeps the local row states matching what the service has stored.
                            if (_client.Save_DS_Main(DS_Main))
                            {
                                DS_Main.AcceptChanges();

                                Load_ListViewHost1();

                                // The rebuild dropped the selection, so the task is looked up by
                                // the name the dialog reports. If two tasks share that name, the
                                // first one in list order is selected.
                                String taskSelName;
                                taskSelName = psFrm.GetTaskName;
                                if (listViewHost1.Items.Count > 0)
                                {
                                    foreach (ListViewItem iLvwi in listViewHost1.Items)
                                    {
                                        if (iLvwi.Text == taskSelName)
                                        {
                                            iLvwi.Selected = true;
                                            iLvwi.Focused = true;
                                            iLvwi.EnsureVisible();
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // RejectChanges undoes every uncommitted edit in DS_Main, not only
                                // this dialog's edits.
                                DS_Main.RejectChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            DS_Main.RejectChanges();
                            MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    psFrm.Dispose();
                }
                else
                {
                    // Same flow as above for tasks below 100, using the backup profile dialog.
                    ProfileBackupForm pbFrm = new ProfileBackupForm(true, DS_Main, listViewHost1.SelectedItems[0].Text);
                    if (pbFrm.ShowDialog() == DialogResult.OK)
                    {
                        try
                        {
                            if (_client.Save_DS_Main(DS_Main))
                            {
                                DS_Main.AcceptChanges();

                                Load_ListViewHost1();

                                String taskSelName;
                                taskSelName = pbFrm.GetTaskName;
                                if (listViewHost1.Items.Count > 0)
                                {
                                    foreach (ListViewItem iLvwi in listViewHost1.Items)
                                    {
                                        if (iLvwi.Text == taskSelName)
                                        {
                                            iLvwi.Selected = true;
                                            iLvwi.Focused = true;
                                            iLvwi.EnsureVisible();
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DS_Main.RejectChanges();
                            }
                        }
                        catch (Exception ex)
                        {
                            DS_Main.RejectChanges();
                            MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    pbFrm.Dispose();
                }
            }
            
        }

        /// <summary>
        /// Asks for confirmation before checking the selection, so the prompt appears even when no
        /// task is selected. The matching DS_Main row is found by the hidden id in SubItems[8],
        /// marked deleted and saved. The list is then rebuilt and a neighbouring row is selected.
        /// </summary>
        private void deleteProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Resources.Common_Message8, "Aldaro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }

            

            if (listViewHost1.SelectedItems.Count > 0)
            {              
                foreach (DataRow row in DS_Main.Tables[0].Rows)
                {
                    if (row["Id"].ToString() == listViewHost1.SelectedItems[0].SubItems[8].Text)
                    {
                        try
                        {
                            // Delete only marks the row. The service sees it as a deleted row in
                            // the saved set, and RejectChanges restores it if saving fails.
                            row.Delete();

                            if (_client.Save_DS_Main(DS_Main))
                            {
                                DS_Main.AcceptChanges();

                                // Read before the rebuild, because Load_ListViewHost1 clears the
                                // items and their selection.
                                int indexNext = listViewHost1.SelectedItems[0].Index;
                                Load_ListViewHost1();

                                // Example with five tasks: deleting index 2 leaves four, and index
                                // 2 now holds the former index 3. Deleting index 4 leaves four, so
                                // 4 is out of range and the last row, index 3, is selected.
                                if (listViewHost1.Items.Count > 0)
                                {
                                    if(listViewHost1.Items.Count == 1)
                                    {
                                        listViewHost1.Items[0].Selected = true;
                                        listViewHost1.Items[0].Focused = true;
                                    }
                                    else if (indexNext < listViewHost1.Items.Count)
                                    {
                                        listViewHost1.Items[indexNext].Selected = true;
                                        listViewHost1.Items[indexNext].Focused = true;
                                    }
                                    else
                                    {
                                        listViewHost1.Items[listViewHost1.Items.Count - 1].Selected = true;
                                        listViewHost1.Items[listViewHost1.Items.Count - 1].Focused = true;
                                    }
                                }
                            }
                            else
                            {
                                DS_Main.RejectChanges();
                            }                            
                            // AcceptChanges removes the deleted row from Rows while the foreach is
                            // still enumerating it. Breaking out here keeps the loop from touching
                            // the modified collection.
                            break;
                        }
                        catch (Exception ex)
                        {
                            DS_Main.RejectChanges();
                            MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Runs once the window is visible. It fills the list, checks the value from Get_StartTrn,
        /// and only then enables the one-second result timer, so the first tick finds rows and
        /// embedded bars to update.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            this.Refresh();
            Load_ListViewHost1();
            DT_Results = null;

            try
            {
                // A failed call leaves flagTr at its previous value, 0 on first show, which skips
                // the dialog below.
                flagTr = _client.Get_StartTrn();
            }
            catch { }
            
            if (flagTr < 0)
            {
                NagForm nagFrm = new NagForm(flagTr);
                if (nagFrm.ShowDialog() == DialogResult.Cancel)
                {
                    fagAppExit = true;
                    Close();
                }
            }

            // Enabled last. If the dialog above closed the form, the timer is disposed with the
            // form's components.
            tmrUpdateResults.Enabled = true;
        }

        /// <summary>
        /// Fires every 1000 ms on the UI thread and queues at most one DoWork. The work item
        /// carries the selected task id and the current log row count, or null when nothing is
        /// selected.
        /// </summary>
        private void tmrUpdateResults_Tick(object sender, EventArgs e)
        {
            if (readyToGetNextUpdate)
            {
                readyToGetNextUpdate = false;
                if (listViewHost1.SelectedItems.Count > 0)
                {
                    // The ids and counts are read here on the UI thread, because DoWork runs on a
                    // pool thread and must not touch the controls.
                    object[] objs = { listViewHost1.SelectedItems[0].SubItems[8].Text, listView2.Items.Count };
                    ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork), objs);
                    
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork), null);
                }
            }
        }

        /// <summary>
        /// Pool-thread half of the refresh. It fetches results and log rows, stores them in the
        /// shared fields and hands off to UpdateResults. A failed fetch is swallowed and the screen
        /// stays as it was until the next tick.
        /// </summary>
        private void DoWork(object obj)
        {
            
            try
            {
                // The first element is the status table and the second the log set. A result of
                // another shape throws an InvalidCastException or IndexOutOfRangeException, which
                // the catch below absorbs.
                object[] objs = _client.Get_DT_Results(obj);
                DT_Results = (DataTable)objs[0];
                // Locking the swap keeps UpdateResults from seeing DS_Log change while it reads
                // the log rows under the same lock.
                lock (locker_DS_Log)
                {
                    DS_Log = (DataSet)objs[1];
                }

                // UpdateResults re-enters itself on the UI thread through Invoke, which waits. So
                // the flag below is reset only after the screen has been updated. An exception
                // thrown during that update comes back through Invoke and is swallowed there.
                UpdateResults();
            }
            catch { }

            readyToGetNextUpdate = true;
        }

        /// <summary>
        /// UI-thread redraw from DT_Results and DS_Log. It sets which commands are enabled from the
        /// selection, updates every row's texts, icon and embedded bar from its status row, mirrors
        /// the selected row in the detail bar and group-box caption, and appends log lines for the
        /// selected task.
        /// </summary>
        private void UpdateResults()
        {
            // Called from the pool thread, so it re-enters through Invoke. Any failure, such as
            // the form already being disposed, ends the call quietly.
            if (InvokeRequired)
            {
                try
                {
                    this.Invoke(new UpdateResultsDelegate(UpdateResults));
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            }
            
            // Row index used with GetEmbeddedControl(3, iter), because the bars are addressed by
            // position rather than through the item.
            int iter = 0;

            // Collapses the detail panel. The status branches below set it back to 40 only for the
            // selected task.
            if (listViewHost1.SelectedItems.Count == 0)
            {
                splitContainer2.SplitterDistance = 0;
            }

            // "Run all" needs at least one task. Edit, delete, clone, explorer, run and stop need
            // a selection.
            if (listViewHost1.Items.Count > 0)
            {
                toolStripButton12.Enabled = true;
                runAll_ToolStripMenuItem.Enabled = true;
            }
            else
            {
                toolStripButton12.Enabled = false;
                runAll_ToolStripMenuItem.Enabled = false;
            }

            // With no selection every task command is disabled. With a selection, Run and restore
            // are left as they were here and are decided in the per-row loop from the selected
            // task's running state.
            if (listViewHost1.SelectedItems.Count == 0)
            {
                toolStripButton2.Enabled = false;
                toolStripButton3.Enabled = false;
                toolStripButton11.Enabled = false;

                profilePropertiesToolStripMenuItem.Enabled = false;
                cloneProfileToolStripMenuItem.Enabled = false;
                deleteProfileToolStripMenuItem.Enabled = false;
                explorerToolStripMenuItem.Enabled = false;

                changeToolStripMenuItem.Enabled = false;
                cloneToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Enabled = false;

                runToolStripMenuItem.Enabled = false;
                toolStripButton4.Enabled = false;
                stopToolStripMenuItem.Enabled = false;
                toolStripButton5.Enabled = false;
                toolStripButton1.Enabled = false;
                restore_ToolStripMenuItem.Enabled = false;
                restoreToolStripMenuItem1.Enabled = false;

                run_ToolStripMenuItem.Enabled = false;
                stop_ToolStripMenuItem.Enabled = false;
            }
            else
            {
                toolStripButton2.Enabled = true;
                toolStripButton3.Enabled = true;
                toolStripButton11.Enabled = true;

                profilePropertiesToolStripMenuItem.Enabled = true;
                cloneProfileToolStripMenuItem.Enabled = true;
                deleteProfileToolStripMenuItem.Enabled = true;
                explorerToolStripMenuItem.Enabled = true;

                changeToolStripMenuItem.Enabled = true;
                cloneToolStripMenuItem.Enabled = true;
                deleteToolStripMenuItem.Enabled = true;

                run_ToolStripMenuItem.Enabled = true;
                stop_ToolStripMenuItem.Enabled = true;
            }
            

            // For each list row, the first status row with the same TaskId is applied and the
            // inner loop breaks. A row with no status row keeps its previous texts.
            foreach (ListViewItem li in listViewHost1.Items)
            {
                foreach (DataRow row in DT_Results.Rows)
                {
                    if (li.SubItems[8].Text == row["TaskId"].ToString())
                    {                        
                       
                        // Column 1 switches from the type label set in Load_ListViewHost1 to the
                        // service's last-run text. The literal words "sync" and "backup" in it are
                        // replaced with the localized labels.
                        li.SubItems[1].Text = row["LastRunTime"].ToString();
                        li.SubItems[1].Text = li.SubItems[1].Text.Replace("sync", Resources.Dt_Message1);
                        li.SubItems[1].Text = li.SubItems[1].Text.Replace("backup", Resources.Dt_Message2);

                        li.SubItems[2].Text = row["NextRunTime"].ToString().Replace("manually", Resources.Dt_Message3);

                        // The raw LastBackupStatus is kept in hidden column 7.
                        li.SubItems[7].Text = row["LastBackupStatus"].ToString();

                        // Only for the selected task while it runs: Run is disabled, and Stop is
                        // enabled and restore disabled in all three places (menu, toolbar, list
                        // context menu).
                        if (Convert.ToBoolean(row["IsBackuping"]))
                        {
                            // Only the selected task drives the shared command states. The other
                            // rows update their own bars and texts only.
                            if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == row["TaskId"].ToString())
                            {
                                runToolStripMenuItem.Enabled = false;
                                toolStripButton4.Enabled = false;

                                stopToolStripMenuItem.Enabled = true;
                                stop_ToolStripMenuItem.Enabled = true;
                                toolStripButton5.Enabled = true;

                                toolStripButton1.Enabled = false;
                                restore_ToolStripMenuItem.Enabled = false;
                                restoreToolStripMenuItem1.Enabled = false;
                            }

                            // Running rows show the short status in column 4 and the running icon
                            // at index 0.
                            li.SubItems[4].Text = row["CurrentShortStatus"].ToString();
                            ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ForeColor = Color.Black;

                            li.ImageIndex = 0;

                            // SubItems[5] is "0" on the first tick that sees the task running,
                            // because the idle branch below writes "0". On that tick the bar
                            // resets to 0 % and, for the selected task, the log list is cleared so
                            // the new run's lines start fresh. Later ticks take the percentage
                            // branch.
                            if (li.SubItems[5].Text == "0")
                            {
                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == row["TaskId"].ToString())
                                {
                                    listView2.Items.Clear();
                                }

                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = row["CurrentShortStatus"].ToString() + " (0 %)";
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = 0;

                                if (listViewHost1.SelectedItems.Count > 0 && li.SubItems[8].Text == listViewHost1.SelectedItems[0].SubItems[8].Text)
                                {
                                    progressBarEx1.Value = 0;
                                    progressBarEx1.Text = "0 %";
                                    groupBox1.Text = Resources.Common_Message5 + @" ";
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else
                            {
                                // Percentage of progress. Example: value 37 and maximum 200 give
                                // 18.5, and Convert.ToInt32 rounds half to even, so 18 % is shown.
                                // A maximum of 0 leaves 0 % rather than dividing by zero.
                                double val = Convert.ToInt32(row["ProgressbarValue"]);
                                double max = Convert.ToInt32(row["ProgressbarMaximum"]);

                                double percent = 0;
                                if (max > 0)
                                {
                                    percent = (val * 100) / max;
                                }

                                // Caps the percentage so a value above the maximum still shows 100
                                // %.
                                if(percent > 100)
                                {
                                    percent = 100;
                                }

                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Aqua;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = row["CurrentShortStatus"].ToString() + @" (" + Convert.ToInt32(percent).ToString() + " %)";
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = Convert.ToInt32(percent);

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = Convert.ToInt32(percent).ToString() + " %";
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Aqua;
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + row["CurrentStatus"].ToString()
                                                                + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            // Marks the row as seen running, so the next tick skips the 0 % reset
                            // above.
                            li.SubItems[5].Text = "1";
                            break;
                        }
                        else
                        {
                            // The selected task is idle: Run is enabled and Stop disabled. Restore
                            // is enabled only when LastBackupStatus is above 0.
                            if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == row["TaskId"].ToString())
                            {
                                runToolStripMenuItem.Enabled = true;
                                toolStripButton4.Enabled = true;

                                stopToolStripMenuItem.Enabled = false;
                                stop_ToolStripMenuItem.Enabled = false;

                                toolStripButton5.Enabled = false;

                                if (Convert.ToByte(row["LastBackupStatus"]) > 0)
                                {
                                    toolStripButton1.Enabled = true;
                                    restore_ToolStripMenuItem.Enabled = true;
                                    restoreToolStripMenuItem1.Enabled = true;
                                }                                
                                else
                                {
                                    toolStripButton1.Enabled = false;
                                    restore_ToolStripMenuItem.Enabled = false;
                                    restoreToolStripMenuItem1.Enabled = false;
                                }
                            }

                            ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ShowPercentage = false;
                            ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ForeColor = Color.White;
                            // Resets the running marker, so a later start is detected again as a
                            // first running tick.
                            li.SubItems[5].Text = "0";
                            if (li.SubItems[2].Text == "manually")
                            {
                                li.ImageIndex = 2;
                            }
                            else
                            {
                                li.ImageIndex = 1;
                            }

                            
                            // Bar look by LastRunStatus. 0 clears the text and empties the bar. 2
                            // and 21 fill it green to 100. 1, 4, 11 and 41 fill it red. 3, 5, 31
                            // and 51 fill it orange. For the codes that fill red or orange, a
                            // maximum of 0 is raised to 100 before the value is set to it, so the
                            // bar shows full. Any other code leaves the bar as it was. For the
                            // selected task the detail bar copies the result, and the caption adds
                            // ExecuteDuration for codes 2, 3, 5, 21, 31 and 51 only.
                            if (Convert.ToByte(row["LastRunStatus"]) == 0)
                            {
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = @"";
                                li.SubItems[4].Text = @"";
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Green;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = 0;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = 100;
                                    progressBarEx1.Value = 0;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Green;
                                    groupBox1.Text = Resources.Common_Message5 + @" ";
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 1)
                            {
                                // Red group: the status text goes to both column 4 and the
                                // embedded bar.
                                li.SubItems[4].Text = Resources.Common_StatusMessage1;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage1;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Red;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Red;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage1;
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 2)
                            {
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage2;
                                // Green group: the bar is set straight to 100 of 100, regardless
                                // of its earlier maximum.
                                li.SubItems[4].Text = Resources.Common_StatusMessage2;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Green;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = 100;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = 100;
                                    progressBarEx1.Value = 100;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Green;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage2
                                                                  + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 3)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage3;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage3;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Orange;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Orange;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage3
                                                               + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 4)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage5;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage5;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Red;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Red;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage5;
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 5)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage4;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage4;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Orange;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Orange;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage4
                                                                  + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 11)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage10;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage10;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Red;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Red;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage10;
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 21)
                            {
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage6;
                                li.SubItems[4].Text = Resources.Common_StatusMessage6;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Green;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = 100;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = 100;
                                    progressBarEx1.Value = 100;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Green;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage6
                                                                  + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 31)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage7;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage7;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Orange;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Orange;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage7
                                                                  + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 41)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage9;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage9;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Red;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Red;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage9;
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            else if (Convert.ToByte(row["LastRunStatus"]) == 51)
                            {
                                li.SubItems[4].Text = Resources.Common_StatusMessage8;
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Text = Resources.Common_StatusMessage8;
                                if (((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum == 0)
                                {
                                    ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum = 100;
                                }
                                ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                ((ProgressODoom.JavaProgressPainter)((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).ProgressPainter).Color = Color.Orange;

                                if (listViewHost1.SelectedItems.Count > 0 && listViewHost1.SelectedItems[0].SubItems[8].Text == li.SubItems[8].Text)
                                {
                                    progressBarEx1.Text = @"";
                                    progressBarEx1.Maximum = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Maximum;
                                    progressBarEx1.Value = ((ProgressODoom.ProgressBarEx)listViewHost1.GetEmbeddedControl(3, iter)).Value;
                                    ((ProgressODoom.JavaProgressPainter)progressBarEx1.ProgressPainter).Color = Color.Orange;
                                    groupBox1.Text = Resources.Common_Message5 + @" " + Resources.Common_StatusMessage8
                                                                  + @"    |    " + Resources.Common_Message6 + @" " + row["ExecuteDuration"].ToString();
                                    splitContainer2.SplitterDistance = 40;
                                }
                            }
                            // Leaves the status loop once the matching row has been applied, so a
                            // duplicate TaskId later in the table has no effect.
                            break;
                        }                        
                    }
                }
                // Advances once per list row whether or not a status row matched, so iter keeps
                // matching the row index used by the embedded bars.
                iter++;
            }

            // Log lines are appended only for the selected task, and only while every line already
            // shown belongs to that task.
            bool flagToUpdate = true;
            lock (locker_DS_Log)
            {
                if (listViewHost1.SelectedItems.Count > 0)
                {
                    // SubItems[2] of each log line holds its TaskId, hidden because listView2 has
                    // two columns. One foreign line means the selection changed, so the list is
                    // cleared and nothing is appended until the next tick.
                    foreach (ListViewItem li in listView2.Items)
                    {
                        if (li.SubItems[2].Text != listViewHost1.SelectedItems[0].SubItems[8].Text)
                        {
                            listView2.Items.Clear();
                            flagToUpdate = false;
                            break;
                        }
                    }
                    // DS_Log is read without a null check. If no fetch has stored it yet, the
                    // exception ends this call and Invoke returns it to UpdateResults, which drops
                    // it.
                    if (DS_Log.Tables[0].Rows.Count > 0)
                    {
                        if (flagToUpdate)
                        {
                            for (int i = 0; i < DS_Log.Tables[0].Rows.Count; i++)
                            {

                                // Each log row becomes a time stamp plus a ">>>" text sub-item.
                                // The text colour follows the Status column: start_stop green,
                                // warning orange, error red, info blue, anything else the default.
                                ListViewItem li = new ListViewItem();
                                li.UseItemStyleForSubItems = false;
                                li.Text = DS_Log.Tables[0].Rows[i]["DateTime"].ToString();
                                li.SubItems.Add(@">>>  " + DS_Log.Tables[0].Rows[i]["Text"].ToString());
                                // UseItemStyleForSubItems was turned off just above, which is what
                                // lets this per-sub-item colour show.
                                if (DS_Log.Tables[0].Rows[i]["Status"].ToString() == @"start_stop")
                                {
                                    li.SubItems[1].ForeColor = Color.Green;
                                }
                                else if (DS_Log.Tables[0].Rows[i]["Status"].ToString() == @"warning")
                                {
                                    li.SubItems[1].ForeColor = Color.Orange;
                                }
                                else if (DS_Log.Tables[0].Rows[i]["Status"].ToString() == @"error")
                                {
                                    li.SubItems[1].ForeColor = Color.Red;
                                }
                                else if (DS_Log.Tables[0].Rows[i]["Status"].ToString() == @"info")
                                {
                                    li.SubItems[1].ForeColor = Color.Blue;
                                }
                                li.SubItems.Add(DS_Log.Tables[0].Rows[i]["TaskId"].ToString());
                                listView2.Items.Add(li);
                            }
                            
                            // Selecting and focusing the last line, then scrolling to it, keeps
                            // the newest entry in view. It is deselected again so no line stays
                            // highlighted.
                            listView2.Items[listView2.Items.Count - 1].Selected = true;
                            listView2.Items[listView2.Items.Count - 1].Focused = true;
                            listView2.EnsureVisible(listView2.Items.Count - 1);
                            listView2.Items[listView2.Items.Count - 1].Selected = false;
                            listView2.Items[listView2.Items.Count - 1].Focused =false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A new selection collapses the detail panel, empties the log list and the cached log
        /// rows, and queues a fetch at once instead of waiting for the next tick. The extra 1L in
        /// the work item is the only difference from the timer's request.
        /// </summary>
        private void listViewHost1_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                splitContainer2.SplitterDistance = 0;
                listView2.Items.Clear();
                // Until the first DoWork has stored DS_Log it is null. This line then throws, the
                // catch below swallows it, and no fetch is queued here, so the timer's next tick
                // does the fetch.
                DS_Log.Tables[0].Rows.Clear();
                if (readyToGetNextUpdate)
                {
                    readyToGetNextUpdate = false;
                    if (listViewHost1.SelectedItems.Count > 0)
                    {
                        // Sends a log count of 0, because listView2 was cleared two lines above.
                        object[] objs = { listViewHost1.SelectedItems[0].SubItems[8].Text, listView2.Items.Count, 1L};
                        ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork), objs);
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(new WaitCallback(DoWork), null);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Gives column 0 whatever width the other three columns leave. Example: a width of 800
        /// with other columns of 150, 150 and 200 leaves 800 - 500 - 10 = 290.
        /// </summary>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            listViewHost1.Columns[0].Width = listViewHost1.Width - listViewHost1.Columns[1].Width - listViewHost1.Columns[2].Width - listViewHost1.Columns[3].Width - 10;
        }
       
        /// <summary>
        /// Asks the service to cancel the selected task by adding its id through Save_CancelList.
        /// The row changes state on a later refresh, when IsBackuping turns false.
        /// </summary>
        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            if (listViewHost1.SelectedItems.Count > 0)
            {
                _client.Save_CancelList(listViewHost1.SelectedItems[0].SubItems[8].Text);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Queues the selected task for a manual start. The service is asked first whether it has a
        /// Windows shutdown pending, and if so the start is refused with a message.
        /// </summary>
        private void runToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            if (_client.GetStatusOfShutdownWindows())
            {
                MessageBox.Show(Resources.Common_Message9, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Cursor = Cursors.Default;
                return;
            }

            if (listViewHost1.SelectedItems.Count > 0)
            {
                // The id is taken from hidden column 8, so the service receives the DS_Main row id
                // rather than the display name.
                _client.Save_ManualStartList(listViewHost1.SelectedItems[0].SubItems[8].Text);
            }
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Opens a modeless explorer for the selected task. TaskDirection decides the window type.
        /// </summary>
        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            if (listViewHost1.SelectedItems.Count > 0)
            {
                // Stays 0 if no DS_Main row has the selected id, so the folder explorer is used.
                byte taskDirection = 0;
                foreach (DataRow row in DS_Main.Tables[0].Rows)
                {
                    if (row["Id"].ToString() == listViewHost1.SelectedItems[0].SubItems[8].Text)
                    {
                        taskDirection = Convert.ToByte(row["TaskDirection"]);
                        break;
                    }
                }
                // 1 opens the FTP explorer. Every other value opens the folder explorer. Both get
                // DS_Main, the task name and the shared icon collection.
                if (taskDirection == 1)
                {
                    ExplorerFtpForm eFrm = new ExplorerFtpForm(DS_Main, listViewHost1.SelectedItems[0].Text, ref col);
                    eFrm.Show();
                }
                else
                {
                    ExplorerFolderForm eFrm = new ExplorerFolderForm(DS_Main, listViewHost1.SelectedItems[0].Text, ref col);
                    eFrm.Show();
                }
            }
        }

        /// <summary>
        /// New task of the backup kind. The dialog is opened in create mode with an empty name and
        /// adds its row to DS_Main. Saving, committing and reselecting follow the edit flow, and
        /// the new task is selected by the name the dialog reports.
        /// </summary>
        private void toolStripSplitButton1_ButtonClick(object sender, EventArgs e)
        {
            ProfileBackupForm pbFrm = new ProfileBackupForm(false, DS_Main, "");
            if (pbFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if (_client.Save_DS_Main(DS_Main))
                    {
                        DS_Main.AcceptChanges();

                        Load_ListViewHost1();

                        String taskSelName;
                        taskSelName = pbFrm.GetTaskName;
                        if (listViewHost1.Items.Count > 0)
                        {
                            foreach (ListViewItem iLvwi in listViewHost1.Items)
                            {
                                if (iLvwi.Text == taskSelName)
                                {
                                    iLvwi.Selected = true;
                                    iLvwi.Focused = true;
                                    iLvwi.EnsureVisible();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        DS_Main.RejectChanges();
                    }
                }
                catch (Exception ex)
                {
                    DS_Main.RejectChanges();
                    MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            pbFrm.Dispose();
        }

        /// <summary>
        /// New task of the sync kind, the same flow as above using ProfileSyncForm.
        /// </summary>
        private void toolStripMenuItem3_Click(object sender, EventArgs e)
        {
            ProfileSyncForm psFrm = new ProfileSyncForm(false, DS_Main, "");
            if (psFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    if (_client.Save_DS_Main(DS_Main))
                    {
                        DS_Main.AcceptChanges();

                        Load_ListViewHost1();

                        String taskSelName;
                        taskSelName = psFrm.GetTaskName;
                        if (listViewHost1.Items.Count > 0)
                        {
                            foreach (ListViewItem iLvwi in listViewHost1.Items)
                            {
                                if (iLvwi.Text == taskSelName)
                                {
                                    iLvwi.Selected = true;
                                    iLvwi.Focused = true;
                                    iLvwi.EnsureVisible();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        DS_Main.RejectChanges();
                    }
                }
                catch (Exception ex)
                {
                    DS_Main.RejectChanges();
                    MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            psFrm.Dispose();
        }

        /// <summary>
        /// General settings dialog, page 0. On OK only the changed rows are sent, and the service's
        /// returned set replaces the local one. A null result or an exception rolls back the local
        /// edits. HistoryNumberRows is then re-read and ApplyCommonSettings runs. Cancel also rolls
        /// back any edits the dialog left in the shared set.
        /// </summary>
        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            DataSet DS_AddData = new DataSet();
            SettingsForm setFrm = new SettingsForm(DS_ServiceSettings, 0);
            if (setFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    DS_AddData = setFrm.Get_DS_ServiceSettings;
                    if (DS_AddData != null)
                    {
                        // GetChanges returns null when nothing was edited, which skips the save
                        // call.
                        DS_AddData = DS_AddData.GetChanges();
                        if (DS_AddData != null)
                        {
                            try
                            {
                                // The service's returned DataSet becomes DS_ServiceSettings, so
                                // later lookups read the stored values.
                                DS_AddData = _client.Save_DS_ServiceSettings(DS_AddData);
                            }
                            catch (Exception) { DS_AddData = null; }
                            if (DS_AddData != null)
                            {
                                DS_ServiceSettings = DS_AddData;
                            }
                            else
                            {
                                DS_ServiceSettings.RejectChanges();
                            }

                            // Re-read here because the history row count can change on this page.
                            // commonToolStripMenuItem_Click opens the same page without this step.
                            System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("HistoryNumberRows");
                            if (rowDS_ServiceSettings != null)
                            { HistoryNumberRows = Convert.ToInt32(rowDS_ServiceSettings["Value"]); }
                        }
                    }
                    
                }
                catch { }

                // Runs after OK even when the save failed, applying whatever DS_ServiceSettings
                // now holds.
                ApplyCommonSettings();
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }            
        }

        
        /// <summary>
        /// Toggles sound alarms. The client flag is flipped, the icon and menu mark follow it, the
        /// change is written into the "GlobalStatusSoundNotification" row, and only that change is
        /// saved. The menu item has Checked set here from the flag, so it matches the flag
        /// afterwards.
        /// </summary>
        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            if (!_client.StatusSoundNotification)
            {
                _client.StatusSoundNotification = true;
                toolStripButton9.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "soundntfon32.png"));
                SoundNtfToolStripMenuItem.Checked = true;

                
            }
            else
            {
                _client.StatusSoundNotification = false;
                toolStripButton9.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "soundntfoff32.png"));
                SoundNtfToolStripMenuItem.Checked = false;
            }

            // If the row is missing, the flag is still flipped locally but nothing reaches the
            // settings.
            System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusSoundNotification");
            if (rowDS_ServiceSettings != null)
            { rowDS_ServiceSettings["Value"]= _client.StatusSoundNotification;
            }


            // Only the edited row is sent. A null result or a thrown exception rolls the row back
            // while the client flag keeps its new value.
            System.Data.DataSet DS_Temp = DS_ServiceSettings.GetChanges();
            try
            {
                DS_Temp = _client.Save_DS_ServiceSettings(DS_Temp);
            }
            catch (Exception) { DS_Temp = null; }
            if (DS_Temp != null)
            {
                DS_ServiceSettings = DS_Temp;
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }
            
        }

        
        /// <summary>
        /// Tray balloon toggle, the same flow as the sound toggle with
        /// "GlobalStatusTrayNotification". CheckOnClick flips the mark before this runs, and the
        /// assignment below sets it from the flag again.
        /// </summary>
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (!_client.StatusTrayNotification)
            {
                _client.StatusTrayNotification = true;
                toolStripButton10.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "trayntfon32.png"));
                trayNtfToolStripMenuItem.Checked = true;

                
            }
            else
            {
                _client.StatusTrayNotification = false;
                toolStripButton10.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "trayntfoff32.png"));
                trayNtfToolStripMenuItem.Checked = false;
            }


            System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusTrayNotification");
            if (rowDS_ServiceSettings != null)
            {
                rowDS_ServiceSettings["Value"] = _client.StatusTrayNotification;
            }


            System.Data.DataSet DS_Temp = DS_ServiceSettings.GetChanges();
            try
            {
                DS_Temp = _client.Save_DS_ServiceSettings(DS_Temp);
            }
            catch (Exception) { DS_Temp = null; }
            if (DS_Temp != null)
            {
                DS_ServiceSettings = DS_Temp;
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }
        }

       
        /// <summary>
        /// E-mail notification toggle, the same flow with "GlobalStatusEmailNotification".
        /// </summary>
        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            if (!_client.StatusEmailNotification)
            {
                _client.StatusEmailNotification = true;
                toolStripButton8.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "emailntfon32.png"));
                emailNtfToolStripMenuItem.Checked = true;
                
            }
            else
            {
                _client.StatusEmailNotification = false;
                toolStripButton8.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "emailntfoff32.png"));
                emailNtfToolStripMenuItem.Checked = false;
            }

            System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusEmailNotification");
            if (rowDS_ServiceSettings != null)
            {
                rowDS_ServiceSettings["Value"] = _client.StatusEmailNotification;
            }

            
            System.Data.DataSet DS_Temp = DS_ServiceSettings.GetChanges();
            try
            {
                DS_Temp = _client.Save_DS_ServiceSettings(DS_Temp);
            }
            catch (Exception) { DS_Temp = null; }
            if (DS_Temp != null)
            {
                DS_ServiceSettings = DS_Temp;
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }
        }

       
        /// <summary>
        /// SMS notification toggle, the same flow with "GlobalStatusSmsNotification".
        /// </summary>
        private void toolStripButton15_Click(object sender, EventArgs e)
        {
            if (!_client.StatusSmsNotification)
            {
                _client.StatusSmsNotification = true;
                toolStripButton15.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "smsntfon32.png"));
                smsNtfToolStripMenuItem.Checked = true;
                
            }
            else
            {
                _client.StatusSmsNotification = false;
                toolStripButton15.Image = System.Drawing.Image.FromFile(System.IO.Path.Combine(Application.StartupPath, "Images", "smsntfoff32.png"));
                smsNtfToolStripMenuItem.Checked = false;
            }

            System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("GlobalStatusSmsNotification");
            if (rowDS_ServiceSettings != null)
            {
                rowDS_ServiceSettings["Value"] = _client.StatusSmsNotification;
            }


            System.Data.DataSet DS_Temp = DS_ServiceSettings.GetChanges();
            try
            {
                DS_Temp = _client.Save_DS_ServiceSettings(DS_Temp);
            }
            catch (Exception) { DS_Temp = null; }
            if (DS_Temp != null)
            {
                DS_ServiceSettings = DS_Temp;
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }
        }

        /// <summary>
        /// Restore request for the selected task. It is refused while a shutdown is pending, then
        /// confirmed with the user.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e)
        {
            if (_client.GetStatusOfShutdownWindows())
            {
                MessageBox.Show(Resources.Common_Message9, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Cursor = Cursors.Default;
                return;
            }

            if (MessageBox.Show(Resources.Common_Message7, "Aldaro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
            {
                Cursor = Cursors.WaitCursor;
                if (listViewHost1.SelectedItems.Count > 0)
                {
                    // Restore goes through the same manual-start list as Run, with a fixed prefix
                    // in front of the task id.
                    _client.Save_ManualStartList("<%rst%>" + listViewHost1.SelectedItems[0].SubItems[8].Text);
                }
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Pool-thread alarm poll. It fetches queued tray messages every tick and shows them only
        /// when tray notifications are on. When they are off, the returned list is dropped.
        /// </summary>
        private void timerAlarmTrayNotifications_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped first so that a long batch of balloons and sleeps cannot overlap the
                // next Elapsed event. It is restarted after the catch, so an exception does not
                // end polling.
                timerAlarmTrayNotifications.Stop();
                List<String> trayAlarms = _client.Get_AlarmTray();
                // Count is read before the flag, so a null list throws and is caught, and the
                // timer is still restarted.
                if (trayAlarms.Count > 0 && _client.StatusTrayNotification)
                {
                    foreach (String item in trayAlarms)
                    {
                        trayIcon.ShowBalloonTip(2000, "Aldaro", item, ToolTipIcon.Info);
                        // Each balloon is requested for 2000 ms and the thread then waits 2000 ms,
                        // so consecutive messages appear one after another rather than replacing
                        // each other at once.
                        Thread.Sleep(2000);
                    }
                }
            }
            catch {}
            timerAlarmTrayNotifications.Start();
        }

        /// <summary>
        /// Pool-thread sound poll. Each returned item is a sound location given to SoundPlayer.
        /// </summary>
        private void timerAlarmSoundNotifications_Tick(object sender, EventArgs e)
        {
            try
            {
                timerAlarmSoundNotifications.Stop();

                List<String> soundAlarms = _client.Get_AlarmSound();
                if (soundAlarms.Count > 0 && _client.StatusSoundNotification)
                {
                    foreach (String item in soundAlarms)
                    {
                       // PlaySync blocks until the sound finishes, and a one-second pause follows.
                       // A bad location throws out of the loop, and the remaining items of that
                       // batch are skipped.
                       SoundPlayer simpleSound = new SoundPlayer(item);
                       simpleSound.PlaySync();
                       Thread.Sleep(1000);
                    }
                }
            }
            catch { }
            timerAlarmSoundNotifications.Start();
        }

        private void emailNtfToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shared by the File menu and the tray menu. fagAppExit makes the close skip tray
        /// minimizing and the confirmation.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            fagAppExit = true;
            Close();
        }

        /// <summary>
        /// General settings page 0, the same save flow as toolStripButton6_Click except that
        /// HistoryNumberRows is not re-read.
        /// </summary>
        private void commonToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataSet DS_AddData = new DataSet();
            SettingsForm setFrm = new SettingsForm(DS_ServiceSettings, 0);
            if (setFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    DS_AddData = setFrm.Get_DS_ServiceSettings;
                    if (DS_AddData != null)
                    {
                        DS_AddData = DS_AddData.GetChanges();
                        if (DS_AddData != null)
                        {
                            try
                            {
                                DS_AddData = _client.Save_DS_ServiceSettings(DS_AddData);
                            }
                            catch (Exception) { DS_AddData = null; }
                            if (DS_AddData != null)
                            {
                                DS_ServiceSettings = DS_AddData;
                            }
                            else
                            {
                                DS_ServiceSettings.RejectChanges();
                            }
                        }
                    }
                    
                }
                catch { }                

                ApplyCommonSettings();
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }


        }

        /// <summary>
        /// Settings dialog opened on page 1, with the same save-or-rollback flow.
        /// </summary>
        private void sMTPSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataSet DS_AddData = new DataSet();
            SettingsForm setFrm = new SettingsForm(DS_ServiceSettings, 1);
            if (setFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    DS_AddData = setFrm.Get_DS_ServiceSettings;
                    if (DS_AddData != null)
                    {
                        DS_AddData = DS_AddData.GetChanges();
                        if (DS_AddData != null)
                        {
                            try
                            {
                                DS_AddData = _client.Save_DS_ServiceSettings(DS_AddData);
                            }
                            catch (Exception) { DS_AddData = null; }
                            if (DS_AddData != null)
                            {
                                DS_ServiceSettings = DS_AddData;
                            }
                            else
                            {
                                DS_ServiceSettings.RejectChanges();
                            }
                        }
                    }
                    
                }
                catch { }

                ApplyCommonSettings();
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }
        }

        /// <summary>
        /// Settings dialog opened on page 2, with the same save-or-rollback flow.
        /// </summary>
        private void sMSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DataSet DS_AddData = new DataSet();
            SettingsForm setFrm = new SettingsForm(DS_ServiceSettings, 2);
            if (setFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    DS_AddData = setFrm.Get_DS_ServiceSettings;
                    if (DS_AddData != null)
                    {
                        DS_AddData = DS_AddData.GetChanges();
                        if (DS_AddData != null)
                        {
                            try
                            {
                                DS_AddData = _client.Save_DS_ServiceSettings(DS_AddData);
                            }
                            catch (Exception) { DS_AddData = null; }
                            if (DS_AddData != null)
                            {
                                DS_ServiceSettings = DS_AddData;
                            }
                            else
                            {
                                DS_ServiceSettings.RejectChanges();
                            }
                        }
                    }
                    
                }
                catch { }

                ApplyCommonSettings();
            }
            else
            {
                DS_ServiceSettings.RejectChanges();
            }
        }

        /// <summary>
        /// Queues every listed task for a manual start, one Save_ManualStartList call per row in
        /// list order. Nothing is queued if a shutdown is pending.
        /// </summary>
        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            if (_client.GetStatusOfShutdownWindows())
            {
                MessageBox.Show(Resources.Common_Message9, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Cursor = Cursors.Default;
                return;
            }
            if (listViewHost1.Items.Count > 0)
            {
                // No error handling: an exception part-way through leaves the earlier tasks queued
                // and the wait cursor showing.
                foreach(ListViewItem item in listViewHost1.Items)
                {
                    _client.Save_ManualStartList(item.SubItems[8].Text);   
                }
            }
            Cursor = Cursors.Default;
        }
               

        private void toolStripButton13_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Copies the selected task's row under a free name "&lt;name&gt; (n)". The copy keeps
        /// every column except Id, which comes from the new row's own default. The set is then
        /// saved, the list rebuilt and the copy selected.
        /// </summary>
        private void cloneProfileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (listViewHost1.SelectedItems.Count > 0)
            {
                foreach (DataRow row in DS_Main.Tables[0].Rows)
                {
                    if (row["Id"].ToString() == listViewHost1.SelectedItems[0].SubItems[8].Text)
                    {
                        // The new row is detached until Rows.Add. Its Id column already holds the
                        // table's default for a new row.
                        DataRow rowClone = DS_Main.Tables[0].NewRow();
                        try
                        {
                            

                            // The Id is read before ItemArray overwrites everything, then written
                            // back. If that default is DBNull, the conversion throws and the catch
                            // rolls back.
                            Int64 idTask = Convert.ToInt64(rowClone["Id"]);
                            rowClone.ItemArray = row.ItemArray;

                            String nameTask = rowClone["Name"].ToString();
                            rowClone["Id"] = idTask;
                            bool flagFind = false;

                            bool flagCont = true;
                            int copyNumber = 0;

                            // Tries n = 1, 2, ... until no row has that name. Example: with
                            // "Daily" and "Daily (1)" present, cloning "Daily" yields "Daily (2)".
                            // The search compares full names, so cloning "Daily (1)" yields "Daily
                            // (1) (1)".
                            while (flagCont)
                            {
                                copyNumber++;
                                flagFind = false;
                                foreach (DataRow rowCheck in DS_Main.Tables[0].Rows)
                                {
                                    if (rowCheck["Name"].ToString() == nameTask + " (" + copyNumber.ToString() + ")")
                                    {
                                        flagFind = true;
                                        break;
                                    }
                                }

                                if (!flagFind)
                                {
                                    flagCont = false;
                                    nameTask = nameTask + " (" + copyNumber.ToString() + ")";
                                }
                            }
                            if (!flagFind)
                            {
                                rowClone["Name"] = nameTask;
                            }

                            // Adding a row to the table being enumerated means the loop must end,
                            // hence the break after the save.
                            DS_Main.Tables[0].Rows.Add(rowClone);
                            
                            if (_client.Save_DS_Main(DS_Main))
                            {
                                DS_Main.AcceptChanges();

                                Load_ListViewHost1();

                                if (listViewHost1.Items.Count > 0)
                                {
                                    foreach (ListViewItem iLvwi in listViewHost1.Items)
                                    {
                                        if (iLvwi.Text == nameTask)
                                        {
                                            iLvwi.Selected = true;
                                            iLvwi.Focused = true;
                                            iLvwi.EnsureVisible();
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DS_Main.RejectChanges();
                            }
                            break;
                        }
                        catch (Exception ex)
                        {
                            DS_Main.RejectChanges();
                            MessageBox.Show(ex.Message, "Aldaro", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After a successful registration dialog, flagTr is re-read so AboutForm and later checks
        /// use the new value.
        /// </summary>
        private void registrationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RegForm regFrm = new RegForm(_client, DS_ServiceSettings);
            if (regFrm.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    flagTr = _client.Get_StartTrn();
                }
                catch { }
            }
            regFrm.Dispose();
        }

        /// <summary>
        /// Passes the current flagTr so the About dialog can reflect it.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutForm aFrm = new AboutForm(flagTr);
            aFrm.ShowDialog();
        }

        /// <summary>
        /// Tray-menu Restore. ShowWindow acts only when the window was hidden to the tray.
        /// </summary>
        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowWindow();
            Activate();
        }
       
        /// <summary>
        /// Reverses MainForm_Resize: shows the hidden form, sets the window back to Normal and
        /// clears minimizedToTray.
        /// </summary>
        public void ShowWindow()
        {
            if (minimizedToTray)
            {
                Show();
                Activate();
                WindowState = FormWindowState.Normal;
                minimizedToTray = false;
            }
        }

        /// <summary>
        /// Hiding on minimize happens only while the tray icon is visible. Without it, a hidden
        /// window would have no way back.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized && trayIcon.Visible)
            {
                Hide();
                minimizedToTray = true;
            }
        }

        /// <summary>
        /// Minimizing triggers MainForm_Resize, which hides the window to the tray if the icon is
        /// shown.
        /// </summary>
        private void minimizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Shows Restore or Minimize in the tray menu depending on the current window state, never
        /// both.
        /// </summary>
        private void trayContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                restoreToolStripMenuItem.Visible = true;
                minimizeToolStripMenuItem.Visible = false;
            }
            else
            {
                restoreToolStripMenuItem.Visible = false;
                minimizeToolStripMenuItem.Visible = true;
            }
        }

        /// <summary>
        /// Runs at most once per process, because the first line disables the timer and nothing in
        /// this form enables it again. On certain weekday and day-of-month pairs it asks the
        /// service via Get_Flagtmr, and on true it opens NagForm with flagTr = -1. Cancel in that
        /// dialog exits the application.
        /// </summary>
        private void timerTmr_Tick(object sender, EventArgs e)
        {
            
            // Disabled before the checks, so a modal dialog below cannot be stacked by further
            // ticks.
            timerTmr.Enabled = false;
            try
            {
                // Both the weekday and the day-of-month must match. For example, the 6th only
                // counts when it falls on a Monday or a Thursday.
                if ((DateTime.Today.DayOfWeek == DayOfWeek.Monday || DateTime.Today.DayOfWeek == DayOfWeek.Thursday) && (DateTime.Today.Day == 1 ||
                    DateTime.Today.Day == 6 || DateTime.Today.Day == 10 || DateTime.Today.Day == 17))
                {
                    if (_client.Get_Flagtmr())
                    {
                        flagTr = -1;
                        NagForm nagFrm = new NagForm(flagTr);
                        if (nagFrm.ShowDialog() == DialogResult.Cancel)
                        {
                            fagAppExit = true;
                            Close();
                        }
                    }                                        
                }


                if (DateTime.Today.DayOfWeek == DayOfWeek.Wednesday && (DateTime.Today.Day == 3 ||
                    DateTime.Today.Day == 8 || DateTime.Today.Day == 13 || DateTime.Today.Day == 22))
                {
                    if (_client.Get_Flagtmr())
                    {
                        flagTr = -1;
                        NagForm nagFrm = new NagForm(flagTr);
                        if (nagFrm.ShowDialog() == DialogResult.Cancel)
                        {
                            fagAppExit = true;
                            Close();
                        }
                    }
                }

                if (DateTime.Today.DayOfWeek == DayOfWeek.Saturday && (DateTime.Today.Day == 7 ||
                    DateTime.Today.Day == 16 || DateTime.Today.Day == 23 || DateTime.Today.Day == 27))
                {
                    // Here flagTr is set to -1 before Get_Flagtmr is consulted, so it changes even
                    // when the service returns false.
                    flagTr = -1;
                    if (_client.Get_Flagtmr())
                    {
                        NagForm nagFrm = new NagForm(flagTr);
                        if (nagFrm.ShowDialog() == DialogResult.Cancel)
                        {
                            fagAppExit = true;
                            Close();
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies three display settings: taskbar button, tray icon and toolbar text. Each is
        /// applied only when its row exists. Any error ends the method quietly, except that the
        /// tray step has its own try so a failure there does not skip the button-text step.
        /// </summary>
        private void ApplyCommonSettings()
        {
            try
            {
                System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("ShowIconInTaskBar");
                if (rowDS_ServiceSettings != null)
                {
                    if (!Convert.ToBoolean(rowDS_ServiceSettings["Value"]))
                    {
                        ShowInTaskbar = false;
                    }
                    else
                    {
                        ShowInTaskbar = true;
                    }
                }
                try
                {
                    rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("ShowIconInSystemTray");
                    if (rowDS_ServiceSettings != null)
                    {
                        // With the tray icon turned off, the form is shown again, so a window
                        // previously hidden to the tray is not left unreachable.
                        if (!Convert.ToBoolean(rowDS_ServiceSettings["Value"]))
                        {
                            trayIcon.Visible = false;
                            this.Show();
                        }
                        else
                        {
                            trayIcon.Visible = true;
                        }
                    }
                }
                catch { }

                // Switches every toolbar button between image-only and image-plus-text in one
                // step.
                rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("ShowButtonText");
                if (rowDS_ServiceSettings != null)
                {
                    if (!Convert.ToBoolean(rowDS_ServiceSettings["Value"]))
                    {
                        toolStripSplitButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton5.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton6.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton7.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton8.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton9.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton10.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton11.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton12.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton13.DisplayStyle = ToolStripItemDisplayStyle.Image;
                        toolStripButton15.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    }
                    else
                    {
                        toolStripSplitButton1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton5.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton6.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton7.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton8.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton9.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton10.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton11.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton12.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton13.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                        toolStripButton15.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Decides whether a close really exits. A user close without fagAppExit can be turned into
        /// minimize-to-tray, or cancelled at the confirmation prompt. Every path that lets the
        /// close go ahead calls SetStatusOfBackupProcess(false) on the client, except when an
        /// exception is swallowed inside the user-close branch.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes by the system or by application code skip the prompt and go straight to the
            // client call below.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                if (!fagAppExit)
                {
                    try
                    {
                        System.Data.DataRow rowDS_ServiceSettings = DS_ServiceSettings.Tables[0].Rows.Find("OnCloseMinimizeInSystemTray");
                        if (rowDS_ServiceSettings != null)
                        {
                            // The setting alone is not enough. The tray icon must also be visible,
                            // otherwise the minimized window would be hidden with no way back.
                            if (Convert.ToBoolean(rowDS_ServiceSettings["Value"]) && this.trayIcon.Visible)
                            {
                                e.Cancel = true;
                                WindowState = FormWindowState.Minimized;
                                return;
                            }
                        }


                        // Yes lets the close continue after notifying the client. No cancels it.
                        // An exception anywhere in this block is swallowed, and the close then
                        // proceeds without the client call.
                        if (MessageBox.Show(Resources.Common_Message10, "Aldaro", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                        {
                            _client.SetStatusOfBackupProcess(false);
                        }
                        else
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                    catch { }
                }
                else
                {
                    // The exit was requested from a menu, by the load failure or by a dialog, so
                    // no prompt is shown.
                    try
                    {
                        _client.SetStatusOfBackupProcess(false);
                    }
                    catch { }
                }
            }
            else
            {
                // Any close reason other than the user, such as Windows shutting down, still
                // notifies the client.
                try
                {
                    _client.SetStatusOfBackupProcess(false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Double-clicking the tray icon restores the window the same way as the tray menu's
        /// Restore.
        /// </summary>
        private void trayIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ShowWindow();
            Activate();
         }

        /// <summary>
        /// The tray's Run item forwards to the main Run handler, so the shutdown check applies
        /// there too.
        /// </summary>
        private void runToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            runToolStripMenuItem_Click(sender, e);
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
        
        }

        private void copyToolStripMenuItem1_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Opens a modeless history window for the selected task, passing the client, its name, its
        /// id and HistoryNumberRows.
        /// </summary>
        private void toolStripButton13_Click_1(object sender, EventArgs e)
        {
            if (listViewHost1.SelectedItems.Count > 0)
            {
                bool flagDataOut = true;
                // flagDataOut stays true only when column 1 text equals Dt_Message2 exactly.
                // Column 1 holds the type label after a list rebuild and is later replaced by the
                // last-run text from each refresh.
                if (listViewHost1.SelectedItems[0].SubItems[1].Text != Resources.Dt_Message2)
                {
                    flagDataOut = false;
                }
                
                HistoryForm hForm = new HistoryForm(_client, flagDataOut, listViewHost1.SelectedItems[0].Text,
                    listViewHost1.SelectedItems[0].SubItems[8].Text, HistoryNumberRows);
                hForm.Show();
            }
        }

        /// <summary>
        /// Asks the service to shut Windows down. Any exception from the call reaches the UI
        /// unhandled, with the wait cursor still set.
        /// </summary>
        private void shutDownToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            _client.ShutDownWindows();
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// Always opens English.chm from the Help folder, whatever UI culture was chosen.
        /// </summary>
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, System.IO.Path.Combine(Application.StartupPath, "Help", "English.chm"));
        }

        /// <summary>
        /// Opens the purchase page stored in resources through the shell. Failures such as no
        /// handler for the address are swallowed.
        /// </summary>
        private void buyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(Resources.BuyPage);
            }
            catch { }
        }

        private void toolStripMenuItem4_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(Resources.HomePage);
            }
            catch { }
        }
               

    }
}
