/*
 * Receives callbacks, each with the agent and stack data, when components are added to or removed
 * from a transaction. It is also called when the transaction starts, with its first component, and
 * both before and after it ends, with the last removed component.
 */
using IStackElement = com.melsabex.introscope.agent.trace.IStackElement;

namespace com.melsabex.introscope.agent.transactiontrace
{
    public interface ITransactionEventListener
	{
        void transactionComponentAddCallback(IAgent agent, IStackElement data);

        void transactionComponentRemoveCallback(IAgent agent, IStackElement data);

        void transactionStartedCallback(IAgent agent, IStackElement firstAddedComponent);
        
        void preTransactionEndCallback(IAgent agent, IStackElement lastRemoveComponent);

        void postTransactionEndCallback(IAgent agent, IStackElement lastRemoveComponent);
	}
}
