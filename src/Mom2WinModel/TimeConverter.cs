using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Mom2WinModel
{
    public class TimeConverter
    {
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Converts the time of the MOM2 clock, six two-character fields "yy MM dd HH mm ss"
        /// separated by white space, to a DateTime.
        /// </summary>
        /// <param name="momTime"></param>
        /// <returns></returns>
        public static DateTime momTimeToDateTime(string momTime)
        {
            // Trimming first keeps leading white space from producing an empty first field. Fewer
            // than six fields throws IndexOutOfRangeException, and a non-numeric field throws
            // FormatException.
            string[] f = Regex.Split(momTime.Trim(), @"\s+");
            // The two-digit year is read as 2000–2099, e.g. "13 05 02 14 30 00" gives 2013-05-02
            // 14:30:00. The result's Kind is Unspecified.
            return new DateTime(2000 + int.Parse(f[0]), int.Parse(f[1]), int.Parse(f[2]),
                int.Parse(f[3]), int.Parse(f[4]), int.Parse(f[5]));
        }

        /// <summary>
        /// Converts a DateTime to the time format of the MOM2 clock, "yy MM dd HH mm ss".
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static string dateTimeToMomTime(DateTime dt)
        {
            return dt.ToString("yy MM dd HH mm ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts seconds since 1970-01-01 UTC to the local time.
        /// </summary>
        /// <param name="unixTime"></param>
        /// <returns></returns>
        public static DateTime unixTime2DateTime(string unixTime)
        {
            // The epoch is UTC, so "0" gives 1970-01-01 00:00 UTC shown in the PC's time zone.
            return unixEpoch.AddSeconds(long.Parse(unixTime)).ToLocalTime();
        }

        /// <summary>
        /// Converts a local time to seconds since 1970-01-01 UTC.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static int dateTime2UnixTime(DateTime dt)
        {
            // An Unspecified-kind value is treated as local by ToUniversalTime. The cast drops
            // fractional seconds.
            return (int)dt.ToUniversalTime().Subtract(unixEpoch).TotalSeconds;
        }
    }
}
