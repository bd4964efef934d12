using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.metric
{
	/// <summary>
	/// The segments of an agent's full name "Domain|Host|Process|AgentName"; the domain may
	/// hold subdomains separated by '/'.
	/// </summary>
	public class AgentNameParser : StringParser
	{
		private const long serialVersionUID = 3260645310985553021L;

		/// <summary>The number of '|' segments of an agent's full name.</summary>
		public const int kSegmentCount = 4;

		public const int kDomainSegment = 0;
		public const int kHostSegment = 1;
		public const int kProcessSegment = 2;
		public const int kAgentNameSegment = 3;

		public AgentNameParser(string processURL) : base('|', processURL)
		{
			verifyValid(processURL);
		}

		public AgentNameParser(string[] segments, int startIndex, int count) : base('|', segments, startIndex, count)
		{
			verifyValid(getEntireString(null));
		}

		private void verifyValid(string processURL)
		{
			bool valid = getSegmentCount() == kSegmentCount;
			for (int i = 0; valid && i < kSegmentCount; i++)
			{
				valid = getSegment(i).Length != 0 && getSegment(i).IndexOf(':') == -1;
			}
			if (!valid)
			{
				throw new BadlyFormedNameException("Invalid agent name: \"" + processURL + '"', new FormattedLocalizableMessage("Metric_Name_Is_Badly_Formed", processURL, false));
			}
		}
	}
}
