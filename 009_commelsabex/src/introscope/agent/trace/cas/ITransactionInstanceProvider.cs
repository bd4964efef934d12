/*
 * Takes new transaction elements at trace start and at trace end, with the tracer index and stack
 * data, and can suggest ending a trace. It also says whether it is active.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ITransactionInstanceProvider
    {
        bool isActive();

        void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement);

        void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement);

        void suggestEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement);
    }
}
