using com.melsabex.agent;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary> 
	/// This class specifies that the tracer supports transaction tracing. (Any tracer that will be
	/// used to for bundling should subclass this tracer, as those concrete bundled tracers will
	/// support transaction tracing.
	/// 
	/// NOTE: If the purpose of this tracer takes on more functionality than currently exists, it
	/// should be split back into appropriate tracers.
	/// 
	/// </summary>

	public abstract class ABundledTracerFactory : ATracerFactory
	{
		/// <summary>
		/// Creates a ABundledTracerFactory
		/// </summary>
		public ABundledTracerFactory()
		{
		}

		/// <summary>
		/// @param agent
		/// @param parameters
		/// @param probe
		/// @param sampleTracedObject
		/// </summary>
		public ABundledTracerFactory(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		/// <returns> 1
		/// used to be 0. Removed support for this agent versions
		/// </returns>
		public override int ITracerFactory_getVersion()
		{
			// All tracer factories derived from this class report version 1.
			return 1;
		}
	}
}
