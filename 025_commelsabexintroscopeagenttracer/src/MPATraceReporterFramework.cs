/*
 * Ties the ARF tracer into the agent: it creates the method tracer factory, reports whether
 * tracing is on from the agent's "collector.enabled" property and hands out the ARF client as the
 * metric reporter.
 */
using System;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent.enterprise;

namespace com.melsabex.introscope.agent.tracer.arf
{
    public class MPATraceReporterFramework : ITraceReporterFramework
    {
        private static MPATraceReporterFramework fInstance;
        private IAgent fAgent;
        private IMethodTracerFactory fTracerFactory;

        public MPATraceReporterFramework(IAgent agent) {
            // The static Instance points to the most recently constructed framework.
            fInstance = this;
            fAgent = agent;
            fTracerFactory = new ArfMethodTracerFactory(agent);
        }

        public static MPATraceReporterFramework Instance {
            get { return fInstance; }
        }

        public bool Enabled {
            get { return IsEnabled(fAgent); }
        }

        public IAgent Agent {
            get { return fAgent; }
        }

        public static bool IsEnabled(IAgent agent) {
            bool enabled = agent.IAgent_getIndexedProperties().getBooleanProperty(
                    "collector.enabled", false);
            return enabled;
        }

        public IMethodTracerFactory TracerFactory {
            get { return fTracerFactory;}
        }

        public IAgentMetricReporter MetricReporter {
            get { return ArfClient.Instance; }
        }

        /// <summary>
        /// Names ICommonTracerFactory as the factory type, the same type ArfMethodTracer reads from
        /// the probe information.
        /// </summary>
        public Type TracerFactoryType {
            get { return typeof(ICommonTracerFactory); }
        }
    }
}
