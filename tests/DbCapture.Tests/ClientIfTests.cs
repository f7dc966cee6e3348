/*
 * Checks that a call to a loopback port with no listener fails over both client transports. The
 * WCF connect returns false with an error text and no session. A Remoting call through ClientIf
 * returns false with a ".NET exception, " text. Each half must set the static
 * ClientIf.ConnectionFaulted flag, so the test clears it first.
 */
using System;
using System.Net;
using System.Net.Sockets;
using DbCapCommon;
using DbCapRemote;
using Xunit;

namespace DbCapture.Tests
{
    public class ClientIfTests
    {
        [Fact]
        public void CallToAServerThatDoesNotListenFailsWithTextAndMarksTheConnectionFaulted()
        {
            // Port 0 lets the system pick a free port, and stopping the listener at once leaves
            // that port with nothing listening, so both connects are refused.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // WCF, as DbCapUtil and DbCapExport connect: the connect asks the session for its version.
            ClientIf.ConnectionFaulted = false;
            wcfClientService connection = new wcfClientService();
            object session = null, filetransfer = null;
            int version = 0;
            string err = "";
            Assert.False(connection.ConnectWcf("127.0.0.1", ref session, ref filetransfer, port, ref version, ref err));
            Assert.NotEqual("", err);
            Assert.Null(session);
            Assert.True(ClientIf.ConnectionFaulted);
            connection.Close();

            // Remoting: a proxy to the session, called through ClientIf.
            ClientIf.ConnectionFaulted = false;
            object proxy = Activator.GetObject(typeof(ClientInteractiveDef), "tcp://127.0.0.1:" + port + "/DbCaptureClientURI");
            int docid = 0;
            err = "";
            Assert.False(ClientIf.TryAllocateQueueID(proxy, ref docid, ref err));
            Assert.StartsWith(".NET exception, ", err);
            Assert.True(ClientIf.ConnectionFaulted);
        }
    }
}
