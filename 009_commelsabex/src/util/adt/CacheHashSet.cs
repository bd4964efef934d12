/*
 * Bounds a hash set: adding a new element once size has reached the limit first removes whichever
 * element the iterator returns first.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	public class CacheHashSet : HashSetGlue
	{
		/// <summary>
		/// Static, so all instances share it; each constructor call overwrites it.
		/// </summary>
		private static int sMaxErrorCacheSize;
		public CacheHashSet(int initialCapacity, int maxErrorCacheSize) : base(initialCapacity)
		{
			sMaxErrorCacheSize = maxErrorCacheSize;
		}
		
		public new bool add(System.Object o)
		{
			if (!contains(o) && size() >= sMaxErrorCacheSize)
			{
				var keyIterator = iterator();
				if (keyIterator.hasNext())
				{
					var key = keyIterator.next();
					remove(key);
				}
			}
			return base.add(o);
		}
	}
}
