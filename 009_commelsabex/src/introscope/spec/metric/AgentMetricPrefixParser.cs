
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.metric
{
	/// <summary>
	/// The segments of a metric resource path such as "Frontends|Apps|MyApp": '|' separates the
	/// segments, the empty string is the root. A segment may be neither empty nor hold ':' (which
	/// separates the path from the metric name) nor end in white space.
	/// </summary>
	public class AgentMetricPrefixParser : StringParser
	{
		private const long serialVersionUID = -4262431378219916337L;

		/// <summary>The separator of the path segments.</summary>
		public const char kSegmentSeparator = '|';

		/// <summary>Serialization constructor.</summary>
		public AgentMetricPrefixParser()
		{
		}

		/// <summary>Parses a path string, refusing a badly formed one.</summary>
		public AgentMetricPrefixParser(string pathString) : base(kSegmentSeparator, verifyValidPath(pathString))
		{
		}

		public AgentMetricPrefixParser(string[] segments, int startIndex, int count) : base(kSegmentSeparator, verifyValidSegments(segments, startIndex, count), startIndex, count)
		{
		}

		/// <summary>The path of the prefix's segments followed by the suffix's.</summary>
		public AgentMetricPrefixParser(AgentMetricPrefix prefixPath, AgentMetricPrefix suffixPath) : base(kSegmentSeparator, AgentMetricPrefix.computeAggregatePathString(prefixPath, suffixPath))
		{
		}

		/// <summary>The path of the prefix's segments followed by those of the suffix string.</summary>
		public AgentMetricPrefixParser(AgentMetricPrefix prefixPath, string suffixString) : base(kSegmentSeparator, AgentMetricPrefix.computeAggregatePathString(prefixPath, verifyValidPath(suffixString)))
		{
		}

		/// <summary>Reads a parser written by smartWriteExternal.</summary>
		public static AgentMetricPrefixParser smartReadExternalESEPathParser(ObjectInputGlue in_Renamed)
		{
			AgentMetricPrefixParser parser = new AgentMetricPrefixParser();
			parser.readExternal(in_Renamed);
			return parser;
		}

		private static string verifyValidPath(string pathString)
		{
			if (pathString == null || pathString.Length == 0)
			{
				return pathString;
			}
			int segmentStart = 0;
			for (int i = 0; i <= pathString.Length; i++)
			{
				if (i == pathString.Length || pathString[i] == kSegmentSeparator)
				{
					verifyValidSegment(pathString.Substring(segmentStart, i - segmentStart), pathString);
					segmentStart = i + 1;
				}
			}
			return pathString;
		}

		private static string[] verifyValidSegments(string[] segments, int startIndex, int count)
		{
			for (int i = startIndex; i < startIndex + count; i++)
			{
				if (segments[i] != null && segments[i].IndexOf(kSegmentSeparator) != -1)
				{
					throw newBadlyFormedNameException(segments[i]);
				}
				verifyValidSegment(segments[i], segments[i]);
			}
			return segments;
		}

		private static void verifyValidSegment(string segment, string pathString)
		{
			if (segment == null || segment.Length == 0 || segment.IndexOf(':') != -1)
			{
				throw newBadlyFormedNameException(pathString);
			}
			if (StringUtils.containsTrailingSpaces(segment))
			{
				throw new BadlyFormedNameException("Invalid resource containing trailing spaces: \"" + pathString + '"', new FormattedLocalizableMessage("Metric_Name_Has_Trailing_Spaces", pathString, false));
			}
		}

		private static BadlyFormedNameException newBadlyFormedNameException(string pathString)
		{
			return new BadlyFormedNameException("Invalid resource name: \"" + pathString + '"', new FormattedLocalizableMessage("Metric_Name_Is_Badly_Formed", pathString, false));
		}
	}
}
