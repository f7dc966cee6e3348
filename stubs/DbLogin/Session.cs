// Stands in for the DbLogin client library's session (DbLoginLib.Session), over the sign-in stand-in
// DbLoginInterface.DbLoginIf: it connects to the named DbLogin server, is granted the user it is
// given (the Windows user when none is given and the caller allows it; the SID names the user), and
// answers the user's environment and language from the sign-in settings, the user fields
// "Environment", "Environments" (the ones offered, separated by ';') and "Language" (also per
// environment, Fields\<environment>\DbCapture). An environment or language chosen in the forms holds
// for this run.
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DbLoginInterface;

namespace DbLoginLib
{
    public class Session
    {
        public enum LoginTypes { LT_FIXED_BY_WINDOWS, LT_CENTRAL_SERVER }

        public delegate void UpdateStatus(string message);

        internal const string AppName = "DbCapture";
        private const int LEN = 256;
        private static string s_environment;
        private static readonly Dictionary<string, string> s_languages = new Dictionary<string, string>();

        /// <summary>Told of each step, e.g. to show it in a status bar.</summary>
        public UpdateStatus updateStatus;

        public string CurrLanguage { get; set; }
        public LoginTypes DefaultLoginType { get; private set; }
        public int Version { get { return DbLoginIf.DbCSGetServerVer(); } }

        public bool Connect(string servername, string port, uint cal, uint key, ref string errmsg)
        {
            DbLoginIf.StartIF();
            if (DbLoginIf.ConnectToDbLoginServer(servername, port) == 0 || DbLoginIf.SetClientID(cal, key) != 0)
            {
                errmsg = "Cannot connect to the DbLogin server " + servername + ":" + port;
                return false;
            }
            Status("Connected to DbLogin server " + servername + ":" + port);
            return true;
        }

        public bool GrantSession(string username, string password, IWin32Window owner, bool windowsUser, ref string errmsg)
        {
            DefaultLoginType = LoginTypes.LT_CENTRAL_SERVER;
            if (string.IsNullOrEmpty(username) && windowsUser)
            {
                username = Environment.UserName;
                DefaultLoginType = LoginTypes.LT_FIXED_BY_WINDOWS;
            }
            int err = DbLoginIf.DbCSSIDStrLogon(username);
            if (err != 0)
            {
                errmsg = "DbLogin refused the session, error code " + err;
                return false;
            }
            Status("Signed on as " + username);
            return true;
        }

        /// <summary>
        /// Asks for another user and grants that one: 1 when cancelled, 0 when refused (errmsg),
        /// 2 when the new user is signed on.
        /// </summary>
        public int DbLIManualInterventionLogon(string username, IWin32Window owner, ref int suppno, ref int suppoption, ref string errmsg)
        {
            TextBox user = new TextBox();
            user.Text = username;
            TextBox password = new TextBox();
            password.UseSystemPasswordChar = true;
            DialogForm dlg = new DialogForm("DbLogin");
            dlg.AddRow("User", user);
            dlg.AddRow("Password", password);
            dlg.AddButtons(true);
            if (dlg.ShowDialog(owner) != DialogResult.OK)
                return 1;
            if (!GrantSession(user.Text, password.Text, owner, false, ref errmsg))
                return 0;
            s_environment = null;
            s_languages.Clear();
            return 2;
        }

        public void EndSession()
        {
            DbLoginIf.StopIF();
        }

        public string GetSID()
        {
            StringBuilder sid = new StringBuilder(LEN);
            DbLoginIf.GetSIDStr(sid, LEN);
            return sid.ToString();
        }

        public string GetUserName()
        {
            StringBuilder user = new StringBuilder(LEN), screenname = new StringBuilder(LEN), dept = new StringBuilder(LEN);
            DbLoginIf.DbCSGetCurUserDetails(user, LEN, screenname, LEN, dept, LEN);
            return user.ToString();
        }

        public bool IsGuestUser()
        {
            return DbLoginIf.DbCSIsGuestUser() != 0;
        }

        public string GetStartupEnvironment()
        {
            return s_environment ?? UserField(null, "Environment");
        }

        public string GetCurEvn()
        {
            return GetStartupEnvironment();
        }

        public string GetCurDefaultEnv()
        {
            return UserField(null, "Environment");
        }

        public string GetCurLanguage(string envname)
        {
            string language;
            return s_languages.TryGetValue(envname ?? "", out language) ? language : UserField(envname, "Language");
        }

        internal static void SetEnvironment(string envname)
        {
            s_environment = envname;
        }

        internal static void SetLanguage(string envname, string language)
        {
            s_languages[envname ?? ""] = language;
        }

        /// <summary>The signed-on user's field, for an environment when one is named; "" when unset.</summary>
        internal static string UserField(string envname, string name)
        {
            StringBuilder value = new StringBuilder(LEN);
            if (envname == null)
                DbLoginIf.DbCSGetCurUserField(name, value, LEN);
            else
                DbLoginIf.DbCSGetCurUserFieldEx(envname, AppName, name, value, LEN);
            return value.ToString();
        }

        private void Status(string message)
        {
            if (updateStatus != null)
                updateStatus(message);
        }
    }
}
