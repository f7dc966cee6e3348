namespace System.Net
{
    //Provides static constants to expose missing functionality for .Net 3.5 and below
    public static class SecurityProtocolTypeExtensions
    {
        // Summary:
        //     Specifies the Transport Layer Security (TLS) 1.2 security protocol.
        public const SecurityProtocolType Tls12 = (SecurityProtocolType)(3072);
        //
        // Summary:
        //     Specifies the Transport Layer Security (TLS) 1.1 security protocol. The TLS
        //     protocol is defined in IETF RFC 4346.
        public const SecurityProtocolType Tls11 = (SecurityProtocolType)(768);
        //
        // Summary:
        //     Allows the operating system to choose the best protocol to use, and to block
        //     protocols that are not secure. Unless your app has a specific reason not to,
        //     you should use this field.
        public const SecurityProtocolType SystemDefault = (SecurityProtocolType)(0);

    }
}

namespace System.Security.Authentication
{
    //Provides static constants to expose missing functionality for .Net 3.5 and below
    //More info: https://github.com/microsoft/referencesource/blob/master/System/net/System/Net/_SslProtocols.cs
    public static class SslProtocolsExtensions
    {
        // Summary:
        //     Specifies the TLS 1.2 security protocol.
        public const SslProtocols Tls12 = (SslProtocols)0xC00;
        //
        // Summary:
        //     Specifies the TLS 1.1 security protocol. The TLS protocol is defined in IETF
        //     RFC 4346.
        public const SslProtocols Tls11 = (SslProtocols)0x300;
    }
}
