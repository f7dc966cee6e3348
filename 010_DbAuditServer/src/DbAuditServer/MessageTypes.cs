using System.Xml.Serialization;
using System.Xml;

namespace DbAuditServer
{
    /// <summary>
    /// Client can read in byte[0] if the message has been OK'd, Error'd or needs to be Redone from Xml
    /// </summary>
    public enum MessageStatus
    {
        /// <summary>
        /// Values are read from a single status byte, so each must stay within 0 to 255 and keep
        /// its number.
        /// </summary>
        OK = 0,
        Error = 1,
        XmlError = 2,
    }

    /// <summary>
    /// The message types that can be serialized and transmitted to the server
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Numbers are the wire identifiers shared by client and server; renumbering breaks
        /// compatibility.
        /// </summary>
        PING = 0,
        AuditEvent = 1,
        AuditEventNoAck = 2, // if we don't care whether the event is inserted, i.e. errors
        AuditEventNewGUID = 3, // to both sides in comms - new GUID passes with response sometimes
        GetAuditFilters = 4,
        NewGUID = 5,
        UploadArchiveTableInfo = 6,
        GetAuditEvents = 7,
        UploadCaptureProfileInfo = 8,
        /// <summary>
        /// Audit categories that an audited event carries: Control for software start and stop,
        /// System for service logon and logoff, DbAudit for document events.
        /// </summary>
        Control = 9,
        System = 10,
        DbAudit = 11,
        /// <summary>
        /// Negative value marks an unrecognised type.
        /// </summary>
        Invalid = -1,
    }

}
