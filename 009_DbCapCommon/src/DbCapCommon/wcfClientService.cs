using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DbCapCommon
{
    /// <summary>
    /// Opens the WCF link to a DbCapComms server: a session channel (IWCFClient) at
    /// scheme://server:port/DbCaptureWCF and a file-transfer channel (IWCFFileTransfer) at
    /// .../DbCaptureWCF/FileTransfer, both sessionful. A connect asks the session for the server
    /// version (through ClientIf), so an unreachable server fails here with its error text.
    /// </summary>
    public class wcfClientService
    {
        private const string Alias = "DbCaptureWCF";
        private const int MaxMessageSize = 100000000;

        private ChannelFactory<IWCFClient> m_sessionfactory;
        private ChannelFactory<IWCFFileTransfer> m_filefactory;

        public wcfClientService()
        {
        }

        public bool ConnectWcf(string servername, ref object session, ref object filetransfer, int port, ref int version, ref string strerrmsg)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = MaxMessageSize;
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            return Connect(binding, "net.tcp", servername, port, ref session, ref filetransfer, ref version, ref strerrmsg);
        }

        public bool ConnectWcfHttp(string servername, ref object session, ref object filetransfer, int port, ref int version, ref string strerrmsg)
        {
            return Connect(HttpBinding(SecurityMode.None), "http", servername, port, ref session, ref filetransfer, ref version, ref strerrmsg);
        }

        public bool ConnectWcfHttps(string servername, ref object session, ref object filetransfer, int port, ref int version, ref string strerrmsg)
        {
            return Connect(HttpBinding(SecurityMode.Transport), "https", servername, port, ref session, ref filetransfer, ref version, ref strerrmsg);
        }

        /// <summary>
        /// Closes both channels; a faulted one is aborted.
        /// </summary>
        public void Close()
        {
            CloseFactory(m_sessionfactory);
            CloseFactory(m_filefactory);
            m_sessionfactory = null;
            m_filefactory = null;
        }

        // HTTP carries the session through a reliable session.
        private static Binding HttpBinding(SecurityMode mode)
        {
            WSHttpBinding binding = new WSHttpBinding(mode);
            binding.ReliableSession.Enabled = true;
            binding.MaxReceivedMessageSize = MaxMessageSize;
            binding.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            return binding;
        }

        private bool Connect(Binding binding, string scheme, string servername, int port, ref object session, ref object filetransfer, ref int version, ref string strerrmsg)
        {
            string address = scheme + "://" + servername + ":" + port + "/" + Alias;
            try
            {
                m_sessionfactory = new ChannelFactory<IWCFClient>(binding, new EndpointAddress(address));
                m_filefactory = new ChannelFactory<IWCFFileTransfer>(binding, new EndpointAddress(address + "/FileTransfer"));
                session = m_sessionfactory.CreateChannel();
                filetransfer = m_filefactory.CreateChannel();
            }
            catch (Exception ex)
            {
                // Mono opens a session channel as it creates it, so an unreachable server fails here.
                ClientIf.ConnectionFaulted = true;
                strerrmsg = Globals.FormattedErrorMessage(ex);
                Close();
                session = null;
                filetransfer = null;
                return false;
            }

            version = ClientIf.TryGetVersion(session, ref strerrmsg);
            if (version <= 0)
            {
                Close();
                session = null;
                filetransfer = null;
                return false;
            }
            return true;
        }

        private static void CloseFactory(ICommunicationObject factory)
        {
            if (factory == null)
                return;
            try
            {
                if (factory.State != CommunicationState.Faulted)
                {
                    factory.Close();
                    return;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // Mono's Abort can throw for a factory that never opened.
                factory.Abort();
            }
            catch (Exception)
            {
            }
        }
    }
}
