using QuaneRo;
using System;
using System.ServiceModel;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Forms;
using DbCapCommon;

namespace DbCaptureLib
{
    public class EngineIf
    {
        /// <summary>
        /// Any exception from the database call is caught and reported as true, so callers treat a
        /// failure as "changed"; the error text is appended to errmessage, not replacing it.
        /// </summary>
        public static bool TryGetDocumentChangeFlag(int docid, int dbcstate, bool reject, ref string errmessage)
        {
            if (DBaseApi.INITIALISED == false)
            {
                DBaseApi.Init(RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbCapture Server\Database", ".NETConnectionToDatabase", ""));
            }

            try
            {
                // The database call takes the reject flag as an integer: 1 for true, 0 for false.
                int _Reject = (reject) ? 1 : 0;
                return DBaseApi.TryGetDocumentChangeFlag(docid, dbcstate, _Reject, ref errmessage);
            }
            catch (Exception ex)
            {
                errmessage = errmessage + "caught in engineif " + ex.Message;
                return true;
            }
        }
    }

}
