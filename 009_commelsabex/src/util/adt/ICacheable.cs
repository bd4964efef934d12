/*
 * Declares callbacks for being added to or removed from a NotifyingCache.
 */
namespace com.melsabex.util.adt
{
    public interface ICacheable
    {
        void ICacheable_addedToCache(NotifyingCache cache);

        void ICacheable_removedFromCache(NotifyingCache cache);
    }
}
