/*
 * Int rate recorder that counts one incident or a given number at once.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface IntRateDataRecorder : DataRecorder
    {
        void recordIncident();
        void recordMultipleIncidents(int incidentCount);
    }
}
