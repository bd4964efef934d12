/*
 * Top of the cache tree: maps module IDs to ModuleInfo entries, creating each one on first lookup,
 * and holds the generics flag that MethodInfo and ClassDefInfo read when they are built.
 */
using System;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {
/// <summary>
/// A cache holding module information. This is the top-level
/// caching data structure, and contains subordinate 
/// ClassCache(s) and MethodCache(s)
/// </summary>
internal class ModuleCache  {
	readonly System.Collections.IDictionary fCache;

	readonly IProfilerMetaDataBatchingManipulator fBackingManipulator;

	bool fSupportsGenerics = false;

	public ModuleCache(IProfilerMetaDataBatchingManipulator backingManipulator) {
		fBackingManipulator = backingManipulator;
		fCache = CacheFactory.createDictionaryCache();
	}

	public IProfilerMetaDataBatchingManipulator getManipulator() {
		return fBackingManipulator;
	}

	/// <summary>
	/// The flag can be set but never cleared; method and class entries built before this call keep
	/// a generic parameter count of zero.
	/// </summary>
	public void setSupportsGenerics() {
		fSupportsGenerics = true;
	}

	public bool supportsGenerics() {
		return fSupportsGenerics;
	}

	/// <summary>
	/// An unknown module ID is ignored here, and no entry is created for it.
	/// </summary>
	public void invalidateModule(IntPtr moduleID) {
		ModuleInfo mInfo = (ModuleInfo) fCache[moduleID];
		if (mInfo != null) {
		mInfo.invalidateModule();
		}
	}

	public void invalidateAllModules() {
		// Invalidates the contents of each known module but keeps the ModuleInfo objects
		// themselves in the dictionary.
		foreach (ModuleInfo moduleInfo in fCache.Values) {
		moduleInfo.invalidateModule();
		}
	}

	public ModuleInfo getModuleInfo(IntPtr moduleID) {
		ModuleInfo retval = (ModuleInfo) fCache[moduleID];
		if (retval == null) {
		retval = new ModuleInfo(this, moduleID);
		fCache[moduleID] = retval;
		}
		return retval;
	}
}
}
