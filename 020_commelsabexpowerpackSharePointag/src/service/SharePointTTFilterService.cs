/*
 * Registers one SharePoint transaction trace filter type with the agent when the service starts.
 * getTransactionTraceFilterTypesToRegister builds the array of filter types, and
 * IAgentService_startService logs through the agent's module feedback and registers each entry
 * with the agent's transaction trace controller.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.powerpack.sharepoint.common.ext.tracefilter;

namespace com.melsabex.powerpack.sharepoint.agent.extensions.service
{
    public class SharePointTTFilterService : IAgentService
    {
        public Int32 IAgentService_getServiceVersion()
        {
            // Reports version 2 of the service interface to the agent.
            return 2;
        }

        public Int32[] getTransactionTraceFilterTypesToRegister()
        {
            Int32[] types = new Int32[1];
            // A filter instance is built only to read its type number; the instance itself is not
            // kept or registered.
            SharePointTransactionTraceFilter filter1 = new SharePointTransactionTraceFilter();
            types[0] = filter1.ITransactionTraceFilter_getFilterType();
            return types;
        }

        public void IAgentService_startService(IAgent agent, MapGlue parameters)
        {
            agent.IAgent_getModuleFeedback().info("About to start Share Point TT Filter service");
            Int32[] filterType = getTransactionTraceFilterTypesToRegister();
            for (int i = 0; i < filterType.Length; i++)
            {
                agent.IAgent_getModuleFeedback().info("Registering the service filter");
                agent.IAgent_getTransactionTraceController().registerTransactionTraceFilterType(filterType[i]);
            }
        }
    }
}
