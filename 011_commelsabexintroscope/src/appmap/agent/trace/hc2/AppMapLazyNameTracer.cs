/*
 * Variant of the application-name tracer that defers naming. On the first qualifying start in a
 * transaction, it registers a callback with the name helper instead of formatting the owner name
 * itself, and a per-transaction flag stops later starts from registering again. The first callback
 * formats the name, records it at the tracer index so finishTrace can pop it by name, and pushes
 * the agent triplet. The second callback, used from replay_crossProcess, does the same without an
 * index. Owner lookup during replay checks the parent owner first.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.activation;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.appmap;
using VirtualStack = com.melsabex.introscope.agent.blame.VirtualStack;

namespace com.melsabex.introscope.appmap.agent.trace.hc2
{
	public class AppMapLazyNameTracer : AppMapApplicationNameTracer, IOSGiClassPlugin
	{
		public AppMapLazyNameTracer() : base()
		{
		}

		public AppMapLazyNameTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			fTracingEnabled = !ITracerFactory_isShutoff();
			if (!fTracingEnabled) {
				return;
			}
			if (!isCrossProcessSupportRequired()) {
				return;
			}
			if (data.isTransactionAborted()) {
				return;
			}

			VirtualStack.TransactionCache tCache = VirtualStack.getTransactionCache();
			// The flag lives in the transaction cache, so every tracer in the transaction shares
			// it, including the base tracer's replay_crossProcess, which also sets it.
			if (!tCache.fHasAlreadyCheckedAppMapLazyName) {
				data.ensureCrossProcessCache();
				getNameHelper().lazyPushCurrentOwnerNameForCrossProcess(data.getSharedCrossProcessData(), new AnonymousClassICallbackOnLazyPushOwnerName(data, tracerIndex, this));
				tCache.fHasAlreadyCheckedAppMapLazyName = true;
			}
		}

		public override void replay_crossProcess(InvocationData data, SharedCrossProcessData cache)
		{
			// Acts only when the service does not require cross-process support globally, the case
			// where startTrace may have returned early without pushing.
			if (AppMapService.isCrossProcessSupportRequired()) {
				return;
			}
			VirtualStack.TransactionCache tCache = VirtualStack.getTransactionCache();
			if (!tCache.fHasAlreadyCheckedAppMapLazyName) {
				data.ensureCrossProcessCache();
				getNameHelper().lazyPushCurrentOwnerNameForCrossProcess(data.getSharedCrossProcessData(), new AnonymousClassICallbackOnLazyPushOwnerName1(data, this));
				tCache.fHasAlreadyCheckedAppMapLazyName = true;
			}
		}

		private class AnonymousClassICallbackOnLazyPushOwnerName : ICallbackOnLazyPushOwnerName
		{
			public AnonymousClassICallbackOnLazyPushOwnerName(InvocationData data, int tracerIndex, AppMapLazyNameTracer enclosingInstance)
			{
				InitBlock(data, tracerIndex, enclosingInstance);
			}

			private void  InitBlock(InvocationData data, int tracerIndex, AppMapLazyNameTracer enclosingInstance)
			{
				this.data = data;
				this.tracerIndex = tracerIndex;
				this.enclosingInstance = enclosingInstance;
			}

			InvocationData data;
			int tracerIndex;

			public AppMapLazyNameTracer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			private AppMapLazyNameTracer enclosingInstance;

			public virtual string getOwnerName() {
				string ownerName = Enclosing_Instance.formatParameterizedName(data);
				// Recording the name at tracerIndex is what lets finishTrace pop it later; if the
				// helper never calls back, no name is stored and finishTrace pops nothing.
				data.setComponentNameAt(ownerName, tracerIndex);
				AppMapApplicationNameTracer.pushAgentTriplet(Enclosing_Instance.getAgent(), data.getSharedCrossProcessData());
				return ownerName;
			}
		}

		private class AnonymousClassICallbackOnLazyPushOwnerName1 : ICallbackOnLazyPushOwnerName
		{
			public AnonymousClassICallbackOnLazyPushOwnerName1(InvocationData data, AppMapLazyNameTracer enclosingInstance)
			{
				InitBlock(data, enclosingInstance);
			}

			private void  InitBlock(InvocationData data, AppMapLazyNameTracer enclosingInstance)
			{
				this.data = data;
				this.enclosingInstance = enclosingInstance;
			}

			InvocationData data;

			public AppMapLazyNameTracer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			private AppMapLazyNameTracer enclosingInstance;

			/// <summary>
			/// No tracer index is known on this path, so the name is not recorded in the invocation
			/// data.
			/// </summary>
			public virtual string getOwnerName() {
				string ownerName = Enclosing_Instance.formatParameterizedName(data);
				AppMapApplicationNameTracer.pushAgentTriplet(Enclosing_Instance.getAgent(), data.getSharedCrossProcessData());				
				return ownerName;
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (!fTracingEnabled) {
				return;
			}
			if (!isCrossProcessSupportRequired()) {
				return;
			}
			
			string nameAtIndex = data.getComponentNameAt(tracerIndex);
			if (nameAtIndex != null) {
				// Pops by the recorded name string, not by an owner object as the base class does.
				getNameHelper().popCurrentOwnerNameForCrossProcess(data.getSharedCrossProcessData(), nameAtIndex);
			}
		}

		/// <summary>
		/// Checking the parent owner first means a nested call keeps the enclosing owner. For
		/// example, under parent A this returns A, so replay_startTrace sees no change and does not
		/// set AppMap.NewName.
		/// </summary>
		protected internal override IAppMapOwner getOwner(InvocationData data)
		{
			IAppMapOwner owner = getOwnerFromParent();
			if (owner != null && !owner.isNullInstance()) 
			{
				return owner;
			}
			owner = getOwnerFromInvocationObject(data);
			if (owner != null && !owner.isNullInstance()) 
			{
				return owner;
			}
			owner = getOwnerFromConfiguration();
			if (owner != null && !owner.isNullInstance()) 
			{
				return owner;
			}
			return null;
		}

		public override Type getPluginClass()
		{
			return typeof(AppMapLazyNameTracer);
		}

		public override string getName()
		{
			return typeof(AppMapLazyNameTracer).FullName;
		}
	}
}
