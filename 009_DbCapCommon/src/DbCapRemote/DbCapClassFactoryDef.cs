using System;

namespace DbCapRemote
{
    /// <summary>
    /// The well-known Remoting object at tcp://host:port/DbCaptureClientURI (DbCapComms'
    /// DbCapClassFactory): each call hands the client a new session. The ref overload returns null
    /// with the server's error text when the session could not be set up.
    /// </summary>
    public abstract class DbCapClassFactoryDef : MarshalByRefObject
    {
        public abstract ClientInteractiveDef CreateClientInteractive();

        public abstract ClientInteractiveDef CreateClientInteractive(ref string strerrmsg);
    }
}
