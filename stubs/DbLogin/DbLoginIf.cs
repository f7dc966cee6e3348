// Stand-in for the DbLogin sign-in client (DbLoginInterface.DbLoginIf), whose server is not part
// of this project. Connecting needs only a host and port; a logon grants the session token it is
// given, which names the user; user fields and server locations are answered from its own
// settings in the registry under HKLM\SOFTWARE\ElviRa\DbLogin:
//   Fields                 value per field name (Fields\<environment>\<application> first for the Ex form)
//   Servers\<application>  Server, Port (FindServer)
// Calls return 0 for success and an error code otherwise, as the callers expect.
using System.Text;
using Microsoft.Win32;

namespace DbLoginInterface
{
    public static class DbLoginIf
    {
        public const string SettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbLogin";

        private static bool s_connected;
        private static string s_sid = "";

        public static void StartIF()
        {
        }

        public static void StopIF()
        {
            DisconnectFromDbLoginServer();
        }

        /// <summary>
        /// Returns a connection number, 0 when no server is named.
        /// </summary>
        public static int ConnectToDbLoginServer(string host, string port)
        {
            s_connected = !string.IsNullOrEmpty(host) && !string.IsNullOrEmpty(port);
            return s_connected ? 1 : 0;
        }

        public static int DisconnectFromDbLoginServer()
        {
            DbCSLogoff();
            s_connected = false;
            return 0;
        }

        public static int SetClientID(uint cal, uint key)
        {
            return s_connected ? 0 : 1;
        }

        public static int DbCSGetServerVer()
        {
            return 2;
        }

        public static int DbCSSIDStrLogon(string sid)
        {
            if (!s_connected) return 1;
            if (string.IsNullOrEmpty(sid)) return 2;
            s_sid = sid;
            return 0;
        }

        public static int DbCSLogoff()
        {
            s_sid = "";
            return 0;
        }

        public static int GetSIDStr(StringBuilder sid, int len)
        {
            return Answer(s_sid, sid, len);
        }

        public static int DbCSIsGuestUser()
        {
            return 0;
        }

        public static int DbCSGetCurUserDetails(StringBuilder user, int ulen, StringBuilder screenname, int slen, StringBuilder dept, int dlen)
        {
            Answer(s_sid, screenname, slen);
            Answer("", dept, dlen);
            return Answer(s_sid, user, ulen);
        }

        public static int DbCSGetCurUserField(string name, StringBuilder value, int len)
        {
            return Answer(Setting(@"\Fields", name), value, len);
        }

        public static int DbCSGetCurUserFieldEx(string envname, string appname, string name, StringBuilder value, int len)
        {
            return Answer(Setting(@"\Fields\" + envname + @"\" + appname, name) ?? Setting(@"\Fields", name), value, len);
        }

        /// <summary>
        /// The server an application runs on, "" when none is set.
        /// </summary>
        public static string FindServer(string envname, string appname, string tag, ref int port)
        {
            string server = Setting(@"\Servers\" + appname, "Server");
            int.TryParse(Setting(@"\Servers\" + appname, "Port"), out port);
            return server ?? "";
        }

        private static string Setting(string subkey, string name)
        {
            object value = Registry.GetValue(SettingsKey + subkey, name, null);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Fills the caller's buffer with at most len characters: 0 when answered, 3 with no
        /// signed-in user, 4 when there is nothing to answer.
        /// </summary>
        private static int Answer(string text, StringBuilder buffer, int len)
        {
            buffer.Length = 0;
            if (s_sid == "") return 3;
            if (text == null) return 4;
            buffer.Append(text.Length > len ? text.Substring(0, len) : text);
            return 0;
        }
    }
}
