// Part of the DbLogin client library stand-in (DbLoginLib): picks the language for the current
// environment from the application's list (LanguageList, culture names separated by ';' or ',') and
// tells the application through changeLanguage.
using System;
using System.Collections;
using System.Windows.Forms;

namespace DbLoginLib
{
    public class frmChangeLanguage : DialogForm
    {
        public Util.ChangeLanguage changeLanguage;
        private readonly ComboBox cboLanguage = new ComboBox();
        private readonly string envname;

        /// <summary>Takes UserName, EnvName, CurrLanguage, DefaultLanguage and LanguageList.</summary>
        public frmChangeLanguage(Hashtable param) : base("Change Language")
        {
            envname = (string)param["EnvName"];
            cboLanguage.DropDownStyle = ComboBoxStyle.DropDownList;
            foreach (string language in ((string)param["LanguageList"] ?? "").Split(';', ','))
            {
                if (language.Trim() != "")
                    cboLanguage.Items.Add(language.Trim());
            }
            cboLanguage.SelectedItem = param["CurrLanguage"];
            AddRow("User", new Label { Text = (string)param["UserName"] });
            AddRow("Language", cboLanguage);
            AddButtons(true).Click += btnOK_Click;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (cboLanguage.SelectedItem == null)
            {
                DialogResult = DialogResult.None;
                return;
            }
            string language = (string)cboLanguage.SelectedItem;
            Session.SetLanguage(envname, language);
            if (changeLanguage != null)
                changeLanguage(language);
        }
    }
}
