namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	
	
	/// ICore tracer for out of the box typical type tracer..
	/// 
	/// This provides the basic hooks for any "typical" tracer, as a base class it implements
	/// basic/common methods.  Subclasses can extend this object and implement what they need
	/// by changing methods needed.
	/// </summary>
public abstract class PPSimpleTracer:PPAbstractTracer
	{
		public const System.String kstTracerName = "PPSimpleTracer";
		
		public override System.String getTracerName()
		{
			return kstTracerName;
		}
		
		public PPSimpleTracer(IAgent agent, com.melsabex.util.properties.AttributeListing arg1, com.melsabex.introscope.agent.trace.ProbeIdentification arg2, System.Object arg3):base(agent, arg1, arg2, arg3)
		{
		}
		
		/// <summary>
		/// kNone reentrancy: nested calls to the same probe point are traced, not filtered.
		/// </summary>
		public override com.melsabex.introscope.agent.trace.ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return com.melsabex.introscope.agent.trace.ReentrancyLevel.kNone;
		}
		
		/// <summary>
		/// Never reports itself shut off, so the agent always keeps this tracer active.
		/// </summary>
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
		
		public override void ITracer_startTrace(int arg0, com.melsabex.introscope.agent.trace.InvocationData invocationData)
		{}
		
		public override void ITracer_finishTrace(int arg0, com.melsabex.introscope.agent.trace.InvocationData invocationData)
		{}
	}
}
