/*
 * Application-level name helper: a single shared instance keeps one owner stack per thread and
 * forwards cross-process reads and writes to AppMapApplicationCrossProcessHelper. Owners are
 * AppDef instances made from a name alone, and the null owner is AppDef's null instance.
 */
namespace com.melsabex.introscope.appmap.agent.trace;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.appmap;

public class ApplicationNameHelper : AbstractStackBasedNameHelper
{
    internal class AnonymousClassThreadLocal : ThreadLocalGlue
    {
        /// <summary>
        /// Runs per thread on first read, so every thread starts with its own empty stack and
        /// getThreadLocalOwnerNameStack never returns null.
        /// </summary>
        protected override object initialValue()
        {
            return new StackGlue();
        }

        public AnonymousClassThreadLocal()
        {
        }
    }

    private static readonly ApplicationNameHelper kInstance;
    private static ThreadLocalGlue fApplicationNameStack;

    /// <summary>
    /// The constructor does not touch fApplicationNameStack, so creating kInstance before the
    /// thread-local is assigned does no harm. Code added to the constructor must not read that
    /// field.
    /// </summary>
    static ApplicationNameHelper()
    {
        kInstance = new ApplicationNameHelper();
        fApplicationNameStack = new AnonymousClassThreadLocal();
    }

    private ApplicationNameHelper()
    {
        AppMapApplicationCrossProcessHelper.getInstance();
    }

    public static ApplicationNameHelper getInstance()
    {
        return kInstance;
    }

    protected internal override StackGlue getThreadLocalOwnerNameStack()
    {
        return (StackGlue)fApplicationNameStack.getValue();
    }

    /// <summary>
    /// The owner argument is ignored and the whole current thread stack is written instead. After a
    /// pop, that stack already lacks the removed owner.
    /// </summary>
    protected internal override void setOwnerNameInCrossProcess(SharedCrossProcessData cache, IAppMapOwner owner)
    {
        AppMapApplicationCrossProcessHelper.getInstance().setCalledProcessOwners(cache, getThreadLocalOwnerNameStack());
    }

    protected internal override ListGlue getOwnerNamesInCrossProcess(SharedCrossProcessData cache)
    {
        return AppMapApplicationCrossProcessHelper.getInstance().getCallingProcessOwners(cache);
    }

    /// <summary>
    /// The last element of the calling-process list is the last remote owner. An empty or missing
    /// list gives null, which makes getCurrentOwnerList skip remote owners.
    /// </summary>
    protected internal override IAppMapOwner getLastRemoteOwnerInCrossProcess(SharedCrossProcessData cache)
    {
        ListGlue callingProcessOwners = AppMapApplicationCrossProcessHelper.getInstance().getCallingProcessOwners(cache);
        if (callingProcessOwners != null && !callingProcessOwners.isEmpty())
        {
            return (IAppMapOwner)callingProcessOwners.getValue(callingProcessOwners.size() - 1);
        }
        return null;
    }

    public override IAppMapOwner getNullOwner()
    {
        return AppDef.getNullInstance();
    }

    /// <summary>
    /// Only the name is used; data and isStartTrace do not affect the result.
    /// </summary>
    public override IAppMapOwner getOwnerFromData(string name, InvocationData data, bool isStartTrace)
    {
        return AppDef.getInstance(name);
    }

    public override void pushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner ownerName)
    {
        AppMapApplicationCrossProcessHelper.getInstance().setCalledProcessOwnersStringOnly(cache, ownerName.getName());
    }

    public override void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, IAppMapOwner ownerName)
    {
        AppMapApplicationCrossProcessHelper.getInstance().removeCalledProcessOwnersStringOnly(cache, ownerName.getName());
    }

    public override void popCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, string ownerName)
    {
        AppMapApplicationCrossProcessHelper.getInstance().removeCalledProcessOwnersStringOnly(cache, ownerName);
    }

    public override void lazyPushCurrentOwnerNameForCrossProcess(SharedCrossProcessData cache, ICallbackOnLazyPushOwnerName callback)
    {
        AppMapApplicationCrossProcessHelper.getInstance().setCalledProcessOwnersStringOnlyIfEmpty(cache, callback);
    }

    /// <summary>
    /// Clears only the calling thread's stack and always reports true.
    /// </summary>
    public override bool reset()
    {
        getThreadLocalOwnerNameStack().clear();
        return true;
    }
}
