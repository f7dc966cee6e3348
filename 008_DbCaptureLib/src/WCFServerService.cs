/*
 * Opens the server-side service host that clients connect to. ServerWcf picks the transport and
 * service class from the "protocol" application setting: TCP hosts WCFClient, HTTP hosts
 * WcfHttpClient, and HTTPS hosts WcfHttpsClient. All three use the path /DbCaptureWCF on the given
 * server name and port. ServerWCFx builds a TCP-only host for WCFClient with one endpoint and
 * takes the server name from a registry value.
 */
using System;
using System.Windows;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml;
using QuaneRo;

namespace DbCaptureLib
{
    public class wcfServerService
    {
        private const string Alias = "DbCaptureWCF";
        /// <summary>
        /// Used as MaxReceivedMessageSize for each binding in ServerWcf, about 95 MB, well above
        /// the default limit. ReaderQuotas.Max lifts the XML reader limits to match.
        /// </summary>
        private const int MaxMessageSize = 100000000;
        
        /// <summary>
        /// The "protocol" app setting picks the binding, compared without case; on success host is
        /// open, on any failure host is null and false is returned. The binding, built as the clients
        /// build theirs (Mono builds no WSHttpBinding from configuration and shares a port only between
        /// endpoints of one binding), carries the session contract at the base address and file transfer at
        /// .../FileTransfer.
        /// </summary>
        public static bool ServerWcf(string serverName, int port, ref ServiceHost host, ref string errMsg)
        {
            try
            {
                System.ServiceModel.Channels.Binding binding;
                // AppSettings returns a string, so Convert.ToString passes a missing key through
                // as null and ToLower throws. The catch below then reports it in errMsg instead of
                // showing the message box. A present but unknown value, such as "udp", reaches the
                // else branch.
                if (Convert.ToString(System.Configuration.ConfigurationSettings.AppSettings["protocol"]).ToLower() == Convert.ToString("TCP").ToLower())
                {   
                    var netendpoint = "net.tcp://" + serverName + ":" + port + "/DbCaptureWCF" ;                    

                    var baseAddress = new Uri(netendpoint);

                    host = new ServiceHost(typeof(WCFClient), baseAddress);
                    // SecurityMode.None sends TCP traffic with neither transport nor message
                    // security.
                    binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = MaxMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
                }
                else if (Convert.ToString(System.Configuration.ConfigurationSettings.AppSettings["protocol"]).ToLower() == Convert.ToString("HTTP").ToLower())
                {
                    // The second constructor argument turns on reliable sessions for the HTTP
                    // binding. Security is off, as in the TCP case.
                    WSHttpBinding wsHttpBinding = new WSHttpBinding(SecurityMode.None, true) { MaxReceivedMessageSize = MaxMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
                    binding = wsHttpBinding;

                    var baseAddress = new Uri("http://" + serverName + ":" + port + "/DbCaptureWCF");

                    host = new ServiceHost(typeof(WcfHttpClient), baseAddress);
                }
                else if (Convert.ToString(System.Configuration.ConfigurationSettings.AppSettings["protocol"]).ToLower() == Convert.ToString("HTTPS").ToLower())
                {
                    // Transport security makes this the HTTPS variant. The server certificate for
                    // the port is not set up in this method.
                    var customHttpsBinding = new WSHttpBinding(SecurityMode.Transport, true) { MaxReceivedMessageSize = MaxMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
                    binding = customHttpsBinding;

                    var baseAddress = new Uri("https://" + serverName + ":" + port + "/DbCaptureWCF");

                    host = new ServiceHost(typeof(WcfHttpsClient), baseAddress);
                }

                else
                {
                    // The message box blocks the calling thread until it is dismissed, and errMsg
                    // keeps whatever the caller passed in.
                    MessageBox.Show("Please enter valid protocol.");
                    host = null;
                   return false;
                }

                host.AddServiceEndpoint(typeof(DbCapCommon.IWCFClient), binding, "");
                host.AddServiceEndpoint(typeof(DbCapCommon.IWCFFileTransfer), binding, "FileTransfer");
                // Open binds the address. A failure such as a port already in use throws into the
                // catch below.
                host.Open();
                return true;
            }
            catch (Exception ex)
            {
                host = null;
                errMsg = ex.ToString();
                return false;
            }
        }

        private static bool ServerWCFx(int nport, ref ServiceHost servicehost, ref string strerrmsg)
        {
            // Falls back to "localhost" when the registry value is absent.
            string strServerName = RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbCapture Server", "Default", "localhost");

            string strEndPointAddress = @"net.tcp://" + strServerName + ":" + nport + "/" + Alias;

            var baseAddress = new Uri(strEndPointAddress);
            try
            {                
                NetTcpBinding tcpBinding = new NetTcpBinding();
                tcpBinding.Security.Mode = SecurityMode.None;
                // Buffered mode holds each whole message in memory, up to the limit set next.
                // MaxConnections limits the binding to 100 connections.
                tcpBinding.TransferMode = TransferMode.Buffered;
                tcpBinding.MaxReceivedMessageSize = 100000000;
                tcpBinding.MaxConnections = 100;
                tcpBinding.Name = "DbCapture WCF Server";
                servicehost = new ServiceHost(typeof(WCFClient), baseAddress);                
                // The endpoint is given the absolute base address and only the session contract,
                // so this host has no file transfer endpoint.
                servicehost.AddServiceEndpoint(typeof(DbCapCommon.IWCFClient), tcpBinding, baseAddress);                
                servicehost.Open();
                return true;
            }
            catch (Exception ex)
            {
                servicehost = null;
                strerrmsg = ex.ToString();
                return false;
            }
        }
    }
}
