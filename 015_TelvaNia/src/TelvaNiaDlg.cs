/*
 * A fixed-size modal dialog. Its three public properties read and write the text boxes and check
 * box directly, so values set before ShowDialog appear as defaults and the user's entries are read
 * afterwards. OK and Cancel close the form through their DialogResult and are also the Enter and
 * Esc buttons. HideStyleUpdater and ShowWarningText only toggle visibility, and the warning label
 * starts hidden.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TelvaNia
{
    /// <summary>
    /// Asks for the DbLogin server name and port during install, and whether the style files are
    /// updated or re-applied. The installer fills the properties, shows the dialog and reads them
    /// back when it returns OK.
    /// </summary>
    public class TelvaNiaDlg : Form
    {
        private Label lblServerName;
        private Label lblServerPort;
        private TextBox txtServerName;
        private TextBox txtServerPort;
        private CheckBox chkUpdateStyles;
        private Label lblWarning;
        private Button btnOK;
        private Button btnCancel;

        public string LoginServerName
        {
            get { return txtServerName.Text; }
            set { txtServerName.Text = value; }
        }

        public string LoginServerPort
        {
            get { return txtServerPort.Text; }
            set { txtServerPort.Text = value; }
        }

        public bool UpdateOrReApplyStyles
        {
            get { return chkUpdateStyles.Checked; }
            set { chkUpdateStyles.Checked = value; }
        }

        public TelvaNiaDlg()
        {
            InitializeComponent();
        }

        public void HideStyleUpdater()
        {
            chkUpdateStyles.Visible = false;
        }

        /// <summary>
        /// The label's space is always reserved in the layout, so showing it does not resize the
        /// form.
        /// </summary>
        public void ShowWarningText()
        {
            lblWarning.Visible = true;
        }

        private void InitializeComponent()
        {
            this.lblServerName = new Label();
            this.lblServerPort = new Label();
            this.txtServerName = new TextBox();
            this.txtServerPort = new TextBox();
            this.chkUpdateStyles = new CheckBox();
            this.lblWarning = new Label();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.lblServerName.Text = "DbLogin server name:";
            this.lblServerName.SetBounds(12, 15, 130, 20);
            this.txtServerName.SetBounds(150, 12, 220, 20);

            this.lblServerPort.Text = "DbLogin server port:";
            this.lblServerPort.SetBounds(12, 45, 130, 20);
            this.txtServerPort.SetBounds(150, 42, 80, 20);

            this.chkUpdateStyles.Text = "Update or re-apply the styles";
            this.chkUpdateStyles.SetBounds(12, 75, 358, 20);

            this.lblWarning.Text = "The style files are missing or damaged and cannot be restored from this setup.";
            this.lblWarning.ForeColor = Color.Red;
            this.lblWarning.SetBounds(12, 100, 358, 32);
            this.lblWarning.Visible = false;

            this.btnOK.Text = "OK";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.SetBounds(214, 140, 75, 25);

            this.btnCancel.Text = "Cancel";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.SetBounds(295, 140, 75, 25);

            this.Text = "DbLogin Server";
            this.ClientSize = new Size(384, 177);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.Controls.AddRange(new Control[] {
                this.lblServerName, this.txtServerName, this.lblServerPort, this.txtServerPort,
                this.chkUpdateStyles, this.lblWarning, this.btnOK, this.btnCancel });
            this.ResumeLayout(false);
        }
    }
}
