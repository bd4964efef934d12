using System.Threading.Tasks;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using Xunit;
using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;

namespace MVC.Tests
{
	public class AsyncStitchingTests
	{
		private const string kVoid = "[mscorlib]System.Void()";

		/// <summary>
		/// A controller frontend's transaction ends with its call, so the next one on the thread gets
		/// a correlation of its own; the code resumed after an await, under the state machine's
		/// AsyncCorrelationTracer, carries the correlation of the request it belongs to.
		/// </summary>
		[Fact]
		public async Task AwaitResumptionTakesUpTheCorrelationOfItsOwnRequest()
		{
			AgentProcess.start();
			string[] seen = await Task.Run(async () =>
			{
				IMethodTracer earlier = AgentShim.ProbeBuilderEntryPoint_loadTracer(9101, "Shop.StockController", "List", kVoid, null,
					",com.melsabex.introscope.agent.MVC.ControllerFrontendTracer,name=MVC|Stock|List");
				string earlierCorrelation = correlation();
				earlier.IMethodTracer_finishTrace();

				IMethodTracer request = AgentShim.ProbeBuilderEntryPoint_loadTracer(9102, "Shop.StockController", "Refill", kVoid, null,
					",com.melsabex.introscope.agent.MVC.ControllerFrontendTracer,name=MVC|Stock|Refill");
				string requestCorrelation = correlation();
				request.IMethodTracer_finishTrace();

				await Task.Delay(30).ConfigureAwait(false);
				IMethodTracer moveNext = AgentShim.ProbeBuilderEntryPoint_loadTracer(9103, "Shop.StockController+<Refill>d__1", "MoveNext", kVoid, null,
					",com.melsabex.introscope.agent.trace.async.hc2.AsyncCorrelationTracer,name=Async Correlation");
				string resumedCorrelation = correlation();
				moveNext.IMethodTracer_finishTrace();
				return new string[] { earlierCorrelation, requestCorrelation, resumedCorrelation };
			});

			Assert.NotNull(seen[1]);
			Assert.NotEqual(seen[0], seen[1]);
			Assert.Equal(seen[1], seen[2]);
		}

		private static string correlation()
		{
			return ComponentTracer.staticGetCrossProcessDataCache().getCorrelationID();
		}
	}
}
