/*
 * Builds a method-spanning cache and an ammunition cache from a property set and a compiler log.
 * It holds both for the object's lifetime, and the getters return those same instances on every
 * call, so callers sharing one object share cache state.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	
	using com.melsabex.diagnos.cmp.log;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	
	public class MethodCompilerSettingsCache
	{
		private MethodSpanningCache fMethodSpanningCache;
		private AmmunitionCache fAmmunitionCache;
		
		public MethodCompilerSettingsCache(IndexedProperties properties, ICompilerLog log)
		{
			// The values 1000 and 100 are passed to getIntProperty as the defaults for these two
			// size keys.
			int methodSpanningCacheSize = properties.getIntProperty("introscope.autoprobe.methodSpanningCacheSize", 1000);
			int ammunitionCacheSize = properties.getIntProperty("introscope.autoprobe.ammunitionCacheSize", 100);
			fMethodSpanningCache = new MethodSpanningCache(log, methodSpanningCacheSize);
			fAmmunitionCache = new AmmunitionCache(log, ammunitionCacheSize);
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
