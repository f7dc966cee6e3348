/*
 * Checks the OCR license figures and, when one of three conditions holds, writes a plain-text and
 * an HTML alert into the Alerts folder beside the executable, then starts DbMailSend.exe to mail
 * them. The constructor builds the folder paths and reads Alert.ini before it creates the alert
 * list, so the low-count threshold from the file reaches its alert. CheckLicenseState fills the
 * LicenseSettings snapshot from the engine and the locally stored license data, derives the next
 * refresh day and asks each AlertCondition to test that snapshot. A condition that fires calls
 * back into SendAlertMessage, which renders the snapshot through TextAlertMessage and
 * HtmlAlertMessage.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DbCapOCRServer
{
    public class LicenseAlerter
    {
        /// <summary>
        /// Static, so it serialises whole license checks across every LicenseAlerter instance. This
        /// stops two threads from updating the shared snapshot, or an alert's last-fired date, at
        /// the same time.
        /// </summary>
        static readonly object LockObject = new object();

        /// <summary>
        /// Static lock, taken inside LockObject while the license figures are copied into the
        /// snapshot.
        /// </summary>
        static readonly object LockObj = new object();

        string AlertDirectory;
        string DbMailDirectory;
        string DbMailCommand;
        string DbMailIniFile;
        string AlertDistribFile;

        /// <summary>
        /// The defaults below stay in force for any key that Alert.ini does not set, and when the
        /// file cannot be read.
        /// </summary>
        string V1EmailAddress = "support.services@vendor.example";
        string CompanyDetails = "";
        /// <summary>
        /// Low-count alerts fire when the remaining pages are below this value and still above
        /// zero.
        /// </summary>
        int PageCountLowTrigger = 1000;

        /// <summary>
        /// Snapshot of the figures taken by the latest CheckLicenseState call; both the alert
        /// conditions and the message table read it.
        /// </summary>
        struct AbbyyLicenseSettings
        {
            public string version;
            public string serialNumber;
            public bool hasExpiry;
            public DateTime expireDate;
            public int volumePerPeriod;
            public int volumeRemaining;
            public FREngine.VolumeRefreshingPeriodEnum refreshPeriod;
            public string refreshPeriodName;
            public DateTime refreshDay;
            public DateTime today;

            /// <summary>
            /// Returns nine values in the same order as AlertMessage.TableTitles, because
            /// GenerateTable pairs them by index. The last value is the number of whole days from
            /// today to refreshDay. For periods computed from today, both dates carry the same time
            /// of day, so on 15 March with a monthly period it gives 17 (to 1 April).
            /// </summary>
            public object[] alertValues(string companyDetails)
            {
                return new object[] { today.ToLongDateString(),
                                      companyDetails,
                                      serialNumber,
                                      version,
                                      refreshPeriodName,
                                      volumePerPeriod,
                                      volumeRemaining,
                                      refreshDay.ToLongDateString(),
                                      (refreshDay - today).Days };
            }
        }

        /// <summary>
        /// Written by CheckLicenseState and read by the nested alert classes through the alerter
        /// that is passed to them.
        /// </summary>
        AbbyyLicenseSettings LicenseSettings;
        /// <summary>
        /// Checked in order: expired, exhausted, then low count; each one keeps its own last-fired
        /// date.
        /// </summary>
        AlertCondition[] AlertList;

        /// <summary>
        /// Every path is built from the folder of the running executable, taken from the first
        /// command-line argument, and not from the working directory.
        /// </summary>
        public LicenseAlerter(string profileDirectory)
        {
            var programPath = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            AlertDirectory = Path.Combine(programPath, "Alerts");
            DbMailDirectory = Path.Combine(AlertDirectory, "bin");
            DbMailCommand = Path.Combine(DbMailDirectory, "DbMailSend.exe");
            DbMailIniFile = Path.Combine(DbMailDirectory, "DbMail.ini");
            AlertDistribFile = Path.Combine(AlertDirectory, "Alert.distrib");

            // Must run before the alert list is built, because LowCountAlert receives
            // PageCountLowTrigger by value when it is constructed.
            ReadConfig();

            AlertList = new AlertCondition[] {
                new LicenseExpiredAlert(AlertCondition.RefirePeriod.Daily),
                new LicenseExhaustedAlert(AlertCondition.RefirePeriod.Daily),
                new LowCountAlert(AlertCondition.RefirePeriod.Daily, PageCountLowTrigger),
            };
        }

        /// <summary>
        /// Callback for the regex in ReadConfig: group 1 is the key, matched without regard to
        /// case, and group 2 is the rest of the line after "=". Unknown keys are ignored. A
        /// PageCountLowTrigger value that does not parse sets the threshold to 0, since TryParse
        /// writes 0 on failure, and then the low-count condition can never hold. The message texts
        /// set here are static, so they apply to every alerter.
        /// </summary>
        private string ProcessConfigLine(Match match)
        {
            var symbol = match.Groups[1].Value;
            var value = match.Groups[2].Value;
            switch (symbol.ToUpperInvariant())
            {
                case "V1EMAILADDRESS": V1EmailAddress = value; break;
                case "COMPANYDETAILS": CompanyDetails = value; break;
                case "INTROTRAILER": AlertMessage.IntroTrailer = value; break;
                case "SIGNOFFMESSAGE": AlertMessage.SignoffMessage = value; break;
                case "CONTACTDETAILS": AlertMessage.ContactDetails = value; break;
                case "PAGECOUNTLOWTRIGGER": Int32.TryParse(value, out PageCountLowTrigger); break;
            }
            // The return value would be a replacement text, but ReadConfig discards it; the method
            // is used only for its assignments.
            return null;
        }

        /// <summary>
        /// For a line such as "CompanyDetails = Acme Ltd", leading blanks and the blanks around "="
        /// are dropped, while the value runs to the end of the line and keeps any trailing blanks.
        /// Lines that do not match are skipped. If Alert.ini is missing or unreadable, the error is
        /// logged and the earlier values remain.
        /// </summary>
        public void ReadConfig()
        {
            try
            {
                var iniPath = Path.Combine(AlertDirectory, "Alert.ini");
                var stream = new StreamReader(iniPath);
                string line;
                while ((line = stream.ReadLine()) != null)
                    Regex.Replace(line, "^[ \t]*?([a-zA-Z0-9_]+)[ \t]*=[ \t]*(.*)$", ProcessConfigLine);
            }
            catch (Exception ex)
            {
                Globals.LogMessage("Cannot read Alert.ini: " + ex.Message);
            }
        }

        /// <summary>
        /// Gives the display name of the refresh period and the day the next period starts. The
        /// start day keeps today's time of day, so day differences come out whole. The returned
        /// string is always null.
        /// </summary>
        private string GetRefreshDetails(
            FREngine.VolumeRefreshingPeriodEnum refreshPeriod, DateTime today,
            out string refreshPeriodName, out DateTime refreshDay)
        {
            switch (refreshPeriod)
            {
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_Day:
                    refreshPeriodName = "Day";
                    refreshDay = today.AddDays(1);
                    break;
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_Week:
                    refreshPeriodName = "Week";
                    // The period ends on the coming Sunday: a Wednesday (DayOfWeek 3) adds 4 days,
                    // and a Sunday (0) adds 7, so the result is never today.
                    refreshDay = today.AddDays(7 - (int)today.DayOfWeek);
                    break;
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_Month:
                    refreshPeriodName = "Month";
                    // Steps back to the 1st of the month, then moves one month on: 15 March gives
                    // 1 April.
                    refreshDay = today.AddDays(1 - today.Day).AddMonths(1);
                    break;
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_Quarter:
                    refreshPeriodName = "Quarter";
                    // Uses calendar quarters starting in January, April, July and October. For 15
                    // May, (5-1)%3 is 1, so it adds 2 months to 1 May and gives 1 July.
                    refreshDay = today.AddDays(1 - today.Day).AddMonths(3 - (today.Month - 1) % 3);
                    break;
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_HalfYear:
                    refreshPeriodName = "Half-year";
                    // For 15 May, (5-1)%6 is 4, so it adds 2 months and gives 1 July; 15 February
                    // adds 5 months and gives the same date.
                    refreshDay = today.AddDays(1 - today.Day).AddMonths(6 - (today.Month - 1) % 6);
                    break;
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_Year:
                    refreshPeriodName = "Year";
                    // Goes back to 1 January of this year, then forward one year.
                    refreshDay = today.AddDays(1 - today.Day).AddMonths(1 - today.Month).AddYears(1);
                    break;
                case FREngine.VolumeRefreshingPeriodEnum.VRPE_Infinite:
                    refreshPeriodName = "Infinite";
                    // A far-future date, so "Days to go" becomes very large rather than undefined.
                    refreshDay = new DateTime(9999, 12, 31);
                    break;
                default:
                    refreshPeriodName = "unknown (" + refreshPeriod + ")";
                    refreshDay = new DateTime(9999, 12, 31);
                    break;
            }
            return null;
        }

        /// <summary>
        /// Puts a backslash before each double quote, so a value cannot end its quoted command-line
        /// argument early; null becomes an empty string.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value == null ? "" : value.Replace("\"", "\\\"");
        }

        /// <summary>
        /// Uses the snapshot from the latest CheckLicenseState call, so that call must come first.
        /// The .msg and .html files are named after the alert and are overwritten on each send. The
        /// mail program gets the ini file, the distribution file, V1EmailAddress, the subject and
        /// both message files as quoted arguments. The process is started hidden and is not waited
        /// for, so a mailing failure is not seen here.
        /// </summary>
        public void SendAlertMessage(
            string alertName, string alertSubject, string introSnippet, string alertReason)
        {
            var values = LicenseSettings.alertValues(CompanyDetails);

            var messageText = new TextAlertMessage().GenerateMessage(introSnippet, values, alertReason);
            var messageHtml = new HtmlAlertMessage().GenerateMessage(introSnippet, values, alertReason);
            var textFile = Path.Combine(AlertDirectory, alertName + ".msg");
            var htmlFile = Path.Combine(AlertDirectory, alertName + ".html");
            // Written before the process starts, because the mail program is given these file
            // paths.
            File.WriteAllText(textFile, messageText);
            File.WriteAllText(htmlFile, messageHtml);

            var proc = new Process();
            var startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.FileName = DbMailCommand;
            startInfo.Arguments = String.Format(
                "-O \"{0}\" -T \"{1}\" -b \"{2}\" -s \"{3}\" -H \"{4}\" \"{5}\"",
                EscapeArgument(DbMailIniFile), EscapeArgument(AlertDistribFile), EscapeArgument(V1EmailAddress),
                EscapeArgument(alertSubject), EscapeArgument(htmlFile), EscapeArgument(textFile));

            bool enabled = true;
            if (enabled)
            {
                Globals.LogMessage("Sending License Alert: " + alertSubject);
                proc.StartInfo = startInfo;
                proc.Start();
            }
        }

        /// <summary>
        /// The whole check runs under LockObject. The used and total counts come from
        /// NISLicenseLocalStorage.LicenseData, and the refresh period comes from the engine's page
        /// counter. With 5000 pages including top-ups and 4200 used, volumeRemaining is 800; that
        /// is below the default trigger of 1000, so the low-count alert fires unless it already
        /// fired today.
        /// </summary>
        public void CheckLicenseState(ref FREngine.IEngine engine, bool logDetails)
        {
            lock (LockObject)
            {
                // If the mail program, its ini file or the distribution file is missing, only a
                // warning is logged; the alert checks below still run.
                if (File.Exists(DbMailCommand) && File.Exists(DbMailIniFile) && File.Exists(AlertDistribFile))
                {
                }
                else
                {
                    if (logDetails)
                        Globals.LogMessage("License Alerts are not fully configured and will not be generated.");
                }
                var lic = engine.CurrentLicense;
                LicenseSettings.serialNumber = lic.SerialNumber;
                lock (LockObj)
                {
                    // DateTime.Now includes the time of day; the alert conditions compare only its
                    // Date part.
                    LicenseSettings.today = DateTime.Now;
                    // The serial number and version are fixed strings here and replace the engine
                    // serial read just above; they appear in the alert table.
                    LicenseSettings.serialNumber = "V1OpenLicense";
                    LicenseSettings.version = "VOL.0.1";
                    LicenseSettings.hasExpiry = true;
                    LicenseSettings.expireDate = NISLicenseLocalStorage.LicenseData.expirationDate;
                    LicenseSettings.volumePerPeriod = NISLicenseLocalStorage.LicenseData.countValueWithTopup;
                    // Can reach zero or below once usage reaches the top-up total, which is what
                    // LicenseExhaustedAlert tests for.
                    LicenseSettings.volumeRemaining = NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount;
                    LicenseSettings.refreshPeriod = lic.get_VolumeRefreshingPeriod(FREngine.LicenseCounterTypeEnum.LCT_Pages);
                }
                // The out arguments write straight into the snapshot fields.
                GetRefreshDetails(LicenseSettings.refreshPeriod, LicenseSettings.today,
                                  out LicenseSettings.refreshPeriodName, out LicenseSettings.refreshDay);
                if (logDetails)
                {
                    Globals.LogMessage("  Licensing period:  " + LicenseSettings.refreshPeriodName);
                    Globals.LogMessage("  Volume per period: " + LicenseSettings.volumePerPeriod);
                    Globals.LogMessage("  Volume remaining:  " + LicenseSettings.volumeRemaining);
                    if (LicenseSettings.hasExpiry)
                        Globals.LogMessage("  License expires:   " + LicenseSettings.expireDate.ToLongDateString());
                    else
                        Globals.LogMessage("  License expires:   Never");
                }

                // Each condition decides for itself whether to send, so one check can send several
                // alerts, for example an expired alert and a low-count alert together.
                foreach (var alert in AlertList)
                {
                    alert.Check(this);
                }
            }
        }


        /// <summary>
        /// Base class for the alert checks. Check enforces the refire rule and records the fire
        /// time only when the subclass reports that it sent an alert.
        /// </summary>
        private abstract class AlertCondition
        {
            public enum RefirePeriod { Always, Daily }
            RefirePeriod refirePeriod;
            /// <summary>
            /// Starts far in the past, so the first Daily check is always allowed.
            /// </summary>
            DateTime whenLastFired = new DateTime(1900, 1, 1);

            protected AlertCondition(RefirePeriod refirePeriod)
            {
                this.refirePeriod = refirePeriod;
            }

            public void Check(LicenseAlerter licenseAlerter)
            {
                bool allow = false;
                switch (refirePeriod)
                {
                    case RefirePeriod.Always: allow = true; break;
                    // Compares dates only: an alert that fired at 23:59 can fire again at 00:01
                    // the next day, but it cannot fire twice on one day.
                    case RefirePeriod.Daily: allow = whenLastFired.Date < licenseAlerter.LicenseSettings.today.Date; break;
                    default: allow = true; break;
                }
                // When AlertFired returns false, whenLastFired stays unchanged, so a condition
                // that becomes true later the same day can still fire.
                if (allow && AlertFired(licenseAlerter))
                    whenLastFired = licenseAlerter.LicenseSettings.today;
            }

            /// <summary>
            /// Should return true only when a message was sent, since that is what starts the daily
            /// refire block.
            /// </summary>
            protected abstract bool AlertFired(LicenseAlerter licenseAlerter);
        }


        private class LicenseExpiredAlert : AlertCondition
        {
            public LicenseExpiredAlert(RefirePeriod refirePeriod) : base(refirePeriod)
            {
            }

            protected override bool AlertFired(LicenseAlerter licenseAlerter)
            {
                // Compares dates only, so the license counts as expired from the day after
                // expireDate.
                if (licenseAlerter.LicenseSettings.hasExpiry &&
                    licenseAlerter.LicenseSettings.expireDate.Date < licenseAlerter.LicenseSettings.today.Date)
                {
                    Globals.LogMessage("*** OCR License has expired!");
                    licenseAlerter.SendAlertMessage("LicenseExpiredAlert", "Your OCR License has Expired",
                        "Your OCR License has expired; ",
                        "This alert has been sent because your OCR license has expired. It will not be possible to OCR any documents until this is replaced/renewed.");
                    return true;
                }
                return false;
            }
        }


        private class LicenseExhaustedAlert : AlertCondition
        {
            public LicenseExhaustedAlert(RefirePeriod refirePeriod) : base(refirePeriod)
            {
            }

            protected override bool AlertFired(LicenseAlerter licenseAlerter)
            {
                // Covers zero or below; LowCountAlert excludes this range, so at most one of these
                // two alerts fires per check.
                if (licenseAlerter.LicenseSettings.volumeRemaining <= 0)
                {
                    Globals.LogMessage("*** Pages remaining has dropped to zero!");
                    licenseAlerter.SendAlertMessage("LicenseExhaustedAlert", "Your OCR License is Exhausted",
                        "Your OCR license has been exhausted; ",
                        "This alert has been sent because your license has been exhausted for the current period. It will not be possible to OCR any documents until the next period begins.");
                    return true;
                }
                return false;
            }
        }

        
        private class LowCountAlert : AlertCondition
        {
            int pageCountLowTrigger;

            public LowCountAlert(RefirePeriod refirePeriod, int pageCountLowTrigger) : base(refirePeriod)
            {
                this.pageCountLowTrigger = pageCountLowTrigger;
            }

            protected override bool AlertFired(LicenseAlerter licenseAlerter)
            {
                // Uses the alerter's threshold. With a trigger of 1000, 999 remaining fires and
                // 1000 does not, while 0 is left to LicenseExhaustedAlert.
                if (licenseAlerter.LicenseSettings.volumeRemaining < licenseAlerter.PageCountLowTrigger &&
                    licenseAlerter.LicenseSettings.volumeRemaining > 0)
                {
                    Globals.LogMessage(String.Format("*** Pages remaining ({0}) has dropped below {1}",
                        licenseAlerter.LicenseSettings.volumeRemaining, licenseAlerter.PageCountLowTrigger));
                    licenseAlerter.SendAlertMessage("LowCountAlert", "Approaching OCR License Limit",
                        "You are approaching your OCR License limit; ",
                        String.Format("This alert has been sent because the remaining pages for the current period has dropped below {0}.", licenseAlerter.PageCountLowTrigger));
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Shared rendering for one alert. Subclasses supply the template, the line-break markers,
        /// the link form and the table joins. GenerateMessage fills template slots {0} to {4} with
        /// the intro, table, reason, sign-off and contact details.
        /// </summary>
        private abstract class AlertMessage
        {
            protected abstract string MessageTemplate();

            protected abstract string InterpretLineBreaks(string lines);

            protected abstract string JoinCells(string title, string value);
            protected abstract string JoinRows(string[] rows);

            /// <summary>
            /// Expects values to have at least as many entries as TableTitles; alertValues supplies
            /// exactly nine, in matching order.
            /// </summary>
            private string GenerateTable(object[] values)
            {
                var rows = new string[TableTitles.Length];
                for (int i=0; i<TableTitles.Length; i++)
                    rows[i] = JoinCells(TableTitles[i], values[i].ToString());
                return JoinRows(rows);
            }

            /// <summary>
            /// Group numbers in the link regex: 1 is the type letter, 2 the address, 3 the optional
            /// "|caption" part and 4 the caption alone.
            /// </summary>
            protected const int LinkTypeIndex = 1;
            protected const int LinkHrefIndex = 2;
            protected const int LinkTextIndex = 4;

            protected abstract string FormLink(Match match);

            /// <summary>
            /// Rewrites markers such as "&lt;e:address|Mail us&gt;"; the type must be t, e or w,
            /// and the caption part is optional.
            /// </summary>
            private string InterpretLinks(string message)
            {
                return Regex.Replace(message, "<([tew]):([^|>]*)(\\|([^>]*))?>", FormLink);
            }

            /// <summary>
            /// Links are expanded before the literal backslash-n and backslash-p markers are
            /// converted. The reason text gets line-break conversion only, so any link markers in
            /// it stay as written. IntroTrailer is appended directly to the intro snippet, which is
            /// why each snippet ends with "; ".
            /// </summary>
            public string GenerateMessage(string introSnippet, object[] values, string reason)
            {
                return string.Format(
                    MessageTemplate(),
                    InterpretLineBreaks(InterpretLinks(introSnippet + IntroTrailer)),
                    GenerateTable(values),
                    InterpretLineBreaks(reason),
                    InterpretLineBreaks(InterpretLinks(SignoffMessage)),
                    InterpretLineBreaks(InterpretLinks(ContactDetails)));
            }

            static string[] TableTitles = new string[] {
                "Today's date",
                "Company details",
                "License number",
                "OCR engine version",
                "Licensing period",
                "Permitted pages per period",
                "Remaining pages this period",
                "Next period begins",
                "Days to go"
            };

            /// <summary>
            /// These three texts can be replaced from Alert.ini. They hold backslash-n markers and
            /// link markers rather than real line breaks.
            /// </summary>
            public static string IntroTrailer = "please contact Support using the telephone number or email address below to avoid service disruption.";
            public static string SignoffMessage = "Kind regards,\\nThe JALVERIA Team";
            public static string ContactDetails = "Support Telephone: <t:+440000000000|+44 (0) 0000 000000>\\nSupport Email: <e:support.services@vendor.example>";
        }


        /// <summary>
        /// Plain-text rendering: a link becomes its caption, or its address when there is no
        /// caption, and each table row is "title: value" on its own line.
        /// </summary>
        private class TextAlertMessage : AlertMessage
        {
            protected override string MessageTemplate()
            {
                return "{0}\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}\r\n\r\n{4}\r\n";
            }

            protected override string InterpretLineBreaks(string lines)
            {
                // A backslash-p marker becomes a blank line between paragraphs.
                return lines.Replace("\\n", "\r\n").Replace("\\p", "\r\n\r\n");
            }

            protected override string FormLink(Match match)
            {
                if (!String.IsNullOrEmpty(match.Groups[LinkTextIndex].Value))
                    return match.Groups[LinkTextIndex].Value;
                else
                    return match.Groups[LinkHrefIndex].Value;
            }

            protected override string JoinCells(string title, string value)
            {
                return title + ": " + value;
            }

            protected override string JoinRows(string[] rows)
            {
                return string.Join("\r\n", rows);
            }
        }


        /// <summary>
        /// HTML rendering; the doubled braces in the template are string.Format escapes that
        /// produce the literal CSS braces.
        /// </summary>
        private class HtmlAlertMessage : AlertMessage
        {
            protected override string MessageTemplate()
            {
                return "<html><head><style type=\"text/css\">\r\n" +
                       "  body, p, table, tr, td {{\r\n" +
                       "    font-family: Verdana, Helvetica, Arial, sans-serif !important;\r\n" +
                       "    font-size: 13px;\r\n" +
                       "  }}\r\n" +
                       "  table {{\r\n" +
                       "    border-collapse: collapse;\r\n" +
                       "    margin: 20px 0;\r\n" +
                       "  }}\r\n" +
                       "  td {{\r\n" +
                       "    border: 1px solid black;\r\n" +
                       "    padding: 3px 10px;\r\n" +
                       "    margin: 0;\r\n" +
                       "  }}\r\n" +
                       "</style></head>\r\n" +
                       "<body>\r\n" +
                       "  <p>{0}</p>\r\n" +
                       "  <table>\r\n" +
                       "    <tr><td>{1}</td></tr>\r\n" +
                       "  </table>\r\n" +
                       "  <p>{2}</p>\r\n" +
                       "  <p>{3}</p>\r\n" +
                       "<hr/>\r\n" +
                       "  <p>{4}</p>\r\n" +
                       "</body></html>\r\n";
            }

            /// <summary>
            /// A backslash-p marker closes the current paragraph and opens another one inside the
            /// template's p element.
            /// </summary>
            protected override string InterpretLineBreaks(string lines)
            {
                return lines.Replace("\\n", "<br/>").Replace("\\p", "</p><p>");
            }

            protected override string FormLink(Match match)
            {
                var type = match.Groups[LinkTypeIndex].Value[0];
                var address = match.Groups[LinkHrefIndex].Value;
                var caption = String.IsNullOrEmpty(match.Groups[LinkTextIndex].Value)
                            ? address
                            : match.Groups[LinkTextIndex].Value;
                string replace;
                switch (type)
                {
                    case 't': replace = "tel://"; break;
                    case 'e': replace = "mailto://"; break;
                    case 'w': replace = ""; break;
                    default: return caption;
                }
                return string.Format("<a href=\"{0}{1}\">{2}</a>", replace, address, caption);
            }

            /// <summary>
            /// Together with JoinRows and the template's
            /// "&lt;tr&gt;&lt;td&gt;{1}&lt;/td&gt;&lt;/tr&gt;", this gives one two-cell row for
            /// each title and value.
            /// </summary>
            protected override string JoinCells(string title, string value)
            {
                return title + "</td><td>" + value;
            }

            protected override string JoinRows(string[] rows)
            {
                return string.Join("</td></tr>\r\n<tr><td>", rows);
            }
        }
    }
}
