namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Visitor applied to stack elements during recursion; the returned bool is the visit result.
	/// </summary>
	public interface IStackElementCallbackOnRecursion
	{
		/**
	     * @param data the thread-local data that tracers use for propagating information from startTrace to finish trace.
	     * It can be undefined if the stack element is not meant to trace any transactions.
	    **/
		bool doOnElement(IStackElement pivot);
	}
}
