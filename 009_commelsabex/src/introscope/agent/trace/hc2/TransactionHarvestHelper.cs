using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// Turns the transaction instances the tracers recorded (a start and an end instance per
	/// traced call, in call order) into a transaction trace: one component per call, its called
	/// components below it, with the call's parameters and the correlation parameters, wrapped in
	/// the business transaction component when the transaction was identified as one.
	/// </summary>
	public class TransactionHarvestHelper
	{
		public const bool fFragmentsCalledComponentsEnabledDefaultValue = false;

		/// <summary>Whether fragments report their called components (hot property).</summary>
		public static volatile bool fFragmentsCalledComponentsEnabled = fFragmentsCalledComponentsEnabledDefaultValue;

		/// <summary>The outbound cross-process parameters a trace carries.</summary>
		private static readonly string[] kCorrelationParameters = new string[] {SharedCrossProcessData.kTxnTraceId, SharedCrossProcessData.kCallerTxnTraceTd, SharedCrossProcessData.kFrontendTxnTraceId, SharedCrossProcessData.kAsyncTxnTraceId};

		private TransactionHarvestHelper()
		{
		}

		/// <summary>
		/// Builds and reports the trace of the transaction data ends, once the call that opened
		/// the transaction (its first start instance) ends, when a session filter wants it.
		/// </summary>
		public static void doHarvest(MelsabexTransactionStructure structure, IStackElement data)
		{
			ListGlue instances = data.getTransactionInstanceList();
			IAgent agent = structure.getAgent();
			if (instances == null || instances.size() == 0 || agent == null)
			{
				return;
			}
			MelsabexStartTransactionInstance first = instances.getValue(0) as MelsabexStartTransactionInstance;
			if (first == null || first.getData() != data)
			{
				return;
			}
			TransactionComponentData root = buildTrace(instances);
			TransactionCollectStatus status = data.getTransactionCollectionStatus();
			if (root == null || !(status.getDoTraceFlag() || FilterController.pessimisticLegacyFiltersExecute(root, status)))
			{
				return;
			}
			includeCorParams(root.getParameters(), agent.IAgent_getComponentTracer().getCrossProcessDataCache());
			if (!root.getResource().StartsWith(KBizDefConstants.kBizDomain))
			{
				TransactionComponentData business = buildBusinessTransactionComponent(root);
				if (business != null)
				{
					root = business;
				}
			}
			root.getParameters().put("Trace Type", "Normal");
			agent.IAgent_getTransactionTraceController().ITransactionTraceListener_reportTransaction(root);
		}

		/// <summary>
		/// Pairs each end instance with the open start instance on top: the call becomes a
		/// component holding the components of the calls made inside it. Null when no call ended.
		/// </summary>
		private static TransactionComponentData buildTrace(ListGlue instances)
		{
			StackGlue open = new StackGlue();
			ArrayListGlue topLevel = new ArrayListGlue();
			for (int i = 0; i < instances.size(); i++)
			{
				object instance = instances.getValue(i);
				if (instance is MelsabexStartTransactionInstance)
				{
					open.push(new OpenCall((MelsabexStartTransactionInstance) instance));
				}
				else if (instance is MelsabexEndTransactionInstance && !open.isEmpty())
				{
					OpenCall call = (OpenCall) open.pop();
					TransactionComponentData component = call.toComponent(((MelsabexEndTransactionInstance) instance).getDuration());
					if (open.isEmpty())
					{
						topLevel.add(component);
					}
					else
					{
						((OpenCall) open.peek()).fCalled.add(component);
					}
				}
			}
			return topLevel.size() == 0 ? null : (TransactionComponentData) topLevel.getValue(0);
		}

		/// <summary>Adds the correlation id and the outbound trace ids of data to parameters.</summary>
		public static void includeCorParams(MapGlue parameters, SharedCrossProcessData data)
		{
			if (parameters == null || data == null)
			{
				return;
			}
			string correlationId = data.getCorrelationID();
			if (!string.IsNullOrEmpty(correlationId))
			{
				parameters.put(SharedCrossProcessData.kCrossProcessDataKey, correlationId);
			}
			for (int i = 0; i < kCorrelationParameters.Length; i++)
			{
				string value_Renamed = data.getStringParamOut(kCorrelationParameters[i]);
				if (value_Renamed != null)
				{
					parameters.put(kCorrelationParameters[i], value_Renamed);
				}
			}
		}

		/// <summary>
		/// The trace wrapped in the component of the business transaction the current
		/// transaction was identified as; null when it was not identified as one.
		/// </summary>
		public static TransactionComponentData buildBusinessTransactionComponent(TransactionComponentData trace)
		{
			IBizTrx bizTrx = VirtualStack.getTransactionCache().getBizTrx();
			if (bizTrx == null)
			{
				return null;
			}
			return new TransactionComponentData(bizTrx.getBizFullName(), trace.getStartTime(), trace.getDuration(), new HashMapGlue(), new TransactionComponentData[] {trace});
		}

		/// <summary>A call whose start was seen and whose end is awaited.</summary>
		private sealed class OpenCall
		{
			private readonly MelsabexStartTransactionInstance fStart;
			internal readonly ArrayListGlue fCalled = new ArrayListGlue();

			internal OpenCall(MelsabexStartTransactionInstance start)
			{
				fStart = start;
			}

			internal TransactionComponentData toComponent(long duration)
			{
				IStackElement data = fStart.getData();
				IBlameTransactionElement element = fStart.getTransactionElement() as IBlameTransactionElement;
				string resource = element != null ? element.getComponentName() : data.getComponentName();
				HashMapGlue parameters = new HashMapGlue();
				data.addParameterCallbacks(parameters);
				TransactionComponentData[] called = new TransactionComponentData[fCalled.size()];
				fCalled.toArray(called);
				return new TransactionComponentData(resource, data.getWallClockStartTime(), duration, parameters, called);
			}
		}
	}
}
