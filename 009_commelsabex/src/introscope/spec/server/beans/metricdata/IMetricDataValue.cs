namespace com.melsabex.introscope.spec.server.beans.metricdata
{
    public interface IMetricDataValue 
    {
        /// <summary>Timestamp (millis) when value collection started.</summary>
        long getStartTimestampInMillis();

        /// <summary>Timestamp (millis) when value collection ended.</summary>
        long getStopTimestampInMillis();

        /// <summary>Returns a metric type flag.</summary>
        int getType();

        long getDataPointCount();

        bool hasDataPoints();

        string getValueAsString();

        /// <summary>
        /// This getter and the two below take a default from the caller, so no fixed double value
        /// marks a missing result.
        /// </summary>
        double getValueAsDouble(double defaultValue);

        double getMaxAsDouble(double defaultValue);

        double getMinAsDouble(double defaultValue);

        /// <summary>
        /// The contract doesn't tie this to hasDataPoints or getDataPointCount, so don't assume any
        /// one follows from another.
        /// </summary>
        bool dataIsAbsent();
    }
}
