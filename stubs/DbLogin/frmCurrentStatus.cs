// Part of the DbLogin client library stand-in (DbLoginLib): shows the signed-on user with the
// current and default environment and language.
using System.Collections;
using System.Windows.Forms;

namespace DbLoginLib
{
    public class frmCurrentStatus : DialogForm
    {
        /// <summary>Takes UserName, CurEnvName, DefaultEnvName, CurrLanguage and DefaultLanguage.</summary>
        public frmCurrentStatus(Hashtable param) : base("Current Status")
        {
            AddRow("User", new Label { Text = (string)param["UserName"] });
            AddRow("Environment", new Label { Text = (string)param["CurEnvName"] });
            AddRow("Default environment", new Label { Text = (string)param["DefaultEnvName"] });
            AddRow("Language", new Label { Text = (string)param["CurrLanguage"] });
            AddRow("Default language", new Label { Text = (string)param["DefaultLanguage"] });
            AddButtons(false);
        }
    }
}
