/*
 * Sends error messages to the Enterprise Library logger under the default category from the
 * executable's configuration file. The category is read once by the static constructor.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;

namespace ZALBEREN.Infrastructure.Common.Logging
{
    public class LoggingHelper
    {
        private static string defaulCategory;
        
  
        /// <summary>
        /// Runs before the first use of the class. The executable's configuration must contain a
        /// loggingConfiguration section of type LoggingSettings; otherwise the cast yields null and
        /// the class fails to initialize.
        /// </summary>
        static LoggingHelper() 
        { 
			Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings loggerSettings = configuration.Sections["loggingConfiguration"] as Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings;
			defaulCategory = loggerSettings.DefaultCategory;        
   
        }

        public static void WriteError(string message)
        {
            Write(message, "Error");
        }

        /// <summary>
        /// Each entry has Error severity and the local machine name, and its categories are reset
        /// so that only the cached default category remains.
        /// </summary>
        static void Write(string message, string category)
        {
            try
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry logEntry = new Microsoft.Practices.EnterpriseLibrary.Logging.LogEntry();

                logEntry.Categories.Clear();
                logEntry.Categories.Add(defaulCategory);
                logEntry.Message = message;
                logEntry.Severity = TraceEventType.Error;
                logEntry.MachineName = System.Environment.MachineName;
        
                Logger.Write(logEntry);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
