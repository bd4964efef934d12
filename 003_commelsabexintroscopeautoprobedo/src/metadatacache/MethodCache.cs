/*
 * Maps method tokens to MethodInfo entries in a CacheFactory dictionary. On the first lookup of a
 * token it builds the entry, which queries the backend.
 */
namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {
/// <summary>
/// A cache for .NET Method information
/// </summary>
internal class MethodCache  {
	readonly ModuleInfo fOwningModule;

	readonly System.Collections.IDictionary fCache;

	public MethodCache(ModuleInfo owningModule) {
		fOwningModule = owningModule;
		fCache = CacheFactory.createDictionaryCache();
	}

	public ModuleInfo getModuleInfo() {
		return fOwningModule;
	}

	public void invalidateMethod(uint methodToken) {
		MethodInfo minfo = (MethodInfo) fCache[methodToken];
		if (minfo != null) {
		// Stores null instead of removing the key; getMethodInfo treats null as a miss, so the
		// next lookup rebuilds the entry.
		fCache[methodToken] = null;
		}
	}

	public void invalidateAllMethods() {
		fCache.Clear();
	}

	public MethodInfo getMethodInfo(uint methodToken) {
		MethodInfo retval = (MethodInfo) fCache[methodToken];
		if (retval == null) {
		retval = new MethodInfo(fOwningModule, methodToken);
		fCache[methodToken] = retval;
		}
		return retval;
	}
}
}
