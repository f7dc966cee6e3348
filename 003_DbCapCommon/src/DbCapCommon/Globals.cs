/*
 * Converts dates and numbers between a fixed day/month/year text layout with a dot decimal mark
 * and the current culture, and writes server and client log lines. It also parses command-line
 * switches and newline lists, checks SQL identifiers and reserved words, and maps lock data and
 * server codes to messages or resource keys. The date helpers use a culture clone built the same
 * way in each method and pass whole dates through V1Date for the second counts. The logging
 * methods read registry switches on every call to decide what is written. The server log paths
 * take the shared ServiceName and LogLevel values, so those should be set before the first server
 * log call.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Globalization;

namespace DbCapCommon
{
    public class Globals
    {

        /// <summary>
        /// Action levels compared in LogServerEvent against the integer parsed from LogLevel: a
        /// message goes to the console (unless forced) and to the daily file only when its level is
        /// less than or equal to the configured one.
        /// </summary>
        public const int LogLevel1 = 1;
        public const int LogLevel2 = 2;

        /// <summary>
        /// Has the same value as LogLevel2, so the two behave identically in every level
        /// comparison.
        /// </summary>
        public const int LogLevel3 = 2;

        /// <summary>
        /// Action levels named for the event log; EVENTLOGALL logs at the first level, like the
        /// other entry messages.
        /// </summary>
        public enum EVENTLOGLEVELS
        {
            EVENTLOGALL = LogLevel1,
        }

        /// <summary>
        /// Appended to the server log file names in LogServerMessage and LogServerEvent; while it
        /// is empty the names hold only the date stamp, or nothing, before ".log".
        /// </summary>
        static private string m_servicename = "";

        static public string ServiceName
        {
            get { return m_servicename; }
            set { m_servicename = value; }
        }

        static private string m_serverprocessname = "";
        static public string ServerProcessName
        {
            get { return m_serverprocessname; }
            set { m_serverprocessname = value; }
        }

        /// <summary>
        /// Kept as text and parsed with int.TryParse on every LogServerEvent call; text that does
        /// not parse gives level 0, so messages at LogLevel1 or above are then neither filed nor
        /// shown unless forced to stdout.
        /// </summary>
        static private string m_loglevel = "";

        static public string LogLevel
        {
            get { return m_loglevel; }
            set { m_loglevel = value; }
        }

        /// <summary>
        /// In the layout TryGetFileStampVer reads, three leading characters followed by a number,
        /// so this stamp yields 0.946 there.
        /// </summary>
        public const string VersionFileStamp = "ver0.946";

        /// <summary>
        /// Adds a single backslash only when the path is non-empty and does not already end in one;
        /// an empty string is left empty, and strpath must not be null because Length is read
        /// first.
        /// </summary>
        static public void AppendTrailingDirSeparators(ref string strpath)
        {
            if (strpath.Length > 0)
            {
                if (strpath.Substring(strpath.Length - 1, 1) != @"\")
                    strpath = strpath + @"\";
            }
        }

        /// <summary>
        /// Splits the first line off strparse on each call: "a\nb" gives value "a" and leaves "b",
        /// the next call gives "b" and sets strparse to null, and the call after that returns
        /// false. Only "\n" is cut, so a "\r" before it stays at the end of value, and "" yields
        /// value "" once before the null.
        /// </summary>
        static public bool NextValue(ref string strparse, ref string value)
        {
            if (strparse == null) return false;
            int nr = strparse.IndexOf("\n");
            if (nr >= 0)
            {
                value = strparse.Substring(0, nr);
                strparse = strparse.Substring(nr + 1);
            }
            else
            {
                value = strparse;
                strparse = null;
            }
            return true;
        }

        /// <summary>
        /// Returns the text that follows the first argument starting with the switch name, e.g.
        /// name "-S" and argument "-Sserver1" give "server1"; returns null when nothing matches.
        /// With bcomparecase false, both sides are upper-cased before the prefix comparison.
        /// </summary>
        static public string GetSwitch(string[] args, string name, bool bcomparecase)
        {
            string val = null;
            string tmpstr = null;
            int nlen = 0;
            string originalname = null;
            bool isstate = false;
            foreach (string arg in args)
            {
                isstate = false;
                // An argument that is exactly the switch name carries no value, so only longer
                // arguments are considered; the remainder taken later therefore has at least one
                // character.
                if (arg.Length > name.Length)
                {
                    if (bcomparecase == true)
                    {
                        originalname = name;
                        tmpstr = arg.Substring(0, name.Length);
                    }
                    else
                    {
                        originalname = name.ToUpper();
                        tmpstr = arg.Substring(0, name.Length).ToUpper();
                    }
                    if (originalname == tmpstr)
                    {
                        // "-STATE..." and "-SID..." begin with "-S", so without this check they
                        // would be taken as a "-S" value. The test ignores case even when
                        // bcomparecase is true, and it runs only when the name itself is "-S".
                        if (originalname.ToUpper() == "-S")
                        {
                            if ((arg.Length >= 6) && (arg.ToUpper().Substring(0, 6).ToUpper() == "-STATE")) isstate = true;
                            if ((arg.Length >= 4) && (arg.ToUpper().Substring(0, 4).ToUpper() == "-SID")) isstate = true;
                        }
                        if (!isstate)
                        {
                            nlen = originalname.Length;
                            val = arg.Substring(nlen, arg.Length - nlen);
                            // TrimStart with an empty array removes leading white space, so "-S
                            // x" gives "x"; a remainder of only spaces is returned as "".
                            if (val != "")
                                return (val.TrimStart(new char[] { }));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// When the ShowExceptionStack setting reads "1", ex.ToString() is used, which adds the
        /// exception type, inner exceptions and stack trace; any other value gives only ex.Message.
        /// The registry is read on each call.
        /// </summary>
        static public string FormattedErrorMessage(System.Exception ex)
        {
            string txtStack = "";
            string sShowStackTrace = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture\\Settings", "ShowExceptionStack", "0");
            if (sShowStackTrace == "1")
                txtStack = ".NET exception, " + ex.ToString();
            else
                txtStack = ".NET exception, " + ex.Message;
            return txtStack;
        }
        


        /// <summary>
        /// Parses strin in the day/month/two-digit-year layout and rewrites it as the current
        /// culture's short date. If parsing or the date construction fails, strout keeps the input
        /// unchanged, so callers cannot tell a failed conversion from text that was already local.
        /// </summary>
        static public void DateGBToLocale(string strin, ref string strout)
        {
            System.DateTime dtm, dtmwithserverfmt;

            // GB date is default radix
            string gbfmtdate = strin;
            strout = strin;

            CultureInfo gb = null;

            // CreateSpecificCulture throws when "en-GB" is not available; the empty name then
            // gives the invariant culture, and the settings below are forced onto its writable
            // clone anyway.
            try
            {
                gb = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                gb = CultureInfo.CreateSpecificCulture("");
            }

            DateTimeFormatInfo bs = (DateTimeFormatInfo)gb.DateTimeFormat.Clone();
            bs.ShortDatePattern = "dd/MM/yy";
            bs.DateSeparator = "/";
            // Two-digit years 00 to 69 become 2000 to 2069 and 70 to 99 become 1970 to 1999 when
            // parsing; the DateTimeFormatInfo is a clone, so the culture's own calendar is not
            // changed.
            bs.Calendar.TwoDigitYearMax = 2069;

            // Convert GB date to Date Object
            if (!System.DateTime.TryParse(gbfmtdate, bs, System.Globalization.DateTimeStyles.None, out dtm))
                return;

            // Convert date to Local format
            CultureInfo local = CultureInfo.CurrentCulture;
            DateTimeFormatInfo janus = (DateTimeFormatInfo)local.DateTimeFormat.Clone();
            janus.Calendar.TwoDigitYearMax = 2069;

            try
            {
                // Rebuilds the parsed year, month and day in the local calendar; when that
                // calendar rejects them the constructor throws and the original text is returned
                // unchanged.
                dtmwithserverfmt = new System.DateTime(dtm.Year, dtm.Month, dtm.Day, janus.Calendar);
            }
            catch
            {
                return;
            }

            strout = dtmwithserverfmt.ToShortDateString();
        }

        /// <summary>
        /// Reverses DateGBToLocale: parses strin with the current culture and writes it as
        /// dd/MM/yyyy with "/" separators. The output carries four year digits even though the
        /// parse side of the conversion uses two.
        /// </summary>
        static public void DateLocaleToGB(string strin, ref string strout)
        {
            System.DateTime dtm, dtmwithbsfmt;

            // locale formatted date is default radix
            string locfmtdate = strin;
            strout = strin;

            // Convert locale formatted date to Date Object
            CultureInfo local = CultureInfo.CurrentCulture;
            DateTimeFormatInfo janus = (DateTimeFormatInfo)local.DateTimeFormat.Clone();
            janus.Calendar.TwoDigitYearMax = 2069;
            if (!System.DateTime.TryParse(locfmtdate, janus, System.Globalization.DateTimeStyles.None, out dtm))
                return;

            CultureInfo gb = null;

            try
            {
                gb = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                gb = CultureInfo.CreateSpecificCulture("");
            }

            DateTimeFormatInfo bs = (DateTimeFormatInfo)gb.DateTimeFormat.Clone();
            bs.ShortDatePattern = "dd/MM/yy";
            bs.DateSeparator = "/";
            bs.Calendar.TwoDigitYearMax = 2069;

            // Convert date to GB format
            try
            {
                // Used only as a range check: if the parsed date cannot be built in the cloned
                // calendar, the method returns with strout still equal to the input.
                dtmwithbsfmt = new System.DateTime(dtm.Year, dtm.Month, dtm.Day, bs.Calendar);
            }
            catch
            {
                return;
            }

            // The "/" in the format string takes bs.DateSeparator, which is forced to "/", so the
            // separator does not depend on the machine's settings.
            strout = dtm.ToString("dd/MM/yyyy", bs);
        }

        /// <summary>
        /// Parses day/month/year text and stores the number from V1Date.ConvertDateToSeconds as
        /// text; when parsing fails strabsdate keeps the input, so the output may not be numeric.
        /// </summary>
        static public void DateFormattedToAbsoluteServer(string strfmtdata, ref string strabsdate)
        {
            double dValue;
            string gbfmtdate = strfmtdata;
            strabsdate = strfmtdata;
            DateTime tm;

            CultureInfo gb = null;

            try
            {
                gb = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                gb = CultureInfo.CreateSpecificCulture("");
            }

            DateTimeFormatInfo bs = (DateTimeFormatInfo)gb.DateTimeFormat.Clone();
            bs.ShortDatePattern = "dd/MM/yy";
            bs.DateSeparator = "/";
            bs.Calendar.TwoDigitYearMax = 2069;

            if (!System.DateTime.TryParse(strfmtdata, bs, System.Globalization.DateTimeStyles.None, out tm))
                return;

            // double.ToString with no provider formats with the current culture, so the decimal
            // mark, if any, follows the running machine.
            dValue = DbCapCommon.V1Date.ConvertDateToSeconds(tm);
            strabsdate = dValue.ToString();
        }

        /// <summary>
        /// Same as DateFormattedToAbsoluteServer but parses with the current culture instead of the
        /// day/month/year layout; unparsable text is passed back unchanged.
        /// </summary>
        static public void DateFormattedToAbsoluteClient(string strfmtdata, ref string strabsdate)
        {
            double dValue;

            strabsdate = strfmtdata;

            System.DateTime tm;

            CultureInfo keep = CultureInfo.CurrentCulture;
            DateTimeFormatInfo janus = (DateTimeFormatInfo)keep.DateTimeFormat.Clone();
            janus.Calendar.TwoDigitYearMax = 2069;

            if (System.DateTime.TryParse(strfmtdata, janus, System.Globalization.DateTimeStyles.None, out tm))
            {
                dValue = DbCapCommon.V1Date.ConvertDateToSeconds(tm);
                strabsdate = dValue.ToString();
            }

        }

        /// <summary>
        /// Parses the numeric text with the current culture, converts it through
        /// V1Date.ConvertSecondsToDate and writes the current culture's short date; text that is
        /// not a number is returned unchanged.
        /// </summary>
        static public void DateAbsoluteToFormattedClient(string strsecssince70, ref string strdatefmtd)
        {
            strdatefmtd = strsecssince70;

            double dTmp;
            if (double.TryParse(strsecssince70, out dTmp))
            {
                System.DateTime tm = DbCapCommon.V1Date.ConvertSecondsToDate(dTmp);

                strdatefmtd = tm.ToShortDateString();
            }
        }

        /// <summary>
        /// Like DateAbsoluteToFormattedClient, but the result is always written as dd/MM/yyyy with
        /// "/" separators, whatever the current culture.
        /// </summary>
        static public void DateAbsoluteToFormattedServer(string strsecssince70, ref string strdatefmtd)
        {
            strdatefmtd = strsecssince70;

            double dTmp;
            if (double.TryParse(strsecssince70, out dTmp))
            {
                System.DateTime tm = DbCapCommon.V1Date.ConvertSecondsToDate(dTmp);
                CultureInfo gb = null;

                try
                {
                    gb = CultureInfo.CreateSpecificCulture("en-GB");
                }
                catch
                {
                    gb = CultureInfo.CreateSpecificCulture("");
                }

                DateTimeFormatInfo bs = (DateTimeFormatInfo)gb.DateTimeFormat.Clone();
                bs.ShortDatePattern = "dd/MM/yy";
                bs.DateSeparator = "/";
                bs.Calendar.TwoDigitYearMax = 2069;

                strdatefmtd = tm.ToString("dd/MM/yyyy", bs);
            }

        }

        /// <summary>
        /// Rewrites a number typed in the current culture with a "." decimal mark, keeping the
        /// number of digits after the mark. Returns true only when text was rewritten; null, empty,
        /// whole numbers, unparsable text and text without digits after a mark all return false
        /// with strout equal to strin.
        /// </summary>
        static public bool NumberLocaleToGB(string strin, ref string strout)
        {
            strout = strin;
            double result = 0;
            int x;

            if (string.IsNullOrEmpty(strin))
                return false;

            // If the string is an int, there is no conversion neccesary, return false to
            // indicate this..
            if (int.TryParse(strin, out x))
                return false;

            CultureInfo gb = null;

            try
            {
                gb = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                gb = CultureInfo.CreateSpecificCulture("");
            }

            // Used as-is rather than cloned, because it is only read for parsing.
            CultureInfo local = CultureInfo.CurrentCulture;
            NumberFormatInfo loc = local.NumberFormat;

            NumberFormatInfo blackskull = (NumberFormatInfo)gb.NumberFormat.Clone();
            blackskull.NumberDecimalSeparator = ".";
            blackskull.PositiveSign = "+";
            blackskull.NegativeSign = "-";

            // NumberStyles.Float allows surrounding white space, a leading sign, a decimal point
            // and an exponent, but no group separators, so "1,234.5" does not parse in a culture
            // that uses "." as its decimal mark.
            if (!double.TryParse(strin, System.Globalization.NumberStyles.Float, loc, out result))
            {
                return false;
            }
            else
            {
                int decIndex;
                string fmtStr;

                // using dot in a European or US locale can be localized incorrectly. from
                // testing, it seems when the string number has a 3 digit precision .xxx,
                // the local number formatter removes the dot and tries to interpret the
                // value as the decimal mark (comma). determine the precision from the
                // original string value.....

                decIndex = strin.LastIndexOf('.');
                // Looks for "." first and falls back to ","; the digits after whichever is found
                // set the output precision.
                if (decIndex < 0)
                    decIndex = strin.LastIndexOf(',');

                // A trailing mark such as "3," leaves no digits to count, so the input is returned
                // untouched.
                if (decIndex < 0 || decIndex == (strin.Length - 1))
                    return false;

                fmtStr = strin.Substring(decIndex + 1);
                // The character count after the mark becomes a fixed-point format: in a culture
                // using a comma, "3,140" gives "F3" and the output "3.140", keeping the trailing
                // zero.
                fmtStr = string.Format("F{0}", fmtStr.Length);

                // Formatting uses the clone with "." as decimal mark and "-" as negative sign, so
                // the output does not depend on the current culture.
                strout = result.ToString(fmtStr, blackskull);
                return true;
            }
        }

        /// <summary>
        /// Reverse of NumberLocaleToGB: parses text with a "." decimal mark and writes it in the
        /// current culture, keeping the digit count, so "2.50" becomes "2,50" in a culture that
        /// uses a comma. The same false-return cases apply.
        /// </summary>
        static public bool NumberGBToLocale(string strin, ref string strout)
        {
            strout = strin;
            double result = 0;
            int x;

            if (string.IsNullOrEmpty(strin))
                return false;

            // If the string is an int, there is no conversion neccesary, return false to
            // indicate this..
            if (int.TryParse(strin, out x))
                return false;

            CultureInfo gb = null;

            try
            {
                gb = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                gb = CultureInfo.CreateSpecificCulture("");
            }

            NumberFormatInfo blackskull = (NumberFormatInfo)gb.NumberFormat.Clone();
            blackskull.NumberDecimalSeparator = ".";
            blackskull.PositiveSign = "+";
            blackskull.NegativeSign = "-";

            // Parsing uses the fixed "." format; with NumberStyles.Float a comma is not accepted,
            // so "2,5" fails here and returns false.
            if (!double.TryParse(strin, System.Globalization.NumberStyles.Float, blackskull, out result))
            {
                return false;
            }
            else
            {
                int decIndex;
                string fmtStr;

                // using dot in a European or US locale can be localized incorrectly. from
                // testing, it seems when the string number has a 3 digit precision .xxx,
                // the local number formatter removes the dot and tries to interpret the
                // value as the decimal mark (comma). determine the precision from the
                // original string value.....

                decIndex = strin.LastIndexOf('.');
                if (decIndex < 0)
                    decIndex = strin.LastIndexOf(',');

                if (decIndex < 0 || decIndex == (strin.Length - 1))
                    return false;

                fmtStr = strin.Substring(decIndex + 1);
                fmtStr = string.Format("F{0}", fmtStr.Length);

                // No provider is passed, so ToString formats with the current culture, which is
                // where the local decimal mark comes from.
                strout = result.ToString(fmtStr);
                return true;
            }

        }

        /// <summary>
        /// Prefixes the username to the message, e.g. user "user1" and message "saved" give "user1
        /// saved"; a null or empty username leaves the message as it is.
        /// </summary>
        static public void LogServerMessage(string username, string msg)
        {
            string str = msg;

            if (!string.IsNullOrEmpty(username))
                str = string.Format("{1} {0}", msg, username);

            LogServerMessage(str);
        }

        /// <summary>
        /// Always writes a timestamped line to the console; the debug_dbcapcomms setting is read on
        /// each call, and only when it is 1 is the same line also appended to the service's log
        /// file in the queue directory.
        /// </summary>
        static public void LogServerMessage(string msg)
        {
            DateTime now = System.DateTime.Now;
            CultureInfo loc = null;
            try
            {
                loc = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                loc = CultureInfo.CreateSpecificCulture("");
            }

            string msg2 = now.ToString("dd/MM/yyyy hh:mm:ss", loc);

            Console.WriteLine(msg2 + " " + msg);
            int bDebugOn = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "debug_dbcapcomms", 0);
            if (bDebugOn == 1)
            {
                string strFilename = "";
                string sQueueDir = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "QueueDir", "");
                // The setting is read with "" as its fallback argument; empty text here becomes a
                // single backslash, which gives a path under the root of the current drive.
                if (!sQueueDir.EndsWith("\\")) sQueueDir = sQueueDir + "\\";
                // This file has no date stamp, unlike the daily event log, so it keeps growing
                // across days.
                strFilename = sQueueDir + m_servicename + ".log";

                LogMessageToFile(strFilename, msg2 + " " + msg);
            }
        }

        /// <summary>
        /// Forwards with empty remote address, SID and username, so no client prefix is added to
        /// the message.
        /// </summary>
        static public void LogServerEvent(string msg, bool balwaysstdout, int nactionlevel = LogLevel1)
        {
            LogServerEvent("", "", "", msg, balwaysstdout, nactionlevel);
        }

        /// <summary>
        /// An event flagged with an event type (an error) is logged at the first level.
        /// </summary>
        static public void LogServerEvent(string msg, bool balwaysstdout, EventType type)
        {
            LogServerEvent(msg, balwaysstdout, LogLevel1);
        }

        /// <summary>
        /// Prefixes the message with the client details, checks it against the configured level,
        /// writes it to the console and appends it to a daily file under a logs folder in the queue
        /// directory.
        /// </summary>
        static public void LogServerEvent(string remoteaddress, string sidstring, string username, string msg, bool balwaysstdout, int nactionlevel = LogLevel1)
        {
            int loglevel = 0;
            int currentlevel = 0;
            string timedateformatted = "";
            string logfilename = "";
            bool logswcreateok = true;

            DateTime now = System.DateTime.Now;
            CultureInfo loc = null;

            try
            {
                loc = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                loc = CultureInfo.CreateSpecificCulture("");
            }

            timedateformatted = now.ToString("dd/MM/yyyy hh:mm:ss", loc);
            string dateformat = now.ToString("ddMMyyyy", loc);

            string clientID = "";

            // Non-empty parts are joined with ":" in the order SID, remote address, username: SID
            // "S1", address "host1" and user "u1" give "S1:host1:u1 msg". Parts that are empty are
            // skipped with no extra colon.
            if (!string.IsNullOrEmpty(sidstring))
            {
                if (!string.IsNullOrEmpty(clientID))
                    clientID += ":";
                clientID += sidstring;
            }

            if (!string.IsNullOrEmpty(remoteaddress))
            {
                if (!string.IsNullOrEmpty(clientID))
                    clientID += ":";
                clientID += remoteaddress;
            }

            if (!string.IsNullOrEmpty(username))
            {
                if (!string.IsNullOrEmpty(clientID))
                    clientID += ":";

                clientID += username;
            }

            if (!string.IsNullOrEmpty(clientID))
                msg = clientID + " " + msg;

            if (int.TryParse(m_loglevel, out currentlevel))
                loglevel = currentlevel;

            // balwaysstdout only forces the console line; the file write below still depends on
            // the level test alone.
            if (balwaysstdout)
                Console.WriteLine(timedateformatted + " " + msg);
            else
            {
                // Only show action messages if we're not at level 1.
                if (nactionlevel <= loglevel)
                    Console.WriteLine(timedateformatted + " " + msg);
            }

            string strqueuedir = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "QueueDir", "");
            if (!strqueuedir.EndsWith("\\"))
                strqueuedir += "\\";
            // The logs subfolder is created on demand; if that fails the event is still shown on
            // the console but not written to file.
            strqueuedir += "logs\\";

            if (!System.IO.Directory.Exists(strqueuedir))
            {
                logswcreateok = TryCreateDirectory(strqueuedir);
            }

            // One file per day per service, named from the ddMMyyyy stamp followed by ServiceName
            // and ".log".
            logfilename = strqueuedir + dateformat + m_servicename + ".log";

            if (logswcreateok)
            {
                // Only show action messages if we're not at level 1.
                if (nactionlevel <= loglevel)
                    LogMessageToFile(logfilename, timedateformatted + " " + msg);
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the folder cannot be created; CreateDirectory
        /// also creates missing parent folders and succeeds when the folder already exists.
        /// </summary>
        public static bool TryCreateDirectory(string folder)
        {
            try
            {
                System.IO.Directory.CreateDirectory(folder);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The per-user setting is checked first and the machine-wide one only when the per-user
        /// value is empty, so a per-user "0" turns logging off even when the machine setting is on.
        /// </summary>
        static bool ClientLoggingEnabled()
        {
            string bDebugOn = QuaneRo.RegEdit.GetSetting("HKEY_CURRENT_USER\\Software\\Version One\\DbCapture\\Settings", "debug", "");

            if (string.IsNullOrEmpty(bDebugOn))
                bDebugOn = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture\\Settings", "debug", "");

            if (string.IsNullOrEmpty(bDebugOn))
                return false;

            // Accepts "1" or "true" in any case; every other non-empty value disables client
            // logging.
            if (bDebugOn == "1" || bDebugOn.ToUpper() == "TRUE")
                return true;

            return false;

        }

        /// <summary>
        /// Writes one identifying line with the machine, Windows domain, user, process id and
        /// session id, so later client log lines can be matched to a process.
        /// </summary>
        public static void LogClientIds()
        {
            if (ClientLoggingEnabled())
            {
                Process myprocess = System.Diagnostics.Process.GetCurrentProcess();
                int pid = myprocess.Id;
                int sessid = myprocess.SessionId;
                LogClientDebugMessage("Machine=" + Environment.MachineName + " WinDomain=" + Environment.UserDomainName + " WinUser=" +
                                        Environment.UserName + " Pid=" + pid + " SessionId=" + sessid);
            }

        }

        /// <summary>
        /// Client logs go to a daily file in a fixed subfolder of the user's temp directory;
        /// nothing is written, and no folder is created, unless ClientLoggingEnabled is true. The
        /// registry is read on every call.
        /// </summary>
        public static void LogClientDebugMessage(string msg)
        {
            bool foldercreateok = true;

            if (!ClientLoggingEnabled())
                return;

            DateTime now = System.DateTime.Now;
            CultureInfo loc = null;

            try
            {
                loc = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                loc = CultureInfo.CreateSpecificCulture("");
            }

            string sDtm = now.ToString("dd/MM/yyyy hh:mm:ss", loc);
            string dateformat = now.ToString("ddMMyyyy", loc);

            string strtempdir = "";
            string fname = "";

            // GetTempPath ends with a directory separator, so the subfolder can be appended
            // directly.
            strtempdir = System.IO.Path.GetTempPath() + @"DbCapture\logs\";

            if (!System.IO.Directory.Exists(strtempdir))
            {
                foldercreateok = TryCreateDirectory(strtempdir);
            }

            fname = strtempdir + dateformat + "DbCapClient.log";

            if (foldercreateok)
                LogMessageToFile(fname, sDtm + " " + msg);

        }

        /// <summary>
        /// Filters on debug_dbcapcomms before calling LogServerMessage, which reads the same
        /// setting again; so whenever it passes here, the message reaches both the console and the
        /// file.
        /// </summary>
        static public void LogServerDebugMessage(string username, string msg)
        {
            int bDebugOn = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "debug_dbcapcomms", 0);
            if (bDebugOn != 1)
                return;
            LogServerMessage(username, msg);
        }

        /// <summary>
        /// Same gate as the overload above, without a username prefix.
        /// </summary>
        static public void LogServerDebugMessage(string msg)
        {
            int bDebugOn = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "debug_dbcapcomms", 0);
            if (bDebugOn != 1)
                return;
            LogServerMessage(msg);
        }

        /// <summary>
        /// AppendAllText creates the file when it is missing. Every exception is swallowed, so a
        /// locked file or a bad path drops the line without any error reaching the caller.
        /// </summary>
        public static void LogMessageToFile(string filename, string message)
        {
            try
            {
                System.IO.File.AppendAllText(filename, message + "\r\n");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the number after a three-character prefix: "ver0.946" or "\"ver0.946\"" gives
        /// 0.946. Null, empty, three characters or fewer, and text that does not parse return false
        /// with dblvalue 0.
        /// </summary>
        public static bool TryGetFileStampVer(string strin, out double dblvalue)
        {
            dblvalue = 0;
            string strversionvalue = "";

            if (string.IsNullOrEmpty(strin))
                return false;

            // Only leading and trailing double quotes are removed, so a quoted stamp gives the
            // same value as an unquoted one.
            strin = strin.Trim('\"');

            if (strin.Length <= 3)
                return false;

            // The first three characters are dropped without being checked, so any three-character
            // prefix is accepted.
            strversionvalue = strin.Substring(3);

            CultureInfo gb = null;
            try
            {
                gb = CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                gb = CultureInfo.CreateSpecificCulture("");
            }

            NumberFormatInfo blackskull = (NumberFormatInfo)gb.NumberFormat.Clone();
            blackskull.NumberDecimalSeparator = ".";
            blackskull.PositiveSign = "+";
            blackskull.NegativeSign = "-";

            // The fixed "." decimal mark keeps "0.946" from being read with the current culture's
            // separator.
            if (!double.TryParse(strversionvalue, System.Globalization.NumberStyles.Float, blackskull, out dblvalue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the file name without directory or extension, e.g. "C:\\dir\\report.txt" gives
        /// "report"; a path that makes GetFileNameWithoutExtension throw returns false with name
        /// "".
        /// </summary>
        public static bool TryGetFilenameFromPath(string strpath, out string name)
        {
            name = "";

            try
            {
                name = System.IO.Path.GetFileNameWithoutExtension(strpath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Copies from the input's current position to the end in 2048-byte chunks, stopping when
        /// Read returns 0. Neither stream is rewound, flushed or closed here.
        /// </summary>
        public static void CopyTo(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[2048];
            int read = 0;
            while ((read = input.Read(buffer, 0, 2048)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }


        /// <summary>
        /// A name of three or more characters wrapped in "[" and "]" is accepted with no further
        /// checks; otherwise every character must be an ASCII letter, digit, "@", "#" or "_", and
        /// the first may not be "@" or a digit. "#tmp" and "a_1" pass; "1abc", "a-b" and "[]" fail.
        /// </summary>
        static public bool SQLNameSequenceIsValid(string name)
        {
            int length;

            if (string.IsNullOrEmpty(name))
                return false;

            length = name.Length;

            // [] bracketed names, anything goes (yes, its true)
            if (length >= 3)
            {
                if (name[0] == '[' && name[length - 1] == ']')
                    return true;
            }

            // "[]" skips the bracket rule because it is shorter than three characters, then fails
            // here on "[", which is not an allowed character.
            for (int i = 0; i < name.Length; i++)
            {
                //no initial @
                if (name[i] == '@' && i == 0) return false;

                // nor a numeral
                if (name[i] >= '0' && name[i] <= '9' && i == 0) return false;

                // The ranges cover only ASCII letters, so accented letters and spaces are
                // rejected.
                if ((name[i] < '0' || name[i] > '9')
                    && (name[i] < 'A' || name[i] > 'Z')
                    && (name[i] < 'a' || name[i] > 'z')
                    && (name[i] != '@' && name[i] != '#')
                    && (name[i] != '_')
                    ) return false;
            }
            return true;
        }

        /// <summary>
        /// Same character rules as SQLNameSequenceIsValid but without the bracket exception, so
        /// "[x]" is rejected here.
        /// </summary>
        static public bool SQLTablePrefixSequenceIsValid(string name)
        {
            int length;

            if (string.IsNullOrEmpty(name))
                return false;

            length = name.Length;

            for (int i = 0; i < name.Length; i++)
            {
                //no initial @
                if (name[i] == '@' && i == 0) return false;

                // nor a numeral
                if (name[i] >= '0' && name[i] <= '9' && i == 0) return false;

                if ((name[i] < '0' || name[i] > '9')
                    && (name[i] < 'A' || name[i] > 'Z')
                    && (name[i] < 'a' || name[i] > 'z')
                    && (name[i] != '@' && name[i] != '#')
                    && (name[i] != '_')
                    ) return false;
            }
            return true;
        }

        /// <summary>
        /// Case-insensitive match against a fixed list of reserved words; name must not be null.
        /// Each comparison upper-cases the name again.
        /// </summary>
        static public bool IsDBaseKeyword(string name)
        {
            if (name.ToUpper() == "ADD") return true;
            if (name.ToUpper() == "EXTERNAL") return true;
            if (name.ToUpper() == "PROCEDURE") return true;
            if (name.ToUpper() == "ALL") return true;
            if (name.ToUpper() == "FETCH") return true;
            if (name.ToUpper() == "PUBLIC") return true;
            if (name.ToUpper() == "ALTER") return true;
            if (name.ToUpper() == "FILE") return true;
            if (name.ToUpper() == "RAISERROR") return true;
            if (name.ToUpper() == "AND") return true;
            if (name.ToUpper() == "FILLFACTOR") return true;
            if (name.ToUpper() == "READ") return true;
            if (name.ToUpper() == "ANY") return true;
            if (name.ToUpper() == "FOR") return true;
            if (name.ToUpper() == "READTEXT") return true;
            if (name.ToUpper() == "AS") return true;
            if (name.ToUpper() == "FOREIGN") return true;
            if (name.ToUpper() == "RECONFIGURE") return true;
            if (name.ToUpper() == "ASC") return true;
            if (name.ToUpper() == "FREETEXT") return true;
            if (name.ToUpper() == "REFERENCES") return true;
            if (name.ToUpper() == "AUTHORIZATION") return true;
            if (name.ToUpper() == "FREETEXTTABLE") return true;
            if (name.ToUpper() == "REPLICATION") return true;
            if (name.ToUpper() == "BACKUP") return true;
            if (name.ToUpper() == "FROM") return true;
            if (name.ToUpper() == "RESTORE") return true;
            if (name.ToUpper() == "BEGIN") return true;
            if (name.ToUpper() == "FULL") return true;
            if (name.ToUpper() == "RESTRICT") return true;
            if (name.ToUpper() == "BETWEEN") return true;
            if (name.ToUpper() == "FUNCTION") return true;
            if (name.ToUpper() == "RETURN") return true;
            if (name.ToUpper() == "BREAK") return true;
            if (name.ToUpper() == "GOTO") return true;
            if (name.ToUpper() == "REVERT") return true;
            if (name.ToUpper() == "BROWSE") return true;
            if (name.ToUpper() == "GRANT") return true;
            if (name.ToUpper() == "REVOKE") return true;
            if (name.ToUpper() == "BULK") return true;
            if (name.ToUpper() == "GROUP") return true;
            if (name.ToUpper() == "RIGHT") return true;
            if (name.ToUpper() == "BY") return true;
            if (name.ToUpper() == "HAVING") return true;
            if (name.ToUpper() == "ROLLBACK") return true;
            if (name.ToUpper() == "CASCADE") return true;
            if (name.ToUpper() == "HOLDLOCK") return true;
            if (name.ToUpper() == "ROWCOUNT") return true;
            if (name.ToUpper() == "CASE") return true;
            if (name.ToUpper() == "IDENTITY") return true;
            if (name.ToUpper() == "ROWGUIDCOL") return true;
            if (name.ToUpper() == "CHECK") return true;
            if (name.ToUpper() == "IDENTITY_INSERT") return true;
            if (name.ToUpper() == "RULE") return true;
            if (name.ToUpper() == "CHECKPOINT") return true;
            if (name.ToUpper() == "IDENTITYCOL") return true;
            if (name.ToUpper() == "SAVE") return true;
            if (name.ToUpper() == "CLOSE") return true;
            if (name.ToUpper() == "IF") return true;
            if (name.ToUpper() == "SCHEMA") return true;
            if (name.ToUpper() == "CLUSTERED") return true;
            if (name.ToUpper() == "IN") return true;
            if (name.ToUpper() == "SECURITYAUDIT") return true;
            if (name.ToUpper() == "COALESCE") return true;
            if (name.ToUpper() == "INDEX") return true;
            if (name.ToUpper() == "SELECT") return true;
            if (name.ToUpper() == "COLLATE") return true;
            if (name.ToUpper() == "INNER") return true;
            if (name.ToUpper() == "SEMANTICKEYPHRASETABLE") return true;
            if (name.ToUpper() == "COLUMN") return true;
            if (name.ToUpper() == "INSERT") return true;
            if (name.ToUpper() == "SEMANTICSIMILARITYDETAILSTABLE") return true;
            if (name.ToUpper() == "COMMIT") return true;
            if (name.ToUpper() == "INTERSECT") return true;
            if (name.ToUpper() == "SEMANTICSIMILARITYTABLE") return true;
            if (name.ToUpper() == "COMPUTE") return true;
            if (name.ToUpper() == "INTO") return true;
            if (name.ToUpper() == "SESSION_USER") return true;
            if (name.ToUpper() == "CONSTRAINT") return true;
            if (name.ToUpper() == "IS") return true;
            if (name.ToUpper() == "SET") return true;
            if (name.ToUpper() == "CONTAINS") return true;
            if (name.ToUpper() == "JOIN") return true;
            if (name.ToUpper() == "SETUSER") return true;
            if (name.ToUpper() == "CONTAINSTABLE") return true;
            if (name.ToUpper() == "KEY") return true;
            if (name.ToUpper() == "SHUTDOWN") return true;
            if (name.ToUpper() == "CONTINUE") return true;
            if (name.ToUpper() == "KILL") return true;
            if (name.ToUpper() == "SOME") return true;
            if (name.ToUpper() == "CONVERT") return true;
            if (name.ToUpper() == "LEFT") return true;
            if (name.ToUpper() == "STATISTICS") return true;
            if (name.ToUpper() == "CREATE") return true;
            if (name.ToUpper() == "LIKE") return true;
            if (name.ToUpper() == "SYSTEM_USER") return true;
            if (name.ToUpper() == "CROSS") return true;
            if (name.ToUpper() == "LINENO") return true;
            if (name.ToUpper() == "TABLE") return true;
            if (name.ToUpper() == "CURRENT") return true;
            if (name.ToUpper() == "LOAD") return true;
            if (name.ToUpper() == "TABLESAMPLE") return true;
            if (name.ToUpper() == "CURRENT_DATE") return true;
            if (name.ToUpper() == "MERGE") return true;
            if (name.ToUpper() == "TEXTSIZE") return true;
            if (name.ToUpper() == "CURRENT_TIME") return true;
            if (name.ToUpper() == "NATIONAL") return true;
            if (name.ToUpper() == "THEN") return true;
            if (name.ToUpper() == "CURRENT_TIMESTAMP") return true;
            if (name.ToUpper() == "NOCHECK") return true;
            if (name.ToUpper() == "TO") return true;
            if (name.ToUpper() == "CURRENT_USER") return true;
            if (name.ToUpper() == "NONCLUSTERED") return true;
            if (name.ToUpper() == "TOP") return true;
            if (name.ToUpper() == "CURSOR") return true;
            if (name.ToUpper() == "NOT") return true;
            if (name.ToUpper() == "TRAN") return true;
            if (name.ToUpper() == "DATABASE") return true;
            if (name.ToUpper() == "NULL") return true;
            if (name.ToUpper() == "TRANSACTION") return true;
            if (name.ToUpper() == "DBCC") return true;
            if (name.ToUpper() == "NULLIF") return true;
            if (name.ToUpper() == "TRIGGER") return true;
            if (name.ToUpper() == "DEALLOCATE") return true;
            if (name.ToUpper() == "OF") return true;
            if (name.ToUpper() == "TRUNCATE") return true;
            if (name.ToUpper() == "DECLARE") return true;
            if (name.ToUpper() == "OFF") return true;
            if (name.ToUpper() == "TRY_CONVERT") return true;
            if (name.ToUpper() == "DEFAULT") return true;
            if (name.ToUpper() == "OFFSETS") return true;
            if (name.ToUpper() == "TSEQUAL") return true;
            if (name.ToUpper() == "DELETE") return true;
            if (name.ToUpper() == "ON") return true;
            if (name.ToUpper() == "UNION") return true;
            if (name.ToUpper() == "DENY") return true;
            if (name.ToUpper() == "OPEN") return true;
            if (name.ToUpper() == "UNIQUE") return true;
            if (name.ToUpper() == "DESC") return true;
            if (name.ToUpper() == "OPENDATASOURCE") return true;
            if (name.ToUpper() == "UNPIVOT") return true;
            if (name.ToUpper() == "DISK") return true;
            if (name.ToUpper() == "OPENQUERY") return true;
            if (name.ToUpper() == "UPDATE") return true;
            if (name.ToUpper() == "DISTINCT") return true;
            if (name.ToUpper() == "OPENROWSET") return true;
            if (name.ToUpper() == "UPDATETEXT") return true;
            if (name.ToUpper() == "DISTRIBUTED") return true;
            if (name.ToUpper() == "OPENXML") return true;
            if (name.ToUpper() == "USE") return true;
            if (name.ToUpper() == "DOUBLE") return true;
            if (name.ToUpper() == "OPTION") return true;
            if (name.ToUpper() == "USER") return true;
            if (name.ToUpper() == "DROP") return true;
            if (name.ToUpper() == "OR") return true;
            if (name.ToUpper() == "VALUES") return true;
            if (name.ToUpper() == "DUMP") return true;
            if (name.ToUpper() == "ORDER") return true;
            if (name.ToUpper() == "VARYING") return true;
            if (name.ToUpper() == "ELSE") return true;
            if (name.ToUpper() == "OUTER") return true;
            if (name.ToUpper() == "VIEW") return true;
            if (name.ToUpper() == "END") return true;
            if (name.ToUpper() == "OVER") return true;
            if (name.ToUpper() == "WAITFOR") return true;
            if (name.ToUpper() == "ERRLVL") return true;
            if (name.ToUpper() == "PERCENT") return true;
            if (name.ToUpper() == "WHEN") return true;
            if (name.ToUpper() == "ESCAPE") return true;
            if (name.ToUpper() == "PIVOT") return true;
            if (name.ToUpper() == "WHERE") return true;
            if (name.ToUpper() == "EXCEPT") return true;
            if (name.ToUpper() == "PLAN") return true;
            if (name.ToUpper() == "WHILE") return true;
            if (name.ToUpper() == "EXEC") return true;
            if (name.ToUpper() == "PRECISION") return true;
            if (name.ToUpper() == "WITH") return true;
            if (name.ToUpper() == "EXECUTE") return true;
            if (name.ToUpper() == "PRIMARY") return true;
            // Contains a space, so it matches only the exact two-word text, never a single word.
            if (name.ToUpper() == "WITHIN GROUP") return true;
            if (name.ToUpper() == "EXISTS") return true;
            if (name.ToUpper() == "PRINT") return true;
            if (name.ToUpper() == "WRITETEXT") return true;
            if (name.ToUpper() == "EXIT") return true;
            if (name.ToUpper() == "PROC") return true;
            return false;
        }

        /// <summary>
        /// Case-insensitive match against the reserved column and field names of the capture
        /// tables; USER, CURRENT_DATE and CURRENT_TIME are also in IsDBaseKeyword.
        /// </summary>
        static public bool IsDBCaptureKeyword(string name)
        {
            if (name.ToUpper() == "STATUS") return true;
            if (name.ToUpper() == "DBC_STATE") return true;
            if (name.ToUpper() == "DOCID") return true;
            if (name.ToUpper() == "TRANSFORM") return true;
            if (name.ToUpper() == "ACTION") return true;
            if (name.ToUpper() == "USER") return true;
            if (name.ToUpper() == "CURRENT_DATE") return true;
            if (name.ToUpper() == "CURRENT_TIME") return true;
            if (name.ToUpper() == "TAG") return true;
            if (name.ToUpper() == "SCANNER_PROFILE") return true;
            if (name.ToUpper() == "DBCAPTURE_PROFILE") return true;
            if (name.ToUpper() == "TEMPLATE_TYPE") return true;
            if (name.ToUpper() == "TEMPLATE_ID") return true;
            if (name.ToUpper() == "TEMPLATE_SUBTYPE") return true;
            if (name.ToUpper() == "DOCUMENT_TYPE") return true;
            if (name.ToUpper() == "DOCUMENT_NAME") return true;
            if (name.ToUpper() == "LINECOUNT") return true;
            if (name.ToUpper() == "TEMPLATE_USERDATA") return true;
            if (name.ToUpper() == "USERDATA_PRIMARY") return true;
            if (name.ToUpper() == "PRIMARY_FIELD_STATUS") return true;
            if (name.ToUpper() == "REJECT") return true;
            if (name.ToUpper() == "__DBC_ROWINDEX") return true;
            if (name.ToUpper() == "REJECT_MSG") return true;
            if (name.ToUpper() == "MESSAGE") return true;
            if (name.ToUpper() == "DOC_ID") return true;
            if (name.ToUpper() == "DBC_STATE") return true;
            if (name.ToUpper() == "PRIORITY") return true;
            if (name.ToUpper() == "ON_HOLD") return true;
            if (name.ToUpper() == "ON_HOLD_MESSAGE") return true;
            if (name.ToUpper() == "DATE_SCANNED") return true;
            if (name.ToUpper() == "DATE_MODIFIED") return true;
            if (name.ToUpper() == "PAGE_COUNT") return true;
            if (name.ToUpper() == "DATA_STATE") return true;
            if (name.ToUpper() == "DATA_STATE_MESSAGE") return true;
            if (name.ToUpper() == "LOCKED_STATE") return true;
            if (name.ToUpper() == "LOCKED_OWNER") return true;
            if (name.ToUpper() == "PROFILE") return true;
            if (name.ToUpper() == "UNPACKED") return true;
            if (name.ToUpper() == "DEPOSIT_TYPE") return true;
            if (name.ToUpper() == "PRIMARY_TEMPLATE_ID") return true;
            if (name.ToUpper() == "PRIMARY_TEMPLATE_TEXT") return true;
            if (name.ToUpper() == "SECONDARY_TEMPLATE_ID") return true;
            if (name.ToUpper() == "SECONDARY_TEMPLATE_TEXT") return true;
            if (name.ToUpper() == "TEMPLATE_TYPE") return true;
            if (name.ToUpper() == "TEMPLATE_TYPE_DISPLAY") return true;
            return false;
        }

        /// <summary>
        /// Builds the denial text from the lock fields: index 0 "1" means lock details are present,
        /// index 1 selects the case ("1" locked, "2" held by the background processor), and index 2
        /// holds the owner. Any other combination returns defaultmsg.
        /// </summary>
        static public string LockedOutMessage(int ndocid, string[] lockedoutdata, string defaultmsg)
        {
            string[] parsestrings = lockedoutdata;
            string mymessage = "";

            // The array needs at least two entries, and three when index 1 is "1"; shorter arrays
            // throw IndexOutOfRangeException. Upper-casing has no effect on the "1" compared.
            if (parsestrings[0].ToString().ToUpper() == "1")
            {
                // A non-empty owner, such as "user1" for document 42, gives "Access denied on
                // document 42, reported owner user1"; an empty owner gives the generic locked text
                // instead.
                if (parsestrings[1] == "1")
                {
                    if (!string.IsNullOrEmpty(parsestrings[2]))
                        mymessage = string.Format("Access denied on document {0}, reported owner {1}", ndocid, parsestrings[2]);
                    else
                        mymessage = string.Format("Access denied, document {0} was locked at the time of access", ndocid);
                }
                else if (parsestrings[1] == "2")
                {
                    mymessage = string.Format("Access denied, document {0} reported to be owned by background processor.", ndocid);
                }
                else
                    mymessage = defaultmsg;
            }
            else
                mymessage = defaultmsg;

            return mymessage;
        }

        /// <summary>
        /// Maps the code at the start of a server message to the name of a resource string; unknown
        /// codes, null and empty input give "". Only the prefix is tested, so any text after the
        /// code is ignored.
        /// </summary>
        static public string ResourceTagForServerMessage(string strinput)
        {
            string strout = "";

            if (string.IsNullOrEmpty(strinput))
                return "";

            // The branches are tested in order and the first prefix that matches wins; "#IV1"
            // comes first, so any message starting with "#IV1" maps to the string-format key
            // whatever follows it.
            if (strinput.StartsWith("#IV1"))
                strout = "DataType_Error_StringFormat";
            else if (strinput.StartsWith("#IV2"))
                strout = "DataType_Error_DatemmddyyyyFormat";
            else if (strinput.StartsWith("#IV3"))
                strout = "DataType_Error_DateyyyymmddFormat";
            else if (strinput.StartsWith("#IV4"))
                strout = "DataType_Error_DateddmmyyyyFormat";
            else if (strinput.StartsWith("#IV5"))
                strout = "DataType_Error_AmountFormat";
            else if (strinput.StartsWith("#IV6"))
                strout = "DataType_Error_PostCodeFormat";
            else if (strinput.StartsWith("#IV7"))
                strout = "DocData_Error_IncorrectFormat";
            else if (strinput.StartsWith("#IV8"))
                strout = "LineData_Error_IncorrectItemFormat";
            else if (strinput.StartsWith("#IV9"))
                    strout = "DataType_Error_NumericFormat";
            else if (strinput.StartsWith("#TD1"))
                strout = "TplDetect_Fail";
            else if (strinput.StartsWith("#TD2"))
                strout = "TplDetect_Success_NoTpl";

            return strout;

        }
    }
}
