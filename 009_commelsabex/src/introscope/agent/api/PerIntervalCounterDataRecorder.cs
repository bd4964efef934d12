/*
 * Counts incidents singly or in batches, with the same methods as the rate recorder.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface PerIntervalCounterDataRecorder : DataRecorder
    {
        void recordIncident();

        void recordMultipleIncidents(int incidentCount);
    }
}
