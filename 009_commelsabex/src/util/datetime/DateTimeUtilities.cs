using com.melsabex.util.text;

namespace com.melsabex.util.datetime
{
    public class DateTimeUtilities
    {
        private DateTimeUtilities()
        {
        }

        /// <summary>
        /// Returns the duration specified in the long <CODE>seconds</CODE> in a formatted HOURS:MM:SS string.  If the duration doesn't
        /// contain any hours, it will return a formatted MM:SS string.  If the duration contains neither, it will return
        /// a formatted SS string.
        /// </summary>
        /// <param name="seconds">The number of seconds.</param>
        /// <returns>Returns the number of seconds a friendly HOURS:MM:SS string.</returns>
        public static ILocalizableMessage getHoursMinutesSecondsDuration(long seconds)
        {
            // Hours are not wrapped into days, so 90061 seconds gives 25 hours, 1 minute and 1
            // second.
            long hours = seconds / KDateTimeConstants.kSecondsPerHour;
            long minutes = (seconds % (KDateTimeConstants.kSecondsPerHour)) / 60;
            long sec = seconds % 60;

            // Exactly one format is chosen: zero hours drops the hours field, and zero minutes as
            // well leaves seconds only, so 0 gives a seconds-only message.
            if (hours != 0)
                return new FormattedLocalizableMessage("FormattedHoursMinutesSecondsDurationString", TextUtilities.getFormattedNumber(hours), TextUtilities.getFormattedNumber(minutes), TextUtilities.getFormattedNumber(sec));
            else if (minutes != 0)
                return new FormattedLocalizableMessage("FormattedMinutesSecondsDurationString", TextUtilities.getFormattedNumber(minutes), TextUtilities.getFormattedNumber(sec));
            else
                return new FormattedLocalizableMessage("FormattedSecondsDurationString", TextUtilities.getFormattedNumber(sec));
        }
    }

    public abstract class KDateTimeConstants
    {
        public const int kMillisecondsPerSecond = 1000;
        /// <summary>
        /// This is static readonly, unlike the other values, so it cannot be used where a
        /// compile-time constant is needed.
        /// </summary>
        public static readonly int kSecondsPerHour = 3600;
        public const int kSecondsPerMinute = 60;
        public const int kMinutesPerHour = 60;

        public const string kWeekUnit = "Weeks";
        public const string kDayUnit = "Days";
        public const string kHourUnit = "Hours";
        public const string kMinuteUnit = "Minutes";
        public const string kSecondsUnit = "Seconds";
    }
}
