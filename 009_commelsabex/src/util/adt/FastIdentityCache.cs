using System;
using com.melsabex.util.adt.identityMap;

namespace com.melsabex.util.adt
{
	/// <summary> A fast cache based on identity of key objects. Lots of aliasing is possible, as you need to make a new
	/// cache or clear the old one in order to flush any maps.
	/// </summary>
	public class FastIdentityCache
	{
		public FastIdentityCache(int size)
		{
			initMaps();
            // There are two generations of size/2 each, and sizes below 2 still give 1. Example: a
            // size of 10 gives 5, and 7 gives 3, so size() reports 6.
            mapSize = size / 2 < 1 ? 1 : size / 2;
		}

		private void initMaps()
		{
			// maps is created by its field initializer, which runs before the constructor body
			// calls this method.
			maps[0] = new IdentityMap();
			maps[1] = new IdentityMap();
			currentMap = 0;
		}
		
		public virtual int size()
		{
			return 2 * mapSize;
		}
		
		public virtual void  put(System.Object key, System.Object value_Renamed)
		{
			if (maps[currentMap].size() == mapSize)
			{
				// The older generation is discarded here, so an entry survives between mapSize and
				// 2 × mapSize − 1 later puts.
				currentMap = 1 - currentMap;
				maps[currentMap] = new IdentityMap();
			}
			maps[currentMap].put(key, value_Renamed);
		}
		
		public virtual System.Object get_Renamed(System.Object key)
		{
			System.Object result = maps[currentMap].get_Renamed(key);
			// A stored null value looks like a miss. Reads never promote an entry into the current
			// map.
			if (result == null)
			{
				result = maps[1 - currentMap].get_Renamed(key);
			}
			return result;
		}
		
		public virtual void  clear()
		{
			initMaps();
		}

        private int currentMap;
        private int mapSize;
        private IdentityMap[] maps = new IdentityMap[2];
	}
}
