using System;
using IAgentMetricReporter = com.melsabex.introscope.agent.enterprise.IAgentMetricReporter;



namespace com.melsabex.introscope.agent.trace.common
{
    /// <summary> The specification and contract for  an agent module to report data observations of
    /// "monitored behavior" to the introscope framework API.  The basic ability is to respond
    /// when called by the agent framwork at the beginning and end of the behavior.
    /// </summary> 
    public interface ITraceReporterFramework
    {
        /// <summary>
        /// Data is reported only while this is true.
        /// </summary>
        bool Enabled
        {
            get;
        }


        IMethodTracerFactory TracerFactory
        {
            get;
        }

        IAgentMetricReporter MetricReporter
        {
            get;
        }

        /// <summary>
        /// The type used to create the tracer factory.
        /// </summary>
        Type TracerFactoryType
        {
            get;
        }
    }
}
