
namespace com.melsabex.introscope.agent.trace
{
																 /// <summary>
																 /// A tracer designed to dump the stack trace at a certain point in the program.  It does not record any metrics.
																 /// </summary>
	public class DumpStackTraceTracer : ASingleInstanceTracerFactory
	{
		public DumpStackTraceTracer(IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		/// <summary>
		/// No reentrancy suppression is applied, so nested calls each dump their own stack.
		/// </summary>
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
			// The dump happens on entry only. Finish does nothing.
			com.melsabex.dotnetglue.java.lang.ThreadGlue.dumpStack();
		}
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
		}
	}
}
