/*
 * Extends the async-task backend tracer so that, after a traced ConnectAsync call ends, the
 * connection string from its first argument is linked to the resulting cluster object and to that
 * cluster's Buckets value. The links are stored through
 * CouchbaseNameFormatter.RegisterConnectionString, so later name formatting can find the address
 * from those objects.
 */
using System;
using System.Threading.Tasks;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.@async;

namespace com.melsabex.introscope.agent.trace.couchbase
{
    internal class CouchbaseAsyncBackendTracer : AsyncTaskBackendTracer
    {
        private IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        public CouchbaseAsyncBackendTracer (IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            fLogger = new ModuleFeedbackChannelWrapper(fAgent.IAgent_getModuleFeedback(), new Module("Couchbase"));
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            base.doOnEndTrace(tracerIndex, elementData, element);
            // Only ConnectAsync calls are handled; other probed methods get only the base
            // end-of-trace behavior.
            if(getProbeIdentification().getProbeMethodName() == "ConnectAsync") {
                InvocationData id = elementData as InvocationData;
                Object configObj = id.getInvocationParameterAsObject(0);
                string uri = ReflectionUtil.GetProperty(configObj, new string[] { "ConnectionString" }) as string;
                Task awaitable = id.getInvocationReturnValueAsObject() as Task;
                // The cluster exists only once the returned Task finishes, so the registration is
                // deferred to a continuation instead of running when the call returns.
                awaitable.ContinueWith(t => 
                {
                    object clusterObj = ReflectionUtil.GetProperty(awaitable, new string[] { "Result" });
                    CouchbaseNameFormatter.RegisterConnectionString(clusterObj, uri);
                    //now the bucket
                    object bucketObj = ReflectionUtil.GetProperty(clusterObj, new string[] { "Buckets" });
                    CouchbaseNameFormatter.RegisterConnectionString(bucketObj, uri);
                    fLogger.debug("Connected to couchbase at " + uri);
                });
            }
        }
    }
}
