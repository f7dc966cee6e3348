/*
 * Reads a line-oriented text format in which each line is a label, a colon and one or more
 * colon-separated values. Each Read method pulls one line through ReadLine, which turns end of
 * stream into an exception, and hands it to the matching Parse method. The parsers throw on any
 * count or format mismatch, so callers read a fixed sequence of lines and stop at the first bad
 * one. ConvertToFilePath splits a string into two-character path segments, and LogDocumentState
 * writes a queue entry's and a document's state to the server log.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.ServiceModel;
using DbCapCommon;

namespace DbCaptureLib
{
    public class Common
    {
        public const string VersionFileStamp = "ver0.946";

        /// <summary>
        /// StreamReader.ReadLine returns null at end of stream. Throwing here means every Read
        /// method below either gets a real line or fails, so a truncated file stops parsing with
        /// "Read operation failed".
        /// </summary>
        public static string ReadLine(StreamReader sr)
        {
            string strline = sr.ReadLine();
            if (strline == null)
            {
                throw new Exception("Read operation failed");
            }
            return strline;
        }

        public static void ReadExpectedMultipleStrings(StreamReader sr, ref string[] strvalues, int ncount)
        {
            string strline = ReadLine(sr);
            ParseExpectedMultipleStrings(strline, ref strvalues, ncount);
        }

        /// <summary>
        /// The caller supplies strvalues with at least ncount slots, and element 0 of the split
        /// (the label) is dropped. For "Size:10:20" with ncount 2, the split gives three parts and
        /// strvalues becomes {"10", "20"}. With ncount 3, the part count 3 is not 4, so it throws.
        /// An empty part, as in "Size::20", is kept as "".
        /// </summary>
        public static void ParseExpectedMultipleStrings(string strinput, ref string[] strvalues, int ncount)
        {
            string[] parts = strinput.Split(':');
            if (ncount < 1)
            {
                throw new Exception("Invalid multi-string count.");
            }
            if (parts.Length != ncount + 1)
            {
                throw new Exception("Data format on multi-string parse.");
            }
            for (int i = 1; i < ncount + 1; i++)
            {
                strvalues[i - 1] = parts[i];
            }
        }

        public static void ReadExpectedMultipleNumbers(StreamReader sr, ref int[] nvalues, int ncount)
        {
            string strline = ReadLine(sr);
            ParseExpectedMultipleNumbers(strline, ref nvalues, ncount);
        }

        /// <summary>
        /// Same layout as the string parser, but each value must pass int.TryParse. "Pos:4:7" with
        /// ncount 2 fills {4, 7}, while "Pos:4:x" throws on the second value after the first has
        /// already been stored.
        /// </summary>
        public static void ParseExpectedMultipleNumbers(string strinput, ref int[] nvalues, int ncount)
        {
            int nvalue = 0;
            string[] parts = strinput.Split(':');
            if (ncount < 1)
            {
                throw new Exception("Invalid multi-number count.");
            }
            if (parts.Length != ncount + 1)
            {
                throw new Exception("Data format on multi-number parse.");
            }
            for (int i = 1; i < ncount + 1; i++)
            {
                if (!int.TryParse(parts[i], out nvalue))
                {
                    throw new Exception("Data format on multi-number parse.");
                }
                nvalues[i - 1] = nvalue;
            }
        }

        public static int ReadExpectedSingleNumber(StreamReader sr)
        {
            string strline = ReadLine(sr);
            return ParseExpectedSingleNumber(strline);
        }

        public static int ParseExpectedSingleNumber(string strinput)
        {
            int npos = 0;
            int nlen = strinput.Length;
            int nvalue = 0;
            string strvalue = "";
            npos = strinput.IndexOf(":");
            // npos -1 (no colon) and 0 (empty label) are both rejected, as is a colon in the last
            // position, which would leave no value. For "Count:42", npos is 5, the value is "42"
            // and 42 is returned. Everything after the first colon is taken, so "A:1:2" yields
            // "1:2" and fails TryParse.
            if (npos <= 0 || npos == nlen - 1)
            {
                throw new Exception("Data format on single number parse.");
            }
            strvalue = strinput.Substring(npos + 1);
            if (!int.TryParse(strvalue, out nvalue))
            {
                throw new Exception("Data format on single number parse.");
            }
            return nvalue;
        }

        public static string ReadSingleString(StreamReader sr)
        {
            string strline = ReadLine(sr);
            return ParseSingleString(strline);
        }

        public static string ParseSingleString(string strinput)
        {
            int npos = 0;
            int nlen = strinput.Length;
            string strvalue = "";
            npos = strinput.IndexOf(":");
            if (npos <= 0)
            {
                throw new Exception("Data format on single number parse.");
            }
            // Unlike the number parser, a line ending in its colon is accepted here and gives "",
            // so "Name:" returns an empty string.
            if (npos < nlen - 1)
            {
                strvalue = strinput.Substring(npos + 1);
            }
            return strvalue;
        }

        /// <summary>
        /// Parses inline instead of through ParseSingleString so that it can reject a line with
        /// nothing after the colon, which ParseSingleString accepts.
        /// </summary>
        public static string ReadExpectedSingleString(StreamReader sr)
        {
            int npos = 0;
            string strline = ReadLine(sr);
            int nlen = strline.Length;
            string strvalue = "";
            npos = strline.IndexOf(":");
            if (npos <= 0 || npos == nlen - 1)
            {
                throw new Exception("Data format on single number parse.");
            }
            strvalue = strline.Substring(npos + 1);
            return strvalue;
        }

        public static string ConvertToFilePath(string strvalue)
        {
            char ch;
            StringBuilder sb = new StringBuilder();
            // A backslash goes before every character at an even index after the first, splitting
            // the input into two-character segments. "abcdef" becomes "ab\cd\ef", "abcde" becomes
            // "ab\cd\e", and an empty string stays empty.
            for (int i = 0; i < strvalue.Length; i++)
            {
                if (i > 0 && i % 2 == 0)
                {
                    sb.Append('\\');
                }
                ch = strvalue[i];
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public static void LogDocumentState(string remoteaddress, string sidstring, string username, QueueEntry queueentry, Document document)
        {
            string docid = "";
            int dbcstate = 0;
            bool reject = false;
            int datastate = 0;
            string datastatemsg = "";
            // Logging is skipped only when both are missing. If just one is null, its fields keep
            // the defaults above ("", 0, false), so the log line still shows the other one.
            // ReferenceEquals tests document for null without calling any == operator Document may
            // define.
            if (queueentry == null && ReferenceEquals(document, null))
            {
                return;
            }
            if (queueentry != null)
            {
                docid = queueentry.DocId;
                dbcstate = queueentry.DBCState;
                reject = queueentry.Reject;
            }
            if (!ReferenceEquals(document, null))
            {
                datastate = document.Status;
                datastatemsg = document.StatusMessage;
            }
            Globals.LogServerEvent(remoteaddress, sidstring, username,
                string.Format("docid:{0}, dbcstate:{1}, datastate:{2}, datastatemsg:{3} on hold/reject:{4}", docid, dbcstate, datastate, datastatemsg, reject),
                false, 2);
        }
    }
}
