using System.Collections.Generic;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// The anchor of a conditional trace: it sits on the calling method named by a
	/// ConditionallyTraceOneMethod... directive, and while that method runs on a thread, the
	/// anchor (its class and method name) exists there. ConditionalBlamePointTracer on the called
	/// method records only while its anchor exists.
	/// </summary>
	public class ConditionalAnchorTracer : ASingleInstanceTracerFactory
	{
		/// <summary>Per thread: anchor key to the number of its calls that are running (recursion).</summary>
		private static readonly ThreadLocalGlue sAnchors = new AnchorThreadLocal();

		private readonly string fAnchorKey;

		public ConditionalAnchorTracer(IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fAnchorKey = getAnchorKey(probe.getProbeClassName(), probe.getProbeMethodName());
		}

		/// <summary>
		/// True while a call of methodName of className, traced by an anchor tracer, runs on the
		/// current thread.
		/// </summary>
		public static bool existsAnchor(string className, string methodName)
		{
			Dictionary<string, int> anchors = (Dictionary<string, int>) sAnchors.getValue();
			return anchors.ContainsKey(getAnchorKey(className, methodName));
		}

		private static string getAnchorKey(string className, string methodName)
		{
			return className + "." + methodName;
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			Dictionary<string, int> anchors = (Dictionary<string, int>) sAnchors.getValue();
			int running;
			anchors.TryGetValue(fAnchorKey, out running);
			anchors[fAnchorKey] = running + 1;
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			Dictionary<string, int> anchors = (Dictionary<string, int>) sAnchors.getValue();
			int running;
			if (anchors.TryGetValue(fAnchorKey, out running))
			{
				if (running <= 1)
				{
					anchors.Remove(fAnchorKey);
				}
				else
				{
					anchors[fAnchorKey] = running - 1;
				}
			}
		}

		private sealed class AnchorThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new Dictionary<string, int>();
			}
		}
	}
}
