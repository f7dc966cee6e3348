/*
 * Flat file listener configuration whose AssemblerAttribute makes the object builder use the
 * per-user assembler.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;

namespace ZALBEREN.Infrastructure.Common.Logging
{
    [AssemblerAttribute(typeof(FlatFileTraceListenerDataAssembler))]
    public class FlatFileTraceListenerData : Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.FlatFileTraceListenerData
    {
    }
}
