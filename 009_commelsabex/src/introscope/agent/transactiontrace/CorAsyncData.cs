namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// The correlation ids of an async call, taken on the calling thread when the call starts, so
	/// that the continuation (which may run elsewhere, later) can link its metrics and trace back
	/// to the caller.
	/// </summary>
	public class CorAsyncData
	{
		private string fCorid;
		private string fFrontendTxnTraceId;
		private string fCallerTxnTraceId;
		private string fCallerTimestamp;
		private string fComponentId;
		private string fCallerComponentId;
		private string fAsyncTxnTraceId;

		public CorAsyncData()
		{
		}

		public virtual string GetCorid()
		{
			return fCorid;
		}

		public virtual void SetCorid(string corid)
		{
			fCorid = corid;
		}

		public virtual string GetFrontendTxnTraceId()
		{
			return fFrontendTxnTraceId;
		}

		public virtual void SetFrontendTxnTraceId(string frontendTxnTraceId)
		{
			fFrontendTxnTraceId = frontendTxnTraceId;
		}

		public virtual string GetCallerTxnTraceId()
		{
			return fCallerTxnTraceId;
		}

		public virtual void SetCallerTxnTraceId(string callerTxnTraceId)
		{
			fCallerTxnTraceId = callerTxnTraceId;
		}

		public virtual string GetCallerTimestamp()
		{
			return fCallerTimestamp;
		}

		public virtual void SetCallerTimestamp(string callerTimestamp)
		{
			fCallerTimestamp = callerTimestamp;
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
			return "CorAsyncData[Corid=" + fCorid + ", FrontendTxnTraceId=" + fFrontendTxnTraceId + ", CallerTxnTraceId=" + fCallerTxnTraceId + ", CallerTimestamp=" + fCallerTimestamp + ", ComponentId=" + fComponentId + ", CallerComponentId=" + fCallerComponentId + ", AsyncTxnTraceId=" + fAsyncTxnTraceId + "]";
		}
	}
}
