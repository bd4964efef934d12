namespace com.melsabex.introscope.agent.trace.cas
{
	public interface IStallPoint
	{
		/// <summary>
		/// Records when this stall point was last reported, so the same stall is not reported
		/// again.
		/// </summary>
		void updateLastReportedStallTime(long lastReportedStallTime);
		long getLastReportedStallTime();
		/**
	     * @param data the thread-local data that tracers use for propagating information from startTrace to finish trace.
	     * It can be undefined if the stack element is not meant to trace any transactions.
	     * @return the data set as invocation data for this stall point.
	     */     
		IStackElement setInvocationData(IStackElement data);
	    /**
	     * @return the thread-local data that tracers use for propagating information from startTrace to finish trace.
	     * It can be undefined if the stack element is not meant to trace any transactions.
	     **/
	    IStackElement getData();
	}
}
