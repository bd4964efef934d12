/*
 * Checks and repairs metric paths whose segments are separated by '|'. A valid path has no ':', no
 * leading or trailing '|', and no run of two or more '|'. The static constructor compiles the
 * patterns that both methods use.
 */
using com.melsabex.dotnetglue.java.util.regex;

namespace com.melsabex.introscope.agent
{
	public class MetricPathUtils
	{
		private static readonly PatternGlue sInvalidMetricPathPattern;
		private static readonly PatternGlue sInvalidCharPattern;
		private static readonly PatternGlue sMultipleSegmentSeparatorSequencePattern;
		public static bool isValidMetricPath(string s)
		{
			MatcherGlue tMatcher = sInvalidMetricPathPattern.matcher(s);
			return !tMatcher.matches();
		}
		public static string convertToValidMetricPath(string s)
		{
			MatcherGlue tMatcher = sInvalidCharPattern.matcher(s);
			// Example: "|a:b|||c|" becomes "%a%b|||c%" here, then "%a%b|c%" once the next step
			// collapses the run.
			string tSlashEscapedStr = tMatcher.replaceAll("%");
			MatcherGlue tMultipleSegmentSeparatorSequenceMatcher = sMultipleSegmentSeparatorSequencePattern.matcher(tSlashEscapedStr);
			return tMultipleSegmentSeparatorSequenceMatcher.replaceAll("|");
		}
		static MetricPathUtils()
		{
			sInvalidMetricPathPattern = PatternGlue.compile("^\\|.*|.*\\|$|.*:.*|.*\\|\\|+.*");
			sInvalidCharPattern = PatternGlue.compile("^\\||\\|$|:");
			sMultipleSegmentSeparatorSequencePattern = PatternGlue.compile("\\|\\|+");
		}
	}
}
