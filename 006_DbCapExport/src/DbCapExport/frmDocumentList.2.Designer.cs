#pragma warning disable 1591

namespace DbCapExport
{
    /// <summary>
    /// Form to display Document Information and update progress
    /// </summary>
    public partial class frmDocumentList
    {
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDocumentList));

            this.pnlMessageIcons = new System.Windows.Forms.Panel();
            this.btnhelpbutton = new System.Windows.Forms.Button();
            this.btnselectalldocs = new System.Windows.Forms.Button();
            this.btnunselectdocs = new System.Windows.Forms.Button();
            this.dtgrdDocInfo = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.imgIconListSmall = new System.Windows.Forms.ImageList(this.components);
            this.btncancel = new System.Windows.Forms.Button();
            this.lblBatchNum = new Infragistics.Win.Misc.UltraLabel();
            this.lblNumOfDocuments = new Infragistics.Win.Misc.UltraLabel();
            this.lblBatchName = new Infragistics.Win.Misc.UltraLabel();
            this.lblSelectBatchNum = new Infragistics.Win.Misc.UltraLabel();
            this.lblNumFailedMsgs = new Infragistics.Win.Misc.UltraLabel();
            this.pnlTaskStatus = new System.Windows.Forms.Panel();
            this.btnUserConfigure = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.ilInterests = new System.Windows.Forms.ImageList(this.components);
            this.imageList32 = new System.Windows.Forms.ImageList(this.components);
            this.mainmenutoolbar = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this._frmDocManager_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmDocManager_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmDocManager_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._frmDocManager_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.UltraStatusBar1 = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
            this.mainmenutoolbar.BeginInit();
            this.SuspendLayout();
            // 
            // pnlMessageIcons
            // 
            this.pnlMessageIcons.BackColor = System.Drawing.Color.WhiteSmoke;
            this.pnlMessageIcons.Location = new System.Drawing.Point(0, 76);
            this.pnlMessageIcons.Name = "pnlMessageIcons";
            this.pnlMessageIcons.Size = new System.Drawing.Size(31, 610);
            this.pnlMessageIcons.TabIndex = 254;
            // 
            // btnhelpbutton
            // 
            this.btnhelpbutton.BackColor = System.Drawing.Color.Transparent;
            this.btnhelpbutton.Image = Properties.Resources.Help24;
            this.btnhelpbutton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnhelpbutton.Location = new System.Drawing.Point(1838, 694);
            this.btnhelpbutton.Name = "btnhelpbutton";
            this.btnhelpbutton.Size = new System.Drawing.Size(104, 28);
            this.btnhelpbutton.TabIndex = 252;
            this.btnhelpbutton.Click += new System.EventHandler(this.btnhelpbutton_Click);
            // 
            // btnselectalldocs
            // 
            this.btnselectalldocs.Location = new System.Drawing.Point(36, 92);
            this.btnselectalldocs.Name = "btnselectalldocs";
            this.btnselectalldocs.Size = new System.Drawing.Size(40, 33);
            this.btnselectalldocs.TabIndex = 258;
            this.btnselectalldocs.UseVisualStyleBackColor = true;
            this.btnselectalldocs.Click += new System.EventHandler(this.btnselectalldocs_Click);
            // 
            // btnunselectdocs
            // 
            this.btnunselectdocs.Location = new System.Drawing.Point(78, 93);
            this.btnunselectdocs.Name = "btnunselectdocs";
            this.btnunselectdocs.Size = new System.Drawing.Size(40, 32);
            this.btnunselectdocs.TabIndex = 259;
            this.btnunselectdocs.UseVisualStyleBackColor = true;
            this.btnunselectdocs.Click += new System.EventHandler(this.btnunselectdocs_Click);
            // 
            // dtgrdDocInfo
            // 
            this.dtgrdDocInfo.Location = new System.Drawing.Point(36, 136);
            this.dtgrdDocInfo.Name = "dtgrdDocInfo";
            this.dtgrdDocInfo.Size = new System.Drawing.Size(1922, 552);
            this.dtgrdDocInfo.TabIndex = 261;
            this.dtgrdDocInfo.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.dtgrdDocInfo_DoubleClickRow);
            this.dtgrdDocInfo.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dtgrd_MouseDownHandler);
            // 
            // imgIconListSmall
            // 
            this.imgIconListSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imgIconListSmall.ImageSize = new System.Drawing.Size(16, 16);
            this.imgIconListSmall.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btncancel
            // 
            this.btncancel.BackColor = System.Drawing.Color.Transparent;
            this.btncancel.Image = Properties.Resources.Cancel24;
            this.btncancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btncancel.Location = new System.Drawing.Point(1668, 694);
            this.btncancel.Name = "btncancel";
            this.btncancel.Size = new System.Drawing.Size(124, 28);
            this.btncancel.TabIndex = 262;
            this.btncancel.Click += new System.EventHandler(this.btncancel_Click);
            // 
            // lblBatchNum
            // 
            this.lblBatchNum.BorderStyleOuter = Infragistics.Win.UIElementBorderStyle.Button;
            this.lblBatchNum.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.lblBatchNum.FlatAppearance.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblBatchNum.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblBatchNum.Location = new System.Drawing.Point(518, 64);
            this.lblBatchNum.Name = "lblBatchNum";
            this.lblBatchNum.Size = new System.Drawing.Size(100, 22);
            this.lblBatchNum.TabIndex = 263;
            // 
            // lblNumOfDocuments
            // 
            this.lblNumOfDocuments.BorderStyleOuter = Infragistics.Win.UIElementBorderStyle.Button;
            this.lblNumOfDocuments.FlatAppearance.BorderColor = System.Drawing.Color.LightGray;
            this.lblNumOfDocuments.FlatAppearance.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblNumOfDocuments.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblNumOfDocuments.Location = new System.Drawing.Point(53, 64);
            this.lblNumOfDocuments.Name = "lblNumOfDocuments";
            this.lblNumOfDocuments.Size = new System.Drawing.Size(441, 22);
            this.lblNumOfDocuments.TabIndex = 264;
            // 
            // lblBatchName
            // 
            this.lblBatchName.BackColor = System.Drawing.Color.LightCyan;
            this.lblBatchName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblBatchName.Location = new System.Drawing.Point(823, 64);
            this.lblBatchName.Name = "lblBatchName";
            this.lblBatchName.Size = new System.Drawing.Size(94, 22);
            this.lblBatchName.TabIndex = 265;
            // 
            // lblSelectBatchNum
            // 
            this.lblSelectBatchNum.BackColor = System.Drawing.Color.Black;
            this.lblSelectBatchNum.FlatAppearance.BorderSize = 0;
            this.lblSelectBatchNum.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblSelectBatchNum.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.lblSelectBatchNum.Location = new System.Drawing.Point(364, 64);
            this.lblSelectBatchNum.Name = "lblSelectBatchNum";
            this.lblSelectBatchNum.Size = new System.Drawing.Size(153, 22);
            this.lblSelectBatchNum.TabIndex = 266;
            // 
            // lblNumFailedMsgs
            // 
            this.lblNumFailedMsgs.BackColor = System.Drawing.Color.Transparent;
            this.lblNumFailedMsgs.FontData.SizeInPoints = 12F;
            this.lblNumFailedMsgs.Location = new System.Drawing.Point(95, 94);
            this.lblNumFailedMsgs.Name = "lblNumFailedMsgs";
            this.lblNumFailedMsgs.Size = new System.Drawing.Size(247, 27);
            this.lblNumFailedMsgs.TabIndex = 267;
            // 
            // pnlTaskStatus
            // 
            this.pnlTaskStatus.BackColor = System.Drawing.Color.Silver;
            this.pnlTaskStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlTaskStatus.Location = new System.Drawing.Point(337, 690);
            this.pnlTaskStatus.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pnlTaskStatus.Name = "pnlTaskStatus";
            this.pnlTaskStatus.Size = new System.Drawing.Size(1216, 34);
            this.pnlTaskStatus.TabIndex = 268;
            this.pnlTaskStatus.Visible = false;
            // 
            // btnUserConfigure
            // 
            this.btnUserConfigure.BackColor = System.Drawing.Color.Transparent;
            this.btnUserConfigure.Image = Properties.Resources.UserConfigure24;
            this.btnUserConfigure.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnUserConfigure.Location = new System.Drawing.Point(1386, 694);
            this.btnUserConfigure.Name = "btnUserConfigure";
            this.btnUserConfigure.Size = new System.Drawing.Size(128, 28);
            this.btnUserConfigure.TabIndex = 271;
            this.btnUserConfigure.UseVisualStyleBackColor = false;
            this.btnUserConfigure.Click += new System.EventHandler(this.btnUserConfigure_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackColor = System.Drawing.Color.Transparent;
            this.btnRefresh.Image = Properties.Resources.Refresh24;
            this.btnRefresh.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRefresh.Location = new System.Drawing.Point(1544, 694);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(118, 28);
            this.btnRefresh.TabIndex = 272;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // ilInterests
            // 
            this.ilInterests.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.ilInterests.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilInterests.ImageStream")));
            this.ilInterests.TransparentColor = System.Drawing.Color.White;
            this.ilInterests.Images.SetKeyName(0, "");
            // 
            // imageList32
            // 
            this.imageList32.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.imageList32.ImageSize = new System.Drawing.Size(32, 32);
            this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
            this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32.Images.SetKeyName(0, "$(Client)/Images/AdoIcon_32x32xWh_with_transparency.bmp");
            this.imageList32.Images.SetKeyName(1, "$(Client)/ClientCore/Resources/Image_0062.bmp");
            // 
            // mainmenutoolbar
            // 
            this.mainmenutoolbar.DesignerFlags = 1;
            this.mainmenutoolbar.DockWithinContainer = this;
            this.mainmenutoolbar.ImageListSmall = this.imgIconListSmall;
            this.mainmenutoolbar.ShowFullMenusDelay = 500;
            this.mainmenutoolbar.ShowQuickCustomizeButton = false;
            this.mainmenutoolbar.UseFlatMode = Infragistics.Win.DefaultableBoolean.True;
            // 
            // _frmDocManager_Toolbars_Dock_Area_Left
            // 
            this._frmDocManager_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocManager_Toolbars_Dock_Area_Left.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocManager_Toolbars_Dock_Area_Left.BackColorAlpha = Infragistics.Win.Alpha.UseDockManager;
            this._frmDocManager_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedLocation.DockedLeft;
            this._frmDocManager_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocManager_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 90);
            this._frmDocManager_Toolbars_Dock_Area_Left.Name = "_frmDocManager_Toolbars_Dock_Area_Left";
            this._frmDocManager_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(0, 765);
            this._frmDocManager_Toolbars_Dock_Area_Left.ToolbarsManager = this.mainmenutoolbar;
            // 
            // _frmDocManager_Toolbars_Dock_Area_Right
            // 
            this._frmDocManager_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocManager_Toolbars_Dock_Area_Right.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocManager_Toolbars_Dock_Area_Right.BackColorAlpha = Infragistics.Win.Alpha.UseDockManager;
            this._frmDocManager_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedLocation.DockedRight;
            this._frmDocManager_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocManager_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(1718, 90);
            this._frmDocManager_Toolbars_Dock_Area_Right.Name = "_frmDocManager_Toolbars_Dock_Area_Right";
            this._frmDocManager_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(0, 765);
            this._frmDocManager_Toolbars_Dock_Area_Right.ToolbarsManager = this.mainmenutoolbar;
            // 
            // _frmDocManager_Toolbars_Dock_Area_Top
            // 
            this._frmDocManager_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocManager_Toolbars_Dock_Area_Top.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocManager_Toolbars_Dock_Area_Top.BackColorAlpha = Infragistics.Win.Alpha.UseDockManager;
            this._frmDocManager_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedLocation.DockedTop;
            this._frmDocManager_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocManager_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 90);
            this._frmDocManager_Toolbars_Dock_Area_Top.Name = "_frmDocManager_Toolbars_Dock_Area_Top";
            this._frmDocManager_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(1718, 0);
            this._frmDocManager_Toolbars_Dock_Area_Top.ToolbarsManager = this.mainmenutoolbar;
            // 
            // _frmDocManager_Toolbars_Dock_Area_Bottom
            // 
            this._frmDocManager_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._frmDocManager_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.SystemColors.Control;
            this._frmDocManager_Toolbars_Dock_Area_Bottom.BackColorAlpha = Infragistics.Win.Alpha.UseDockManager;
            this._frmDocManager_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedLocation.DockedBottom;
            this._frmDocManager_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._frmDocManager_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 855);
            this._frmDocManager_Toolbars_Dock_Area_Bottom.Name = "_frmDocManager_Toolbars_Dock_Area_Bottom";
            this._frmDocManager_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(1718, 0);
            this._frmDocManager_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.mainmenutoolbar;
            // 
            // UltraStatusBar1
            // 
            this.UltraStatusBar1.Location = new System.Drawing.Point(0, 773);
            this.UltraStatusBar1.Name = "UltraStatusBar1";
            this.UltraStatusBar1.Size = new System.Drawing.Size(1718, 82);
            this.UltraStatusBar1.TabIndex = 273;
            this.UltraStatusBar1.Text = "UltraStatusBar1";
            // 
            // frmDocumentList
            // 
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(1718, 855);
            this.Controls.Add(this.UltraStatusBar1);
            this.Controls.Add(this.lblBatchName);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnUserConfigure);
            this.Controls.Add(this.pnlTaskStatus);
            this.Controls.Add(this.lblNumFailedMsgs);
            this.Controls.Add(this.lblSelectBatchNum);
            this.Controls.Add(this.btncancel);
            this.Controls.Add(this.btnhelpbutton);
            this.Controls.Add(this.pnlMessageIcons);
            this.Controls.Add(this._frmDocManager_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._frmDocManager_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._frmDocManager_Toolbars_Dock_Area_Bottom);
            this.Controls.Add(this._frmDocManager_Toolbars_Dock_Area_Top);
            this.Controls.Add(this.btnunselectdocs);
            this.Controls.Add(this.btnselectalldocs);
            this.Controls.Add(this.dtgrdDocInfo);
            this.Controls.Add(this.lblNumOfDocuments);
            this.Controls.Add(this.lblBatchNum);
            this.Name = "frmDocumentList";
            this.Text = "DbCapture Export Utility";
            this.mainmenutoolbar.EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Button to return help via ctlHelpFile
        /// </summary>
        private System.Windows.Forms.Button btnhelpbutton;

        /// <summary>
        /// Select all 
        /// </summary>
        private System.Windows.Forms.Button btnselectalldocs;
        /// <summary>
        /// Unselect all 
        /// </summary>
        private System.Windows.Forms.Button btnunselectdocs;

        /// <summary>
        /// This a main grid where the batch and documents will be displayed
        /// </summary>
        private Infragistics.Win.UltraWinGrid.UltraGrid dtgrdDocInfo;

        /// <summary>
        /// Holds the small icons (16 x 16)
        /// </summary>
        private System.Windows.Forms.ImageList imgIconListSmall;

        /// <summary>
        /// Button to cancel exporting the batch documents
        /// </summary>
        private System.Windows.Forms.Button btncancel;

        /// <summary>
        /// Control to display the selected batchnumber
        /// </summary>
        private Infragistics.Win.Misc.UltraLabel lblBatchNum;

        /// <summary>
        /// Control to display the number of documents in the batch
        /// </summary>
        private Infragistics.Win.Misc.UltraLabel lblNumOfDocuments;

        /// <summary>
        /// Control to display the batch name
        /// </summary>
        private Infragistics.Win.Misc.UltraLabel lblBatchName;

        /// <summary>
        /// Control to read-only display the selected batch number
        /// </summary>
        private Infragistics.Win.Misc.UltraLabel lblSelectBatchNum;

        /// <summary>
        /// Control to read-only display the number of selected batches
        /// </summary>
        private Infragistics.Win.Misc.UltraLabel lblNumFailedMsgs;

        /// <summary>
        /// Control holds the selection buttons
        /// </summary>
        private System.Windows.Forms.Panel pnlTaskStatus;
        /// <summary>
        /// Contains selection buttons for adds & replacements, hides and removals
        /// </summary>
        private System.Windows.Forms.Panel pnlMessageIcons;

        /// <summary>
        /// Display batches that have a different peformer than the current login
        /// </summary>
        private System.Windows.Forms.ProgressBar progtotalexported;

        /// <summary>
        /// Custom form to select connections
        /// </summary>
        private System.Windows.Forms.Button btnUserConfigure;


        /// <summary>
        /// Refreshes the message list as per selected interests
        /// </summary>
        private System.Windows.Forms.Button btnRefresh;

        /// <summary>
        /// Various icons 32x32
        /// </summary>
        private System.Windows.Forms.ImageList imageList32;

        /// <summary>
        /// Shows the status of the exporting process
        /// </summary>
        private Infragistics.Win.UltraWinStatusBar.UltraStatusBar UltraStatusBar1;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager mainmenutoolbar;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocManager_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocManager_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocManager_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _frmDocManager_Toolbars_Dock_Area_Bottom;

        /// <summary>
        /// Image Resources for Interest Icons
        /// </summary>
        private System.Windows.Forms.ImageList ilInterests;

        private DbCapExport.frmDocumentListMenus frmDocManagerMenus;

    }
      
}
#pragma warning restore 1591
