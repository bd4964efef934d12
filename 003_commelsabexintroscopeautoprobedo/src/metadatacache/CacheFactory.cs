namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {
using System;
using System.Collections;

using com.melsabex.introscope.agent;
using com.melsabex.util.properties;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;

/// <summary>
/// The introduction of the MetaDataCachingManipulator presented
/// some tricky object lifetime problems because of its asynchronous
/// nature. There are multiple points at which orphaned objects
/// can become revenant, so the strategy for this is simple: each
/// time that you need a cache, request a new one from the factory.
/// This is true of the top-level ModuleCache, all subordinate caches,
/// and the fallback Dictionary caches.
/// </summary>
internal class CacheFactory  {
    /// <summary>
    /// When false, no CachingManipulator is ever built and every query goes straight to the native
    /// manipulator.
    /// </summary>
    private static readonly bool sUseCache = true;
    /// <summary>
    /// 0 normal, 1 weak, 2 limit, 3 off; these codes are passed unchanged to
    /// CacheManager.createDictionary.
    /// </summary>
    private static int sDictionaryCacheType = 0;  // normal
    private static int sDictionaryCacheLimit = 0; 

    private static bool sCacheFactoryInitialized = false;

    /// <summary>
    /// Builds the pipeline from the outside in: optional "caching" scoreboard, then the cache, then
    /// an optional "direct" scoreboard over the native manipulator. With logging on, comparing the
    /// two scoreboards shows how many calls the cache absorbed.
    /// </summary>
    public static IProfilerMetaDataManipulator createCachingMetaDataManipulator(IProfilerMetaDataBatchingManipulator underlyingManipulator, ModuleCache cache, EmergencyLog log, bool pleaseLog) {
        IProfilerMetaDataBatchingManipulator svc = underlyingManipulator;
        if (pleaseLog) {
        svc = new ScoreboardingManipulator("direct", underlyingManipulator, log);
        }

        IProfilerMetaDataManipulator retval = null;
        if (sUseCache) {
        retval = new CachingManipulator(svc, cache, log);
        if (pleaseLog) {
            retval = new ScoreboardingManipulator("caching", retval, log);
        }
        } else {
        retval = svc;
        }

        return retval;
    }

    /// <summary>
    /// If the agent or its properties are not available yet, this returns without setting the
    /// initialized flag, so the next dictionary request tries again and the defaults (normal, limit
    /// 0) apply meanwhile.
    /// </summary>
    private static void initializeCacheFactory() {
        IAgent v = AgentShim.getAgent();
        if (v == null) {
        return;        
        }

        IndexedProperties myProps = v.IAgent_getIndexedProperties();
        if (myProps == null) {
        return;
        }
        string myType = ((PropertiesGlue) myProps).getProperty("introscope.autoprobe.metaDataCacheType", "normal");
        if (myType.Equals("weak")) {
        sDictionaryCacheType = 1;
        } else if (myType.Equals("limit")) {
        sDictionaryCacheType = 2;
        } else if (myType.Equals("off")) {
        sDictionaryCacheType = 3;
        } else {
        // Any unrecognised type string falls back to "normal", so the logged type always names the
        // type actually in use.
        myType = "normal";
        sDictionaryCacheType = 0;
        }

        sDictionaryCacheLimit = myProps.getIntProperty("introscope.autoprobe.metaDataCacheLimit", 0);
        // The flag is set before the feedback messages, so a failure while logging does not cause
        // the properties to be read again.
        sCacheFactoryInitialized = true;

        IModuleFeedbackChannel myFeedback = v.IAgent_getModuleFeedback();
        myFeedback.info("Meta-data cache type is " + myType);
        myFeedback.info("Meta-data cache limit is " + sDictionaryCacheLimit);
    }

    public static System.Collections.IDictionary createDictionaryCache() {
        if (!sCacheFactoryInitialized) {
        initializeCacheFactory();
        }
        return CacheManager.singletonInstance().createDictionary(sDictionaryCacheType, sDictionaryCacheLimit);
    }

}
}
