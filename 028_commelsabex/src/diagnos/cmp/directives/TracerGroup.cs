/*
 * Value object describing a flag's tracer group. It holds the flag name, the enabled,
 * locked-disabled and changeable states, a class matcher, and a class modification filter. The
 * three skip queries each delegate to a different overload of the filter's shouldSkip, so the
 * filter alone decides which classes and methods are excluded. Equality and hashing are keyed on
 * the flag name, so groups can be used in hash-based collections by name.
 */
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.cmp.directives {
    public sealed class TracerGroup {
        private FlagName fFlagName;
        private bool     fEnabled;
        private bool     fStaticChangeable;
        private bool     fLockedDisabled;
        private IClassMatcher         fClassMatcher;
        private ClassModificationFilter fFilter;

        public TracerGroup(FlagName flagName, bool enabled, bool lockedDisabled, bool changeable,
            IClassMatcher classMatcher,
            ClassModificationFilter filter) {
            fFlagName = flagName;
            fEnabled = enabled;
            fLockedDisabled = lockedDisabled;
            fStaticChangeable = changeable;
            // The constructor keeps the immutable matcher produced from the argument, not the
            // argument itself; a null classMatcher fails here.
            fClassMatcher = classMatcher.IClassMatcher_generateImmutableMatcher();
            fFilter = filter;
        }

        /// <summary>
        /// Convenience constructor that sets changeable to true and forwards everything else
        /// unchanged.
        /// </summary>
        public TracerGroup(FlagName flagName, bool enabled, bool lockedDisabled, IClassMatcher classMatcher,
            ClassModificationFilter filter) : this(flagName,
            enabled, lockedDisabled, true, classMatcher, filter) {
        }

        public FlagName getName() {
            return fFlagName;
        }

        public bool isEnabled() {
            return fEnabled;
        }

        public bool isLockedDisabled() {
            return fLockedDisabled;
        }

        public bool isChangeable() {
            return fStaticChangeable;
        }

        public IClassMatcher getClassMatcher() {
            return fClassMatcher;
        }

        /// <summary>
        /// Replaces the matcher with the given object as is, without the immutable conversion the
        /// constructor applies.
        /// </summary>
        public void setClassMatcher(IClassMatcher matcher) {
            fClassMatcher = matcher;
        }

        public bool shouldSkipInstrumentationInClass(IModeledClass theClass) {
            return fFilter.shouldSkip(theClass);
        }

        public bool shouldSkipInstrumentationInClassForMethod(IModeledClass theClass, IModeledMethod theMethod) {
            return fFilter.shouldSkip(theClass, theMethod);
        }

        public bool shouldSkipFlaggedMethod(IModeledMethod theMethod) {
            return fFilter.shouldSkip(theMethod);
        }

        public ClassModificationFilter getClassFilter() {
            return fFilter;
        }

        public override string ToString() {
            return fFlagName.ToString();
        }

        /// <summary>
        /// Compares flag name, enabled state, class matcher and filter; the locked-disabled and
        /// changeable states are not part of equality.
        /// </summary>
        public override bool Equals(object obj) {
            if (this == obj) {
                return true;
            }

            if (obj is TracerGroup) {
                TracerGroup other = (TracerGroup) obj;
                return fFlagName.Equals(other.fFlagName)
                       && fEnabled == other.fEnabled
                       && fClassMatcher.Equals(other.fClassMatcher)
                       && fFilter.Equals(other.fFilter);
            }

            return false;
        }

        /// <summary>
        /// Hashing on the flag name alone stays consistent with Equals, because equal groups always
        /// have equal flag names.
        /// </summary>
        public override int GetHashCode() {
            return fFlagName.GetHashCode();
        }
    }
}
