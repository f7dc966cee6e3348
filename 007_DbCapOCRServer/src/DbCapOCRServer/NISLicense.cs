using System;
using System.Net;
using System.Management;
using DbCapOCRServer;
using System.Xml.Serialization;

namespace DbCapOCRServer
{
	/// <summary>
	/// Licence usage details as reported by the licensing service. Public fields keep it usable by
	/// field-based serializers.
	/// </summary>
	public class NISLicenseDetails
	{
		public int code;
		public string errorMessage;
		public DateTime expirationDate;
		public int gracePeriod;
		public int countType;
		public int countValue;
		public int countValueWithTopup;
		public int usedCount;
		public DateTime generationDate;
		public int nisCallCount;
		public bool isUnderGrace;
		public int usedCountBeforeGrace;
		public int usedPageCountForDoc;
		public bool licenseServerForceUpdate;
		public int countWithTopUpBeforeGrace;
		public string v1servicecode;
		public int nisCallDocPage;
	}

	/// <summary>
	/// Single shared instance holding the latest licence details for the whole process.
	/// </summary>
	public static class NISLicenseLocalStorage
	{
		public static NISLicenseDetails LicenseData = new NISLicenseDetails();
	}
}

namespace System.Net
{
	/// <summary>
	/// Constants that alias the framework enum members, so code can refer to these protocol values
	/// by these class names.
	/// </summary>
	public static class SecurityProtocolTypeExtensions
	{
		public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
		public const SecurityProtocolType Tls11 = SecurityProtocolType.Tls11;
		public const SecurityProtocolType SystemDefault = SecurityProtocolType.SystemDefault;
	}
}

namespace System.Security.Authentication
{
	public static class SslProtocolsExtensions
	{
		public const SslProtocols Tls12 = SslProtocols.Tls12;
		public const SslProtocols Tls11 = SslProtocols.Tls11;
	}
}
