namespace Aldaro
{
    partial class MainForm
    {
        /// <summary>
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.listViewHost1 = new Aldaro.ListViewHost();
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.contextMenuListView1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.создатьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backupToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.syncToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.changeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cloneToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.explorer_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.historyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.runAll_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.run_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stop_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restoreToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBarEx1 = new ProgressODoom.ProgressBarEx();
            this.styledBorderPainter1 = new ProgressODoom.StyledBorderPainter();
            this.javaProgressPainter1 = new ProgressODoom.JavaProgressPainter();
            this.listView2 = new Aldaro.ListViewHost();
            this.columnHeader6 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader7 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.contextMenuListView2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.profileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.syncToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.profilePropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cloneProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.importProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportProfileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.explorerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.history_toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.runAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restore_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.shutDowntoolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.commonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sMTPSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sMSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ntfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SoundNtfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.trayNtfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.emailNtfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.smsNtfToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.registrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.tmrUpdateResults = new System.Windows.Forms.Timer(this.components);
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButton1 = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton12 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton4 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton5 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton11 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton13 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton6 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton9 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton10 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton8 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton15 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton7 = new System.Windows.Forms.ToolStripButton();
            this.trayContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.restoreToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.minimizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.runAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.runToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.shutDownToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.timerTmr = new System.Windows.Forms.Timer(this.components);
            this.trayIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.contextMenuListView1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.contextMenuListView2.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.trayContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.AccessibleDescription = null;
            this.splitContainer1.AccessibleName = null;
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.BackgroundImage = null;
            this.splitContainer1.Font = null;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.AccessibleDescription = null;
            this.splitContainer1.Panel1.AccessibleName = null;
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.BackgroundImage = null;
            this.splitContainer1.Panel1.Controls.Add(this.listViewHost1);
            this.splitContainer1.Panel1.Font = null;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.AccessibleDescription = null;
            this.splitContainer1.Panel2.AccessibleName = null;
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.BackgroundImage = null;
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Panel2.Font = null;
            // 
            // listViewHost1
            // 
            this.listViewHost1.AccessibleDescription = null;
            this.listViewHost1.AccessibleName = null;
            resources.ApplyResources(this.listViewHost1, "listViewHost1");
            this.listViewHost1.BackgroundImage = null;
            this.listViewHost1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listViewHost1.ContextMenuStrip = this.contextMenuListView1;
            this.listViewHost1.Font = null;
            this.listViewHost1.FullRowSelect = true;
            this.listViewHost1.HideSelection = false;
            this.listViewHost1.MultiSelect = false;
            this.listViewHost1.Name = "listViewHost1";
            this.listViewHost1.SmallImageList = this.imageList1;
            this.listViewHost1.UseCompatibleStateImageBehavior = false;
            this.listViewHost1.View = System.Windows.Forms.View.Details;
            this.listViewHost1.SelectedIndexChanged += new System.EventHandler(this.listViewHost1_SelectedIndexChanged);
            this.listViewHost1.DoubleClick += new System.EventHandler(this.profilePropertiesToolStripMenuItem_Click);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // contextMenuListView1
            // 
            this.contextMenuListView1.AccessibleDescription = null;
            this.contextMenuListView1.AccessibleName = null;
            resources.ApplyResources(this.contextMenuListView1, "contextMenuListView1");
            this.contextMenuListView1.BackgroundImage = null;
            this.contextMenuListView1.Font = null;
            this.contextMenuListView1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.создатьToolStripMenuItem,
            this.changeToolStripMenuItem,
            this.cloneToolStripMenuItem,
            this.deleteToolStripMenuItem,
            this.toolStripSeparator9,
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.explorer_ToolStripMenuItem,
            this.historyToolStripMenuItem,
            this.toolStripSeparator10,
            this.runAll_ToolStripMenuItem,
            this.run_ToolStripMenuItem,
            this.stop_ToolStripMenuItem,
            this.restoreToolStripMenuItem1});
            this.contextMenuListView1.Name = "contextMenuListView1";
            // 
            // создатьToolStripMenuItem
            // 
            this.создатьToolStripMenuItem.AccessibleDescription = null;
            this.создатьToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.создатьToolStripMenuItem, "создатьToolStripMenuItem");
            this.создатьToolStripMenuItem.BackgroundImage = null;
            this.создатьToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.backupToolStripMenuItem1,
            this.syncToolStripMenuItem1});
            this.создатьToolStripMenuItem.Name = "создатьToolStripMenuItem";
            this.создатьToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // backupToolStripMenuItem1
            // 
            this.backupToolStripMenuItem1.AccessibleDescription = null;
            this.backupToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.backupToolStripMenuItem1, "backupToolStripMenuItem1");
            this.backupToolStripMenuItem1.BackgroundImage = null;
            this.backupToolStripMenuItem1.Name = "backupToolStripMenuItem1";
            this.backupToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.backupToolStripMenuItem1.Click += new System.EventHandler(this.toolStripSplitButton1_ButtonClick);
            // 
            // syncToolStripMenuItem1
            // 
            this.syncToolStripMenuItem1.AccessibleDescription = null;
            this.syncToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.syncToolStripMenuItem1, "syncToolStripMenuItem1");
            this.syncToolStripMenuItem1.BackgroundImage = null;
            this.syncToolStripMenuItem1.Name = "syncToolStripMenuItem1";
            this.syncToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.syncToolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // changeToolStripMenuItem
            // 
            this.changeToolStripMenuItem.AccessibleDescription = null;
            this.changeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.changeToolStripMenuItem, "changeToolStripMenuItem");
            this.changeToolStripMenuItem.BackgroundImage = null;
            this.changeToolStripMenuItem.Name = "changeToolStripMenuItem";
            this.changeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.changeToolStripMenuItem.Click += new System.EventHandler(this.profilePropertiesToolStripMenuItem_Click);
            // 
            // cloneToolStripMenuItem
            // 
            this.cloneToolStripMenuItem.AccessibleDescription = null;
            this.cloneToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.cloneToolStripMenuItem, "cloneToolStripMenuItem");
            this.cloneToolStripMenuItem.BackgroundImage = null;
            this.cloneToolStripMenuItem.Name = "cloneToolStripMenuItem";
            this.cloneToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.cloneToolStripMenuItem.Click += new System.EventHandler(this.cloneProfileToolStripMenuItem_Click);
            // 
            // deleteToolStripMenuItem
            // 
            this.deleteToolStripMenuItem.AccessibleDescription = null;
            this.deleteToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.deleteToolStripMenuItem, "deleteToolStripMenuItem");
            this.deleteToolStripMenuItem.BackgroundImage = null;
            this.deleteToolStripMenuItem.Name = "deleteToolStripMenuItem";
            this.deleteToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.deleteToolStripMenuItem.Click += new System.EventHandler(this.deleteProfileToolStripMenuItem_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.AccessibleDescription = null;
            this.toolStripSeparator9.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.AccessibleDescription = null;
            this.importToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.importToolStripMenuItem, "importToolStripMenuItem");
            this.importToolStripMenuItem.BackgroundImage = null;
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.AccessibleDescription = null;
            this.exportToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.exportToolStripMenuItem, "exportToolStripMenuItem");
            this.exportToolStripMenuItem.BackgroundImage = null;
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // explorer_ToolStripMenuItem
            // 
            this.explorer_ToolStripMenuItem.AccessibleDescription = null;
            this.explorer_ToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.explorer_ToolStripMenuItem, "explorer_ToolStripMenuItem");
            this.explorer_ToolStripMenuItem.BackgroundImage = null;
            this.explorer_ToolStripMenuItem.Name = "explorer_ToolStripMenuItem";
            this.explorer_ToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.explorer_ToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton11_Click);
            // 
            // historyToolStripMenuItem
            // 
            this.historyToolStripMenuItem.AccessibleDescription = null;
            this.historyToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.historyToolStripMenuItem, "historyToolStripMenuItem");
            this.historyToolStripMenuItem.BackgroundImage = null;
            this.historyToolStripMenuItem.Name = "historyToolStripMenuItem";
            this.historyToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.historyToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton13_Click_1);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.AccessibleDescription = null;
            this.toolStripSeparator10.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            // 
            // runAll_ToolStripMenuItem
            // 
            this.runAll_ToolStripMenuItem.AccessibleDescription = null;
            this.runAll_ToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.runAll_ToolStripMenuItem, "runAll_ToolStripMenuItem");
            this.runAll_ToolStripMenuItem.BackgroundImage = null;
            this.runAll_ToolStripMenuItem.Name = "runAll_ToolStripMenuItem";
            this.runAll_ToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.runAll_ToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton12_Click);
            // 
            // run_ToolStripMenuItem
            // 
            this.run_ToolStripMenuItem.AccessibleDescription = null;
            this.run_ToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.run_ToolStripMenuItem, "run_ToolStripMenuItem");
            this.run_ToolStripMenuItem.BackgroundImage = null;
            this.run_ToolStripMenuItem.Name = "run_ToolStripMenuItem";
            this.run_ToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.run_ToolStripMenuItem.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
            // 
            // stop_ToolStripMenuItem
            // 
            this.stop_ToolStripMenuItem.AccessibleDescription = null;
            this.stop_ToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.stop_ToolStripMenuItem, "stop_ToolStripMenuItem");
            this.stop_ToolStripMenuItem.BackgroundImage = null;
            this.stop_ToolStripMenuItem.Name = "stop_ToolStripMenuItem";
            this.stop_ToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stop_ToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // restoreToolStripMenuItem1
            // 
            this.restoreToolStripMenuItem1.AccessibleDescription = null;
            this.restoreToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.restoreToolStripMenuItem1, "restoreToolStripMenuItem1");
            this.restoreToolStripMenuItem1.BackgroundImage = null;
            this.restoreToolStripMenuItem1.Name = "restoreToolStripMenuItem1";
            this.restoreToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.restoreToolStripMenuItem1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "start.ico");
            this.imageList1.Images.SetKeyName(1, "clock.ico");
            this.imageList1.Images.SetKeyName(2, "manually.ico");
            // 
            // splitContainer2
            // 
            this.splitContainer2.AccessibleDescription = null;
            this.splitContainer2.AccessibleName = null;
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.BackgroundImage = null;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Font = null;
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.AccessibleDescription = null;
            this.splitContainer2.Panel1.AccessibleName = null;
            resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
            this.splitContainer2.Panel1.BackgroundImage = null;
            this.splitContainer2.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer2.Panel1.Font = null;
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.AccessibleDescription = null;
            this.splitContainer2.Panel2.AccessibleName = null;
            resources.ApplyResources(this.splitContainer2.Panel2, "splitContainer2.Panel2");
            this.splitContainer2.Panel2.BackgroundImage = null;
            this.splitContainer2.Panel2.Controls.Add(this.listView2);
            this.splitContainer2.Panel2.Font = null;
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = null;
            this.groupBox1.AccessibleName = null;
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.BackgroundImage = null;
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.progressBarEx1);
            this.groupBox1.Font = null;
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            // 
            // progressBarEx1
            // 
            this.progressBarEx1.AccessibleDescription = null;
            this.progressBarEx1.AccessibleName = null;
            resources.ApplyResources(this.progressBarEx1, "progressBarEx1");
            this.progressBarEx1.BackgroundImage = null;
            this.progressBarEx1.BorderPainter = this.styledBorderPainter1;
            this.progressBarEx1.Font = null;
            this.progressBarEx1.MarqueePercentage = 25;
            this.progressBarEx1.MarqueeSpeed = 30;
            this.progressBarEx1.MarqueeStep = 1;
            this.progressBarEx1.Maximum = 100;
            this.progressBarEx1.Minimum = 0;
            this.progressBarEx1.Name = "progressBarEx1";
            this.progressBarEx1.ProgressPadding = 0;
            this.progressBarEx1.ProgressPainter = this.javaProgressPainter1;
            this.progressBarEx1.ProgressType = ProgressODoom.ProgressType.Smooth;
            this.progressBarEx1.ShowPercentage = false;
            this.progressBarEx1.Value = 0;
            // 
            // styledBorderPainter1
            // 
            this.styledBorderPainter1.Border3D = System.Windows.Forms.Border3DStyle.Etched;
            // 
            // javaProgressPainter1
            // 
            this.javaProgressPainter1.Color = System.Drawing.Color.SkyBlue;
            this.javaProgressPainter1.GlossPainter = null;
            this.javaProgressPainter1.ProgressBorderPainter = null;
            // 
            // listView2
            // 
            this.listView2.AccessibleDescription = null;
            this.listView2.AccessibleName = null;
            resources.ApplyResources(this.listView2, "listView2");
            this.listView2.BackgroundImage = null;
            this.listView2.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader6,
            this.columnHeader7});
            this.listView2.Font = null;
            this.listView2.FullRowSelect = true;
            this.listView2.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView2.Name = "listView2";
            this.listView2.UseCompatibleStateImageBehavior = false;
            this.listView2.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // columnHeader7
            // 
            resources.ApplyResources(this.columnHeader7, "columnHeader7");
            // 
            // contextMenuListView2
            // 
            this.contextMenuListView2.AccessibleDescription = null;
            this.contextMenuListView2.AccessibleName = null;
            resources.ApplyResources(this.contextMenuListView2, "contextMenuListView2");
            this.contextMenuListView2.BackgroundImage = null;
            this.contextMenuListView2.Font = null;
            this.contextMenuListView2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAllToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.clearToolStripMenuItem});
            this.contextMenuListView2.Name = "contextMenuListView2";
            // 
            // selectAllToolStripMenuItem
            // 
            this.selectAllToolStripMenuItem.AccessibleDescription = null;
            this.selectAllToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.selectAllToolStripMenuItem, "selectAllToolStripMenuItem");
            this.selectAllToolStripMenuItem.BackgroundImage = null;
            this.selectAllToolStripMenuItem.Name = "selectAllToolStripMenuItem";
            this.selectAllToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.AccessibleDescription = null;
            this.copyToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.BackgroundImage = null;
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // clearToolStripMenuItem
            // 
            this.clearToolStripMenuItem.AccessibleDescription = null;
            this.clearToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.clearToolStripMenuItem, "clearToolStripMenuItem");
            this.clearToolStripMenuItem.BackgroundImage = null;
            this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
            this.clearToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.AccessibleDescription = null;
            this.menuStrip1.AccessibleName = null;
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.BackgroundImage = null;
            this.menuStrip1.Font = null;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.optionsToolStripMenuItem,
            this.ntfToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.AccessibleDescription = null;
            this.toolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            this.toolStripMenuItem1.BackgroundImage = null;
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.profileToolStripMenuItem,
            this.profilePropertiesToolStripMenuItem,
            this.cloneProfileToolStripMenuItem,
            this.deleteProfileToolStripMenuItem,
            this.toolStripSeparator1,
            this.importProfileToolStripMenuItem,
            this.exportProfileToolStripMenuItem,
            this.explorerToolStripMenuItem,
            this.history_toolStripMenuItem,
            this.toolStripSeparator3,
            this.runAllToolStripMenuItem,
            this.runToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.restore_ToolStripMenuItem,
            this.toolStripSeparator2,
            this.shutDowntoolStripMenuItem1,
            this.exitToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.ShortcutKeyDisplayString = null;
            // 
            // profileToolStripMenuItem
            // 
            this.profileToolStripMenuItem.AccessibleDescription = null;
            this.profileToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.profileToolStripMenuItem, "profileToolStripMenuItem");
            this.profileToolStripMenuItem.BackgroundImage = null;
            this.profileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.backupToolStripMenuItem,
            this.syncToolStripMenuItem});
            this.profileToolStripMenuItem.Name = "profileToolStripMenuItem";
            this.profileToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // backupToolStripMenuItem
            // 
            this.backupToolStripMenuItem.AccessibleDescription = null;
            this.backupToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.backupToolStripMenuItem, "backupToolStripMenuItem");
            this.backupToolStripMenuItem.BackgroundImage = null;
            this.backupToolStripMenuItem.Name = "backupToolStripMenuItem";
            this.backupToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.backupToolStripMenuItem.Click += new System.EventHandler(this.toolStripSplitButton1_ButtonClick);
            // 
            // syncToolStripMenuItem
            // 
            this.syncToolStripMenuItem.AccessibleDescription = null;
            this.syncToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.syncToolStripMenuItem, "syncToolStripMenuItem");
            this.syncToolStripMenuItem.BackgroundImage = null;
            this.syncToolStripMenuItem.Name = "syncToolStripMenuItem";
            this.syncToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.syncToolStripMenuItem.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // profilePropertiesToolStripMenuItem
            // 
            this.profilePropertiesToolStripMenuItem.AccessibleDescription = null;
            this.profilePropertiesToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.profilePropertiesToolStripMenuItem, "profilePropertiesToolStripMenuItem");
            this.profilePropertiesToolStripMenuItem.BackgroundImage = null;
            this.profilePropertiesToolStripMenuItem.Name = "profilePropertiesToolStripMenuItem";
            this.profilePropertiesToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.profilePropertiesToolStripMenuItem.Click += new System.EventHandler(this.profilePropertiesToolStripMenuItem_Click);
            // 
            // cloneProfileToolStripMenuItem
            // 
            this.cloneProfileToolStripMenuItem.AccessibleDescription = null;
            this.cloneProfileToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.cloneProfileToolStripMenuItem, "cloneProfileToolStripMenuItem");
            this.cloneProfileToolStripMenuItem.BackgroundImage = null;
            this.cloneProfileToolStripMenuItem.Name = "cloneProfileToolStripMenuItem";
            this.cloneProfileToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.cloneProfileToolStripMenuItem.Click += new System.EventHandler(this.cloneProfileToolStripMenuItem_Click);
            // 
            // deleteProfileToolStripMenuItem
            // 
            this.deleteProfileToolStripMenuItem.AccessibleDescription = null;
            this.deleteProfileToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.deleteProfileToolStripMenuItem, "deleteProfileToolStripMenuItem");
            this.deleteProfileToolStripMenuItem.BackgroundImage = null;
            this.deleteProfileToolStripMenuItem.Name = "deleteProfileToolStripMenuItem";
            this.deleteProfileToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.deleteProfileToolStripMenuItem.Click += new System.EventHandler(this.deleteProfileToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.AccessibleDescription = null;
            this.toolStripSeparator1.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // importProfileToolStripMenuItem
            // 
            this.importProfileToolStripMenuItem.AccessibleDescription = null;
            this.importProfileToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.importProfileToolStripMenuItem, "importProfileToolStripMenuItem");
            this.importProfileToolStripMenuItem.BackgroundImage = null;
            this.importProfileToolStripMenuItem.Name = "importProfileToolStripMenuItem";
            this.importProfileToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // exportProfileToolStripMenuItem
            // 
            this.exportProfileToolStripMenuItem.AccessibleDescription = null;
            this.exportProfileToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.exportProfileToolStripMenuItem, "exportProfileToolStripMenuItem");
            this.exportProfileToolStripMenuItem.BackgroundImage = null;
            this.exportProfileToolStripMenuItem.Name = "exportProfileToolStripMenuItem";
            this.exportProfileToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // explorerToolStripMenuItem
            // 
            this.explorerToolStripMenuItem.AccessibleDescription = null;
            this.explorerToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.explorerToolStripMenuItem, "explorerToolStripMenuItem");
            this.explorerToolStripMenuItem.BackgroundImage = null;
            this.explorerToolStripMenuItem.Name = "explorerToolStripMenuItem";
            this.explorerToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.explorerToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton11_Click);
            // 
            // history_toolStripMenuItem
            // 
            this.history_toolStripMenuItem.AccessibleDescription = null;
            this.history_toolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.history_toolStripMenuItem, "history_toolStripMenuItem");
            this.history_toolStripMenuItem.BackgroundImage = null;
            this.history_toolStripMenuItem.Name = "history_toolStripMenuItem";
            this.history_toolStripMenuItem.ShortcutKeyDisplayString = null;
            this.history_toolStripMenuItem.Click += new System.EventHandler(this.toolStripButton13_Click_1);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.AccessibleDescription = null;
            this.toolStripSeparator3.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            // 
            // runAllToolStripMenuItem
            // 
            this.runAllToolStripMenuItem.AccessibleDescription = null;
            this.runAllToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.runAllToolStripMenuItem, "runAllToolStripMenuItem");
            this.runAllToolStripMenuItem.BackgroundImage = null;
            this.runAllToolStripMenuItem.Name = "runAllToolStripMenuItem";
            this.runAllToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.runAllToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton12_Click);
            // 
            // runToolStripMenuItem
            // 
            this.runToolStripMenuItem.AccessibleDescription = null;
            this.runToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.runToolStripMenuItem, "runToolStripMenuItem");
            this.runToolStripMenuItem.BackgroundImage = null;
            this.runToolStripMenuItem.Name = "runToolStripMenuItem";
            this.runToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.runToolStripMenuItem.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.AccessibleDescription = null;
            this.stopToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.stopToolStripMenuItem, "stopToolStripMenuItem");
            this.stopToolStripMenuItem.BackgroundImage = null;
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // restore_ToolStripMenuItem
            // 
            this.restore_ToolStripMenuItem.AccessibleDescription = null;
            this.restore_ToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.restore_ToolStripMenuItem, "restore_ToolStripMenuItem");
            this.restore_ToolStripMenuItem.BackgroundImage = null;
            this.restore_ToolStripMenuItem.Name = "restore_ToolStripMenuItem";
            this.restore_ToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.restore_ToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.AccessibleDescription = null;
            this.toolStripSeparator2.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            // 
            // shutDowntoolStripMenuItem1
            // 
            this.shutDowntoolStripMenuItem1.AccessibleDescription = null;
            this.shutDowntoolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.shutDowntoolStripMenuItem1, "shutDowntoolStripMenuItem1");
            this.shutDowntoolStripMenuItem1.BackgroundImage = null;
            this.shutDowntoolStripMenuItem1.Name = "shutDowntoolStripMenuItem1";
            this.shutDowntoolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.shutDowntoolStripMenuItem1.Click += new System.EventHandler(this.shutDownToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.AccessibleDescription = null;
            this.exitToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.BackgroundImage = null;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.AccessibleDescription = null;
            this.optionsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.optionsToolStripMenuItem, "optionsToolStripMenuItem");
            this.optionsToolStripMenuItem.BackgroundImage = null;
            this.optionsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.commonToolStripMenuItem,
            this.sMTPSettingsToolStripMenuItem,
            this.sMSToolStripMenuItem});
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // commonToolStripMenuItem
            // 
            this.commonToolStripMenuItem.AccessibleDescription = null;
            this.commonToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.commonToolStripMenuItem, "commonToolStripMenuItem");
            this.commonToolStripMenuItem.BackgroundImage = null;
            this.commonToolStripMenuItem.Name = "commonToolStripMenuItem";
            this.commonToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.commonToolStripMenuItem.Click += new System.EventHandler(this.commonToolStripMenuItem_Click);
            // 
            // sMTPSettingsToolStripMenuItem
            // 
            this.sMTPSettingsToolStripMenuItem.AccessibleDescription = null;
            this.sMTPSettingsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.sMTPSettingsToolStripMenuItem, "sMTPSettingsToolStripMenuItem");
            this.sMTPSettingsToolStripMenuItem.BackgroundImage = null;
            this.sMTPSettingsToolStripMenuItem.Name = "sMTPSettingsToolStripMenuItem";
            this.sMTPSettingsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.sMTPSettingsToolStripMenuItem.Click += new System.EventHandler(this.sMTPSettingsToolStripMenuItem_Click);
            // 
            // sMSToolStripMenuItem
            // 
            this.sMSToolStripMenuItem.AccessibleDescription = null;
            this.sMSToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.sMSToolStripMenuItem, "sMSToolStripMenuItem");
            this.sMSToolStripMenuItem.BackgroundImage = null;
            this.sMSToolStripMenuItem.Name = "sMSToolStripMenuItem";
            this.sMSToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.sMSToolStripMenuItem.Click += new System.EventHandler(this.sMSToolStripMenuItem_Click);
            // 
            // ntfToolStripMenuItem
            // 
            this.ntfToolStripMenuItem.AccessibleDescription = null;
            this.ntfToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.ntfToolStripMenuItem, "ntfToolStripMenuItem");
            this.ntfToolStripMenuItem.BackgroundImage = null;
            this.ntfToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SoundNtfToolStripMenuItem,
            this.trayNtfToolStripMenuItem,
            this.emailNtfToolStripMenuItem,
            this.smsNtfToolStripMenuItem});
            this.ntfToolStripMenuItem.Name = "ntfToolStripMenuItem";
            this.ntfToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // SoundNtfToolStripMenuItem
            // 
            this.SoundNtfToolStripMenuItem.AccessibleDescription = null;
            this.SoundNtfToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.SoundNtfToolStripMenuItem, "SoundNtfToolStripMenuItem");
            this.SoundNtfToolStripMenuItem.BackgroundImage = null;
            this.SoundNtfToolStripMenuItem.Checked = true;
            this.SoundNtfToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.SoundNtfToolStripMenuItem.Name = "SoundNtfToolStripMenuItem";
            this.SoundNtfToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.SoundNtfToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // trayNtfToolStripMenuItem
            // 
            this.trayNtfToolStripMenuItem.AccessibleDescription = null;
            this.trayNtfToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.trayNtfToolStripMenuItem, "trayNtfToolStripMenuItem");
            this.trayNtfToolStripMenuItem.BackgroundImage = null;
            this.trayNtfToolStripMenuItem.Checked = true;
            this.trayNtfToolStripMenuItem.CheckOnClick = true;
            this.trayNtfToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.trayNtfToolStripMenuItem.Name = "trayNtfToolStripMenuItem";
            this.trayNtfToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.trayNtfToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // emailNtfToolStripMenuItem
            // 
            this.emailNtfToolStripMenuItem.AccessibleDescription = null;
            this.emailNtfToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.emailNtfToolStripMenuItem, "emailNtfToolStripMenuItem");
            this.emailNtfToolStripMenuItem.BackgroundImage = null;
            this.emailNtfToolStripMenuItem.Checked = true;
            this.emailNtfToolStripMenuItem.CheckOnClick = true;
            this.emailNtfToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.emailNtfToolStripMenuItem.Name = "emailNtfToolStripMenuItem";
            this.emailNtfToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.emailNtfToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton8_Click);
            // 
            // smsNtfToolStripMenuItem
            // 
            this.smsNtfToolStripMenuItem.AccessibleDescription = null;
            this.smsNtfToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.smsNtfToolStripMenuItem, "smsNtfToolStripMenuItem");
            this.smsNtfToolStripMenuItem.BackgroundImage = null;
            this.smsNtfToolStripMenuItem.Checked = true;
            this.smsNtfToolStripMenuItem.CheckOnClick = true;
            this.smsNtfToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.smsNtfToolStripMenuItem.Name = "smsNtfToolStripMenuItem";
            this.smsNtfToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.smsNtfToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton15_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.AccessibleDescription = null;
            this.helpToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            this.helpToolStripMenuItem.BackgroundImage = null;
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contentsToolStripMenuItem,
            this.toolStripMenuItem4,
            this.registrationToolStripMenuItem,
            this.buyToolStripMenuItem,
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.ShortcutKeyDisplayString = null;
            // 
            // contentsToolStripMenuItem
            // 
            this.contentsToolStripMenuItem.AccessibleDescription = null;
            this.contentsToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.contentsToolStripMenuItem, "contentsToolStripMenuItem");
            this.contentsToolStripMenuItem.BackgroundImage = null;
            this.contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
            this.contentsToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.contentsToolStripMenuItem.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.AccessibleDescription = null;
            this.toolStripMenuItem4.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            this.toolStripMenuItem4.BackgroundImage = null;
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem4.Click += new System.EventHandler(this.toolStripMenuItem4_Click);
            // 
            // registrationToolStripMenuItem
            // 
            this.registrationToolStripMenuItem.AccessibleDescription = null;
            this.registrationToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.registrationToolStripMenuItem, "registrationToolStripMenuItem");
            this.registrationToolStripMenuItem.BackgroundImage = null;
            this.registrationToolStripMenuItem.Name = "registrationToolStripMenuItem";
            this.registrationToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.registrationToolStripMenuItem.Click += new System.EventHandler(this.registrationToolStripMenuItem_Click);
            // 
            // buyToolStripMenuItem
            // 
            this.buyToolStripMenuItem.AccessibleDescription = null;
            this.buyToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.buyToolStripMenuItem, "buyToolStripMenuItem");
            this.buyToolStripMenuItem.BackgroundImage = null;
            this.buyToolStripMenuItem.Name = "buyToolStripMenuItem";
            this.buyToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.buyToolStripMenuItem.Click += new System.EventHandler(this.buyToolStripMenuItem_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.AccessibleDescription = null;
            this.aboutToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            this.aboutToolStripMenuItem.BackgroundImage = null;
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.AccessibleDescription = null;
            this.statusStrip1.AccessibleName = null;
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.BackgroundImage = null;
            this.statusStrip1.Font = null;
            this.statusStrip1.Name = "statusStrip1";
            // 
            // tmrUpdateResults
            // 
            this.tmrUpdateResults.Interval = 1000;
            this.tmrUpdateResults.Tick += new System.EventHandler(this.tmrUpdateResults_Tick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.AccessibleDescription = null;
            this.toolStripSeparator4.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.AccessibleDescription = null;
            this.toolStripSeparator5.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.AccessibleDescription = null;
            this.toolStripSeparator8.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.AccessibleDescription = null;
            this.toolStripSeparator7.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.AccessibleDescription = null;
            this.toolStripSeparator6.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            // 
            // toolStrip1
            // 
            this.toolStrip1.AccessibleDescription = null;
            this.toolStrip1.AccessibleName = null;
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.BackgroundImage = null;
            this.toolStrip1.Font = null;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButton1,
            this.toolStripButton2,
            this.toolStripButton3,
            this.toolStripSeparator4,
            this.toolStripButton12,
            this.toolStripButton4,
            this.toolStripButton5,
            this.toolStripButton1,
            this.toolStripSeparator5,
            this.toolStripButton11,
            this.toolStripButton13,
            this.toolStripSeparator8,
            this.toolStripButton6,
            this.toolStripSeparator7,
            this.toolStripButton9,
            this.toolStripButton10,
            this.toolStripButton8,
            this.toolStripButton15,
            this.toolStripSeparator6,
            this.toolStripButton7});
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripSplitButton1
            // 
            this.toolStripSplitButton1.AccessibleDescription = null;
            this.toolStripSplitButton1.AccessibleName = null;
            resources.ApplyResources(this.toolStripSplitButton1, "toolStripSplitButton1");
            this.toolStripSplitButton1.BackgroundImage = null;
            this.toolStripSplitButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem2,
            this.toolStripMenuItem3});
            this.toolStripSplitButton1.Name = "toolStripSplitButton1";
            this.toolStripSplitButton1.ButtonClick += new System.EventHandler(this.toolStripSplitButton1_ButtonClick);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.AccessibleDescription = null;
            this.toolStripMenuItem2.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.BackgroundImage = null;
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripSplitButton1_ButtonClick);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.AccessibleDescription = null;
            this.toolStripMenuItem3.AccessibleName = null;
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            this.toolStripMenuItem3.BackgroundImage = null;
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.ShortcutKeyDisplayString = null;
            this.toolStripMenuItem3.Click += new System.EventHandler(this.toolStripMenuItem3_Click);
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.AccessibleDescription = null;
            this.toolStripButton2.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.BackgroundImage = null;
            this.toolStripButton2.Name = "toolStripButton2";
            this.toolStripButton2.Click += new System.EventHandler(this.profilePropertiesToolStripMenuItem_Click);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.AccessibleDescription = null;
            this.toolStripButton3.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.BackgroundImage = null;
            this.toolStripButton3.Name = "toolStripButton3";
            this.toolStripButton3.Click += new System.EventHandler(this.deleteProfileToolStripMenuItem_Click);
            // 
            // toolStripButton12
            // 
            this.toolStripButton12.AccessibleDescription = null;
            this.toolStripButton12.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton12, "toolStripButton12");
            this.toolStripButton12.BackgroundImage = null;
            this.toolStripButton12.Name = "toolStripButton12";
            this.toolStripButton12.Click += new System.EventHandler(this.toolStripButton12_Click);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.AccessibleDescription = null;
            this.toolStripButton4.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton4, "toolStripButton4");
            this.toolStripButton4.BackgroundImage = null;
            this.toolStripButton4.Name = "toolStripButton4";
            this.toolStripButton4.Click += new System.EventHandler(this.runToolStripMenuItem_Click);
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.AccessibleDescription = null;
            this.toolStripButton5.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton5, "toolStripButton5");
            this.toolStripButton5.BackgroundImage = null;
            this.toolStripButton5.Name = "toolStripButton5";
            this.toolStripButton5.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.AccessibleDescription = null;
            this.toolStripButton1.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton1, "toolStripButton1");
            this.toolStripButton1.BackgroundImage = null;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButton11
            // 
            this.toolStripButton11.AccessibleDescription = null;
            this.toolStripButton11.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton11, "toolStripButton11");
            this.toolStripButton11.BackgroundImage = null;
            this.toolStripButton11.Name = "toolStripButton11";
            this.toolStripButton11.Click += new System.EventHandler(this.toolStripButton11_Click);
            // 
            // toolStripButton13
            // 
            this.toolStripButton13.AccessibleDescription = null;
            this.toolStripButton13.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton13, "toolStripButton13");
            this.toolStripButton13.BackgroundImage = null;
            this.toolStripButton13.Name = "toolStripButton13";
            this.toolStripButton13.Click += new System.EventHandler(this.toolStripButton13_Click_1);
            // 
            // toolStripButton6
            // 
            this.toolStripButton6.AccessibleDescription = null;
            this.toolStripButton6.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton6, "toolStripButton6");
            this.toolStripButton6.BackgroundImage = null;
            this.toolStripButton6.Name = "toolStripButton6";
            this.toolStripButton6.Click += new System.EventHandler(this.toolStripButton6_Click);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.AccessibleDescription = null;
            this.toolStripButton9.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton9, "toolStripButton9");
            this.toolStripButton9.BackgroundImage = null;
            this.toolStripButton9.Name = "toolStripButton9";
            this.toolStripButton9.Click += new System.EventHandler(this.toolStripButton9_Click);
            // 
            // toolStripButton10
            // 
            this.toolStripButton10.AccessibleDescription = null;
            this.toolStripButton10.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton10, "toolStripButton10");
            this.toolStripButton10.BackgroundImage = null;
            this.toolStripButton10.Name = "toolStripButton10";
            this.toolStripButton10.Click += new System.EventHandler(this.toolStripButton10_Click);
            // 
            // toolStripButton8
            // 
            this.toolStripButton8.AccessibleDescription = null;
            this.toolStripButton8.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton8, "toolStripButton8");
            this.toolStripButton8.BackgroundImage = null;
            this.toolStripButton8.Name = "toolStripButton8";
            this.toolStripButton8.Click += new System.EventHandler(this.toolStripButton8_Click);
            // 
            // toolStripButton15
            // 
            this.toolStripButton15.AccessibleDescription = null;
            this.toolStripButton15.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton15, "toolStripButton15");
            this.toolStripButton15.BackgroundImage = null;
            this.toolStripButton15.Name = "toolStripButton15";
            this.toolStripButton15.Click += new System.EventHandler(this.toolStripButton15_Click);
            // 
            // toolStripButton7
            // 
            this.toolStripButton7.AccessibleDescription = null;
            this.toolStripButton7.AccessibleName = null;
            resources.ApplyResources(this.toolStripButton7, "toolStripButton7");
            this.toolStripButton7.BackgroundImage = null;
            this.toolStripButton7.Name = "toolStripButton7";
            this.toolStripButton7.Click += new System.EventHandler(this.toolStripButton7_Click);
            // 
            // trayContextMenuStrip
            // 
            this.trayContextMenuStrip.AccessibleDescription = null;
            this.trayContextMenuStrip.AccessibleName = null;
            resources.ApplyResources(this.trayContextMenuStrip, "trayContextMenuStrip");
            this.trayContextMenuStrip.BackgroundImage = null;
            this.trayContextMenuStrip.Font = null;
            this.trayContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.restoreToolStripMenuItem,
            this.minimizeToolStripMenuItem,
            this.toolStripSeparator11,
            this.runAllToolStripMenuItem1,
            this.runToolStripMenuItem1,
            this.toolStripSeparator12,
            this.shutDownToolStripMenuItem,
            this.exitToolStripMenuItem1});
            this.trayContextMenuStrip.Name = "trayContextMenuStrip";
            this.trayContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.trayContextMenuStrip_Opening);
            // 
            // restoreToolStripMenuItem
            // 
            this.restoreToolStripMenuItem.AccessibleDescription = null;
            this.restoreToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.restoreToolStripMenuItem, "restoreToolStripMenuItem");
            this.restoreToolStripMenuItem.BackgroundImage = null;
            this.restoreToolStripMenuItem.Name = "restoreToolStripMenuItem";
            this.restoreToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.restoreToolStripMenuItem.Click += new System.EventHandler(this.restoreToolStripMenuItem_Click);
            // 
            // minimizeToolStripMenuItem
            // 
            this.minimizeToolStripMenuItem.AccessibleDescription = null;
            this.minimizeToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.minimizeToolStripMenuItem, "minimizeToolStripMenuItem");
            this.minimizeToolStripMenuItem.BackgroundImage = null;
            this.minimizeToolStripMenuItem.Name = "minimizeToolStripMenuItem";
            this.minimizeToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.minimizeToolStripMenuItem.Click += new System.EventHandler(this.minimizeToolStripMenuItem_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.AccessibleDescription = null;
            this.toolStripSeparator11.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator11, "toolStripSeparator11");
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            // 
            // runAllToolStripMenuItem1
            // 
            this.runAllToolStripMenuItem1.AccessibleDescription = null;
            this.runAllToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.runAllToolStripMenuItem1, "runAllToolStripMenuItem1");
            this.runAllToolStripMenuItem1.BackgroundImage = null;
            this.runAllToolStripMenuItem1.Name = "runAllToolStripMenuItem1";
            this.runAllToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.runAllToolStripMenuItem1.Click += new System.EventHandler(this.toolStripButton12_Click);
            // 
            // runToolStripMenuItem1
            // 
            this.runToolStripMenuItem1.AccessibleDescription = null;
            this.runToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.runToolStripMenuItem1, "runToolStripMenuItem1");
            this.runToolStripMenuItem1.BackgroundImage = null;
            this.runToolStripMenuItem1.Name = "runToolStripMenuItem1";
            this.runToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.runToolStripMenuItem1.Click += new System.EventHandler(this.runToolStripMenuItem1_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.AccessibleDescription = null;
            this.toolStripSeparator12.AccessibleName = null;
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            // 
            // shutDownToolStripMenuItem
            // 
            this.shutDownToolStripMenuItem.AccessibleDescription = null;
            this.shutDownToolStripMenuItem.AccessibleName = null;
            resources.ApplyResources(this.shutDownToolStripMenuItem, "shutDownToolStripMenuItem");
            this.shutDownToolStripMenuItem.BackgroundImage = null;
            this.shutDownToolStripMenuItem.Name = "shutDownToolStripMenuItem";
            this.shutDownToolStripMenuItem.ShortcutKeyDisplayString = null;
            this.shutDownToolStripMenuItem.Click += new System.EventHandler(this.shutDownToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.AccessibleDescription = null;
            this.exitToolStripMenuItem1.AccessibleName = null;
            resources.ApplyResources(this.exitToolStripMenuItem1, "exitToolStripMenuItem1");
            this.exitToolStripMenuItem1.BackgroundImage = null;
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            this.exitToolStripMenuItem1.ShortcutKeyDisplayString = null;
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // timerTmr
            // 
            this.timerTmr.Enabled = true;
            this.timerTmr.Interval = 3500000;
            this.timerTmr.Tick += new System.EventHandler(this.timerTmr_Tick);
            // 
            // trayIcon
            // 
            resources.ApplyResources(this.trayIcon, "trayIcon");
            this.trayIcon.ContextMenuStrip = this.trayContextMenuStrip;
            this.trayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.trayIcon_MouseDoubleClick);
            // 
            // MainForm
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = null;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Font = null;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.SizeChanged += new System.EventHandler(this.MainForm_SizeChanged);
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Resize += new System.EventHandler(this.MainForm_Resize);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.contextMenuListView1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.contextMenuListView2.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.trayContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private ListViewHost listViewHost1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem profileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem profilePropertiesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cloneProfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteProfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem importProfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportProfileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem commonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem sMTPSettingsToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Timer tmrUpdateResults;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.ColumnHeader columnHeader7;
        private ListViewHost listView2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem runToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stopToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Label label1;
        private ProgressODoom.ProgressBarEx progressBarEx1;
        private ProgressODoom.JavaProgressPainter javaProgressPainter1;
        private ProgressODoom.StyledBorderPainter styledBorderPainter1;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripMenuItem ntfToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SoundNtfToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem emailNtfToolStripMenuItem;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButton1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripButton toolStripButton2;
        private System.Windows.Forms.ToolStripButton toolStripButton3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolStripButton5;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolStripButton11;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripButton toolStripButton9;
        private System.Windows.Forms.ToolStripButton toolStripButton10;
        private System.Windows.Forms.ToolStripButton toolStripButton8;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton toolStripButton6;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton toolStripButton7;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButton4;
        private System.Windows.Forms.ToolStripButton toolStripButton12;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
        private System.Windows.Forms.ToolStripMenuItem trayNtfToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem smsNtfToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStripButton15;
        private System.Windows.Forms.ToolStripMenuItem sMSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem contentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem registrationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem buyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ContextMenuStrip contextMenuListView1;
        private System.Windows.Forms.ContextMenuStrip contextMenuListView2;
        private System.Windows.Forms.ToolStripMenuItem создатьToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cloneToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem runAll_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem run_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem stop_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem selectAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem backupToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem syncToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem backupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem syncToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip trayContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem minimizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripMenuItem runAllToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem runToolStripMenuItem1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ToolStripMenuItem shutDownToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem1;
        private System.Windows.Forms.Timer timerTmr;
        private System.Windows.Forms.ToolStripMenuItem explorerToolStripMenuItem;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.ToolStripButton toolStripButton13;
        private System.Windows.Forms.ToolStripMenuItem historyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem explorer_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem history_toolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restore_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem restoreToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem shutDowntoolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
    }
}
