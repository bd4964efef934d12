/*
 * A cache entry that also links to another entry, forming a chain; next is set once and the
 * inherited writeExternal doesn't write it.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.rave.agent.ds.classmonitor
{
	public class ClassCacheEntryListNode:ClassCacheEntry
	{
		private const long serialVersionUID = 1L;
		
		private ClassCacheEntry next;
		
		
		public ClassCacheEntryListNode(sbyte[] digest, long size, ClassLoaderGlue loader, ClassCacheEntry next):base(digest, size, loader)
		{
			this.next = next;
		}
		
		
		public virtual ClassCacheEntry getNext()
		{
			return next;
		}
	}
}
