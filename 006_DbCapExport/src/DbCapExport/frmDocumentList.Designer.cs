namespace DbCapExport
{
    partial class frmDocumentList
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
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar1 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("mainToolbar");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiServerConfiguration");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool2 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiProcess");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool3 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiCancel");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool4 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiSelectAll");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool5 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiSelectNone");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool6 = new Infragistics.Win.UltraWinToolbars.ButtonTool("btnAbout");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool1 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("tbiAbout");
            Infragistics.Win.UltraWinToolbars.UltraToolbar ultraToolbar2 = new Infragistics.Win.UltraWinToolbars.UltraToolbar("contextMenu");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool2 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("contextMenu");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool3 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("mnFile");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool7 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniExit");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool4 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("mnTools");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool8 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniProcess");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool9 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniServerConfiguration");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool5 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("mnHelp");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool10 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniAbout");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool11 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniAbout");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool12 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniExit");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool13 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiServerConfiguration");
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool14 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiProcess");
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool15 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniProcess");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool16 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiSelectAll");
            Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool17 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiSelectNone");
            Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool18 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniServerConfiguration");
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool6 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("mnEdit");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool19 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniSelectAll");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool20 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniSelectNone");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool21 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniSelectAll");
            Infragistics.Win.Appearance appearance5 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool22 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniSelectNone");
            Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool7 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("contextMenu");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool23 = new Infragistics.Win.UltraWinToolbars.ButtonTool("cmiProcess");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool24 = new Infragistics.Win.UltraWinToolbars.ButtonTool("cmiProcess");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool25 = new Infragistics.Win.UltraWinToolbars.ButtonTool("tbiCancel");
            Infragistics.Win.Appearance appearance7 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.PopupMenuTool popupMenuTool8 = new Infragistics.Win.UltraWinToolbars.PopupMenuTool("tbiAbout");
            Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool26 = new Infragistics.Win.UltraWinToolbars.ButtonTool("btnCurrentStatus");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool27 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangeEnvironment");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool28 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangeUser");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool29 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangePassword");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool30 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangeLanguage");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool31 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mnuAbout");
            Infragistics.Win.Appearance appearance9 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool32 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangeEnvironment");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool33 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangeUser");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool34 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangePassword");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool35 = new Infragistics.Win.UltraWinToolbars.ButtonTool("mniChangeLanguage");
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool36 = new Infragistics.Win.UltraWinToolbars.ButtonTool("btnAbout");
            Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinToolbars.ButtonTool buttonTool37 = new Infragistics.Win.UltraWinToolbars.ButtonTool("btnCurrentStatus");
            Infragistics.Win.Appearance appearance15 = new Infragistics.Win.Appearance();
            Infragistics.Win.UltraWinGrid.UltraGridBand ultraGridBand1 = new Infragistics.Win.UltraWinGrid.UltraGridBand("DocumentExport", -1);
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn1 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("Export");
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn1_2 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("DocumentName");
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn1_3 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("Server");
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn1_4 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("Profile");
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn1_5 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("Status");
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn_LogFilePath = new Infragistics.Win.UltraWinGrid.UltraGridColumn("LogFilePath");
            Infragistics.Win.UltraWinGrid.UltraGridColumn ultraGridColumn2 = new Infragistics.Win.UltraWinGrid.UltraGridColumn("Document");
            Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance16 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance22 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance17 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance24 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance18 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance25 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance19 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance27 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance20 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance26 = new Infragistics.Win.Appearance();
            this._frmDocumentList_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.toolbarsManager = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._frmDocumentList_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmDocumentList_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmDocumentList_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.sbMain = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.gridDocList = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.documentExportBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.progExport = new Infragistics.Win.UltraWinProgressBar.UltraProgressBar();

            ((System.ComponentModel.ISupportInitialize)this.toolbarsManager).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDocList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentExportBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // _frmDocumentList_Toolbars_Dock_Area_Left
            // 
            this._frmDocumentList_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocumentList_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocumentList_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._frmDocumentList_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocumentList_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 43);
            this._frmDocumentList_Toolbars_Dock_Area_Left.Name = "_frmDocumentList_Toolbars_Dock_Area_Left";
            this._frmDocumentList_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 378);
            this._frmDocumentList_Toolbars_Dock_Area_Left.ToolbarsManager = this.toolbarsManager;
            // 
            // toolbarsManager
            // 
            this.toolbarsManager.DesignerFlags = 1;
            this.toolbarsManager.DockWithinContainer = this;            
            this.toolbarsManager.DockWithinContainerBaseType = typeof(System.Windows.Forms.Form);
            this.toolbarsManager.LockToolbars = true;
            this.toolbarsManager.RuntimeCustomizationOptions = Infragistics.Win.UltraWinToolbars.RuntimeCustomizationOptions.None;
            this.toolbarsManager.ShowFullMenusDelay = 500;
            this.toolbarsManager.ShowQuickCustomizeButton = false;
            ultraToolbar1.DockedColumn = 0;
            ultraToolbar1.DockedRow = 0;
            buttonTool2.InstanceProps.IsFirstInGroup = true;
            buttonTool4.InstanceProps.IsFirstInGroup = true;
            buttonTool6.InstanceProps.IsFirstInGroup = true;
            ultraToolbar1.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool1,
            buttonTool2,
            buttonTool3,
            buttonTool4,
            buttonTool5,
            buttonTool6,
            popupMenuTool1});
            ultraToolbar1.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar1.Settings.FillEntireRow = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.Settings.UseLargeImages = Infragistics.Win.DefaultableBoolean.True;
            ultraToolbar1.ShowInToolbarList = false;
            ultraToolbar1.Text = "mainToolbar";
            ultraToolbar2.DockedColumn = 0;
            ultraToolbar2.DockedRow = 2;
            ultraToolbar2.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            popupMenuTool2});
            ultraToolbar2.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            ultraToolbar2.ShowInToolbarList = false;
            ultraToolbar2.Text = "contextMenu";
            ultraToolbar2.Visible = false;
            this.toolbarsManager.Toolbars.AddRange(new Infragistics.Win.UltraWinToolbars.UltraToolbar[] {
            ultraToolbar1,
            ultraToolbar2});
            this.toolbarsManager.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
            popupMenuTool3.SharedPropsInternal.Caption = "&File";
            popupMenuTool3.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool7});
            popupMenuTool4.SharedPropsInternal.Caption = "&Tools";
            buttonTool9.InstanceProps.IsFirstInGroup = true;
            popupMenuTool4.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool8,
            buttonTool9});
            popupMenuTool5.SharedPropsInternal.Caption = "&Help";
            popupMenuTool5.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool10});
            buttonTool11.SharedPropsInternal.Caption = "&About";
            buttonTool12.SharedPropsInternal.Caption = "E&xit";
            appearance1.Image = global::DbCapExport.Properties.Resources.tbbtnSettings;
            buttonTool13.SharedPropsInternal.AppearancesLarge.Appearance = appearance1;
            buttonTool13.SharedPropsInternal.Caption = "&Server Configuration";
            appearance2.Image = global::DbCapExport.Properties.Resources.OK24;
            buttonTool14.SharedPropsInternal.AppearancesLarge.Appearance = appearance2;
            buttonTool14.SharedPropsInternal.Caption = "&Process";
            buttonTool15.SharedPropsInternal.Caption = "&Process";
            appearance3.Image = global::DbCapExport.Properties.Resources.SelectAllMessagesButton;
            buttonTool16.SharedPropsInternal.AppearancesSmall.Appearance = appearance3;
            buttonTool16.SharedPropsInternal.Caption = "Select &All";
            buttonTool16.SharedPropsInternal.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            appearance4.Image = global::DbCapExport.Properties.Resources.UnselectAllMessagesButton;
            buttonTool17.SharedPropsInternal.AppearancesLarge.Appearance = appearance4;
            buttonTool17.SharedPropsInternal.Caption = "Select &None";
            buttonTool18.SharedPropsInternal.Caption = "&Settings";
            popupMenuTool6.SharedPropsInternal.Caption = "&Edit";
            popupMenuTool6.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool19,
            buttonTool20});
            appearance5.Image = global::DbCapExport.Properties.Resources.SelectAllMessagesButton;
            buttonTool21.SharedPropsInternal.AppearancesSmall.Appearance = appearance5;
            buttonTool21.SharedPropsInternal.Caption = "Select &All";
            buttonTool21.SharedPropsInternal.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            appearance6.Image = global::DbCapExport.Properties.Resources.UnselectAllMessagesButton;
            buttonTool22.SharedPropsInternal.AppearancesSmall.Appearance = appearance6;
            buttonTool22.SharedPropsInternal.Caption = "Select &None";
            popupMenuTool7.SharedPropsInternal.Caption = "contextMenu";
            popupMenuTool7.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.TextOnlyAlways;
            popupMenuTool7.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool23});
            buttonTool24.SharedPropsInternal.Caption = "Process";
            appearance7.Image = global::DbCapExport.Properties.Resources.Cancel24;
            buttonTool25.SharedPropsInternal.AppearancesLarge.Appearance = appearance7;
            buttonTool25.SharedPropsInternal.Caption = "Cancel";
            appearance8.Image = global::DbCapExport.Properties.Resources.UserConfigure24;
            popupMenuTool8.SharedPropsInternal.AppearancesLarge.Appearance = appearance8;
            popupMenuTool8.SharedPropsInternal.DisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageAndText;
            popupMenuTool8.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            buttonTool26,
            buttonTool27,
            buttonTool28,
            buttonTool29,
            buttonTool30});
            appearance9.Image = global::DbCapExport.Properties.Resources.about24;
            buttonTool31.SharedPropsInternal.AppearancesSmall.Appearance = appearance9;
            buttonTool31.SharedPropsInternal.Caption = "About";
            buttonTool31.SharedPropsInternal.CustomizerCaption = "About";
            buttonTool32.SharedPropsInternal.Caption = "Change Environment";
            buttonTool32.SharedPropsInternal.CustomizerCaption = "Change Environment";
            buttonTool33.SharedPropsInternal.Caption = "Change User";
            buttonTool34.SharedPropsInternal.Caption = "Change Password";
            buttonTool35.SharedPropsInternal.Caption = "Change Language";
            appearance10.Image = global::DbCapExport.Properties.Resources.about24;
            buttonTool36.SharedPropsInternal.AppearancesLarge.Appearance = appearance10;
            buttonTool36.SharedPropsInternal.Caption = "btnAbout";
            buttonTool37.SharedPropsInternal.Caption = "Current Status";
            this.toolbarsManager.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            popupMenuTool3,
            popupMenuTool4,
            popupMenuTool5,
            buttonTool11,
            buttonTool12,
            buttonTool13,
            buttonTool14,
            buttonTool15,
            buttonTool16,
            buttonTool17,
            buttonTool18,
            popupMenuTool6,
            buttonTool21,
            buttonTool22,
            popupMenuTool7,
            buttonTool24,
            buttonTool25,
            popupMenuTool8,
            buttonTool31,
            buttonTool32,
            buttonTool33,
            buttonTool34,
            buttonTool35,
            buttonTool36,
            buttonTool37});
            this.toolbarsManager.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.toolbarsManager_ToolClick);
            // 
            // _frmDocumentList_Toolbars_Dock_Area_Right
            // 
            this._frmDocumentList_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocumentList_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocumentList_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._frmDocumentList_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocumentList_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(624, 43);
            this._frmDocumentList_Toolbars_Dock_Area_Right.Name = "_frmDocumentList_Toolbars_Dock_Area_Right";
            this._frmDocumentList_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 378);
            this._frmDocumentList_Toolbars_Dock_Area_Right.ToolbarsManager = this.toolbarsManager;
            // 
            // _frmDocumentList_Toolbars_Dock_Area_Top
            // 
            this._frmDocumentList_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocumentList_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocumentList_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._frmDocumentList_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocumentList_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._frmDocumentList_Toolbars_Dock_Area_Top.Name = "_frmDocumentList_Toolbars_Dock_Area_Top";
            this._frmDocumentList_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(624, 43);
            this._frmDocumentList_Toolbars_Dock_Area_Top.ToolbarsManager = this.toolbarsManager;
            // 
            // _frmDocumentList_Toolbars_Dock_Area_Bottom
            // 
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 421);
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.Name = "_frmDocumentList_Toolbars_Dock_Area_Bottom";
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(624, 0);
            this._frmDocumentList_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.toolbarsManager;
            // 
            // sbMain
            // 
            this.sbMain.Location = new System.Drawing.Point(0, 421);
            this.sbMain.Name = "sbMain";
            this.sbMain.Size = new System.Drawing.Size(624, 23);
            this.sbMain.TabIndex = 7;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // gridDocList
            // 
            this.gridDocList.DataSource = this.documentExportBindingSource;
            appearance15.BackColor = System.Drawing.SystemColors.Window;
            appearance15.BorderColor = System.Drawing.SystemColors.InactiveCaption;
            this.gridDocList.DisplayLayout.Appearance = appearance15;
            this.gridDocList.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
            ultraGridColumn1.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn1.Header.VisiblePosition = 1;
            ultraGridColumn1.Width = 114;
            ultraGridColumn1_2.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn1_2.Header.VisiblePosition = 0;
            ultraGridColumn1_2.Width = 109;
            ultraGridColumn1_3.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn1_3.Header.VisiblePosition = 2;
            ultraGridColumn1_3.Width = 133;
            ultraGridColumn1_4.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn1_4.Header.VisiblePosition = 3;
            ultraGridColumn1_4.Width = 133;
            ultraGridColumn1_5.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn1_5.Header.VisiblePosition = 4;
            ultraGridColumn1_5.Width = 133;
            ultraGridColumn_LogFilePath.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn_LogFilePath.Header.VisiblePosition = 5;
            ultraGridColumn_LogFilePath.Hidden = true;
            ultraGridColumn2.AutoCompleteMode = Infragistics.Win.AutoCompleteMode.Append;
            ultraGridColumn2.Header.VisiblePosition = 6;
            ultraGridColumn2.Hidden = true;
            ultraGridBand1.Columns.AddRange(new object[] {
            ultraGridColumn1,
            ultraGridColumn1_2,
            ultraGridColumn1_3,
            ultraGridColumn1_4,
            ultraGridColumn1_5,
            ultraGridColumn_LogFilePath,
            ultraGridColumn2});
            this.gridDocList.DisplayLayout.BandsSerializer.Add(ultraGridBand1);
            this.gridDocList.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.gridDocList.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
            appearance12.BackColor = System.Drawing.SystemColors.ActiveBorder;
            appearance12.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance12.BackGradientStyle = Infragistics.Win.GradientStyle.Horizontal;
            appearance12.BorderColor = System.Drawing.SystemColors.Window;
            this.gridDocList.DisplayLayout.GroupByBox.Appearance = appearance12;
            appearance16.ForeColor = System.Drawing.SystemColors.GrayText;
            this.gridDocList.DisplayLayout.GroupByBox.BandLabelAppearance = appearance16;
            this.gridDocList.DisplayLayout.GroupByBox.BorderStyle = Infragistics.Win.UIElementBorderStyle.Solid;
            this.gridDocList.DisplayLayout.GroupByBox.Hidden = true;
            appearance22.BackColor = System.Drawing.SystemColors.ControlLightLight;
            appearance22.BackColor2 = System.Drawing.SystemColors.Control;
            appearance22.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance22.ForeColor = System.Drawing.SystemColors.GrayText;
            this.gridDocList.DisplayLayout.GroupByBox.PromptAppearance = appearance22;
            this.gridDocList.DisplayLayout.MaxColScrollRegions = 1;
            this.gridDocList.DisplayLayout.MaxRowScrollRegions = 1;
            appearance17.BackColor = System.Drawing.SystemColors.Window;
            appearance17.ForeColor = System.Drawing.SystemColors.ControlText;
            this.gridDocList.DisplayLayout.Override.ActiveCellAppearance = appearance17;
            appearance24.BackColor = System.Drawing.SystemColors.Highlight;
            appearance24.ForeColor = System.Drawing.SystemColors.HighlightText;
            this.gridDocList.DisplayLayout.Override.ActiveRowAppearance = appearance24;
            this.gridDocList.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
            this.gridDocList.DisplayLayout.Override.AllowRowFiltering = Infragistics.Win.DefaultableBoolean.True;
            this.gridDocList.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.True;
            this.gridDocList.DisplayLayout.Override.BorderStyleCell = Infragistics.Win.UIElementBorderStyle.Dotted;
            this.gridDocList.DisplayLayout.Override.BorderStyleRow = Infragistics.Win.UIElementBorderStyle.Dotted;
            appearance18.BackColor = System.Drawing.SystemColors.Window;
            this.gridDocList.DisplayLayout.Override.CardAreaAppearance = appearance18;
            appearance25.BorderColor = System.Drawing.Color.Silver;
            appearance25.TextTrimming = Infragistics.Win.TextTrimming.EllipsisCharacter;
            this.gridDocList.DisplayLayout.Override.CellAppearance = appearance25;
            this.gridDocList.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.gridDocList.DisplayLayout.Override.CellPadding = 0;
            this.gridDocList.DisplayLayout.Override.FilterUIType = Infragistics.Win.UltraWinGrid.FilterUIType.FilterRow;
            appearance19.BackColor = System.Drawing.SystemColors.Control;
            appearance19.BackColor2 = System.Drawing.SystemColors.ControlDark;
            appearance19.BackGradientAlignment = Infragistics.Win.GradientAlignment.Element;
            appearance19.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            appearance19.BorderColor = System.Drawing.SystemColors.Window;
            this.gridDocList.DisplayLayout.Override.GroupByRowAppearance = appearance19;
            appearance27.TextHAlignAsString = "Left";
            this.gridDocList.DisplayLayout.Override.HeaderAppearance = appearance27;
            this.gridDocList.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.gridDocList.DisplayLayout.Override.HeaderStyle = Infragistics.Win.HeaderStyle.XPThemed;
            appearance20.BackColor = System.Drawing.SystemColors.Window;
            appearance20.BorderColor = System.Drawing.Color.Silver;
            this.gridDocList.DisplayLayout.Override.RowAppearance = appearance20;
            this.gridDocList.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
            appearance26.BackColor = System.Drawing.SystemColors.ControlLight;
            this.gridDocList.DisplayLayout.Override.TemplateAddRowAppearance = appearance26;
            this.gridDocList.DisplayLayout.ScrollBounds = Infragistics.Win.UltraWinGrid.ScrollBounds.ScrollToFill;
            this.gridDocList.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
            this.gridDocList.DisplayLayout.ViewStyleBand = Infragistics.Win.UltraWinGrid.ViewStyleBand.OutlookGroupBy;

            this.gridDocList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDocList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gridDocList.Location = new System.Drawing.Point(0, 43);
            this.gridDocList.Name = "gridDocList";
            this.gridDocList.Size = new System.Drawing.Size(624, 355);
            this.gridDocList.TabIndex = 21;
            this.gridDocList.Text = "ultraGrid1";
            this.gridDocList.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.gridDocList_DoubleClickRow);
            this.gridDocList.ClickCell += new Infragistics.Win.UltraWinGrid.ClickCellEventHandler(this.gridDocList_ClickCell);
            this.toolbarsManager.SetContextMenuUltra(this.gridDocList, "contextMenu");
            // 
            // documentExportBindingSource
            // 
            this.documentExportBindingSource.DataSource = typeof(DocumentExport);
            // 
            // progExport
            // 
            this.progExport.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progExport.Location = new System.Drawing.Point(0, 398);
            this.progExport.Name = "progExport";
            this.progExport.Size = new System.Drawing.Size(624, 23);
            this.progExport.TabIndex = 11;
            this.progExport.Text = "[Formatted]";

            // 
            // frmDocumentList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 444);
            this.Controls.Add(this.gridDocList);
            this.Controls.Add(this.progExport);
            this.Controls.Add(this._frmDocumentList_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._frmDocumentList_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._frmDocumentList_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._frmDocumentList_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this.sbMain);            
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(320, 240);
            this.Name = "frmDocumentList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Export to DbCapture";
            this.Load += new System.EventHandler(this.frmDocumentList_Load);
            this.Shown += new System.EventHandler(this.frmDocumentList_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmDocumentList_FormClosed);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmDocumentList_KeyUp);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmDocumentList_FormClosing);            
            ((System.ComponentModel.ISupportInitialize)this.toolbarsManager).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDocList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.documentExportBindingSource)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager toolbarsManager;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocumentList_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocumentList_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocumentList_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocumentList_Toolbars_Dock_Area_Bottom;
        private Infragistics.Win.UltraWinStatusBar.UltraStatusBar sbMain;
        private System.Windows.Forms.BindingSource documentExportBindingSource;
        private Infragistics.Win.UltraWinGrid.UltraGrid gridDocList;
        private Infragistics.Win.UltraWinProgressBar.UltraProgressBar progExport;
    }
}
