namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// The correlation ids of the current request that flow with its async-local context into
	/// the tasks it starts: the correlation id, the frontend's trace id and the caller's trace id
	/// and timestamp. A null value means the request did not carry it.
	/// </summary>
	public class SharedAsyncData
	{
		private string fCorid;
		private string fFrontendTxnTraceId;
		private string fCallerTxnTraceId;
		private string fCallerTimestamp;

		public SharedAsyncData()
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

		public override string ToString()
		{
			return "SharedAsyncData[Corid=" + fCorid + ", FrontendTxnTraceId=" + fFrontendTxnTraceId + ", CallerTxnTraceId=" + fCallerTxnTraceId + ", CallerTimestamp=" + fCallerTimestamp + "]";
		}
	}
}
