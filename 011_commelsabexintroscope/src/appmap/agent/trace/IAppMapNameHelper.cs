/*
 * Declares the contracts for tracking the current application owner while tracing. Owners are
 * pushed and popped against a SharedCrossProcessData cache, or pushed lazily with the name
 * supplied by a callback. A separate helper exchanges owners between calling and called processes.
 */
using System;
using IOwnerRepository = com.melsabex.introscope.spec.agent.beans.appmap.IOwnerRepository;
using SharedCrossProcessData = com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData;
using IAppMapOwner = com.melsabex.introscope.spec.server.appmap.IAppMapOwner;
using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
namespace com.melsabex.introscope.appmap.agent.trace
{
	
	public interface IAppMapNameHelper
	{
		/// <summary> Operations to push and pop the owner name on the appropriate thread local stack
		/// 
		/// </summary>
		
		IOwnerRepository getCurrentOwnerList(SharedCrossProcessData cache);

        // owner name is passed in as owner option
        void pushCurrentOwnerName(SharedCrossProcessData cache, IAppMapOwner owner);
        void pushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner ownerName);
        /// <summary>
        /// Two overloads remove a cross-process owner: one takes the owner object and the other a
        /// plain name string.
        /// </summary>
        void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner removedOwner);
		void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, System.String removedOwner);
		/// <summary>
		/// Takes a callback instead of a name, so the owner name comes from
		/// ICallbackOnLazyPushOwnerName.getOwnerName.
		/// </summary>
		void  lazyPushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, ICallbackOnLazyPushOwnerName callback);
		void  popCurrentOwnerName(SharedCrossProcessData cache);

        IAppMapOwner getNullOwner();
        IAppMapOwner getOwnerFromData(System.String name, InvocationData data, bool isStartTrace);
        IAppMapOwner peekCurrentOwnerName();
        bool reset();		
	}
	
	public interface ICallbackOnLazyPushOwnerName
	{
        System.String getOwnerName();
	}
	
	public interface IOwnerCrossProcessHelper
	{
		void  setCalledProcessOwner(SharedCrossProcessData cache, IAppMapOwner owner);
		/// <summary>
		/// Several called-process owners are passed together as one ListGlue, and the calling
		/// side's owners are read back as a ListGlue as well.
		/// </summary>
		void  setCalledProcessOwners(SharedCrossProcessData cache, ListGlue owners);
		ListGlue getCallingProcessOwners(SharedCrossProcessData cache);
	}
}
