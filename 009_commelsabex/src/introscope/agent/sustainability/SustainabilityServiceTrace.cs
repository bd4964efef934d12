/*
 * Times one traced call with four nanosecond stamps taken from the service, then hands itself to
 * the service's storeAway. The calls must come in order: constructor, endStartTrace,
 * startEndTrace, endEndTrace, with setProbeInfo at any point before endEndTrace, because storeAway
 * reads the probe info.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.sustainability
{
    public class SustainabilityServiceTrace : ISustainabilityServiceTrace
    {
        private ISustainabilityService service;
        private long fStartTraceTime;
        private long fEndStartTraceTime;
        private long fStartEndTraceTime;
        private long fEndEndTraceTime;
        private ProbeInfoOverheadInfo info;
        public SustainabilityServiceTrace(ISustainabilityService sustainabilityService)
        {
            this.service = sustainabilityService;
            fStartTraceTime = sustainabilityService.getNanoTime();
        }

        public virtual void endStartTrace()
        {
            fEndStartTraceTime = this.service.getNanoTime();
        }

        public virtual void setProbeInfo(ProbeInformation probeInformation)
        {
            info = this.service.getProbeInfoOverheadInfo(probeInformation);
        }
        public virtual void startEndTrace()
        {
            fStartEndTraceTime = this.service.getNanoTime();
        }
        public virtual void endEndTrace()
        {
            fEndEndTraceTime = this.service.getNanoTime();
            this.service.storeAway(this);
        }
        public virtual ProbeInformation getProbeInfo()
        {
            return info.getProbeInfo();
        }
        public  virtual long getTotalElapsedTime()
        {
            // Elapsed time from construction to endEndTrace.
            return fEndEndTraceTime - fStartTraceTime;
        }
        public virtual long getTotalTimeInTracers()
        {
            // The total minus the gap between endStartTrace and startEndTrace. Example: stamps 0,
            // 10, 110 and 120 give a total of 120 and a gap of 100, so the result is 20.
            return (fEndEndTraceTime - fStartTraceTime) - (fStartEndTraceTime - fEndStartTraceTime);
        }
    }
}
