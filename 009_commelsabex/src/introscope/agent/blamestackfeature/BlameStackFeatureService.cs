/*
 * Keeps the list of blame-stack feature factories in a static field, so factories added through
 * the static method are shared by every service instance. Starting the service registers it with
 * the agent's component tracer. Readers get a copy of the list taken under its lock.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.blamestackfeature
{
	public class BlameStackFeatureService : ASimpleService
	{
		private static ListGlue featureFactories = new ArrayListGlue();

		public static void addFeatureFactory(IBlameStackFeatureFactory featureFactory)
		{
			lock (featureFactories)
			{
				featureFactories.add(featureFactory);
			}
		}

		public BlameStackFeatureService() : base("Blame Stack Feature Service")
		{
		}

		protected internal override void doStartService(IAgent agent, MapGlue parameters)
		{
			agent.IAgent_getComponentTracer().registerBlameStackFeatureService();
		}

		/// <summary>
		/// The copy lets callers iterate while factories are still being added.
		/// </summary>
		public virtual ListGlue getFeatureFactories()
		{
			lock (featureFactories)
			{
				return new ArrayListGlue(featureFactories);
			}
		}
	}
}
