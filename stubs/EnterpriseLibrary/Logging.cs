// Stands in for Microsoft Enterprise Library 3.x (Logging block): Logger.Write hands an entry to the
// listeners of its categories in the "loggingConfiguration" config section; the flat-file listener
// appends it to its file through a text formatter.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    /// <summary>
    /// Logger.Write reads the loggingConfiguration section on every call and passes the entry to
    /// the listeners listed under each of its categories. Each listener is built once by name, from
    /// its configuration type and assembler, and is then kept for later calls.
    /// </summary>
    public class LogEntry
    {
        public LogEntry() { TimeStamp = DateTime.Now; }
        public ICollection<string> Categories { get; set; } = new List<string>();
        public string Message { get; set; }
        public TraceEventType Severity { get; set; } = TraceEventType.Information;
        public string MachineName { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    public static class Logger
    {
        private static readonly Dictionary<string, TraceListener> listeners = new Dictionary<string, TraceListener>();

        /// <summary>Writes the entry to every listener of each of its configured categories.</summary>
        public static void Write(LogEntry log)
        {
            IConfigurationSource source = new SystemConfigurationSource();
            LoggingSettings settings = (LoggingSettings)source.GetSection(LoggingSettings.SectionName);
            lock (listeners)
            {
                // Only categorySources are consulted. Filters and a source's switchValue are not
                // applied, and a category with no source is skipped, whereas Enterprise Library
                // applies its filters and sends such entries to its special sources.
                foreach (string category in log.Categories)
                {
                    XElement categorySource = settings.Xml.Elements("categorySources").Elements("add")
                        .FirstOrDefault(c => (string)c.Attribute("name") == category);
                    if (categorySource == null)
                        continue;
                    foreach (XElement l in categorySource.Elements("listeners").Elements("add"))
                    {
                        TraceListener listener = GetListener(settings, (string)l.Attribute("name"), source);
                        listener.TraceData(new TraceEventCache(), category, log.Severity, 0, log);
                        listener.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a configured listener once: its configuration type (the listener's
        /// ConfigurationElementType) is filled from the element's attributes and handed to that
        /// type's assembler.
        /// </summary>
        private static TraceListener GetListener(LoggingSettings settings, string name, IConfigurationSource source)
        {
            TraceListener listener;
            if (listeners.TryGetValue(name, out listener))
                return listener;

            XElement element = settings.Xml.Elements("listeners").Elements("add").First(l => (string)l.Attribute("name") == name);
            Type listenerType = Type.GetType((string)element.Attribute("type"), true);
            Type dataType = listenerType.GetCustomAttribute<ConfigurationElementTypeAttribute>(true).ConfigurationType;
            TraceListenerData data = (TraceListenerData)Activator.CreateInstance(dataType);
            foreach (XAttribute a in element.Attributes())
            {
                PropertyInfo p = dataType.GetProperty(a.Name.LocalName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p != null && p.PropertyType == typeof(string))
                    p.SetValue(data, a.Value);
            }
            Type assemblerType = dataType.GetCustomAttribute<AssemblerAttribute>(true).AssemblerType;
            var assembler = (IAssembler<TraceListener, TraceListenerData>)Activator.CreateInstance(assemblerType);
            listener = assembler.Assemble(null, data, source, new ConfigurationReflectionCache());
            listener.Name = name;
            listeners[name] = listener;
            return listener;
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class LoggingSettings : XmlSection
    {
        public const string SectionName = "loggingConfiguration";

        public string DefaultCategory
        {
            get { return Attribute("defaultCategory"); }
        }
    }

    public class TraceListenerData
    {
        public string Name { get; set; }
        public string Type { get; set; }
    }

    public class FlatFileTraceListenerData : TraceListenerData
    {
        public string FileName { get; set; }
        public string Header { get; set; } = "";
        public string Footer { get; set; } = "";
        public string Formatter { get; set; }
    }

    public class FlatFileTraceListenerAssembler : IAssembler<TraceListener, TraceListenerData>
    {
        public virtual TraceListener Assemble(IBuilderContext context, TraceListenerData objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            FlatFileTraceListenerData data = (FlatFileTraceListenerData)objectConfiguration;
            return new TraceListeners.FlatFileTraceListener(data.FileName, data.Header, data.Footer,
                GetFormatter(context, data.Formatter, configurationSource, reflectionCache));
        }

        /// <summary>The named formatter of the "formatters" list, or null for none.</summary>
        protected ILogFormatter GetFormatter(IBuilderContext context, string formatterName, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache)
        {
            if (string.IsNullOrEmpty(formatterName))
                return null;
            LoggingSettings settings = (LoggingSettings)configurationSource.GetSection(LoggingSettings.SectionName);
            XElement f = settings.Xml.Elements("formatters").Elements("add").First(e => (string)e.Attribute("name") == formatterName);
            return new TextFormatter((string)f.Attribute("template"));
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public interface ILogFormatter
    {
        string Format(LogEntry log);
    }

    /// <summary>Fills {timestamp}, {severity}, {category}, {machine} and {message} in a template.</summary>
    public class TextFormatter : ILogFormatter
    {
        private readonly string template;

        public TextFormatter(string template)
        {
            this.template = template ?? "{timestamp} {severity} {category}: {message}";
        }

        public string Format(LogEntry log)
        {
            return template.Replace("{timestamp}", log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss"))
                .Replace("{severity}", log.Severity.ToString())
                .Replace("{category}", string.Join(", ", log.Categories))
                .Replace("{machine}", log.MachineName)
                .Replace("{message}", log.Message);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    /// <summary>Appends each entry, between the header and footer lines, to a file under the program's folder.</summary>
    public class FlatFileTraceListener : TraceListener
    {
        private readonly string fileName;
        private readonly string header;
        private readonly string footer;
        private readonly ILogFormatter formatter;

        public FlatFileTraceListener() : this("trace.log", "", "", null) { }

        public FlatFileTraceListener(string fileName, string header, string footer, ILogFormatter formatter)
        {
            this.fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            this.header = header;
            this.footer = footer;
            this.formatter = formatter;
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            LogEntry entry = data as LogEntry;
            string text = entry == null ? Convert.ToString(data) : formatter != null ? formatter.Format(entry) : entry.Message;
            if (!string.IsNullOrEmpty(header)) WriteLine(header);
            WriteLine(text);
            if (!string.IsNullOrEmpty(footer)) WriteLine(footer);
        }

        public override void Write(string message)
        {
            File.AppendAllText(fileName, message);
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }
    }
}
