/*
 * Runs the capture communications interface as a Windows service. OnStart reads the bind name,
 * port and log level from the registry; a port such as "31450@ANY" forces binding to 0.0.0.0.
 * RunDbCapCommsService then checks the capture database configuration, starts the login interface
 * and enables TLS 1.1 and 1.2. It then opens either a TCP Remoting channel for DbCapClassFactory
 * or a WCF host, chosen by the UseWCF setting. The WCF host is kept so OnStop can close it after
 * stopping the login interface, and a failed channel start logs an event and stops the service.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;

using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using DbCapCommon;



namespace DbCapComms
{
    public class Service1 : ServiceBase
    {
        /// <summary>
        /// This is set only when the WCF path opens successfully. It stays null under Remoting, so
        /// OnStop then has only the login interface to stop.
        /// </summary>
        private ServiceHost m_wcfservicehost = null;

        public Service1()
        {
            InitializeComponent();
        }


        protected override void OnStart( string[] args )
        {
            base.OnStart( args );

            // This is the default port. It is also the default string passed to GetSetting when
            // the service key has no port value.
            int port = 31450;
            int parseport = 0;
            string servername = Environment.MachineName;

            string tempservername = QuaneRo.RegEdit.GetSetting( "HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default","ServerBindName", Environment.MachineName );

            string servicename = "";

            servicename = V1ServiceMgr.ServiceGlobals.GetServiceName();

            // Without a service name the settings key can't be built, so startup ends here without
            // opening any channel or writing an event.
            if( servicename == null )
                return;

            string servicekey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + servicename + "\\Settings";


            string strport = QuaneRo.RegEdit.GetSetting( servicekey, "port", port.ToString()); 

            string strloglevel = QuaneRo.RegEdit.GetSetting( servicekey, "loglevel", ""); 


            DbCapCommon.Globals.LogLevel = strloglevel;

            // "31500" parses directly. "31500@any" fails to parse and is longer than 4 characters,
            // and ToUpper finds "@ANY" at index 5, so it is cut to "31500" and the bind name
            // becomes 0.0.0.0. "@ANY" at index 0 is ignored. If the cut prefix still fails to
            // parse, the port stays 31450 but the bind name still changes.
            if( Int32.TryParse( strport, out parseport) == true )
                port = parseport;
            else if( strport.Length > 4 )
            {
                 int index = strport.ToUpper().IndexOf( "@ANY" );

                 if( index > 0 )
                {
                    strport = strport.Substring( 0, index  );

                     if( Int32.TryParse( strport, out parseport ) == true )
                        port = parseport;

                    tempservername = "0.0.0.0";
                }
            }

            // m_wcfservicehost is null here and is passed by value. RunDbCapCommsService assigns
            // the field itself once the host is open.
            RunDbCapCommsService( tempservername, port , m_wcfservicehost, servicename);
        }

        System.ComponentModel.IContainer components;
        private void  InitializeComponent()
        {
            this.ServiceName = "Service1";
        }

        /// <summary>
        /// The null check covers the case where no component container was ever created.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void  RunDbCapCommsService(string server, int port, ServiceHost servicehost, string servicename)
        {
            // Any value other than "0", including the default "1", selects WCF.
            string userwcfstr = QuaneRo.RegEdit.GetSetting( "HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "UseWCF", "1" ); 
            string strMsg = "";

            // Check capture database configuration for correct setup before starting communications interface
            if( DbCaptureLib.DataMaint.ServerStartupConfigure(false, servicename ) <= 0)
            {
                DbCapCommon.EventViewer.WriteWindowsEvent( "DbCapComms service host stopped due failure in database configuration.", "DbCapComms", 1, (int)EventViewerWriteType.EVENTTYPE_ERROR );
                Stop();
                return;
            }

            try
            {
                // A failure here is only logged. Startup continues and DbLIConfigure still runs.
                DbLoginInterface.DbLoginIf.StartIF();
            }
            catch( Exception ex )
            {
                EventViewer.WriteWindowsEvent( "DbLogin StartIF Failed. " + ex.Message, "DbCapComms", 10, (int)EventViewerWriteType.EVENTTYPE_ERROR );
            }

            Program.DbLIConfigure();

            try
            {
                // OR-ing keeps the protocols already enabled and adds TLS 1.1 and 1.2. An
                // exception is logged and startup continues.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | System.Net.SecurityProtocolType.Tls11;
                System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | System.Net.SecurityProtocolType.Tls12;
            }
            catch( Exception ex )
            {
                EventViewer.WriteWindowsEvent( "Failed to add TLS 1.2 as security protocol: " + ex.Message, "DbCapComms", 1, (int)EventViewerWriteType.EVENTTYPE_ERROR );
            }

            if( userwcfstr == "0" ) // Use Remoting protocol?
            {
                if( ServerRemoting( port, ref strMsg ) == false )
                {
                    Console.WriteLine( strMsg );
                    EventViewer.WriteWindowsEvent( "DbCapComms service host stopped due to error. " + strMsg , "DbCapComms", 1, (int)EventViewerWriteType.EVENTTYPE_ERROR );
                    Stop();
                    return;
                }

                Console.Write( "DbCapComms Listening on port " );
                Console.Write( port.ToString() );
                Console.WriteLine();
                Console.WriteLine( "Using Remoting Channel" );
            }
            else
            {
                // ServerWcf fills servicehost through the ref parameter. The handlers below are
                // attached only when it returns true.
                if( DbCaptureLib.wcfServerService.ServerWcf( server, port, ref servicehost, ref strMsg ) == false )
                {
                    Console.WriteLine( strMsg );
                    EventViewer.WriteWindowsEvent( "DbCapComms service host stopped due to error. " + strMsg, "DbCapComms", 1, (int)EventViewerWriteType.EVENTTYPE_ERROR );
                    Stop();
                    return;
                }

                servicehost.Closed += new EventHandler(ServiceClosed);
                servicehost.Faulted += new EventHandler(ServiceFaulted);
                servicehost.Closing += new EventHandler(ServiceClosing);

                // Stored so OnStop can close it later. This is the only place the field receives a
                // host.
                m_wcfservicehost = servicehost;


                Console.Write( "Server active on " );
                Console.Write( server );
                Console.Write( " port " );
                Console.Write( port.ToString() );
                Console.WriteLine();
                Console.WriteLine( "Using WCF Channel" );
            }
        }


        /// <summary>
        /// This handler and the two below only write informational events (ids 3, 4 and 5). None of
        /// them restarts or recovers the host.
        /// </summary>
        static void ServiceFaulted(object sender, EventArgs e)
        {
            EventViewer.WriteWindowsEvent( "DbCapComms service host in fault state", "DbCapComms", 3, (int)EventViewerWriteType.EVENTTYPE_INFORMATION );
        }


        static void ServiceClosed(object sender, EventArgs e)
        {
            EventViewer.WriteWindowsEvent( "DbCapComms service host closed", "DbCapComms", 4, (int)EventViewerWriteType.EVENTTYPE_INFORMATION );
        }

        static void ServiceClosing(object sender, EventArgs e)
        {
            EventViewer.WriteWindowsEvent( "DbCapComms service host closing", "DbCapComms", 5, (int)EventViewerWriteType.EVENTTYPE_INFORMATION );
        }


        protected override void OnStop()
        {
            base.OnStop();

            try
            {
                // The login interface is stopped first, with failures caught, so the WCF host
                // below is still closed even if this throws.
                DbLoginInterface.DbLoginIf.StopIF();
            }
            catch( Exception ex )
            {
                EventViewer.WriteWindowsEvent( "DbLogin StopIF Failed. " + ex.Message, "DbCapComms", 11, (int)EventViewerWriteType.EVENTTYPE_ERROR );
            }



            if (m_wcfservicehost != null)
            {
                try
                {
                    EventViewer.WriteWindowsEvent( "about to stop DbCapComms service host", "DbCapComms", 2, (int)EventViewerWriteType.EVENTTYPE_INFORMATION );
                    // Errors from Close are swallowed. The field is cleared afterwards in every
                    // case, so a repeated OnStop does not close the host again.
                    m_wcfservicehost.Close();
                    EventViewer.WriteWindowsEvent( "DbCapComms service host successfully stopped", "DbCapComms", 2, (int)EventViewerWriteType.EVENTTYPE_INFORMATION );
                }
                catch { }
            }

            m_wcfservicehost = null;
        }


        static void LogMsg( string fileprefix, string foldertitle, string strmsg )
        {
            LogFile.WriteEventToTempFile( fileprefix, foldertitle, strmsg );

            Console.WriteLine( strmsg );
        }


        bool ServerRemoting( int port, ref string strerrmsg )
        {
            // These are process-wide lease settings for Remoting objects: a one-year lease,
            // checked every 3 seconds, extended by 2 seconds on each call, with 1 second allowed
            // for sponsors. They are set before the channel is registered.
            LifetimeServices.LeaseTime = TimeSpan.FromDays( 365 ); 
            LifetimeServices.LeaseManagerPollTime = TimeSpan.FromSeconds( 3 );
            LifetimeServices.RenewOnCallTime = TimeSpan.FromSeconds( 2 );
            LifetimeServices.SponsorshipTimeout = TimeSpan.FromSeconds( 1 );

            try
            {
                // Binding and registration problems, such as the port already being in use,
                // surface as exceptions. The full exception text goes back to OnStart's chain,
                // which logs it and stops the service.
                TcpChannel ch = new TcpChannel( port ); 
                ChannelServices.RegisterChannel( ch, false ); 

                // SingleCall makes each client call run on a new DbCapClassFactory. Clients reach
                // it under this URI on the chosen port.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(DbCapClassFactory), "DbCaptureClientURI", WellKnownObjectMode.SingleCall); 
            }
            catch( Exception ex )
            {
                strerrmsg = ex.ToString();
                return false;
            }

             return true;
        }
    }
}
