/*
 * Runs a modal settings dialog for choosing an export folder and a post-export folder, and for
 * setting a debug flag. The caller sets ExportDir, ExportedDir, DebugMode and ConfigureDebugMode
 * before showing it, and the Shown handler copies these values into the controls. On OK, the form
 * first validates the input. The export folder must be given and must exist. The post-export
 * folder may be blank but must exist if given. The two paths must also differ, ignoring case. Only
 * then are the control values written back into the same properties for the caller to read.
 */
#region Namespace Imports

using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.IO;

using System.Configuration;

using System.Data;


#endregion

namespace DbCapExport
{
    public class frmProperties : BaseForm
    {
        /// <summary>
        /// Holds the debug flag as an int. On show, only 1 checks the box. UpdateProperties writes
        /// only 0 or 1 back.
        /// </summary>
        private int m_debugmode;
        private bool m_okclicked;
        /// <summary>
        /// Read only in the Shown handler, so it must be set before the dialog is shown to hide or
        /// reveal the checkbox.
        /// </summary>
        private bool m_configuredebugmode;

        private string m_exportdir = string.Empty;
        private string m_exporteddir = string.Empty;

        private System.ComponentModel.IContainer components;
        private Infragistics.Win.Misc.UltraLabel lblExport;
        private Infragistics.Win.Misc.UltraLabel lblExported;
        private Infragistics.Win.UltraWinEditors.UltraTextEditor txtExport;
        private Infragistics.Win.UltraWinEditors.UltraTextEditor txtExported;
        private Infragistics.Win.UltraWinEditors.UltraCheckEditor chkDebugMode;
        private Infragistics.Win.Misc.UltraButton btnOK;
        private Infragistics.Win.Misc.UltraButton btnCancel;
        private Infragistics.Win.Misc.UltraButton btnBrowseExport;
        private Infragistics.Win.Misc.UltraButton btnBrowseExported;
        private System.Windows.Forms.ErrorProvider errorProvider;

        public bool ConfigureDebugMode
        {
            get { return m_configuredebugmode; }
            set { m_configuredebugmode = value; }
        }

        public bool OKclicked
        {
            get
            {
                return m_okclicked;
            }
            set
            {
                m_okclicked = value;
            }
        }

        public string ExportDir
        {
            get { return m_exportdir; }
            set { m_exportdir = value; }
        }

        public string ExportedDir
        {
            get { return m_exporteddir; }
            set { m_exporteddir = value; }
        }

        public int DebugMode
        {
            get { return m_debugmode; }
            set { m_debugmode = value; }
        }

        public frmProperties()
        {
            InitializeComponent();
            ZALBEREN.Globalization.UIFactory.Instance.AddForm(this);
        }

        /// <summary>
        /// Runs each time the form is shown. It overwrites the controls from the backing fields, so
        /// any edits from an earlier showing are replaced by the stored values.
        /// </summary>
        private void frmProperties_Shown(object sender, EventArgs e)
        {
            if (m_configuredebugmode == true)
            {
                chkDebugMode.Visible = true;
            }
            else
            {
                chkDebugMode.Visible = false;
            }

            if (m_debugmode == 1)
            {
                chkDebugMode.Checked = true;
            }
            else
            {
                chkDebugMode.Checked = false;
            }

            txtExport.Text = m_exportdir;
            txtExported.Text = m_exporteddir;
        }

        private void UpdateProperties()
        {
            if (chkDebugMode.Checked == true)
            {
                m_debugmode = 1;
            }
            else
            {
                m_debugmode = 0;
            }

            // A blank export box keeps the previous m_exportdir. On the OK path, IsValidData has
            // already rejected a blank box.
            if ( string.IsNullOrEmpty( txtExport.Text ) == false )
            {
                m_exportdir = txtExport.Text;
            }

            // Compares the export folder just stored with the post-export text, ignoring case. For
            // example, "D:\Out" and "d:\out" match, so m_exporteddir would stay unchanged.
            // IsValidData has already rejected equal texts before OK reaches here.
            if ( m_exportdir.ToUpper() != txtExported.Text.ToUpper() )
            {
                m_exporteddir = txtExported.Text;
            }
        }

