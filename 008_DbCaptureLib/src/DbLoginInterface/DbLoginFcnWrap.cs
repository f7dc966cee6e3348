/*
 * Wraps calls on DbLoginIf that fill caller-allocated StringBuilder buffers, turning the results
 * into plain strings for the current user's SID, user name and data fields. Each wrapper sizes a
 * buffer, passes its capacity as the length argument and checks the returned error code. On a
 * nonzero code the field and name readers log and return an empty string, while GetSID logs but
 * still returns whatever the buffer holds. LogError adds a timestamp to the message, writes it to
 * the Windows Application event log under one fixed source and echoes it to the console.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Security.Principal;

namespace DbLoginInterface
{
    static class DbLoginFcnWrap
    {
        public static string GetSID()
        {
            // The same value sizes the buffer and is passed as its length, so the two must stay
            // equal.
            int SIDLEN = 64;
            StringBuilder sbSID = new StringBuilder(SIDLEN);
            int ierr = DbLoginIf.GetSIDStr(sbSID, SIDLEN);
            if (ierr != 0)
            {
                LogError("GetSID failed with error code " + ierr);
            }
            string SID = sbSID.ToString();
            return SID;
        }

        /// <summary>
        /// Passes the native result through unchanged; no error check is made here.
        /// </summary>
        public static int IsGuestUser()
        {
            int iret = 0;
            iret = DbLoginIf.DbCSIsGuestUser();
            return iret;
        }
        public static string GetUserDataField(string envname, string appname, string name, int nlen)
        {
            StringBuilder sbvalue = new StringBuilder(nlen);
            int ierr = 0;

            ierr = DbLoginIf.DbCSGetCurUserFieldEx(envname, appname, name, sbvalue, nlen);
            if(ierr != 0)
            {
                LogError("GetUserDataField failed, env:" + envname + " app:" + appname + " field:" + name +", error code " + ierr);
                return "";
            }
            return sbvalue.ToString();

            
        }
        public static string GetUserDataField(string name, int nlen)
        {
            StringBuilder sbvalue = new StringBuilder(nlen);
            int ierr = 0;

            ierr = DbLoginIf.DbCSGetCurUserField(name, sbvalue, nlen);
            if (ierr != 0)
            {
                LogError("GetUserDataField failed on field " + name + " , error code " + ierr);
                return "";
            }

            return sbvalue.ToString();
        }

        public static string GetUserName()
        {

            int ierr = 0;
            const int ULEN = 128;
            StringBuilder user = new StringBuilder(ULEN);
            const int SLEN = 128;
            StringBuilder screenname = new StringBuilder(SLEN);
            const int DLEN = 128;
            StringBuilder dept = new StringBuilder(DLEN);
            string username;

            // Only the user name is returned; the screen name and department buffers are passed
            // in, but their contents are not used.
            ierr = DbLoginIf.DbCSGetCurUserDetails(user, ULEN, screenname, SLEN, dept, DLEN);
            if (ierr != 0)
            {
                LogError("DbLogin get current user details failed, error code " + ierr);
                return "";
            }


            username = user.ToString();
            return username;
        }



        private static void LogError(string msg)
        {
            DateTime creationtime = DateTime.Now;
            string date = creationtime.ToShortDateString();
            string time = creationtime.ToLongTimeString();
            string pathev = date + " " + time + " " + msg;

            // Event id 0 and entry type 2, which EventLogEntryType defines as Warning.
            WriteWindowsEvent(pathev, 0, 2);

            Console.WriteLine(pathev);

        }



        //Writes to the Windows Event Log
        public static void WriteWindowsEvent(String evt, int id, int type)
        {
            string EVT_SOURCE = "DbLoginLib";

            try
            {
                //Create the source
                if (!EventLog.SourceExists(EVT_SOURCE))
                {
                    // Registers the source in the Application log the first time it is missing.
                    // Any exception from this step or from the write is swallowed by the empty
                    // catch, so logging never throws to the caller.
                    EventLog.CreateEventSource(EVT_SOURCE, "Application");
                }

                //Write the event to the log
                EventLog.WriteEntry(EVT_SOURCE, evt, (EventLogEntryType)type, id);
            }
            catch
            {
            }
        }

    }
}
