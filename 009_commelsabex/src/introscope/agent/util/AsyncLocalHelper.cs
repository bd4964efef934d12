using System;
using System.Threading;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.util
{
	/// <summary>
	/// Async-local slots that carry a request's correlation data into the tasks it starts: the
	/// request's cross-process data, its shared ids, the caller's trace id and timestamp read
	/// from the incoming header, and the start time of the first frontend on the flow.
	/// </summary>
	public class AsyncLocalHelper
	{
		public static readonly AsyncLocal<SharedCrossProcessData> corIDAsyncLocal = new AsyncLocal<SharedCrossProcessData>();
		public static readonly AsyncLocal<SharedAsyncData> sharedAsyncLocal = new AsyncLocal<SharedAsyncData>();
		public static readonly AsyncLocal<string> callerTxnTraceIdFromHeaderAsyncLocal = new AsyncLocal<string>();
		private static readonly AsyncLocal<string> sCallerTimestampFromHeaderAsyncLocal = new AsyncLocal<string>();
		public static readonly AsyncLocal<long> firstFrontendStartTime = new AsyncLocal<long>();

		/// <summary>
		/// Where async-local values do not flow, the first frontend's invocation is shared with
		/// the later tracers instead; they flow on this runtime, so it is off.
		/// </summary>
		public static bool useSharedTopComponent = false;
		public static InvocationData sharedTopComponent = null;

		private AsyncLocalHelper()
		{
		}

		private static SharedCrossProcessData getCache(InvocationData data)
		{
			SharedCrossProcessData cache = data == null ? null : data.getSharedCrossProcessData();
			return cache != null ? cache : CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
		}

		private static void debug(IModuleFeedbackChannel logger, Module module, string message)
		{
			if (logger != null && logger.isDebugEnabled())
			{
				logger.debug(module + ": " + message);
			}
		}

		/// <summary>
		/// Keeps the caller's trace id and timestamp, which the correlation header just read
		/// put into the current cross-process data, for the request's async flow.
		/// </summary>
		public static void SetCallerInfoFromHeaderAsyncLocal(InvocationData data, IModuleFeedbackChannel logger, Module module)
		{
			SharedCrossProcessData cache = getCache(data);
			if (cache == null)
			{
				return;
			}
			callerTxnTraceIdFromHeaderAsyncLocal.Value = cache.getStringParamIn(SharedCrossProcessData.kTxnTraceId);
			sCallerTimestampFromHeaderAsyncLocal.Value = cache.getStringParamIn(SharedCrossProcessData.kCallerTimestampKey);
			debug(logger, module, "caller info from header: TxnTraceId=" + callerTxnTraceIdFromHeaderAsyncLocal.Value + ", CallerTimestamp=" + sCallerTimestampFromHeaderAsyncLocal.Value);
		}

		/// <summary>
		/// Puts the caller info kept by <see cref="SetCallerInfoFromHeaderAsyncLocal"/> into the
		/// given cross-process data, once: the kept values are cleared.
		/// </summary>
		public static void ConsumeCallerInfoFromHeaderAsyncLocal(SharedCrossProcessData cache, IModuleFeedbackChannel logger, Module module)
		{
			string callerTxnTraceId = callerTxnTraceIdFromHeaderAsyncLocal.Value;
			string callerTimestamp = sCallerTimestampFromHeaderAsyncLocal.Value;
			if (cache == null || callerTxnTraceId == null)
			{
				return;
			}
			cache.addParamIn(SharedCrossProcessData.kTxnTraceId, callerTxnTraceId);
			if (callerTimestamp != null)
			{
				cache.addParamIn(SharedCrossProcessData.kCallerTimestampKey, callerTimestamp);
			}
			callerTxnTraceIdFromHeaderAsyncLocal.Value = null;
			sCallerTimestampFromHeaderAsyncLocal.Value = null;
			debug(logger, module, "caller info from header consumed: TxnTraceId=" + callerTxnTraceId);
		}

		/// <summary>
		/// Publishes the request's cross-process data and its ids to the async flow, and the
		/// start time of the first frontend on it.
		/// </summary>
		public static void SetGlobalAsyncLocalData(InvocationData data, IModuleFeedbackChannel logger, Module module)
		{
			SharedCrossProcessData cache = getCache(data);
			if (cache == null)
			{
				return;
			}
			corIDAsyncLocal.Value = cache;
			SharedAsyncData shared = new SharedAsyncData();
			shared.SetCorid(cache.getCorrelationID());
			string frontendTxnTraceId = cache.getStringParamOut(SharedCrossProcessData.kFrontendTxnTraceId);
			shared.SetFrontendTxnTraceId(frontendTxnTraceId != null ? frontendTxnTraceId : cache.getStringParamOut(SharedCrossProcessData.kTxnTraceId));
			shared.SetCallerTxnTraceId(cache.getStringParamIn(SharedCrossProcessData.kTxnTraceId));
			shared.SetCallerTimestamp(cache.getStringParamIn(SharedCrossProcessData.kCallerTimestampKey));
			sharedAsyncLocal.Value = shared;
			if (firstFrontendStartTime.Value <= 0 && data != null)
			{
				firstFrontendStartTime.Value = data.getWallClockStartTime();
			}
			debug(logger, module, "async local data set: " + shared);
		}

		private static SharedAsyncData getOrCreateShared()
		{
			SharedAsyncData shared = sharedAsyncLocal.Value;
			if (shared == null)
			{
				shared = new SharedAsyncData();
				sharedAsyncLocal.Value = shared;
			}
			return shared;
		}

		/// <summary>Makes the given async trace id and timestamp the caller info of the flow's later calls.</summary>
		public static void UpdateAsyncCallerInfo(string callerTimestamp, string callerTxnTraceId, IModuleFeedbackChannel logger, Module module)
		{
			SharedAsyncData shared = getOrCreateShared();
			shared.SetCallerTimestamp(callerTimestamp);
			shared.SetCallerTxnTraceId(callerTxnTraceId);
			debug(logger, module, "async caller info updated: " + shared);
		}

		/// <summary>Makes the given trace id the frontend trace id of the flow.</summary>
		public static void UpdateFrontTxnTraceId(string frontendTxnTraceId, IModuleFeedbackChannel logger, Module module)
		{
			getOrCreateShared().SetFrontendTxnTraceId(frontendTxnTraceId);
			debug(logger, module, "frontend TxnTraceId updated: " + frontendTxnTraceId);
		}

		/// <summary>
		/// Whether a tracer should stay off: its probe's class is one of the comma separated
		/// classes it serves only on .NET 5 or later, and the runtime is older.
		/// </summary>
		public static bool shouldSkipTracerForNet5(string classNamesOnlyForNet5, ProbeIdentification probe, IAgent agent, Module module)
		{
			if (string.IsNullOrEmpty(classNamesOnlyForNet5) || probe == null || Environment.Version.Major >= 5)
			{
				return false;
			}
			string className = probe.getProbeClassName();
			foreach (string name in classNamesOnlyForNet5.Split(','))
			{
				if (name.Trim().Length > 0 && name.Trim().Equals(className))
				{
					debug(agent == null ? null : agent.IAgent_getModuleFeedback(), module, "skipped before .NET 5: " + className);
					return true;
				}
			}
			return false;
		}
	}
}
