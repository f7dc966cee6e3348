// Part of the DbLogin client library stand-in (DbLoginLib): picks the environment to work in from
// the user's environments (field "Environments") and tells the application through changeEnvironment.
using System;
using System.Collections;
using System.Windows.Forms;

namespace DbLoginLib
{
    public class frmChangeEnvironment : DialogForm
    {
        public Util.ChangeEnvironment changeEnvironment;
        private readonly ComboBox cboEnvironment = new ComboBox();

        /// <summary>Takes UserName, CurrEnv, DefaultEnv, AppName and CurrLanguage.</summary>
        public frmChangeEnvironment(Hashtable param) : base("Change Environment")
        {
            cboEnvironment.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string env in (Session.UserField(null, "Environments") + ";" + param["DefaultEnv"] + ";" + param["CurrEnv"]).Split(';'))
            {
                if (env != "" && !cboEnvironment.Items.Contains(env))
                    cboEnvironment.Items.Add(env);
            }
            cboEnvironment.SelectedItem = param["CurrEnv"];
            AddRow("User", new Label { Text = (string)param["UserName"] });
            AddRow("Environment", cboEnvironment);
            AddButtons(true).Click += btnOK_Click;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (cboEnvironment.SelectedItem == null)
            {
                DialogResult = DialogResult.None;
                return;
            }
            string env = (string)cboEnvironment.SelectedItem;
            Session.SetEnvironment(env);
            if (changeEnvironment != null)
                changeEnvironment(env);
        }
    }
}
