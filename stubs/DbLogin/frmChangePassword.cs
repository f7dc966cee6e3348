// Part of the DbLogin client library stand-in (DbLoginLib): asks for a new password twice. The
// sign-in stand-in grants users without passwords, so a confirmed password is kept nowhere.
using System;
using System.Collections;
using System.Windows.Forms;

namespace DbLoginLib
{
    public class frmChangePassword : DialogForm
    {
        private readonly TextBox txtNew = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox txtConfirm = new TextBox { UseSystemPasswordChar = true };

        /// <summary>Takes UserName and CurrLanguage.</summary>
        public frmChangePassword(Hashtable param) : base("Change Password")
        {
            AddRow("User", new Label { Text = (string)param["UserName"] });
            AddRow("New password", txtNew);
            AddRow("Confirm", txtConfirm);
            AddButtons(true).Click += btnOK_Click;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (txtNew.Text == "" || txtNew.Text != txtConfirm.Text)
                DialogResult = DialogResult.None;
        }
    }
}
