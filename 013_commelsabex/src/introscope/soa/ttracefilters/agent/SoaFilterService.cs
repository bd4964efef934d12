/*
 * Registers one transaction trace filter type with the agent. It builds a throwaway
 * SoaTransactionTraceFilter and reports that instance's type number, 60, not the static
 * getFilterType value.
 */
using com.melsabex.introscope.soa.ttracefilters.common;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.soa.ttracefilters.agent
{
    public class SoaFilterService : ATransactionTraceFilterRegistrationService
    {
        public override int[] getTransactionTraceFilterTypesToRegister()
        {
            return new int[] { new SoaTransactionTraceFilter().ITransactionTraceFilter_getFilterType() };
        }
    }
}
