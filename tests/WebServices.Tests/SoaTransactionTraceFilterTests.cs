using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.soa.ttracefilters.common;
using Xunit;

namespace WebServices.Tests
{
	/// <summary>
	/// The parameter filter a trace session gives the agent: a greater-than or less-than filter
	/// meets a component parameter whose value is empty. The value is no number, so the filter
	/// matches nothing (and the head check leaves the trace undecided).
	/// </summary>
	public class SoaTransactionTraceFilterTests
	{
		[Fact]
		public void GreaterOrLessThanFilterOnAnEmptyValueMatchesNothing()
		{
			MapGlue component = new HashMapGlue();
			component.put("status", "");
			foreach (int operation in new int[] { SoaTransactionTraceFilter.kGreaterThanMatchType, SoaTransactionTraceFilter.kLessThanMatchType })
			{
				MapGlue parameters = new HashMapGlue();
				parameters.put(SoaTransactionTraceFilter.kSipFieldName, "status");
				parameters.put(SoaTransactionTraceFilter.kSipOperation, operation.ToString());
				parameters.put(SoaTransactionTraceFilter.kSipValue, "10");
				parameters.put(SoaTransactionTraceFilter.kSipCaseSensitive, "1");
				SoaTransactionTraceFilter filter = new SoaTransactionTraceFilter(parameters);

				Assert.False(filter.shouldCollect(component));
				Assert.Null(filter.shouldCollectHead(component));
			}
		}
	}
}
