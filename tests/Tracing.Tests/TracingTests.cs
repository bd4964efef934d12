/*
 * Starts one agent for the whole class from a profile written to a fresh temp folder, then drives
 * tracers the way rewritten code would: each test asks AgentShim.ProbeBuilderEntryPoint_loadTracer
 * for a tracer from a ",tracer class,parameters" encoding, finishes it, and checks the harvested
 * accumulators or the trace a TraceCatcher caught. The static agent, its transaction trace
 * controller and its indexed properties are shared by every test, so a test that adds a session
 * filter or changes a property puts it back before it asserts.
 */
using System;
using System.IO;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.install;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.timeslice;
using Xunit;

namespace melsabex.Tracing.Tests
{
	/// <summary>
	/// What rewritten code gets from the agent: the tracer encoding (",tracer class,parameters" for
	/// each tracer a directive puts on the method) names tracer classes that the required directives
	/// map tracer names to; the agent builds those tracers through its loading path, and they time
	/// the call, blame a backend on the frontend that called it, and record a transaction trace when
	/// a session asks for one. An encoding naming no tracer must still let the call run.
	/// </summary>
	public class TracingTests
	{
		/// <summary>
		/// Read through AgentShim's class loader; only lines that split into exactly four words and
		/// start with "SetTracerClassMapping:" are checked.
		/// </summary>
		private const string kRequiredDirectives = "/com/melsabex/introscope/probebuilder/pbd/required.pbd";
		private const string kVoid = "[mscorlib]System.Void()";

		/// <summary>
		/// A static readonly initializer, so the agent is started once, before the first test runs,
		/// and every test uses the same one.
		/// </summary>
		private static readonly IAgent sAgent = startAgent();

		[Fact]
		public void RequiredDirectivesMapTracerNamesToTracerClassesTheAgentLoads()
		{
			// Stays null if no BackendTracer mapping is found; the encoding below would then name
			// no class and the single-factory assertion fails.
			string backendClass = null;
			using (StreamReader reader = new StreamReader(ClassGlue.getResourceAsStream(typeof(AgentShim), kRequiredDirectives)))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Runs of spaces count as one separator, so "SetTracerClassMapping:
					// BackendTracer a.B c.D" gives words[1] = "BackendTracer" and words[2] =
					// "a.B".
					string[] words = line.Split(new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length == 4 && words[0] == "SetTracerClassMapping:")
					{
						// The line is the failure message, so a bad mapping names itself.
						Assert.True(typeof(ITracerFactory).IsAssignableFrom(ClassGlue.forName(words[2])), line);
						if (words[1] == "BackendTracer")
						{
							backendClass = words[2];
						}
					}
				}
			}

