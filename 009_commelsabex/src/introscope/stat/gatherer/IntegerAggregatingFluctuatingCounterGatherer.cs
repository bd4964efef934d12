#nullable disable
using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.introscope.stat.gatherer
{
	public class IntegerAggregatingFluctuatingCounterGatherer:IntegerFluctuatingCounterGatherer
	{
		
		public IntegerAggregatingFluctuatingCounterGatherer(int typeCookie, long startTimestamp):base(typeCookie, startTimestamp)
		{
			// This runs before the body but after the base constructor.
			Assertion.melsabexAssert(false);
		}
	}
}
