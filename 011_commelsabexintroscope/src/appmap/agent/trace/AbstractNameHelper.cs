/*
 * Base for helpers that track which app map owner is current on a thread and mirror it into shared
 * cross-process data. getCurrentOwnerList combines the remote owners read from that cache with the
 * locally held owner names into a new repository. pushCurrentOwnerName and popCurrentOwnerName
 * update local state first and then the cross-process copy. Subclasses supply the storage through
 * the protected abstract members and decide how owners are built from names.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.appmap;


namespace com.melsabex.introscope.appmap.agent.trace
{
    public abstract class AbstractNameHelper : IAppMapNameHelper
    {
        protected internal static readonly object kBootstrapClassloaderKey = "bootstrapClassloaderKey";

        /// <summary>
        /// Remote owners are recorded only when a last remote owner exists. Empty or null lists are
        /// never stored, so the repository's lists stay null and are created lazily on access.
        /// </summary>
        public virtual IOwnerRepository getCurrentOwnerList(SharedCrossProcessData cache)
        {
            IOwnerRepository instance = AOwnerRepository.getInstance();
            IAppMapOwner appMapOwner = this.getLastRemoteOwnerInCrossProcess(cache);
            if (appMapOwner != null)
            {
                instance.setLastRemoteOwner(appMapOwner);
                ListGlue appOwnerNames = this.getOwnerNamesInCrossProcess(cache);
                if (appOwnerNames != null && !appOwnerNames.isEmpty())
                    instance.setCurrentRemoteOwners(appOwnerNames);
            }
            // For stack-based helpers this is the thread's live stack, so later pushes or pops
            // show up in the returned repository.
            ListGlue ownerNames = this.protectedGetCurrentOwnerNames();
            if (ownerNames != null && !ownerNames.isEmpty())
                instance.setCurrentLocalOwners(ownerNames);
            return instance;
        }

        protected internal abstract void setCurrentOwnerName(IAppMapOwner owner);

        protected internal abstract IAppMapOwner protectedGetCurrentOwnerName();

        protected internal abstract ListGlue protectedGetCurrentOwnerNames();

        protected internal abstract IAppMapOwner unsetCurrentOwnerName();

        protected internal abstract void setOwnerNameInCrossProcess(SharedCrossProcessData cache, IAppMapOwner owner);

        protected internal abstract ListGlue getOwnerNamesInCrossProcess(SharedCrossProcessData cache);

        protected internal abstract IAppMapOwner getLastRemoteOwnerInCrossProcess(SharedCrossProcessData cache);

        public abstract void lazyPushCurrentOwnerNameForCrossProcess(SharedCrossProcessData param1, ICallbackOnLazyPushOwnerName param2);

        public virtual void pushCurrentOwnerName(SharedCrossProcessData cache, IAppMapOwner appName)
        {
            this.setCurrentOwnerName(appName);
            this.setOwnerNameInCrossProcess(cache, appName);
        }

        public abstract void pushCurrentOwnerNameForCrossProcess(SharedCrossProcessData param1, IAppMapOwner param2);

        /// <summary>
        /// Passes whatever unsetCurrentOwnerName returns to the cross-process update: the owner
        /// that is now current, or null when none remains.
        /// </summary>
        public virtual void popCurrentOwnerName(SharedCrossProcessData cache)
        {
            IAppMapOwner appMapOwner = this.unsetCurrentOwnerName();
            this.setOwnerNameInCrossProcess(cache, appMapOwner);
        }

        public abstract void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData param1, IAppMapOwner param2);

        public abstract void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData param1, string param2);

        public virtual IAppMapOwner peekCurrentOwnerName()
        {
            IAppMapOwner appMapOwner = this.protectedGetCurrentOwnerName();
            return appMapOwner;
        }

        public abstract bool reset();

        public abstract IAppMapOwner getNullOwner();

        public abstract IAppMapOwner getOwnerFromData(string param1, InvocationData param2, bool param3);
    }
}
