/*
 * Recorder whose data points are strings rather than numbers.
 */
using System;

namespace com.melsabex.introscope.agent.api
{
    public interface StringEventDataRecorder : DataRecorder
    {
        void recordDataPoint(String s);
    }
}
