/*
 * Keeps one shared instance, built in the static constructor, which hooks two callbacks into
 * SharedCrossProcessData. One adds a CallerTimestamp parameter to outgoing cross-process data, and
 * the other removes NBThreadTxn during post-cross-process cleanup. Platform helpers are added and
 * removed under a lock on the instance. Lookup copies the set under that lock and then, outside
 * it, returns the first helper whose isValidForPlatform answers 0, or null if none does.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.introscope.agent.transactiontrace
{
	public class CrossProcessDataHelper:ICrossProcessDataManager
	{
		private SetGlue helpers;
		/// <summary>
		/// Set to true on the first register and never reset, even when unregister empties the set.
		/// It lets lookups skip the lock while nothing has ever been registered.
		/// </summary>
		private volatile bool hasAnyHelpers;
		
		private static CrossProcessDataHelper instance;
		
		public virtual IPlatformCrossProcessDataHelper getValidEjbCrossProcessHelper()
		{
			SetGlue helpersList = null;
			if (hasAnyHelpers)
			{
				lock (this)
				{
					if (hasAnyHelpers)
					{
						// The copy is taken inside the lock so iteration can run unlocked while
						// register or unregister change the live set. Because the flag never
						// returns to false, this second check passes whenever the first did.
						helpersList = new HashSetGlue(helpers);
					}
				}
				
				int result;
				bool foundMatchingHelper = false;
				IteratorGlue iter = helpersList.iterator();
				// HashSet order is not defined, so if several helpers answer 0, which one is
				// returned is not fixed.
				while (iter.hasNext() && !foundMatchingHelper)
				{
					IPlatformCrossProcessDataHelper helper = (IPlatformCrossProcessDataHelper) iter.next();
					result = helper.isValidForPlatform();
					if (result == 0)
					{
						return helper;
					}
				}
			}
			return null;
		}
		
		public virtual void  register(IPlatformCrossProcessDataHelper helper)
		{
			lock (this)
			{
				// The set is created lazily on first use. Adding a helper that is already present
				// leaves it unchanged.
				if (helpers == null)
				{
					helpers = new HashSetGlue();
				}
				helpers.add(helper);
				hasAnyHelpers = true;
			}
		}
		
		public virtual void  unregister(IPlatformCrossProcessDataHelper helper)
		{
			lock (this)
			{
				if (helpers != null)
				{
					helpers.remove(helper);
				}
			}
		}
		
		/// <summary> Constructs a new CrossProcessDataManager.
		/// </summary>
		public CrossProcessDataHelper()
		{
			hasAnyHelpers = false;
			// Every construction adds another pair of callbacks. The static constructor makes the
			// shared instance, which provides one pair.
			SharedCrossProcessData.addCrossProcessDataCallback(new AnonymousClassICrossProcessDataCallBack(this));
			
			SharedCrossProcessData.addPostCrossProcessCallback(new AnonymousClassIPostCrossProcessCallBack(this));
		}

		private class AnonymousClassICrossProcessDataCallBack:SharedCrossProcessData.ICrossProcessDataCallBack
		{
			private CrossProcessDataHelper enclosingInstance;
			public CrossProcessDataHelper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public AnonymousClassICrossProcessDataCallBack(CrossProcessDataHelper enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CrossProcessDataHelper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			/* (non-Javadoc)
			* @see com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData.ICrossProcessDataCallBack#prepareOptionalParameters(com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData)
			*/
			public virtual void  prepareOptionalParameters(SharedCrossProcessData data)
			{
				// Stores the current time as a decimal count of milliseconds.
				LongGlue timeStampLong = new LongGlue(SystemGlue.currentTimeMillis());
				data.addParamOut("CallerTimestamp", timeStampLong.ToString());
			}
		}

		private class AnonymousClassIPostCrossProcessCallBack:SharedCrossProcessData.IPostCrossProcessCallBack
		{
			private CrossProcessDataHelper enclosingInstance;
			public CrossProcessDataHelper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public AnonymousClassIPostCrossProcessCallBack(CrossProcessDataHelper enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(CrossProcessDataHelper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			/* (non-Javadoc)
			* @see com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData.IPostCrossProcessCallBack#postCrossProcessCleanup(com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData)
			*/
			public virtual void  postCrossProcessCleanup(SharedCrossProcessData data)
			{
				// Drops this outgoing key when cross-process cleanup runs, so it is not sent again
				// on a later call.
				data.removeParamOut("NBThreadTxn");
			}
		}
		
		static CrossProcessDataHelper()
		{
			instance = new CrossProcessDataHelper();
		}
		
		/// <summary> Method used to get the singleton instance of the
		/// CrossProcessDataManager.
		/// 
		/// </summary>
		/// <returns> The singleton instance of CrossProcessDataManager.
		/// </returns>
		public static CrossProcessDataHelper getInstance()
		{
			return instance;
		}
	}
}
