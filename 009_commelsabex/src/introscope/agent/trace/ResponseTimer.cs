/*
 * A response time tracer built on ABlameTimer that only supplies the labels for its rate, average
 * and count values; the four-argument constructor passes false for traceConcurrency.
 */
using System;
using AttributeListing = com.melsabex.util.properties.AttributeListing;
namespace com.melsabex.introscope.agent.trace
{
	public class ResponseTimer:ABlameTimer
	{
		
		public ResponseTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: this(agent, parameters, probe, sampleTracedObject, false)
		{
		}
		
		public ResponseTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject, bool traceConcurrency)
			: base(agent, parameters, probe, sampleTracedObject, traceConcurrency)
		{
		}
		
		protected internal override System.String getRateString()
		{
			return "Responses Per Second";
		}
		
		protected internal override System.String getAverageString()
		{
			return "Average Response Time (ms)";
		}
		
		/// <summary>
		/// The count value is labelled as the number of invocations running at the same time.
		/// </summary>
		protected internal override System.String getCountString()
		{
			return "Concurrent Invocations";
		}
	}
}
