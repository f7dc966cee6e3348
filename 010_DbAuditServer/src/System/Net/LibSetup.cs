/*
 * Declares constants cast from raw integers to SecurityProtocolType and SslProtocols, so callers
 * can refer to these protocol values by name wherever the enclosing namespaces are imported.
 */
using System.Net;
using System.Security.Authentication;

namespace System.Net
{
    public static class SecurityProtocolTypeExtensions
    {
        public const SecurityProtocolType Tls12 = (SecurityProtocolType)3072;
        public const SecurityProtocolType Tls11 = (SecurityProtocolType)768;
        public const SecurityProtocolType SystemDefault = (SecurityProtocolType)0;
    }
}

namespace System.Security.Authentication
{
    /// <summary>
    /// This class sits in the same namespace as SslProtocols, so any file that imports it for
    /// SslProtocols also sees these constants.
    /// </summary>
    public static class SslProtocolsExtensions
    {
        public const SslProtocols Tls12 = (SslProtocols)3072;
        public const SslProtocols Tls11 = (SslProtocols)768;
    }
}
