/*
 * Describes one server connection by name and port. It also holds a server version number, a WCF
 * client and two untyped session and file-transfer objects. Connections keeps these in a list that
 * can be searched by name and port. Nothing here opens or closes the connections; the classes only
 * store them.
 */
using System;
using System.Collections.Generic;

namespace DbCapExport
{
    public class Connection
    {
        private string m_servername = "";
        private int m_port;
        private Object m_session;
        private Object m_filetransfer;
        private DbCapCommon.wcfClientService m_wcfconnection;

        /// <summary>
        /// Version of the software on the server
        /// </summary>
        private int m_version = 0;

        /// <summary>
        /// Version of the software on the server
        /// </summary>
        public int Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        public DbCapCommon.wcfClientService WCFConnection
        {
            get { return m_wcfconnection; }
            set { m_wcfconnection = value; }
        }

        public string ServerName
        {
            get { return m_servername; }
            set { m_servername = value; }
        }

        public int Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        public Object Session
        {
            get { return m_session; }
            set { m_session = value; }
        }

        public Object FileTransfer
        {
            get { return m_filetransfer; }
            set { m_filetransfer = value;  }
        }
    }

    public class Connections : List<Connection>
    {
        public Connection FindConnection(string servername, int port)
        {
            // FindAll scans the whole list. Names must match exactly, with case-sensitive string
            // equality, and ports must be equal.
            List<Connection> obj = FindAll(delegate(Connection contest)
            {
                return ((contest.ServerName == servername) && (contest.Port == port));
            });

            // No match gives null, so callers must check the result. With duplicate name and port
            // pairs, the first one in list order is returned.
            if (obj.Count == 0)
                return null;
            else 
                return obj[0];
        }
    }
}
