/*
 * Callback run when a trace starts and ends, given the tracer index, the stack data and the
 * transaction element.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IMetricUpdater
    {
         void doOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement element);
        
         void doOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement element);
    }
}
