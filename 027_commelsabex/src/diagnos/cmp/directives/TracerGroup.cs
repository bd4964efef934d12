/*
 * Holds the state of one flag-named tracer group: whether it is enabled, locked disabled or
 * changeable, plus the class matcher selecting its classes and the ClassModificationFilter
 * deciding what it skips. The three shouldSkip methods forward to the filter's overloads for a
 * class, a class and method, or a method alone. Hashing uses only the flag name, while equality
 * also compares the enabled state, the matcher and the filter.
 */
namespace com.melsabex.diagnos.cmp.directives
{
    using System;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.util.classfile;
    using com.melsabex.diagnos.cmp.tracer;

    public sealed class TracerGroup
    {
        private FlagName fFlagName;
        private bool fEnabled;
        private bool fStaticChangeable;
        private bool fLockedDisabled;
        private IClassMatcher fClassMatcher;
        private ClassModificationFilter fFilter;

        public TracerGroup(FlagName flagName, bool enabled, bool lockedDisabled, bool changeable, IClassMatcher classMatcher, ClassModificationFilter filter)
        {
            fFlagName = flagName;
            fEnabled = enabled;
            fLockedDisabled = lockedDisabled;
            fStaticChangeable = changeable;
            // The constructor stores an immutable matcher generated from the argument rather than
            // the argument itself, whereas setClassMatcher stores its argument as given.
            fClassMatcher = classMatcher.IClassMatcher_generateImmutableMatcher();
            fFilter = filter;
        }

        /// <summary>
        /// Overload that defaults changeable to true.
        /// </summary>
        public TracerGroup(FlagName flagName, bool enabled, bool lockedDisabled, IClassMatcher classMatcher, ClassModificationFilter filter) : this(flagName, enabled, lockedDisabled, true, classMatcher, filter)
        {
        }

        public FlagName getName()
        {
            return fFlagName;
        }

        public bool isEnabled()
        {
            return fEnabled;
        }

        public bool isLockedDisabled()
        {
            return fLockedDisabled;
        }

        public bool isChangeable()
        {
            return fStaticChangeable;
        }

        public IClassMatcher getClassMatcher()
        {
            return fClassMatcher;
        }

        public void setClassMatcher(IClassMatcher matcher)
        {
            fClassMatcher = matcher;
        }

        public bool shouldSkipInstrumentationInClass(IModeledClass theClass)
        {
            return fFilter.shouldSkip(theClass);
        }

        public bool shouldSkipInstrumentationInClassForMethod(IModeledClass theClass, IModeledMethod theMethod)
        {
            return fFilter.shouldSkip(theClass, theMethod);
        }

        public bool shouldSkipFlaggedMethod(IModeledMethod theMethod)
        {
            return fFilter.shouldSkip(theMethod);
        }

        public ClassModificationFilter getClassFilter()
        {
            return fFilter;
        }

        public override System.String ToString()
        {
            return fFlagName.ToString();
        }

        public override bool Equals(System.Object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (obj is TracerGroup)
            {
                TracerGroup aTracerGroup = (TracerGroup)obj;
                // The locked-disabled and changeable flags are not compared, so groups differing
                // only in those are equal; their hash codes still agree because they use only the
                // flag name.
                return fFlagName.Equals(aTracerGroup.fFlagName) && fEnabled == aTracerGroup.fEnabled && fClassMatcher.Equals(aTracerGroup.fClassMatcher) && fFilter.Equals(aTracerGroup.fFilter);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return fFlagName.GetHashCode();
        }
    }
}
