/*
 * Builds flat file trace listeners whose log file name is prefixed with the current thread
 * principal's identity name. Each user therefore writes to a separate file in the configured
 * directory.
 */
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using System.Diagnostics;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using System.Threading;
using System.IO;

namespace ZALBEREN.Infrastructure.Common.Logging
{
    public class FlatFileTraceListenerDataAssembler : Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.FlatFileTraceListenerAssembler
    {
        public override TraceListener Assemble(IBuilderContext context, TraceListenerData objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            // The configuration must be this namespace's FlatFileTraceListenerData, or the cast
            // throws.
            FlatFileTraceListenerData configuration = (FlatFileTraceListenerData)objectConfiguration;

            
            Microsoft.Practices.EnterpriseLibrary.Logging.Formatters.ILogFormatter formatter = GetFormatter(context, configuration.Formatter, configurationSource, reflectionCache);

            System.Security.Principal.IIdentity identity = Thread.CurrentPrincipal.Identity;
            string fileName = configuration.FileName;
            if (identity != null)
            {
                fileName = Path.Combine(Path.GetDirectoryName(configuration.FileName) ?? string.Empty,
                    string.Format("{0}_{1}", identity.Name, Path.GetFileName(configuration.FileName)));
            }

            TraceListener traceListener =
            new FlatFileTraceListener(fileName, configuration.Header, configuration.Footer, formatter);

            return traceListener;
        }
    }
}
