/*
 * Holds one profiled transaction: the session, start time, method and correlation ID given at
 * construction, plus duration and path. TraceProfileTracer sets duration and path when the
 * transaction finishes, and ProcessSingleTraceWithoutFilters reads them to build and label the
 * trace.
 */
using System.Collections.Generic;
using System.Reflection;

namespace com.melsabex.introscope.agent.profiling
{
    public class TraceProfileTransactionData
    {
        public TraceProfileTransactionData(long time, ITraceProfileSessionData tp, MethodBase m,string id)
        {
            startTime = time;
            // The as-cast leaves Session null when the session data is some other
            // ITraceProfileSessionData type, while SessionData still holds it.
            tpSession = tp as TraceProfileSession;
            tpSessionData = tp;
            method = m;
            corid = id;
        }
        public long StartTime { get { return startTime; } }
       
        public TraceProfileSession Session { get { return tpSession; } }
        public ITraceProfileSessionData SessionData { get { return tpSessionData; } }
        public MethodBase Method { get { return method; } }
        public string CorId { get { return corid; } }

        public long Duration { get { return duration; } set { duration = value; } }
        public string Path { get { return path; } set { path = value; } }
        public string TxnTraceId { get { return txnTraceId; } set { txnTraceId = value; } }

        public Dictionary<string, string> Parameters { get { return traceParameters; } }

        private TraceProfileSession tpSession;
        private ITraceProfileSessionData tpSessionData;
        private MethodBase method;
        private long startTime;

        private long duration;
        private string path;
        private string corid;
        private string txnTraceId;
        /// <summary>
        /// Created with the object, so Parameters is never null.
        /// </summary>
        private Dictionary<string, string>  traceParameters = new Dictionary<string, string>();
    }
}
