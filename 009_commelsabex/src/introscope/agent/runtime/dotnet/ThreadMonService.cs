/*
 * Service registered under the name "Thread Monitor Service". When started, it builds a thread
 * pool poller from the agent's module feedback and data accumulator factory, wraps it in a metric
 * recording poller handler and holds that handler in a field.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.poll;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.runtime.dotnet
{
    public class ThreadMonService : ASimpleService
    {
        private static readonly string kThreadMonServiceName = "Thread Monitor Service";
       
        public ThreadMonService()
            : base(kThreadMonServiceName)
        {
        }

        protected internal override void doStartService(IAgent agent, MapGlue parameters)
        {
            DataAccumulatorFactory accumulatorFactory = agent.IAgent_getDataAccumulatorFactory();
			fThreadPoolPoller = new MetricRecordingPollerHandler(agent, new ThreadPoolPoller(agent.IAgent_getModuleFeedback(), accumulatorFactory));
        }
	
		private MetricRecordingPollerHandler fThreadPoolPoller;
	}
}
