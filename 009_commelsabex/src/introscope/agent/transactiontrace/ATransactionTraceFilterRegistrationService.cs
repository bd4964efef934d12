using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.transactiontrace
{
    
    /// <summary> This agent service registers a transaction trace filter with the transaction trace controller.
    /// 
    /// </summary>
    public abstract class ATransactionTraceFilterRegistrationService : IAgentService
    {
        /// <summary>
        /// Service version reported to the agent. Clients can require a minimum value, so lowering
        /// it may stop this service from being accepted.
        /// </summary>
        public virtual int IAgentService_getServiceVersion()
        {
            // Introscope 7.1 client requires this to be newer. See L-26356.
            return 2;
        }
        
        /// <summary>
        /// Registers each returned filter type with the controller in array order. An empty array
        /// registers nothing, and a null array throws.
        /// </summary>
        public void IAgentService_startService(IAgent agent, MapGlue parameters)
        {
            int[] transactionTraceFilterTypes = getTransactionTraceFilterTypesToRegister();
            
            for (int i = 0; i < transactionTraceFilterTypes.Length; i++)
            {
                agent.IAgent_getTransactionTraceController().registerTransactionTraceFilterType(transactionTraceFilterTypes[i]);
            }
        }
        
        /// <returns> the transaction trace filter types to register with the transaction trace controller.
        /// </returns>
        public abstract int[] getTransactionTraceFilterTypesToRegister();
    }
}
