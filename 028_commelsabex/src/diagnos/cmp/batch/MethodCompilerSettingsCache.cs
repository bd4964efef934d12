/*
 * Builds the two caches that method compilation shares, sized from the given properties once, at
 * construction. Both caches get the same log.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.properties;

namespace com.melsabex.diagnos.cmp.batch
{
	public class MethodCompilerSettingsCache
	{
		
		private MethodSpanningCache fMethodSpanningCache;
		private AmmunitionCache fAmmunitionCache;
		
		public MethodCompilerSettingsCache(IndexedProperties properties, ICompilerLog log)
		{
			// The second arguments are the sizes used when a key is unset: 1000 spanning entries
			// and 100 ammunition entries.
			int methSpanSize = properties.getIntProperty("introscope.autoprobe.methodSpanningCacheSize", 1000);
			int ammoSize = properties.getIntProperty("introscope.autoprobe.ammunitionCacheSize", 100);
			
			fMethodSpanningCache = new MethodSpanningCache(log, methSpanSize);
			fAmmunitionCache = new AmmunitionCache(log, ammoSize);
		}
		public virtual MethodSpanningCache getMethodSpanningCache()
		{
			return fMethodSpanningCache;
		}
		public virtual AmmunitionCache getAmmunitionCache()
		{
			return fAmmunitionCache;
		}
	}
}
