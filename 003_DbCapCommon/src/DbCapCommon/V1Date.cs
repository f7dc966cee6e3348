using System;
using System.Linq;

namespace DbCapCommon
{
    public class V1Date
    {
        /// <summary>
        /// Helper to parse a datetime string
        /// </summary>
        /// <param name="strvalue"></param>
        /// <returns></returns>
        public static DateTime SetDateTime(string strvalue)
        {
            DateTime objdate;
            if (DateTime.TryParse(strvalue, out objdate))
                return objdate;

            // Unparseable input gives the current local time, not an error.
            objdate = DateTime.Now;

            return objdate;

        }

        /// <summary>
        /// v1 uses seconds from the unix time epoch (1970) 
        /// this function converts the given date into the desired format
        /// </summary>
        /// <param name="objdate"></param>
        /// <returns></returns>
        public static Double ConvertDateToSeconds(DateTime objdate)
        {
            // The epoch has Unspecified kind, so the input is taken as is, with no time zone
            // conversion.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            TimeSpan ts = objdate - epoch;
            // Integer division drops fractions of a second, for example 15,000,000 ticks gives 1.
            double ndate = ts.Ticks / 10000000;
            return ndate;
        }

        public static DateTime ConvertSecondsToDate(double dateseconds)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            // Fractional seconds are kept here, rounded to the nearest 100ns tick.
            long lticks = Convert.ToInt64(dateseconds * 10000000);
            TimeSpan ts = new TimeSpan(lticks);
            DateTime objdate = epoch.Add(ts);
            return objdate;
        }

        /// <summary>
        /// No exception version of datetime
        /// </summary>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <param name="day"></param>
        /// <param name="hour"></param>
        /// <param name="min"></param>
        /// <param name="second"></param>
        /// <param name="objdate"></param>
        /// <returns></returns>
        public static bool TryCreate(int year,int month, int day, int hour, int min, int second,out DateTime objdate)
        {
            try
            {
                objdate = new DateTime(year, month, day, hour, min, second);
                return true;
            }
            catch (Exception e)
            {
                // On invalid parts, the out value is set to now and false is returned.
                objdate = DateTime.Now;
                return false;
            }
        }
    }
}
