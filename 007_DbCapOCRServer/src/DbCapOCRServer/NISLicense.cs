/*
 * A plain holder of license fields, plus one static instance of it shared process-wide so any code
 * can read or replace the current values.
 */
using System;
using System.Net;
using System.Management;
using DbCapOCRServer;
using System.Xml.Serialization;

namespace DbCapOCRServer
{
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

	public static class NISLicenseLocalStorage
	{
		/// <summary>
		/// Starts as a fresh object, so until something assigns it, every field holds its type
		/// default (0, false, null or DateTime.MinValue).
		/// </summary>
		public static NISLicenseDetails LicenseData = new NISLicenseDetails();
	}
}
