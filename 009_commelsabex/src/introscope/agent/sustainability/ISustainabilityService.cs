using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;

namespace com.melsabex.introscope.agent.sustainability
{
    /// <summary>
    /// Measures the agent's own overhead for each probe.
    /// </summary>
    public interface ISustainabilityService
	{
		/// <summary> The sustainability service will create a new{@link ISustainabilityServiceTrace}
		/// 
		/// </summary>
		/// <returns> a new{@link ISustainabilityServiceTrace}
		/// </returns>
		ISustainabilityServiceTrace startSustainabilityTrace();

		/// <summary> Get the Factory to create classes that implement {@link IAtomicNumber}
		/// 
		/// 
		/// </summary>
		/// <returns> the atomic number factory.
		/// </returns>
		IAtomicNumberFactory getFactory();

		/// <summary> Returns the probeInfoOverheadInfo for accumulating the sustainability
		/// metrics associated with the given {@link ProbeInformation}.
		/// </summary>
		/// <param name="probeInformation"> the {@link ProbeInformation} for
		/// which we want to find the accumulated {@link ProbeInfoOverheadInfo}.
		/// </param>
		/// <returns>the {@link ProbeInfoOverheadInfo} for accumulating the metrics
		/// of the given {@link ProbeInformation}.
		/// </returns>
		ProbeInfoOverheadInfo getProbeInfoOverheadInfo(ProbeInformation probeInformation);

		/// <summary> Any {@link ISustainabilityServiceTrace} that is created should be put back into the
		/// sustainability service storeAway
		/// </summary>
		void storeAway(ISustainabilityServiceTrace sustainabilityServiceTrace);
		
		/// <summary> gets the current agent
		/// </summary>
		/// <returns>the current agent</returns>
		IAgent getAgent();
		
		/// <summary> determines whether the sustainability metrics feature is enabled.
		/// </summary>
		/// <returns>whether the sustainability metrics feature is enabled.</returns>
		bool isSustainabilityMetricsEnabled();
		
		/// <summary>
		/// A high-resolution time source for overhead timing; compare values only with one another.
		/// </summary>
		long getNanoTime();
		
		/// <summary>
		/// Adds a report logger; remove it when it is no longer needed.
		/// </summary>
		void addSustainabilityReportLogger(ISustainabilityReportLogger logger);
		
		/// <param name="logger">the sustainablity report subscriber to be removed.</param>
		void removeSustainabilityReportLogger(ISustainabilityReportLogger logger);
		
		/// <summary> Clears the sustainability report subscriber set.
		/// This is mostly called for testing to prevent memory leaks.
		/// </summary>
		void clearSustainabilityReportLoggerSet();
	}
}
