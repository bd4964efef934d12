/*
 * A response timer whose instance name is always the probe's runtime full class name, ignoring the
 * tracer index and invocation data, so every invocation reports under that name.
 */
using AttributeListing = com.melsabex.util.properties.AttributeListing;
namespace com.melsabex.introscope.agent.trace
{
	
	public sealed class ResponseTimerWithPackageName:ResponseTimer
	{
		
		
		public ResponseTimerWithPackageName(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		protected internal override System.String getInstanceName(int tracerIndex, InvocationData data)
		{
			return getProbeIdentification().getRuntimeFullClassName();
		}
	}
}
