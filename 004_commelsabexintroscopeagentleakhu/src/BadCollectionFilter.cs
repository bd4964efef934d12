using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// Instances of this class are responsible for both tracking a set of
    /// <see cref="Glob"/>s which can be compared against, as well as an element cache
    /// so that glob-context sensitive searches are not required for every class
    /// that is reported for event noticing.
    /// </summary>
    public class BadCollectionFilter {
        /// <summary>
        /// Because WeakHashMap is coded in an inconsistent manner and
        /// instances of WeakHashMap cannot currently be guaranteed as 
        /// a collection type, allowing this as a tracked class will
        /// create undefined tracking behavior, so explicity ban them.
        /// </summary>
        public const string kWeakHashMapBannedGlob = "java.util.WeakHashMap*";

        /// <summary>
        /// The globs against which class names are checked; the banned
        /// WeakHashMap glob always comes first.
        /// </summary>
        private Glob[] fGlobs;
        /// <summary>
        /// The cache of all immediately IDed positives or negatives, streamlining
        /// execution under certain circumstances.
        /// </summary>
        private HashMapGlue fCache;

        /// <summary>
        /// Constructs a new <see cref="BadCollectionFilter"/> instance with the specified
        /// <see cref="String"/>-based filters. Empty filters are skipped.
        /// </summary>
        public BadCollectionFilter(string[] filters) {
            // The cache keeps every class name ever checked, so each name is matched against the
            // globs only once.
            fCache = new HashMapGlue(1009);//start with some value and let the Map grow dynamically if necessary
            ArrayListGlue builder = new ArrayListGlue();
            // The banned glob is always added first, so no configured filter list can let these
            // maps through.
            builder.@add(new Glob(kWeakHashMapBannedGlob));
            for (int i = 0; i < filters.Length; i++) {
                // Empty filter strings are skipped; a null entry in the array would throw here.
                if (filters[i].Length != 0) {
                    builder.@add(new Glob(filters[i]));
                }
            }
            fGlobs = (Glob[])builder.toArray(new Glob[builder.size()]);
        }

        /// <summary>
        /// Returns whether the specified collection class passes the filter
        /// rules.
        /// </summary>
        /// <param name="className"> The class name that is checked against the globs
        ///   in order to determine if this class should be reported. </param>
        public virtual bool isOK(string className) {
            // The first read takes no lock; on a miss the value is checked again under the lock so
            // only one thread computes and stores it.
            BooleanGlue val = (BooleanGlue)fCache.getValue(className);
            if (val == null) {
                HashMapGlue hashMapGlue = fCache;
                
                lock (hashMapGlue) {
                    val = (BooleanGlue)hashMapGlue.getValue(className);
                    if (val == null) {
                        val = computeIsOK(className) ? BooleanGlue.kTrue : BooleanGlue.kFalse;
                        hashMapGlue.put(className, val);
                    }
                }
            }
            return val.booleanValue();
        }

        /// <summary>
        /// Adds the given class name to the ignore list
        /// </summary>
        public virtual void ignoreClassOfName(string className) {
            Glob[] result = new Glob[fGlobs.Length + 1];
            Array.Copy(fGlobs, 0, result, 0, fGlobs.Length);
            result[fGlobs.Length] = new Glob(className);
            // The cache is replaced here, so names already cached are checked again against the
            // new glob.
            lock (fCache) {
                fGlobs = result;
                fCache = new HashMapGlue(1009);
            }
        }

        /// <summary>
        /// Performs the checking of the specified className against the globs, so that
        /// the main API method can use the cache instead of doing it for every single
        /// run.
        /// </summary>
        private bool computeIsOK(string className) {
            for (int i = 0; i < fGlobs.Length; i++) {
                if (fGlobs[i].matches(className)) {
                    // Any glob match rejects the class; true means it may be tracked.
                    return false;
                }
            }
            return true;
        }
    }
}
