/*
 * Hands out dictionaries whose behaviour is picked by an integer type code, through one shared
 * instance held in a static field.
 */
using System.Collections;

namespace com.melsabex.util.adt
{
	public class CacheManager
	{
		public const int TYPE_NORMAL = 0;
		public const int TYPE_WEAK   = 1;
		public const int TYPE_LIMIT  = 2;
		public const int TYPE_OFF    = 3;
		
		public IDictionary createDictionary(int type)
		{
			return createDictionary(type, 0);
		}
		
		public IDictionary createDictionary(int type, int sz)
		{
			// Any code other than the three checked falls through to a plain Hashtable, and the
			// size only reaches the capped variant.
			if (type == TYPE_OFF)
				return new EmptyDictionary();
			if (type == TYPE_WEAK)
				return new MapGlueToIDictionaryWrapper(new com.melsabex.dotnetglue.java.util.WeakHashMapGlue());
			if (type == TYPE_LIMIT)
				return new CappedDictionary(sz);
			return new Hashtable();
		}
		
		public static CacheManager singletonInstance()
		{
			return gSingleton;
		}
		
		private static readonly CacheManager gSingleton = new CacheManager();
	}
}
