using com.melsabex.util.adt;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The bounded LRU caches (the SQL agent's normalized statements among them) hold at most
	/// their size and evict the least recently used entry, also after a clear.
	/// </summary>
	public class LruCacheTests
	{
		[Fact]
		public void NonSyncLRUCacheRefilledAfterClearStaysWithinItsSize()
		{
			NonSyncLRUCache cache = new NonSyncLRUCache(2);
			cache.put("a", "A");
			cache.put("b", "B");
			cache.clear();
			cache.put("c", "C");
			cache.put("d", "D");
			cache.put("e", "E");
			Assert.Equal(2, cache.size());
			Assert.Null(cache.get_Renamed("c"));
			Assert.Equal("E", cache.get_Renamed("e"));
		}

		[Fact]
		public void FullCacheEvictsOnlyTheLeastRecentlyUsedEntry()
		{
			Cache cache = new Cache(3);
			cache.put("a", "A");
			cache.put("b", "B");
			cache.put("c", "C");
			cache.put("d", "D");
			cache.put("e", "E");
			Assert.Equal(3, cache.size());
			Assert.Null(cache.get_Renamed("a"));
			Assert.Null(cache.get_Renamed("b"));
			Assert.Equal("C", cache.get_Renamed("c"));
			Assert.Equal("D", cache.get_Renamed("d"));
		}
	}
}
