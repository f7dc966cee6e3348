using System;
using System.Diagnostics;

namespace DbCapCommon
{
    /// <summary>
    /// Event types as the Windows event log numbers them.
    /// </summary>
    public enum EventViewerWriteType
    {
        EVENTTYPE_ERROR = 1,
        EVENTTYPE_INFORMATION = 4,
    }

    public enum EventType
    {
        Error = EventViewerWriteType.EVENTTYPE_ERROR,
    }

    public class EventViewer
    {
        /// <summary>
        /// Writes to the Application event log under the given source, creating the source when
        /// it is missing. Failures (no rights, no event log) return false and are not thrown.
        /// </summary>
        public static bool WriteWindowsEvent(string msg, string source, int id, int type)
        {
            try
            {
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, "Application");
                EventLog.WriteEntry(source, msg, (EventLogEntryType)type, id);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