        /// <summary>
        /// The export folder is required. SetError shows a localized message beside the box, and an
        /// empty string clears the error icon.
        /// </summary>
        private bool IsExportDirValid()
        {
            bool retval = false;

            if( string.IsNullOrEmpty( txtExport.Text ) == true )
            {
                errorProvider.SetError( txtExport, ZALBEREN.Globalization.MessageFactory.GetString("Required_Field"));
            }
            else if (Directory.Exists(txtExport.Text) == false)
            {
                errorProvider.SetError( txtExport, ZALBEREN.Globalization.MessageFactory.GetString("Invalid_Path"));
            }
            else
            {
                retval = true;
                errorProvider.SetError( txtExport, string.Empty );
            }

            return retval;
        }
       
        /// <summary>
        /// A blank post-export folder counts as valid. Only a non-empty path that does not exist is
        /// flagged.
        /// </summary>
        private bool IsExportedDirValid()
        {
            bool retval = true;

            if (string.IsNullOrEmpty(txtExported.Text) == false &&
                Directory.Exists(txtExported.Text) == false)
            {
                errorProvider.SetError(txtExported, ZALBEREN.Globalization.MessageFactory.GetString("Invalid_Path"));
                retval = false;

            }
            else
            {
                errorProvider.SetError(txtExported, string.Empty);
            }

            return retval;
        }
        
        /// <summary>
        /// The checks run in order: export folder, then post-export folder, then the equality test.
        /// Focus moves to the first box that fails. The equality test only runs once both paths
        /// pass. For example, "C:\Data" and "c:\data" become equal after ToUpper, which raises the
        /// alert.
        /// </summary>
        private bool IsValidData()
        {
            if( IsExportDirValid() == false )
            {
                txtExport.Focus();
                return false;
            }

            if (IsExportedDirValid() == false)
            {
                txtExported.Focus();
                return false;
            }


            if( txtExport.Text.ToUpper() == txtExported.Text.ToUpper() )
            {
                frmDocumentList.ErrorAlert(ZALBEREN.Globalization.MessageFactory.GetString("MessageBox_Title"), ZALBEREN.Globalization.MessageFactory.GetString("Invalid_PostDepositePath")); // Export and Exported paths should not be same
                txtExported.Focus();
                return false;
            }

            return true;
        }
     

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (IsValidData())
            {
                UpdateProperties();
                // OKclicked is only set true here. Cancel leaves it at its prior value.
                m_okclicked = true;
                // Ends the dialog and keeps the instance alive so the caller can read the properties
                // (Mono's ShowDialog does not end on Hide).
                DialogResult = DialogResult.OK;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult ends the modal loop without disposing the form, so the caller
            // can still read the properties.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// The browser starts from the stored ExportDir, not from the current text. Its result is
        /// not checked, so the box takes whatever SelectedPath holds afterwards.
        /// </summary>
        private void btnBrowseExport_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();

            folderBrowser.SelectedPath = ExportDir;
            folderBrowser.ShowDialog();
            txtExport.Text = folderBrowser.SelectedPath;

            if (IsExportDirValid() == false)
                txtExport.Focus();
        }

        private void btnBrowseExported_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folderBrowser = new FolderBrowserDialog();

            folderBrowser.SelectedPath = ExportedDir;
            folderBrowser.ShowDialog();
            txtExported.Text = folderBrowser.SelectedPath;

            if (IsExportedDirValid() == true)
                txtExported.Focus();
        }

        /// <summary>
        /// e.Cancel is never set, so focus can leave an invalid box. Only the error icon marks the
        /// problem.
        /// </summary>
        private void txtExport_Validating(object sender, CancelEventArgs e)
        {
            IsExportDirValid();
        }

        private void txtExported_Validating(object sender, CancelEventArgs e)
        {
            IsExportedDirValid();
        }

