namespace DbCapCommon {
    using System;

    public class V1Date {

        /// <summary>
        /// Turn the s date into a date and return the date object.  If the string-to-date
        /// conversion failed, return 'now'
        /// </summary>
        public static DateTime SetDateTime(string strvalue) {
            System.DateTime objdate;
            if(System.DateTime.TryParse(strvalue, out objdate)) {
                return objdate;
            }
            objdate = System.DateTime.Now;
            return objdate;
        }

        public static double ConvertDateToSeconds(System.DateTime objdate) {
            System.DateTime refdate = new System.DateTime(1970, 1, 1, 0, 0, 0);
            System.TimeSpan ts = objdate - refdate;
            // Integer tick division drops any fraction before the result becomes double. For
            // example, 1.9 s after the epoch gives 1, and -1.5 s gives -1 because integer division
            // truncates toward zero.
            double secs = ts.Ticks / System.TimeSpan.TicksPerSecond;
            return secs;
        }

        public static System.DateTime ConvertSecondsToDate(double dateseconds) {
            System.DateTime refdate = new System.DateTime(1970, 1, 1, 0, 0, 0);
            // Uses the same reference date with no time zone change. Example: 1.5 s becomes
            // 15,000,000 ticks, which is 1970-01-01 00:00:01.5.
            long ticks = System.Convert.ToInt64(dateseconds * System.TimeSpan.TicksPerSecond);
            System.TimeSpan ts = new System.TimeSpan(ticks);
            System.DateTime objdate = refdate.Add(ts);
            return objdate;
        }

        /// <summary>
        /// Returns false and sets the output to the current time when the DateTime constructor
        /// rejects a component, such as month 13.
        /// </summary>
        public static bool TryCreate(int year, int month, int day, int hour, int min, int second, out System.DateTime objdate) {
            try {
                objdate = new DateTime(year, month, day, hour, min, second);
                return true;
            }
            catch (Exception) {
                // DateTime throws an exception if the parameters are invalid, so we are not particularly concerned about them.
            }
            objdate = DateTime.Now;
            return false;
        }
    }
}
