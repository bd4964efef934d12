/*
 * Read-only view of a profiling session: the sample frames as a list, plus sample counts and long
 * timing values.
 */
using System.Collections.Generic;

namespace com.melsabex.introscope.agent.profiling
{
    public interface ITraceProfileSessionData
	{
		List<TraceProfileSession.TraceProfileFrame> GetSamples();
		int SampleCount { get; }
		int FailedSampleCount { get;  }
		long StartTime  { get; }
		long DurationMs  { get;  }
		long SampleIntervalMs  { get; }
	}
}
