namespace DbCapCommsConfig
{
    partial class frmServicesManage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmServicesManage));
            this.lvServices = new System.Windows.Forms.ListView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnurcStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnurcStop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnurcRestart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnurcSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnurcRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.mnurcSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnurcProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuActions = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInstall = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuStart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuStop = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRestart = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSep3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tbtnProperties = new System.Windows.Forms.ToolStripButton();
            this.tbtnRefresh = new System.Windows.Forms.ToolStripButton();
            this.tbtnSep1 = new System.Windows.Forms.ToolStripSeparator();
            this.tbbtnInstall = new System.Windows.Forms.ToolStripButton();
            this.tbtnRemove = new System.Windows.Forms.ToolStripButton();
            this.tbtnSep2 = new System.Windows.Forms.ToolStripSeparator();
            this.tbtnStart = new System.Windows.Forms.ToolStripButton();
            this.tbtnStop = new System.Windows.Forms.ToolStripButton();
            this.tbtnRestart = new System.Windows.Forms.ToolStripButton();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvServices
            // 
            this.lvServices.ContextMenuStrip = this.contextMenuStrip1;
            this.lvServices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvServices.FullRowSelect = true;
            this.lvServices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvServices.HideSelection = false;
            this.lvServices.Location = new System.Drawing.Point(0, 0);
            this.lvServices.MultiSelect = false;
            this.lvServices.Name = "lvServices";
            this.lvServices.Size = new System.Drawing.Size(849, 302);
            this.lvServices.TabIndex = 0;
            this.lvServices.UseCompatibleStateImageBehavior = false;
            this.lvServices.SelectedIndexChanged += new System.EventHandler(this.lvServices_SelectedIndexChanged);
            this.lvServices.Click += new System.EventHandler(this.lvServices_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnurcStart,
            this.mnurcStop,
            this.mnurcRestart,
            this.mnurcSep1,
            this.mnurcRemove,
            this.mnurcSep2,
            this.mnurcProperties});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(135, 126);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // mnurcStart
            // 
            this.mnurcStart.Name = "mnurcStart";
            this.mnurcStart.Size = new System.Drawing.Size(134, 22);
            this.mnurcStart.Text = "Start";
            this.mnurcStart.Click += new System.EventHandler(this.mnurcStart_Click);
            // 
            // mnurcStop
            // 
            this.mnurcStop.Name = "mnurcStop";
            this.mnurcStop.Size = new System.Drawing.Size(134, 22);
            this.mnurcStop.Text = "Stop";
            this.mnurcStop.Click += new System.EventHandler(this.mnurcStop_Click);
            // 
            // mnurcRestart
            // 
            this.mnurcRestart.Name = "mnurcRestart";
            this.mnurcRestart.Size = new System.Drawing.Size(134, 22);
            this.mnurcRestart.Text = "Restart";
            this.mnurcRestart.Click += new System.EventHandler(this.mnurcRestart_Click);
            // 
            // mnurcSep1
            // 
            this.mnurcSep1.Name = "mnurcSep1";
            this.mnurcSep1.Size = new System.Drawing.Size(131, 6);
            // 
            // mnurcRemove
            // 
            this.mnurcRemove.Name = "mnurcRemove";
            this.mnurcRemove.Size = new System.Drawing.Size(134, 22);
            this.mnurcRemove.Text = "Remove";
            this.mnurcRemove.Click += new System.EventHandler(this.mnurcRemove_Click);
            // 
            // mnurcSep2
            // 
            this.mnurcSep2.Name = "mnurcSep2";
            this.mnurcSep2.Size = new System.Drawing.Size(131, 6);
            // 
            // mnurcProperties
            // 
            this.mnurcProperties.Name = "mnurcProperties";
            this.mnurcProperties.Size = new System.Drawing.Size(134, 22);
            this.mnurcProperties.Text = "Properties";
            this.mnurcProperties.Click += new System.EventHandler(this.mnurcProperties_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(849, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 17);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuActions});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(849, 24);
            this.menuStrip1.TabIndex = 2;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.menuStrip1_ItemClicked);
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new System.Drawing.Size(35, 20);
            this.mnuFile.Text = "&File";
            // 
            // mnuExit
            // 
            this.mnuExit.Name = "mnuExit";
            this.mnuExit.Size = new System.Drawing.Size(103, 22);
            this.mnuExit.Text = "E&xit";
            this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
            // 
            // mnuActions
            // 
            this.mnuActions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuInstall,
            this.mnuRemove,
            this.mnuSep1,
            this.mnuStart,
            this.mnuStop,
            this.mnuRestart,
            this.mnuSep3,
            this.mnuRefresh,
            this.mnuSep2,
            this.mnuProperties});
            this.mnuActions.Name = "mnuActions";
            this.mnuActions.Size = new System.Drawing.Size(54, 20);
            this.mnuActions.Text = "Actions";
            this.mnuActions.DropDownOpening += new System.EventHandler(this.mnuActions_DropDownOpening);
            // 
            // mnuInstall
            // 
            this.mnuInstall.Name = "mnuInstall";
            this.mnuInstall.Size = new System.Drawing.Size(142, 22);
            this.mnuInstall.Text = "Install";
            this.mnuInstall.Click += new System.EventHandler(this.mnuInstall_Click);
            // 
            // mnuRemove
            // 
            this.mnuRemove.Name = "mnuRemove";
            this.mnuRemove.Size = new System.Drawing.Size(142, 22);
            this.mnuRemove.Text = "Remove";
            this.mnuRemove.Click += new System.EventHandler(this.mnuRemove_Click);
            // 
            // mnuSep1
            // 
            this.mnuSep1.Name = "mnuSep1";
            this.mnuSep1.Size = new System.Drawing.Size(139, 6);
            // 
            // mnuStart
            // 
            this.mnuStart.Name = "mnuStart";
            this.mnuStart.Size = new System.Drawing.Size(142, 22);
            this.mnuStart.Text = "Start";
            this.mnuStart.Click += new System.EventHandler(this.mnuStart_Click);
            // 
            // mnuStop
            // 
            this.mnuStop.Name = "mnuStop";
            this.mnuStop.Size = new System.Drawing.Size(142, 22);
            this.mnuStop.Text = "Stop";
            this.mnuStop.Click += new System.EventHandler(this.mnuStop_Click);
            // 
            // mnuRestart
            // 
            this.mnuRestart.Name = "mnuRestart";
            this.mnuRestart.Size = new System.Drawing.Size(142, 22);
            this.mnuRestart.Text = "Restart";
            this.mnuRestart.Click += new System.EventHandler(this.mnuRestart_Click);
            // 
            // mnuSep3
            // 
            this.mnuSep3.Name = "mnuSep3";
            this.mnuSep3.Size = new System.Drawing.Size(139, 6);
            // 
            // mnuRefresh
            // 
            this.mnuRefresh.Name = "mnuRefresh";
            this.mnuRefresh.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.mnuRefresh.Size = new System.Drawing.Size(142, 22);
            this.mnuRefresh.Text = "Refresh";
            this.mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
            // 
            // mnuSep2
            // 
            this.mnuSep2.Name = "mnuSep2";
            this.mnuSep2.Size = new System.Drawing.Size(139, 6);
            // 
            // mnuProperties
            // 
            this.mnuProperties.Name = "mnuProperties";
            this.mnuProperties.Size = new System.Drawing.Size(142, 22);
            this.mnuProperties.Text = "Properties";
            this.mnuProperties.Click += new System.EventHandler(this.mnuProperties_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbtnProperties,
            this.tbtnRefresh,
            this.tbtnSep1,
            this.tbbtnInstall,
            this.tbtnRemove,
            this.tbtnSep2,
            this.tbtnStart,
            this.tbtnStop,
            this.tbtnRestart});
            this.toolStrip1.Location = new System.Drawing.Point(3, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(211, 31);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tbtnProperties
            // 
            this.tbtnProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbtnProperties.Image = ((System.Drawing.Image)(resources.GetObject("tbtnProperties.Image")));
            this.tbtnProperties.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbtnProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbtnProperties.Name = "tbtnProperties";
            this.tbtnProperties.Size = new System.Drawing.Size(28, 28);
            this.tbtnProperties.Text = "Service Properties";
            this.tbtnProperties.Click += new System.EventHandler(this.tbtnProperties_Click);
            // 
            // tbtnRefresh
            // 
            this.tbtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbtnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("tbtnRefresh.Image")));
            this.tbtnRefresh.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbtnRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbtnRefresh.Name = "tbtnRefresh";
            this.tbtnRefresh.Size = new System.Drawing.Size(28, 28);
            this.tbtnRefresh.Text = "Refresh";
            this.tbtnRefresh.Click += new System.EventHandler(this.tbtnRefresh_Click);
            // 
            // tbtnSep1
            // 
            this.tbtnSep1.Name = "tbtnSep1";
            this.tbtnSep1.Size = new System.Drawing.Size(6, 31);
            // 
            // tbbtnInstall
            // 
            this.tbbtnInstall.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbbtnInstall.Image = ((System.Drawing.Image)(resources.GetObject("tbbtnInstall.Image")));
            this.tbbtnInstall.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbbtnInstall.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbbtnInstall.Name = "tbbtnInstall";
            this.tbbtnInstall.Size = new System.Drawing.Size(28, 28);
            this.tbbtnInstall.Text = "Install Service";
            this.tbbtnInstall.Click += new System.EventHandler(this.tbbtnInstall_Click);
            // 
            // tbtnRemove
            // 
            this.tbtnRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("tbtnRemove.Image")));
            this.tbtnRemove.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbtnRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbtnRemove.Name = "tbtnRemove";
            this.tbtnRemove.Size = new System.Drawing.Size(28, 28);
            this.tbtnRemove.Text = "Remove Service";
            this.tbtnRemove.Click += new System.EventHandler(this.tbtnRemove_Click);
            // 
            // tbtnSep2
            // 
            this.tbtnSep2.Name = "tbtnSep2";
            this.tbtnSep2.Size = new System.Drawing.Size(6, 31);
            // 
            // tbtnStart
            // 
            this.tbtnStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbtnStart.Image = ((System.Drawing.Image)(resources.GetObject("tbtnStart.Image")));
            this.tbtnStart.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbtnStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbtnStart.Name = "tbtnStart";
            this.tbtnStart.Size = new System.Drawing.Size(28, 28);
            this.tbtnStart.Text = "Start Service";
            this.tbtnStart.Click += new System.EventHandler(this.tbtnStart_Click);
            // 
            // tbtnStop
            // 
            this.tbtnStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbtnStop.Image = ((System.Drawing.Image)(resources.GetObject("tbtnStop.Image")));
            this.tbtnStop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbtnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbtnStop.Name = "tbtnStop";
            this.tbtnStop.Size = new System.Drawing.Size(28, 28);
            this.tbtnStop.Text = "Stop Service";
            this.tbtnStop.Click += new System.EventHandler(this.tbtnStop_Click);
            // 
            // tbtnRestart
            // 
            this.tbtnRestart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbtnRestart.Image = ((System.Drawing.Image)(resources.GetObject("tbtnRestart.Image")));
            this.tbtnRestart.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tbtnRestart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbtnRestart.Name = "tbtnRestart";
            this.tbtnRestart.Size = new System.Drawing.Size(28, 28);
            this.tbtnRestart.Text = "Restart Service";
            this.tbtnRestart.Click += new System.EventHandler(this.tbtnRestart_Click);
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.AutoScroll = true;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.lvServices);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(849, 302);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(849, 379);
            this.toolStripContainer1.TabIndex = 4;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.menuStrip1);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // frmServicesManage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(849, 379);
            this.Controls.Add(this.toolStripContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmServicesManage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DbCapComms Services";
            this.Load += new System.EventHandler(this.frmServicesManage_Load);
            this.Shown += new System.EventHandler(this.frmServicesManage_Shown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmServicesManage_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmServicesManage_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
