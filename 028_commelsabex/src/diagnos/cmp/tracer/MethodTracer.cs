namespace com.melsabex.diagnos.cmp.tracer {
    using System;
    using com.melsabex.util;
    using com.melsabex.util.classfile;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.methodmatcher;

    /// <summary>
    /// This class -- a component of internal metadata for tracer clients -- will essentially describe what a tracer point maps to
    /// in the compiler.  It will contain details on:
    /// * the class and method that need to be instrumented
    /// * the group name of the flag (tracer) that enables extra instrumentation
    /// * the tracer class and start/end methods that extra instrumentation calls
    /// * the extra parameters that are passed to the tracer
    /// * whether the tracer requires access to all the parameters of the method being traced
    /// </summary>
    public sealed class MethodTracer {
        // never create an array of MethodTracer objects, use this zero-byte array instead
        public static readonly MethodTracer[] kZeroLengthArray = new MethodTracer[0];

        /// <summary>
        /// The parameter key searched for by hasCustomAggregator; it is found anywhere in the
        /// parameter string, not only at the start of a key.
        /// </summary>
        private const string kAggregator = "customAggregator";
        private TracerGroup fTracerGroup;
        private IClassName fInstrumentationClass;
        private IClassMatcher fClassMatcher;
        private IMethodMatcher fMethodMatcher;
        private String fTracerParameters;
        private Boolean fNeedsParameterAccess;
        private IClassName fTracerClass;
        private int fTracerOrdering;
        private String fFileName;
        private int fLine;
        private com.melsabex.diagnos.cmp.directives.TracerName fTracerName;
        private String fTracerResource;
        private bool fIsNewBlame;
        private bool fIsDeclaredOldBlame;
        private bool fIsMaybeOldBlame;

        /// <summary>
        /// Defaults to no adapter name or resource, not new blame, not declared old blame, and
        /// maybe old blame set to true.
        /// </summary>
        public MethodTracer(String fileName, int line, IClassName instrumentationClass, TracerGroup tracerGroup, IClassMatcher classMatcher,
            IMethodMatcher methodMatcher, String tracerParameters, Boolean needsParameterAccess, IClassName tracerClass, int tracerOrdering)
            : this(fileName, line, instrumentationClass, tracerGroup, classMatcher, methodMatcher, tracerParameters, needsParameterAccess, tracerClass, tracerOrdering, null, null,
            false, false, true) {

        }

        public MethodTracer(String fileName, int line, IClassName instrumentationClass, TracerGroup tracerGroup, IClassMatcher classMatcher,
            IMethodMatcher methodMatcher, String tracerParameters, Boolean needsParameterAccess, IClassName tracerClass, int tracerOrdering,
            com.melsabex.diagnos.cmp.directives.TracerName tracerName, String tracerResource,
            bool isNewBlame, bool isDeclaredOldBlame, bool isMaybeOldBlame) {
            fInstrumentationClass = instrumentationClass;
            fTracerGroup = tracerGroup;
            fIsMaybeOldBlame = isMaybeOldBlame;
            // The class matcher is stored as an immutable copy, so later changes to the caller's
            // matcher do not reach this tracer. A null classMatcher throws here, even though
            // getTracerKeys allows a null field.
            fClassMatcher = classMatcher.IClassMatcher_generateImmutableMatcher();
            fMethodMatcher = methodMatcher;
            fTracerParameters = tracerParameters;
            fNeedsParameterAccess = needsParameterAccess;
            fTracerClass = tracerClass;
            fTracerOrdering = tracerOrdering;
            fLine = line;
            fFileName = fileName;
            fTracerName = tracerName;
            fTracerResource = tracerResource;
            fIsNewBlame = isNewBlame;
            fIsDeclaredOldBlame = isDeclaredOldBlame;
        }

        internal IClassName getInstrumentationClass() {
            return fInstrumentationClass;
        }

        public TracerGroup getTracerGroup() {
            return fTracerGroup;
        }

        public IClassMatcher getClassMatcher() {
            return fClassMatcher;
        }

        /// <summary>
        /// This replaces the immutable copy taken in the constructor, and the matcher takes part in
        /// Equals and GetHashCode. Changing it while the tracer sits in a hash map leaves it under
        /// the wrong bucket.
        /// </summary>
        public void setClassMatcher(IClassMatcher matcher) {
            fClassMatcher = matcher;
        }

        public IMethodMatcher getMethodMatcher() {
            return fMethodMatcher;
        }

        public String getTracerParameters() {
            return fTracerParameters;
        }

        public bool needsParameterAccess() {
            return fNeedsParameterAccess;
        }

        /// <summary>
        /// Matched methods will execute this class's StartTracer method where tracing begins and its EndTracer method where tracing ends.
        /// </summary>
        /// <returns> class containing the StartTracer/EndTracer methods called by a tracer point
        /// </returns>
        public IClassName getTracerClass() {
            return fTracerClass;
        }

        public int getTracerOrdering() {
            return fTracerOrdering;
        }

        /// <summary>
        /// getTracerName()/getTracerResource() is for adapter based tracing.  It can be null
        /// (e.g., for a byte-code based tracer).
        /// </summary>
        /// <returns> the name of the registered adapter, or null if this is not an adapter-based tracer point
        /// </returns>
        public com.melsabex.diagnos.cmp.directives.TracerName getTracerName() {
            return fTracerName;
        }

        /// <summary>
        /// getTracerName()/getTracerResource() is for adapter based tracing.  It can be null
        /// (e.g., for a byte-code based tracer).
        /// </summary>
        /// <returns> the external resource name of a tracer point, or null if this is not an
        /// adapter-based tracer point
        /// </returns>
        public String getTracerResource() {
            return fTracerResource;
        }

        /// <summary>
        /// used in hash maps.
        /// </summary>
        /// <returns> hashcode.
        /// </returns>
        public override int GetHashCode() {
            // The hash covers the same seven fields that Equals compares. File, line, adapter
            // name, resource and the blame flags are left out, so tracers that differ only in
            // those still collide and compare equal.
            int hashCode = 17;

            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fClassMatcher);
            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fInstrumentationClass);
            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fMethodMatcher);
            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fTracerClass);
            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fTracerGroup);
            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fTracerOrdering);
            hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, fTracerParameters);

            return hashCode;
        }

        /// <summary>
        /// used in hash maps.
        /// </summary>
        /// <param name="other"> an object to compare against
        /// </param>
        /// <returns> boolean indicating whether this MethodTracer equals 'other'
        /// </returns>
        public override Boolean Equals(object other) {
            // Two tracers from different settings lines are equal when their matchers, classes,
            // group, ordering and parameters agree. This lets duplicate definitions collapse into
            // one in hash-based collections.
            if ((other != null) && (other is MethodTracer)) {
                MethodTracer otherM = (MethodTracer)other;
                return safeEquals(otherM.fTracerParameters, fTracerParameters) && (otherM.fTracerOrdering == fTracerOrdering) && safeEquals(otherM.fClassMatcher, fClassMatcher)
                    && safeEquals(otherM.fInstrumentationClass, fInstrumentationClass) && safeEquals(otherM.fMethodMatcher, fMethodMatcher) && safeEquals(otherM.fTracerClass, fTracerClass)
                    && safeEquals(otherM.fTracerGroup, fTracerGroup);
            }

            return false;
        }

        /// <summary>
        /// Two nulls count as equal, and a null never equals a non-null value.
        /// </summary>
        private bool safeEquals(Object a, Object b) {
            if (a == null) {
                return b == null;
            }
            if (b == null) {
                return false;
            }
            return a.Equals(b);
        }

        public String getInfo() {
            return fFileName + "; line: " + fLine;
        }

        public String getFileName() {
            return fFileName;
        }

        public int getLine() {
            return fLine;
        }

        /// <summary>
        /// With no class matcher, the tracer falls under every key.
        /// </summary>
        public String[] getTracerKeys() {
            return (fClassMatcher == null) ? IClassMatcher_Fields.kAllKeys : fClassMatcher.getMatcherKeys();
        }

        public bool isNewBlame() {
            return fIsNewBlame;
        }

        public bool isDeclaredOldBlame() {
            return fIsDeclaredOldBlame;
        }

        public bool isMaybeOldBlame() {
            return fIsMaybeOldBlame;
        }

        /// <summary>
        /// Returns the value of the customAggregator parameter, or null when it is absent. It reads
        /// from the next '=' up to the next '&amp;' or the end of the string. For example,
        /// "a=1&amp;customAggregator=foo&amp;b=2" gives "foo". This assumes fTracerParameters is
        /// not null.
        /// </summary>
        public String hasCustomAggregator() {
            int aggregatorIndex = fTracerParameters.IndexOf(kAggregator);
            if (aggregatorIndex >= 0) {
                aggregatorIndex = fTracerParameters.IndexOf("=", aggregatorIndex);
                if (aggregatorIndex < 0) {
                    return null;
                }
                int endOfAttribute = fTracerParameters.IndexOf("&", aggregatorIndex);
                if (endOfAttribute < 0) {
                    return fTracerParameters.Substring(aggregatorIndex + 1);
                } else {
                    return fTracerParameters.Substring(aggregatorIndex + 1, endOfAttribute - (aggregatorIndex + 1));
                }
            }
            return null;
        }
    }
}
