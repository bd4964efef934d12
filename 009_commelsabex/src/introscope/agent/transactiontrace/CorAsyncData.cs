namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// The correlation ids of an async call, taken on the calling thread when the call starts, so
	/// that the continuation (which may run elsewhere, later) can link its metrics and trace back
	/// to the caller: the request's shared ids, and the component and trace ids of the async work.
	/// </summary>
	public class CorAsyncData : SharedAsyncData
	{
		private string fComponentId;
		private string fCallerComponentId;
		private string fAsyncTxnTraceId;

		public CorAsyncData()
		{
		}

		/// <summary>
		/// The component id handed on to the async work ("Component ID" of its trace).
		/// </summary>
		public virtual string GetComponentId()
		{
			return fComponentId;
		}

		public virtual void SetComponentId(string componentId)
		{
			fComponentId = componentId;
		}

		/// <summary>
		/// The component id of the caller ("Caller Component ID" of the async trace).
		/// </summary>
		public virtual string GetCallerComponentId()
		{
			return fCallerComponentId;
		}

		public virtual void SetCallerComponentId(string callerComponentId)
		{
			fCallerComponentId = callerComponentId;
		}

		public virtual string GetAsyncTxnTraceId()
		{
			return fAsyncTxnTraceId;
		}

		public virtual void SetAsyncTxnTraceId(string asyncTxnTraceId)
		{
			fAsyncTxnTraceId = asyncTxnTraceId;
		}

		public override string ToString()
		{
			return "CorAsyncData[Corid=" + GetCorid() + ", FrontendTxnTraceId=" + GetFrontendTxnTraceId() + ", CallerTxnTraceId=" + GetCallerTxnTraceId() + ", CallerTimestamp=" + GetCallerTimestamp() + ", ComponentId=" + fComponentId + ", CallerComponentId=" + fCallerComponentId + ", AsyncTxnTraceId=" + fAsyncTxnTraceId + "]";
		}
	}
}