        /// <summary>
        /// components owns the errorProvider, so disposing it releases the provider along with the
        /// form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the controls and wires the handlers: Validating on both text boxes,
        /// Click on all four buttons, and Shown on the form. The error provider is parented to this
        /// form and never blinks.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
            this.lblExport = new Infragistics.Win.Misc.UltraLabel();
            this.lblExported = new Infragistics.Win.Misc.UltraLabel();
            this.txtExport = new Infragistics.Win.UltraWinEditors.UltraTextEditor();
            this.txtExported = new Infragistics.Win.UltraWinEditors.UltraTextEditor();
            this.chkDebugMode = new Infragistics.Win.UltraWinEditors.UltraCheckEditor();
            this.btnOK = new Infragistics.Win.Misc.UltraButton();
            this.btnCancel = new Infragistics.Win.Misc.UltraButton();
            this.btnBrowseExport = new Infragistics.Win.Misc.UltraButton();
            this.btnBrowseExported = new Infragistics.Win.Misc.UltraButton();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.txtExport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtExported)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // lblExport
            // 
            appearance1.TextVAlignAsString = "Middle";
            this.lblExport.Appearance = appearance1;
            this.lblExport.Location = new System.Drawing.Point(12, 12);
            this.lblExport.Name = "lblExport";
            this.lblExport.Size = new System.Drawing.Size(114, 23);
            this.lblExport.TabIndex = 7;
            this.lblExport.Text = "Deposit Folder";
            // 
            // lblExported
            // 
            appearance2.TextVAlignAsString = "Middle";
            this.lblExported.Appearance = appearance2;
            this.lblExported.Location = new System.Drawing.Point(12, 41);
            this.lblExported.Name = "lblExported";
            this.lblExported.Size = new System.Drawing.Size(114, 23);
            this.lblExported.TabIndex = 8;
            this.lblExported.Text = "Post Deposit Folder";
            // 
            // txtExport
            // 
            this.txtExport.Location = new System.Drawing.Point(132, 12);
            this.txtExport.MaxLength = 255;
            this.txtExport.Name = "txtExport";
            this.txtExport.Size = new System.Drawing.Size(299, 21);
            this.txtExport.TabIndex = 9;
            this.txtExport.Validating += new System.ComponentModel.CancelEventHandler(this.txtExport_Validating);
            // 
            // txtExported
            // 
            this.txtExported.Location = new System.Drawing.Point(132, 41);
            this.txtExported.MaxLength = 255;
            this.txtExported.Name = "txtExported";
            this.txtExported.Size = new System.Drawing.Size(299, 21);
            this.txtExported.TabIndex = 10;
            this.txtExported.Validating += new System.ComponentModel.CancelEventHandler(this.txtExported_Validating);
            // 
            // chkDebugMode
            // 
            this.chkDebugMode.Location = new System.Drawing.Point(132, 68);
            this.chkDebugMode.Name = "chkDebugMode";
            this.chkDebugMode.Size = new System.Drawing.Size(120, 20);
            this.chkDebugMode.TabIndex = 11;
            this.chkDebugMode.Text = "Debug Mode";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(173, 94);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(254, 94);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnBrowseExport
            // 
            this.btnBrowseExport.Location = new System.Drawing.Point(452, 12);
            this.btnBrowseExport.Name = "btnBrowseExport";
            this.btnBrowseExport.Size = new System.Drawing.Size(39, 23);
            this.btnBrowseExport.TabIndex = 14;
            this.btnBrowseExport.Text = "...";
            this.btnBrowseExport.Click += new System.EventHandler(this.btnBrowseExport_Click);
            // 
            // btnBrowseExported
            // 
            this.btnBrowseExported.Location = new System.Drawing.Point(452, 41);
            this.btnBrowseExported.Name = "btnBrowseExported";
            this.btnBrowseExported.Size = new System.Drawing.Size(39, 23);
            this.btnBrowseExported.TabIndex = 15;
            this.btnBrowseExported.Text = "...";
            this.btnBrowseExported.Click += new System.EventHandler(this.btnBrowseExported_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // frmProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(503, 126);
            this.Controls.Add(this.btnBrowseExported);
            this.Controls.Add(this.btnBrowseExport);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkDebugMode);
            this.Controls.Add(this.txtExported);
            this.Controls.Add(this.txtExport);
            this.Controls.Add(this.lblExported);
            this.Controls.Add(this.lblExport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmProperties";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DbCapture Server Configuration";
            this.Shown += new System.EventHandler(this.frmProperties_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.txtExport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtExported)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
