/*
 * Starts the shared agent, registers a listener that records traces typed as bundled, and adds an
 * in-memory log4net appender to the agent's logger. Handler requests run through MapEnablingTracer
 * on fresh threads until one yields a bundled trace. A copy of the properties with the
 * bundled-trace switch set false is then applied, and the test checks that a new handler gets no
 * bundled trace and that the disable message is logged. The finally block restores the original
 * properties and removes the appender.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.properties;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Extensions.Tests
{
	/// <summary>
	/// MapTracing's switch: with it on, a request that MapTracing.pbd's MapEnablingTracer traces
	/// sends a bundled trace; set false, the service logs that the map is disabled and none is sent.
	/// </summary>
	public class MapTracingTests
	{
		private sealed class BundleCatcher : IEventListener
		{
			public readonly List<string> fBundled = new List<string>();

			public void noticeEvent(TransactionComponentData root)
			{
				if ("BundledTrace".Equals(root.getParameterValue("Trace Type")))
				{
					// The list is locked here and in sent, since events and checks may come from
					// different threads.
					lock (fBundled)
					{
						// The root's first called component supplies the resource when there is
						// one, otherwise the root's own resource is used.
						fBundled.Add(root.getCalledComponentCount() > 0 ? root.getCalledComponent(0).getResource() : root.getResource());
					}
				}
			}
		}

		/// <summary>One request of the handler class on a thread of its own (its own blame stacks).</summary>
		private static void serve(string handlerClass)
		{
			// A new thread per request gives it fresh blame stacks, and Join makes the call finish
			// before the caller checks.
			Thread thread = new Thread(() =>
			{
				IParameterizedMethodTracer tracer = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(handlerClass.GetHashCode(), handlerClass, "ProcessRequest", "[mscorlib]System.Void([System.Web]System.Web.HttpContext)", null,
					"com.melsabex.introscope.agent.extensions.trace.MapEnablingTracer,name=ASP.NET|{classname}&nodetype=1");
				tracer.IMethodTracer_startTrace();
				tracer.IMethodTracer_finishTrace();
			});
			thread.Start();
			thread.Join();
		}

		private static bool sent(BundleCatcher catcher, string handlerClass)
		{
			lock (catcher.fBundled)
			{
				// Matches on the simple class name: for "Shop.MapOnHandler3" the suffix checked is
				// "MapOnHandler3".
				return catcher.fBundled.Exists(resource => resource.EndsWith(handlerClass.Substring(handlerClass.LastIndexOf('.') + 1)));
			}
		}

		private static bool logged(MemoryAppender log, string message)
		{
			return Array.Exists(log.GetEvents(), e => e.RenderedMessage.Contains(message));
		}

		[Fact]
		public void OneSettingTurnsBundledTracesOffAndTheLogSaysSo()
		{
			ACommonAgent agent = (ACommonAgent) AgentProcess.start();
			BundleCatcher catcher = new BundleCatcher();
			agent.addTransactionTraceEventPostProcessor(catcher);
			MemoryAppender log = new MemoryAppender();
			Logger logger = (Logger) ((Hierarchy) log4net.LogManager.GetRepository(typeof(AgentShim).Assembly)).GetLogger("IntroscopeAgent");
			logger.AddAppender(log);
			IndexedProperties on = agent.IAgent_getIndexedProperties();
			try
			{
				// the service registers the map's stack as the agent starts
				string handler = null;
				// Each try uses a new handler name (MapOnHandler0, MapOnHandler1, …), so one try's
				// trace is not taken for another's; up to 50 tries, 100 ms apart.
				for (int i = 0; i < 50 && (handler == null || !sent(catcher, handler)); i++)
				{
					handler = "Shop.MapOnHandler" + i;
					serve(handler);
					Thread.Sleep(100);
				}
				Assert.True(sent(catcher, handler), "no bundled trace sent with the switch on");

				// Copies the properties so that `on` stays unchanged for the restore in finally.
				IndexedProperties off = new IndexedProperties(on);
				off.setProperty(ExtensionsBlameStackAllocator.kBundledTraceEnablingProperty, "false");
				agent.onChange(off);
				serve("Shop.MapOffHandler");
				Assert.False(sent(catcher, "Shop.MapOffHandler"));
				// the agent logs on its own thread
				for (int i = 0; i < 50 && !logged(log, "MapTracingService: dependencyMap has been disabled"); i++)
				{
					Thread.Sleep(100);
				}
				Assert.True(logged(log, "MapTracingService: dependencyMap has been disabled"));
			}
			finally
			{
				agent.onChange(on);
				logger.RemoveAppender(log);
			}
		}
	}
}
