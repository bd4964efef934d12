using com.melsabex.agent;
using com.melsabex.introscope.agent;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary> 
	/// This superclass provides a base class for implementation of ITracer and ITracerFactory for tracers
	/// that represent a single metric, for which instances don't need to be unique per thread.
	/// This class should NOT be used for tracers that represent standard trace components - as those
	/// will need to be unique per thread (active stack frame is stored in TracerFactory)
	/// </summary>
	public abstract class ASingleInstanceTracerFactory : ABundledTracerFactory, ITracer
	{
		/// <summary>
		/// Creates a ASingleInstanceTracerFactory
		/// </summary>
		public ASingleInstanceTracerFactory()
		{
		}

		/// <summary>
		/// Create a ASingleInstanceTracerFactory with arguments
		/// </summary>
		/// <param name="agent"></param>
		/// <param name="parameters"></param>
		/// <param name="probe"></param>
		/// <param name="sampleTracedObject"></param>
		public ASingleInstanceTracerFactory(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		/// <summary>
		/// The factory itself serves as the tracer, so nothing is allocated per call and release
		/// has nothing to free.
		/// </summary>
		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
			return this;
		}

		public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
		{
			//intentional no-op
		}

        /// <summary> ITracer interface</summary>
		public abstract void  ITracer_finishTrace(int param1, InvocationData param2);
		public abstract void  ITracer_startTrace(int param1, InvocationData param2 );
	}
}