			// The encoding starts with a comma, then the class found above, then its parameters;
			// one class gives one factory.
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(8101, "Shop.Stock", "Count", kVoid, null, "," + backendClass + ",name=Stock");
			tracer.IMethodTracer_finishTrace();
			ITracerFactory[] factories = ((InvocationData) tracer).getProbeInformation().getTracerFactories();
			Assert.IsType<BackendTracer>(Assert.Single(factories));
		}

		[Fact]
		public void BackendCalledUnderAFrontendIsBlamedOnItAndTheSessionGetsItsTrace()
		{
			// A one-slot array shared with the catcher: each trace it receives overwrites slot 0.
			TransactionComponentData[] traced = new TransactionComponentData[1];
			((ACommonAgent) sAgent).addTransactionTraceEventPostProcessor(new TraceCatcher(traced));
			ThresholdTransactionTraceFilter session = new ThresholdTransactionTraceFilter(200);
			// The session stays on the shared controller until it is removed below, before any
			// assertion can fail.
			sAgent.IAgent_getTransactionTraceController().addEMFilter(session);

			// a call under the session's threshold gives no trace
			AgentShim.ProbeBuilderEntryPoint_loadTracer(8200, "Shop.Cart", "View", kVoid, null, "," + typeof(FrontendTracer).FullName + ",name=Apps|View").IMethodTracer_finishTrace();
			Assert.Null(traced[0]);

			// The frontend is loaded first and finished last, so the backend call runs nested
			// under it as a real call stack would.
			IMethodTracer frontend = AgentShim.ProbeBuilderEntryPoint_loadTracer(8201, "Shop.Cart", "Checkout", kVoid, null,
				"," + typeof(FrontendTracer).FullName + ",name=Apps|Shop");
			IMethodTracer backend = AgentShim.ProbeBuilderEntryPoint_loadTracer(8202, "Shop.Stock", "Reserve", kVoid, null,
				"," + typeof(BackendTracer).FullName + ",name=Stock");
			// The sleep makes the frontend's call longer than the session's threshold of 200 and
			// puts the timings inside the 50 to 5000 ranges checked below.
			Thread.Sleep(250);
			backend.IMethodTracer_finishTrace();
			frontend.IMethodTracer_finishTrace();
			sAgent.IAgent_getTransactionTraceController().removeFilter(session);

			DataAccumulatorFactory factory = sAgent.IAgent_getDataAccumulatorFactory();
			ATimeslicedValue front = Assert.Single(harvest(factory.safeGetFrontendIntegerAverageDataAccumulator("Frontends|Apps|Shop:Average Response Time (ms)")));
			Assert.Equal(1, front.getDataPointCount());
			// the backend's value is kept per blame: the call was made under the frontend
			ATimeslicedValue back = Assert.Single(harvest(factory.safeGetBackendIntegerAverageDataAccumulator("Backends|Stock:Average Response Time (ms)")), v => v.getDataPointCount() == 1);
			Assert.InRange(back.getValueAsDouble(-1), 50, 5000);
			Assert.Equal("Frontends|Apps|Shop", back.getBlameStackSnapshot().getComponent(0));

			Assert.NotNull(traced[0]);
			Assert.InRange(traced[0].getDurationInMillisecs(), 50, 5000);
			// under the default profile the trace keeps the backend the frontend called
			Assert.Equal("Backends|Stock", Assert.Single(traced[0].getSubNodes()).getResource());
		}

		[Fact]
		public void HighConcurrencyFrontendRequestIsTracedUnderASessionAndNotWithoutOne()
		{
			TransactionComponentData[] traced = new TransactionComponentData[1];
			((ACommonAgent) sAgent).addTransactionTraceEventPostProcessor(new TraceCatcher(traced));
			// Fully qualified to pick the hc2 FrontendTracer rather than the one in the imported
			// trace namespace.
			string encoding = "," + typeof(com.melsabex.introscope.agent.trace.hc2.FrontendTracer).FullName + ",name=Apps|Orders";
			AgentShim.ProbeBuilderEntryPoint_loadTracer(8501, "Shop.Orders", "List", kVoid, null, encoding).IMethodTracer_finishTrace();
			Assert.Null(traced[0]);

			// A threshold of 0 lets the second, otherwise identical call of probe 8501 be traced.
			ThresholdTransactionTraceFilter session = new ThresholdTransactionTraceFilter(0);
			sAgent.IAgent_getTransactionTraceController().addEMFilter(session);
			AgentShim.ProbeBuilderEntryPoint_loadTracer(8501, "Shop.Orders", "List", kVoid, null, encoding).IMethodTracer_finishTrace();
			sAgent.IAgent_getTransactionTraceController().removeFilter(session);

			Assert.NotNull(traced[0]);
			Assert.Equal("Frontends|Apps|Orders", traced[0].getResource());
			Assert.Equal("Normal", traced[0].getParameterValue("Trace Type"));
		}

		[Fact]
		public void EncodingNamingNoTracerGivesAnEmptyTracerAndTheCallStillRuns()
		{
			// The class cannot be loaded, yet a tracer still comes back and is used in the same
			// try/finally shape as a traced method.
			IMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadTracer(8301, "Shop.Cart", "Total", kVoid, null, ",com.example.NoSuchTracer,name=Nothing");
			int total = 0;
			try
			{
				total = 2 + 3;
				// The return value is handed over before finishTrace, in the order rewritten code
				// uses.
				tracer.IMethodTracer_setReturnValue(total);
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
			Assert.Equal(5, total);
			Assert.Empty(((InvocationData) tracer).getProbeInformation().getTracerFactories());
		}

		[Fact]
		public void ExceptionThrownOutOfATracedCallCountsAsOneErrorPerInterval()
		{
			// The same string is the tracer's metric name and the accumulator looked up
			// afterwards.
			string errors = "Backends|Pay:Errors Per Interval";
			IMethodTracer frontend = AgentShim.ProbeBuilderEntryPoint_loadTracer(8401, "Shop.Cart", "Pay", kVoid, null,
				"," + typeof(FrontendTracer).FullName + ",name=Apps|Pay");
			IMethodTracer backend = AgentShim.ProbeBuilderEntryPoint_loadTracer(8402, "Shop.Bank", "Charge", kVoid, null,
				"," + typeof(BackendTracer).FullName + ",name=Pay," + typeof(com.melsabex.introscope.agent.errors.MethodThrewErrorReportingTracer).FullName + ",name=" + errors);
			// The exception is set before finishTrace, as a catch block around the traced call
			// would do.
			backend.IMethodTracer_setThrownException(new InvalidOperationException("card declined"));
			backend.IMethodTracer_finishTrace();
			frontend.IMethodTracer_finishTrace();

			ATimeslicedValue[] counted = harvest(sAgent.IAgent_getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(errors));
			// Values are summed over every harvested entry because the backend's data can be kept
			// per blame; one thrown exception must add up to exactly 1.
			double sum = 0;
			foreach (ATimeslicedValue value in counted)
			{
				sum += value.getValueAsDouble(0);
			}
			Assert.Equal(1, sum);
		}

		[Fact]
		public void WebServiceErrorTracerLeavesTheBlameStackAsItFoundIt()
		{
			// The same stack object is checked before and after, so the tracer must pop whatever
			// it pushed.
			IBlameStack stack = sAgent.IAgent_getComponentTracer().getCurrentThreadStack(true);
			Assert.True(stack.IBlameStack_isEmpty());
			IMethodTracer call = AgentShim.ProbeBuilderEntryPoint_loadTracer(8701, "Shop.Svc", "Quote", kVoid, null,
				"," + typeof(com.melsabex.introscope.agent.trace.webservices.ErrorReportingTracer).FullName + ",name=Web Service|Quote:Errors Per Interval&useblame=true");
			call.IMethodTracer_finishTrace();
			Assert.True(stack.IBlameStack_isEmpty());
		}

		[Fact]
		public void PageRequestWithAppNamingOffLeavesNoUrlTracingContextOnItsThread()
		{
			// a blame type other than boundary turns the page tracer's app naming off
			string blameType = sAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.blame.type");
			sAgent.IAgent_getIndexedProperties().setProperty("introscope.agent.blame.type", "standard");
			IMethodTracer page;
			try
			{
				// A non-null object stands for the page instance the traced method runs on.
				page = AgentShim.ProbeBuilderEntryPoint_loadTracer(8601, "Shop.Default", "ProcessRequest", kVoid, new object(),
					"," + typeof(com.melsabex.introscope.agent.trace.asp.PageInfoTracer).FullName + ",name=ASP.NET");
			}
			finally
			{
				if (blameType == null)
				{
					sAgent.IAgent_getIndexedProperties().remove("introscope.agent.blame.type");
				}
				else
				{
					sAgent.IAgent_getIndexedProperties().setProperty("introscope.agent.blame.type", blameType);
				}
			}
			// The context is open while the page tracer runs and must be gone once it finishes.
			Assert.True(sAgent.IAgent_getComponentTracer().isURLTracingContext());
			page.IMethodTracer_finishTrace();
			Assert.False(sAgent.IAgent_getComponentTracer().isURLTracingContext());
		}

		/// <summary>
		/// Harvests at the current time, giving one value or several, as the blame split produces
		/// them.
		/// </summary>
		private static ATimeslicedValue[] harvest(IDataAccumulator accumulator)
		{
			return accumulator.IDataAccumulator_getGatherer().IGatherer_harvest(SystemGlue.currentTimeMillis());
		}

		/// <summary>The agent of this process, started by the shim from a profile of its own (no server).</summary>
		private static IAgent startAgent()
		{
			// A GUID-named folder gives each run its own profile.
			string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "h8-tracing-" + Guid.NewGuid().ToString("N"))).FullName;
			string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
			File.WriteAllText(profile, "introscope.agent.agentName=TracingTests\n"
				+ "introscope.agent.enterprisemanager.connectionorder=DEFAULT\n"
				+ "introscope.agent.enterprisemanager.transport.tcp.host.DEFAULT=127.0.0.1\n"
				+ "introscope.agent.enterprisemanager.transport.tcp.port.DEFAULT=1\n");
			// The profile path must be set, under the lower-cased key, before the shim
			// initializes, since the agent reads it while starting.
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("TracingTests");
			return AgentShim.getAgent();
		}

		/// <summary>
		/// Registered as a transaction trace post-processor, so it receives each finished trace's
		/// root component.
		/// </summary>
		private sealed class TraceCatcher : IEventListener
		{
			private readonly TransactionComponentData[] fTraced;

			public TraceCatcher(TransactionComponentData[] traced)
			{
				fTraced = traced;
			}

			public void noticeEvent(TransactionComponentData root)
			{
				// Only the latest trace is kept.
				fTraced[0] = root;
			}
		}
	}
}
