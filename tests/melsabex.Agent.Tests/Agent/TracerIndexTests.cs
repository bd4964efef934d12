using System;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.install;
using com.melsabex.util.properties;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	/// <summary>
	/// Callers of InvocationData.getTracersByType (the app map replayer, the error reporters) use
	/// each slot's position as the tracer index of the probe (getComponentNameAt(i), replay of the
	/// tracers before tracerIndex): the array must keep every tracer at its index, other slots null.
	/// </summary>
	[Collection("Agent profile")]
	public class TracerIndexTests
	{
		[Fact]
		public void TracersOfATypeKeepTheirProbeIndex()
		{
			string home = Path.Combine(Path.GetTempPath(), "h16d-index-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
			File.WriteAllText(profile, "introscope.agent.agentName=TracerIndexTests\n");
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("TracerIndexTests");
			string encoding = "," + part(typeof(com.melsabex.introscope.agent.trace.hc2.NullTracer), "TracerIndexTests|Null")
				+ "," + part(typeof(MethodTimer), "TracerIndexTests:Average Response Time (ms)");
			InvocationData data = (InvocationData) AgentShim.ProbeBuilderEntryPoint_loadTracer(7201, "Shop.Index", "Run", "[mscorlib]System.Void()", null, encoding);
			ITracer[] timers = data.getTracersByType(typeof(MethodTimer));
			data.IMethodTracer_finishTrace();

			Assert.Equal(2, timers.Length);
			Assert.Null(timers[0]);
			Assert.IsType<MethodTimer>(timers[1]);
		}

		private static string part(Type tracer, string name)
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, name);
			return tracer.FullName + "," + parameters.save();
		}
	}
}
