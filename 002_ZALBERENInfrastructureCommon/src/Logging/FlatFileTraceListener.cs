/*
 * The Enterprise Library flat file listener, re-declared so that configuration built from this
 * namespace's FlatFileTraceListenerData produces it. Both constructors only forward to the base
 * class.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace ZALBEREN.Infrastructure.Common.Logging
{
    [ConfigurationElementType(typeof(FlatFileTraceListenerData))]
    public class FlatFileTraceListener : Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners.FlatFileTraceListener
    {
        public FlatFileTraceListener():base(){}

        public FlatFileTraceListener(string fileName, string header, string footer, ILogFormatter formatter):base(fileName, header, footer, formatter){}
    }
}
