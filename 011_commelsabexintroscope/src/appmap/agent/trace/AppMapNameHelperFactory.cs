/*
 * Picks the owner name helper for an owner type string. Null or "Application" gives the
 * ApplicationNameHelper singleton, and "BusinessTransactionComponent" gives BtcNameHelper, which
 * binds to the given agent on its first use. Any other string gets a new fallback helper on each
 * call. That helper's lookups return a fixed "<Unknown: Error in Configuration>" owner and its
 * push and pop calls do nothing, so a misconfigured type still yields a visible owner name.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using SharedCrossProcessData = com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using IOwnerRepository = com.melsabex.introscope.spec.agent.beans.appmap.IOwnerRepository;
	using AppDef = com.melsabex.introscope.appmap.agent.AppDef;
	using IAppMapOwner = com.melsabex.introscope.spec.server.appmap.IAppMapOwner;

	public class AppMapNameHelperFactory
	{
		private static readonly IAppMapOwner kUnknowErrorInConfiguration = AppDef.getInstance("<Unknown: Error in Configuration>");

		public static IAppMapNameHelper getNameHelper(IAgent agent, string ownerType)
		{
			if (ownerType == null || "Application".Equals(ownerType))
			{
				// The agent is not used for application owners; only BtcNameHelper needs it, to
				// load its support bean.
				return ApplicationNameHelper.getInstance();
			}
			else if ("BusinessTransactionComponent".Equals(ownerType))
			{
				return BtcNameHelper.getInstance(agent);
			}
			else
			{

				// just in case something goes wrong.
				return new IAppMapNameHelperAnonymousHelper();
			}
		}

		/// <summary>
		/// Reads the application helper's current owner directly, independent of any owner type
		/// string.
		/// </summary>
		public static IAppMapOwner getCurrentApplicationOwner()
		{
			return ApplicationNameHelper.getInstance().protectedGetCurrentOwnerName();
		}

		private class IAppMapNameHelperAnonymousHelper : IAppMapNameHelper
		{
			public  IAppMapNameHelperAnonymousHelper()
			{
			}


			public virtual IAppMapOwner getOwnerNameByClassloader(Type clazz)
			{
				return kUnknowErrorInConfiguration;
			}

			public virtual void setCurrentOwnerNameByClassLoader(Type clazz, IAppMapOwner appName)
			{
			}

			public virtual IAppMapOwner getNullOwner()
			{
				return AppDef.getNullInstance();
			}

			public virtual IAppMapOwner getOwnerFromData(string name, InvocationData data, bool isStartTrace)
			{
				return kUnknowErrorInConfiguration;
			}

			public virtual IOwnerRepository getCurrentOwnerList(SharedCrossProcessData cache)
			{
				return AOwnerRepository.getInstance();
			}


			public virtual void popCurrentOwnerName(SharedCrossProcessData cache)
			{
			}


			public virtual void pushCurrentOwnerName(SharedCrossProcessData cache, IAppMapOwner owner)
			{
			}

			/// <summary>
			/// Returns the application null owner (AppDef), not the business definition one,
			/// because this helper keeps no stack.
			/// </summary>
			public virtual IAppMapOwner peekCurrentOwnerName()
			{
				return getNullOwner();
			}




			public virtual void pushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner ownerName)
			{
			}

			public virtual void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner owner)
			{
			}

			/// <summary>
			/// Returns false, unlike BtcNameHelper, whose reset clears its thread's stack and
			/// returns true.
			/// </summary>
			public virtual bool reset()
			{
				return false;
			}

			public virtual void lazyPushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, ICallbackOnLazyPushOwnerName callback)
			{
			}

			public virtual void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, string removedOwner)
			{
			}
		}
	}

}
