#nullable disable
using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.spec.metric;
namespace com.melsabex.introscope.stat.gatherer
{
	public class IntegerAggregatingFluctuatingCounterGatherer:IntegerFluctuatingCounterGatherer
	{
		
		public IntegerAggregatingFluctuatingCounterGatherer(int typeCookie, long startTimestamp):base(typeCookie, startTimestamp)
		{
			// This runs after the base constructor; only additive fluctuating counters come here.
			Assertion.melsabexAssert(TypeInquisitor.isAdditiveAggregator(typeCookie));
		}
	}
}
