/*
 * Converts between DateTime and milliseconds counted from the start of 1970: dateToLong delegates
 * to SystemGlue, while longToDate adds the milliseconds to that epoch.
 */
using System;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.datetime
{
    public class DateTimeLongConverter
    {
        public static long dateToLong(ref DateTime date)
        {
            return SystemGlue.convertToUnixTimebaseMillis(date);
        }

        public static DateTime longToDate(long l)
        {
            DateTime jan1st1970 = new DateTime(1970, 1, 1);
            return jan1st1970.AddMilliseconds(l);
        }
    }
}
