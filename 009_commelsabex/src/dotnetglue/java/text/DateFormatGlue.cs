using System;
using System.Globalization;

namespace com.melsabex.dotnetglue.java.text
{
	/// <summary>
	/// Mirrors java.text.DateFormat: getDateTimeInstance takes Java's style numbers (FULL 0,
	/// LONG 1, MEDIUM 2, SHORT 3) and formats with the current culture's patterns: SHORT date is
	/// the short date pattern, the others the long one; SHORT time is the short time pattern,
	/// MEDIUM the long one, LONG and FULL add the UTC offset as Java adds the zone.
	/// </summary>
	public class DateFormatGlue
	{
		public enum FormatStyle
		{
			FULL = 0,
			LONG = 1,
			MEDIUM = 2,
			SHORT = 3
		}

		private readonly String fPattern;
		private readonly CultureInfo fCulture;

		protected DateFormatGlue(String dotNetPattern)
		{
			fPattern = dotNetPattern;
			fCulture = CultureInfo.CurrentCulture;
		}

		public static DateFormatGlue getDateTimeInstance(int dateStyle, int timeStyle)
		{
			DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
			String date = (dateStyle == (int)FormatStyle.SHORT) ? info.ShortDatePattern : info.LongDatePattern;
			String time;
			if (timeStyle == (int)FormatStyle.SHORT)
				time = info.ShortTimePattern;
			else if (timeStyle == (int)FormatStyle.MEDIUM)
				time = info.LongTimePattern;
			else
				time = info.LongTimePattern + " zzz";
			return new DateFormatGlue(date + " " + time);
		}

		public String format(DateTime date)
		{
			return date.ToString(fPattern, fCulture);
		}
	}
}
