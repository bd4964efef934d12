using com.melsabex.introscope.agent.trace;
namespace com.melsabex.introscope.agent.sustainability
{
    /// <summary>
    /// Times the phases of one probe for overhead measurement; the calls follow the order they are
    /// declared in.
    /// </summary>
    public interface ISustainabilityServiceTrace
	{
		void endStartTrace();
		/// <summary>
		/// Sets the probe whose overhead is being measured.
		/// </summary>
		void setProbeInfo(ProbeInformation probeInformation);
		void startEndTrace();
		void endEndTrace();
		
		ProbeInformation getProbeInfo();
		
		/// <summary> The total time it takes to instrument a probe.
		/// This is the instrumentation cost for this probe, not the instrumentation
		/// cost for the class as a whole.
		/// </summary>
		long getTotalElapsedTime();
		
		/// <summary> returns the total time the tracers within this probe spend tracking the call.
		/// </summary>
		long getTotalTimeInTracers();
	}
}
