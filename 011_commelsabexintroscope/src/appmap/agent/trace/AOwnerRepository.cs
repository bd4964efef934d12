/*
 * Holds one snapshot of the app map owners seen for a trace: a local owner list, a remote owner
 * list and the last remote owner. Both lists start null and are created on the first get. The
 * setters store the given list itself, not a copy.
 */
namespace com.melsabex.introscope.appmap.agent.trace;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.appmap;

internal sealed class AOwnerRepository : IOwnerRepository
{
    private AOwnerRepository()
    {
    }

    /// <summary>
    /// This is not a singleton: each call returns a fresh, empty repository.
    /// </summary>
    public static AOwnerRepository getInstance()
    {
        return new AOwnerRepository();
    }

    public ListGlue getCurrentLocalOwners()
    {
        if (fLocalOwners == null)
        {
            fLocalOwners = new ArrayListGlue();
        }
        return fLocalOwners;
    }

    public ListGlue getCurrentRemoteOwners()
    {
        if (fRemoteOwners == null)
        {
            fRemoteOwners = new ArrayListGlue();
        }
        return fRemoteOwners;
    }

    /// <summary>
    /// Returns true when each list is either null or empty, which is the same as neither
    /// hasLocalOwners nor hasRemoteOwners being true.
    /// </summary>
    public bool isEmpty()
    {
        return (fLocalOwners == null && fRemoteOwners == null) || ((fLocalOwners == null && fRemoteOwners != null && fRemoteOwners.isEmpty()) || ((fRemoteOwners == null && fLocalOwners != null && fLocalOwners.isEmpty()) || ((fLocalOwners != null && fLocalOwners.isEmpty() && fRemoteOwners != null && fRemoteOwners.isEmpty()))));
    }

    public IAppMapOwner getLastRemoteOwner()
    {
        // Stores the null application owner on first read. After this call, hasLastRemoteOwner
        // returns true even if no owner was ever set.
        if (fLastremoteOwner == null)
        {
            fLastremoteOwner = AppDef.getNullInstance();
        }
        return fLastremoteOwner;
    }

    public void setLastRemoteOwner(IAppMapOwner owner)
    {
        fLastremoteOwner = owner;
    }

    public bool hasLastRemoteOwner()
    {
        return fLastremoteOwner != null;
    }

    public bool hasLocalOwners()
    {
        return fLocalOwners != null && fLocalOwners.size() > 0;
    }

    public bool hasRemoteOwners()
    {
        return fRemoteOwners != null && fRemoteOwners.size() > 0;
    }

    public void setCurrentLocalOwners(ListGlue value)
    {
        fLocalOwners = value;
    }

    public void setCurrentRemoteOwners(ListGlue value)
    {
        fRemoteOwners = value;
    }

    private ListGlue fLocalOwners;
    private ListGlue fRemoteOwners;
    private IAppMapOwner fLastremoteOwner;
}
