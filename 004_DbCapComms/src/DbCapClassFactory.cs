/*
 * Hands each connecting client a new DbCaptureLib.ClientInteractive and logs the connection.
 * Service1 registers this type as a single-call Remoting service, so every remote call runs on a
 * fresh factory instance.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using DbCapCommon;


namespace DbCapComms
{
    public class DbCapClassFactory : DbCapRemote.DbCapClassFactoryDef
    {
        public override DbCapRemote.ClientInteractiveDef CreateClientInteractive()
        {
            DbCapCommon.Globals.LogServerEvent("Client connecting..", true, 1);

            return new DbCaptureLib.ClientInteractive();
        }


        public override DbCapRemote.ClientInteractiveDef CreateClientInteractive( ref string strerrmsg )
        {
            string strlasterrormsg = "";

            DbCapCommon.Globals.LogServerEvent("Client connecting..", true, 1);

            DbCaptureLib.ClientInteractive clientint = new DbCaptureLib.ClientInteractive();

            strlasterrormsg = clientint.GetLastErrorMessage();

            // A nonempty message means the new object failed to set itself up. The caller then
            // gets null with that text in strerrmsg, and strerrmsg is left unchanged on success.
            if( strlasterrormsg != "" )
            {
                strerrmsg = strlasterrormsg;
                return null;
            }

            return clientint;
        }
    }
}
