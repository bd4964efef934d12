/*
 * Agent service that, on start, registers a calculator set named dotnet-async with the agent's
 * calculator service. Its single calculator matches metric names of the Fragments|Apps|...|URLs
 * form. It passes each value through an AggregateOperation and writes the result under the
 * matching Frontends ...|Called Fragments name.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.metric.calculator;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.metric.service
{
	public class DotNetAsyncCalledFragmentsService : IAgentService
	{
		private static Module kModule = new Module("DotNetAsyncCalledFragmentsService");

		private IAgent fAgent;
		private IModuleFeedbackChannel fFeedback;
		private CalculatorService calculatorService;
		private CalculatorSet calculatorSet;

		public DotNetAsyncCalledFragmentsService()
		{
			fAgent = null;
			fFeedback = null;
			calculatorService = null;
			calculatorSet = null;
		}

		public int IAgentService_getServiceVersion()
		{
			return 2;
		}

		public void IAgentService_startService(IAgent agent, MapGlue parameters)
		{
			fAgent = agent;
			fFeedback = agent.IAgent_getModuleFeedback();
			calculatorService = (CalculatorService)agent.IAgent_getAgentCalculatorService();
			// Without the calculator service nothing is registered and the service stays idle.
			if (calculatorService == null)
			{
				fFeedback.info(kModule, "Cannot find agent calculator service! cannot start DotNet Async Called Fragments Service.");
				return;
			}
			fFeedback.info(kModule, "DotNet Async Called Fragments Service starting");
			// The input, the match pattern and the result name all use the placeholders {0} to {3}
			// in the same order.
			MetricValue mv = new MetricValue("Fragments|Apps|{0}|URLs|{1}|{2}:{3}");
			Operation op1 =
				new AggregateOperation(mv)
				.setResultMetric("Frontends|Apps|{0}|URLs|{1}|Called Fragments|{2}:{3}");
			Calculator calculator =
				new Calculator()
				.setMetricPattern("Fragments|Apps|{0}|URLs|{1}|{2}:{3}")
				.addOperation(op1);
			calculatorSet = new CalculatorSet("dotnet-async", new Calculator[] { calculator });
			calculatorService.addCalculatorSet(calculatorSet);
		}
	}
}
