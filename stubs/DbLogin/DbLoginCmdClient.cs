// Stand-in for the DbLogin command-line client (DbLoginInterface.DbLoginCmdClient), a thin layer
// over DbLoginIf for console tools. A plain sign-in stand-in: it grants the user it is given
// (the session token is the sid when one is given, else the user name; the password is not
// checked). Methods return false, or null, with the error text on failure.
namespace DbLoginInterface
{
    public static class DbLoginCmdClient
    {
        public static bool Connect(string server, string port, uint cal, uint key, ref string strerrmsg)
        {
            if (DbLoginIf.ConnectToDbLoginServer(server, port) == 0 || DbLoginIf.SetClientID(cal, key) != 0)
            {
                strerrmsg = "Unable to connect to DbLogin server " + server + ":" + port;
                return false;
            }
            return true;
        }

        public static bool GrantSession(string username, string password, string sid, ref string strerrmsg)
        {
            if (DbLoginIf.DbCSSIDStrLogon(string.IsNullOrEmpty(sid) ? username : sid) != 0)
            {
                strerrmsg = "DbLogin did not grant a session";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The signed-in session's id, null when there is none.
        /// </summary>
        public static string GetSID(ref string strerrmsg)
        {
            System.Text.StringBuilder sid = new System.Text.StringBuilder(256);
            if (DbLoginIf.GetSIDStr(sid, sid.Capacity) != 0)
            {
                strerrmsg = "No DbLogin session";
                return null;
            }
            return sid.ToString();
        }

        public static void LogOff()
        {
            DbLoginIf.DbCSLogoff();
        }

        public static void Disconnect(ref string strerrmsg)
        {
            DbLoginIf.DisconnectFromDbLoginServer();
        }
    }
}
