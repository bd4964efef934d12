/*
 * Owner name helper for business transaction components. Each thread keeps its own stack of
 * owners, while the cross-process slot holds a single called-process owner through
 * AppMapBtcCrossProcessHelper. One shared instance is created eagerly, and the first getInstance
 * call loads the support bean that identifies components. getOwnerFromData turns invocation data
 * into a real, delayed or null business definition owner; AppMapBtcPostParamTracer later replaces
 * delayed ones.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using SharedCrossProcessData = com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData;
	using IBizDefSupportBean = com.melsabex.introscope.spec.agent.beans.bizdef.IBizDefSupportBean;
	using IBizTrx = com.melsabex.introscope.spec.agent.bizdef.IBizTrx;
	using BizDef = com.melsabex.introscope.appmap.agent.BizDef;
	using IAppMapOwner = com.melsabex.introscope.spec.server.appmap.IAppMapOwner;
	using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
	using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
	using StackGlue = com.melsabex.dotnetglue.java.util.StackGlue;

	public class BtcNameHelper : AbstractStackBasedNameHelper
	{
		private static readonly BtcNameHelper kInstance = new BtcNameHelper();

		private volatile IBizDefSupportBean fBizDefSupport;
		private volatile bool fIsOldMode;

		private BtcNameHelper()
		{
			// Creates the cross-process helper singleton along with this one.
			AppMapBtcCrossProcessHelper.getInstance();
		}

		public static BtcNameHelper getInstance(IAgent agent)
		{
			// Double-checked locking on the volatile field. Only the first caller's agent is used
			// to load the support bean and read old mode; agents passed later are ignored.
			if (kInstance.fBizDefSupport == null)
			{
				lock (kInstance)
				{
					if (kInstance.fBizDefSupport == null)
					{
						kInstance.fBizDefSupport = (IBizDefSupportBean) agent.IAgent_getTracerAdministrator().loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
						kInstance.fIsOldMode = agent.IAgent_getComponentTracer().isAgentOldMode();
					}
				}
			}
			return kInstance;
		}

		private static ThreadLocalGlue fStack = new AnonymousClassThreadLocal();

		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			/// <summary>
			/// Each thread gets its own empty stack on first access, so pushes on one thread are
			/// not seen by another.
			/// </summary>
			protected override object initialValue()
			{
				return new StackGlue();
			}
		}

		protected internal override StackGlue getThreadLocalOwnerNameStack()
		{
			return (StackGlue) fStack.getValue();
		}

		protected internal override void setOwnerNameInCrossProcess(SharedCrossProcessData cache, IAppMapOwner owner)
		{
			AppMapBtcCrossProcessHelper.getInstance().setCalledProcessOwner(cache, owner);
		}

		protected internal override ListGlue getOwnerNamesInCrossProcess(SharedCrossProcessData cache)
		{
			return AppMapBtcCrossProcessHelper.getInstance().getCallingProcessOwners(cache);
		}

		public override IAppMapOwner getNullOwner()
		{
			return BizDef.getNullInstance();
		}

		protected internal override IAppMapOwner getLastRemoteOwnerInCrossProcess(SharedCrossProcessData cache)
		{
			// Unlike getOwnerNamesInCrossProcess, this reads the list kept by
			// AppMapApplicationCrossProcessHelper; a missing or empty list gives null.
			ListGlue callingProcessOwners = AppMapApplicationCrossProcessHelper.getInstance().getCallingProcessOwners(cache);
			if (callingProcessOwners != null && !callingProcessOwners.isEmpty())
			{
				 return (IAppMapOwner) callingProcessOwners.getValue(callingProcessOwners.size() - 1);
			}
			return null;
		}

		public override IAppMapOwner getOwnerFromData(string name, InvocationData data, bool isStartTrace)
		{
			if (data != null)
			{
				// A component found by the support bean becomes a concrete owner. Otherwise, a
				// flag "introscope.agent.bizDefIdentified" set to false yields the delayed owner.
				// Null data, an absent flag or a true flag all yield the null owner.
				IBizTrx rbc = fBizDefSupport.getBusinessTransactionComponent(data, isStartTrace);
				if (rbc != null)
				{
					return BizDef.getInstance(rbc);
				}

				BooleanGlue bizDefIdentified = (BooleanGlue) data.get_Renamed("introscope.agent.bizDefIdentified");
				if (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kFalse))
				{
					return BizDef.getDelayedInstance();
				}
			}

			return BizDef.getNullInstance();
		}

		public override void pushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner ownerName)
		{
			AppMapBtcCrossProcessHelper.getInstance().setCalledProcessOwner(cache, ownerName);
		}

		public override void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner owner)
		{
			// The slot holds one owner, so popping clears it whatever owner is passed.
			AppMapBtcCrossProcessHelper.getInstance().setCalledProcessOwner(cache, null);
		}

		public override void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, string owner)
		{
			// The slot stores one owner object and no names, so removal by name and lazy push both
			// throw NotSupportedException.
			throw new System.NotSupportedException("Cannot remove a owner by name from a Business Transaction Component Cross Process cache slot");
		}

		public override void lazyPushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, ICallbackOnLazyPushOwnerName callback)
		{
			throw new System.NotSupportedException("Cannot add lazily a owner to a Business Transaction Component Cross Process cache slot");
		}

		public override bool reset()
		{
			// Clears only the calling thread's owner stack.
			getThreadLocalOwnerNameStack().clear();
			return true;
		}
	}

}
