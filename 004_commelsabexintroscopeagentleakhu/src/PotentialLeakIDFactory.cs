namespace com.melsabex.introscope.agent.leakhunter {
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.wilyassert;

    /// <summary>
    /// A factory for potential leak IDs. This factory provides unique identifiers
    /// that are primarily useful for creating unique data accumulators for use in
    /// the itroscope metric tree. Note that "unique" in this context is a relative
    /// term that implies unique over some useful period of time.
    /// </summary>
    public class PotentialLeakIDFactory {
        /// <summary>
        /// This is the counter value for an identifier that has not been seen yet, so the first ID
        /// ends in #1.
        /// </summary>
        private static readonly IntegerGlue kZeroValue = new IntegerGlue(0);
        private const string kSeparator = "#";
        private HashMapGlue fMap;

        /// <summary>
        /// Creates a new PotentialLeakIDFactory. This constructor is internal
        /// so that only the LeakHunterMetric class can create it. All potential leaks
        /// are managed by LeakHunterMetric, and such leaks must all be unique.
        /// </summary>
        internal PotentialLeakIDFactory() {
            fMap = new HashMapGlue();
        }

        /// <summary>
        /// Generates the next unique ID. This generates a sequence of unique IDs
        /// based on the provided identifier. The first call to the method with a
        /// given identifier will return the identifier with "#1" appended. The second
        /// call with that same identifier will return the identifier with "#2" appended.
        /// The third call will append "#3", and so on. This allows for creation of
        /// an unlimited number of identifiers based on the same first identifier while
        /// retaining a certain degree of human readability.
        /// </summary>
        public virtual string generateUniqueID(string persistentIdentifier) {
            // The lock makes the read and increment of each counter atomic, so two callers with
            // the same identifier never receive the same ID.
            lock (this) {
                Assertion.melsabexAssert(persistentIdentifier != null);
                IntegerGlue current = (IntegerGlue)fMap.getValue(persistentIdentifier);
                if (current == null) {
                    current = kZeroValue;
                }
                int nextInteger = current.intValue() + 1;
                // Counters are never removed from the map, so the map grows with each distinct
                // identifier.
                fMap.put(persistentIdentifier, new IntegerGlue(nextInteger));

                return persistentIdentifier + kSeparator + IntegerGlue.toString(nextInteger);
            }
        }
    }
}
