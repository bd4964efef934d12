using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.recording
{
	/// <summary>This class was created to encapsulate guarenteed knowledge between
	/// TimesliceToAccumulatorMapper and things that the StatFlattener cares
	/// about.<p>
	/// 
	/// Primarily, these guarentees include:<br>
	/// Brand new metrics (as created by an accumulator creator)<br>
	/// Dead accumulators.  This list can then be used to tell the StatFlattener
	/// that it can now nuke the timesliced version of the accumulator.<p>
	/// 
	/// The TimesliceToAccumulatorMapper instantiates and caches one of these
	/// objects and provides it back upon effectuation of a shuffle.  The StatFlattener
	/// will then use the information in the object.
	/// </summary>
	public sealed class TimesliceMetricSnapshot
	{
		public TimesliceMetricSnapshot(AgentMetric[] newMetrics, VectorGlue accumulators, AgentMetric[] deadMetrics)
		{
			fNewMetrics = newMetrics;
			fAccumulators = accumulators;
			fDeadMetrics = deadMetrics;
		}

		/// <returns> AgentMetric[]
		/// </returns>
		public AgentMetric[] getNewMetrics()
		{
			return fNewMetrics;
		}

		/// <returns> EnumerationGlue
		/// </returns>
		public EnumerationGlue getAccumulators()
		{
			return fAccumulators.elements();
		}

		/// <returns> AgentMetric[]
		/// </returns>
		public AgentMetric[] getDeadMetrics()
		{
			return fDeadMetrics;
		}

		/// <summary>New metrics stored here.</summary>
		private AgentMetric[] fNewMetrics;
		/// <summary>Accumulators defined here.</summary>
		private VectorGlue fAccumulators;
		/// <summary>Dead metrics defined here.</summary>
		private AgentMetric[] fDeadMetrics;
	}
}
