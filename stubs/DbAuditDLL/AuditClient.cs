// Stand-in for the DbAudit client library (DbAuditDLL.AuditClient), whose server is not part of
// this project: each event is appended as one tab-separated line to DbAudit.log in the running
// program's folder, with the audit server and port it was made for.
using System;
using System.IO;

namespace DbAuditDLL
{
    public class AuditClient
    {
        public enum ActionTypes
        {
            SoftwareStart, SoftwareStop, acTypLogon, acTypLogoff,
            CreateDocument, DepositDocument, UnpackDocument, OCRDocument, ValidateDocument,
            AcceptDocument, RejectDocument, ReactivateRejected, DeleteDocument, ReprocessDocument
        }

        private static readonly object s_lock = new object();
        private readonly string m_server;
        private readonly int m_port;

        public AuditClient(string server, int port, int version)
        {
            m_server = server;
            m_port = port;
        }

        public static string LogFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DbAudit.log"); }
        }

        public bool AddEvent(DbAuditServer.MessageType messageID, DateTime eventTime, string component,
            string internalUser, string externalUser, ActionTypes action, string subAction, string remoteID,
            string environment, string message, string docGUID, string payload)
        {
            string[] fields = { eventTime.ToString("s"), m_server + ":" + m_port, messageID.ToString(), component,
                internalUser, externalUser, action.ToString(), subAction, remoteID, environment, message, docGUID, payload };
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = (fields[i] ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            }
            lock (s_lock)
            {
                File.AppendAllText(LogFile, string.Join("\t", fields) + Environment.NewLine);
            }
            return true;
        }
    }
}
