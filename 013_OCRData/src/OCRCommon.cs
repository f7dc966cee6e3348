using System;


namespace OCRData
{
	
	public class OCRCommon
	{
		/// <summary>
		/// Escapes backslashes first so the backslashes added for quotes are not doubled again;
		/// written text then holds no raw double quote.
		/// </summary>
		public static string EncodeString(string strin)
		{
			string newstr = strin.Replace("\\", "\\\\");		// replace \ with \\ to escape the backslash
			newstr = newstr.Replace("\"", "\\Q");	// replace " with \Q
			return newstr;
		}

		public static string DecodeString(string strin)
		{
			
			string newstr = strin.Replace("\\Q", "\"");		
			newstr = newstr.Replace("\\\\", "\\");
			return newstr;
		}
	}
}
