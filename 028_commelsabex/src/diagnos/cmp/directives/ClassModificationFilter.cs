using System;
using System.Linq;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;

namespace com.melsabex.diagnos.cmp.directives
{
    /// <summary>
    /// This object controls what classes are included or excluded for each class modification processing.
    /// </summary>
    public sealed class ClassModificationFilter
    {
        /// <summary>
        /// The list of container prefixes to skip.
        /// </summary>
        private ListGlue fSkipContainerPrefixes;

        /// <summary>
        /// The set of containers to skip.
        /// </summary>
        private SetGlue fSkipContainers;

        /// <summary>
        /// The list of package prefixes to skip.
        /// </summary>
        private ListGlue fSkipPackagePrefixes;

        /// <summary>
        /// The set of packages to skip.
        /// </summary>
        private SetGlue fSkipPackages;

        /// <summary>
        /// The set of classes to ignore.
        /// </summary>
        private SetGlue fSkipClasses;

        /// <summary>
        /// The map from class names to a set of method names for that class which
        /// should not be instrumented.
        /// </summary>
        private MapGlue fSkipMethodsForClasses;

        /// <summary>
        /// The map from class names to a set of method names for that class which should
        /// not be skipped, regardless of the skip methods map.
        /// </summary>
        private MapGlue fSkipMethodsForClassesExceptions;

        /// <summary>
        /// The list of classes matching various patterns.
        /// </summary>
        private ListGlue fSkipMatchingClasses;

        /// <summary>
        /// The set of methods to ignore.
        /// </summary>
        private SetGlue fSkipMethods;

        /// <summary>
        /// Classes that should be force processed even if system classloader.
        /// </summary>
        private ListGlue fForceProcessClassesPostmain;

        /// <summary>
        /// Classes that should be forced loaded and processed earlier, when premain is called.
        /// </summary>
        private ListGlue fForceProcessClassesPremain;

        private ListGlue fSkipDynamicInstrumentationContainerPrefixes;

        private SetGlue fSkipDynamicInstrumentationContainers;

        private ListGlue fSkipDynamicInstrumentationPackagePrefixes;

        private SetGlue fSkipDynamicInstrumentationPackages;

        private SetGlue fSkipDynamicInstrumentationClasses;

        private ListGlue fSkipIntelligentInstrumentationPackagePrefixes;

        private ListGlue fIncludeIntelligentInstrumentationPackagePrefixes;

        public ClassModificationFilter(ListGlue skipClasses, ListGlue skipPackages, ListGlue skipPackagePrefixes,
                                       ListGlue skipContainers, ListGlue skipContainerPrefixes,
                                       ListGlue skipMethods, MapGlue skipMethodsForClasses,
                                       MapGlue skipMethodsForClassesExceptions,
                                       ListGlue skipMatchingClasses, ListGlue forceProcessClassesPostmain,
                                       ListGlue forceProcessClassesPremain,
                                       ListGlue skipDynamicInstrumentationContainerPrefixes,
                                       ListGlue skipDynamicInstrumentationContainers,
                                       ListGlue skipDynamicInstrumentationPackagePrefixes,
                                       ListGlue skipDynamicInstrumentationPackages,
                                       ListGlue skipDynamicInstrumentationClasses,
                                       ListGlue skipIntelligentInstrumentationPackagePrefixes,
                                       ListGlue includeIntelligentInstrumentationPackagePrefixes)
        {
            // Each input collection is copied, so later changes to the caller's collections do not
            // affect this filter. Passing null here would fail or depend on the glue constructors,
            // so callers should pass empty collections instead.
            this.fSkipContainerPrefixes = new ArrayListGlue(skipContainerPrefixes);
            this.fSkipContainers = new HashSetGlue(skipContainers);
            this.fSkipPackagePrefixes = new ArrayListGlue(skipPackagePrefixes);
            this.fSkipPackages = new HashSetGlue(skipPackages);
            this.fSkipClasses = new HashSetGlue(skipClasses);

            this.fSkipMethods = new HashSetGlue(skipMethods);

            this.fSkipMethodsForClasses = new HashMapGlue(skipMethodsForClasses);
            this.fSkipMethodsForClassesExceptions = new HashMapGlue(skipMethodsForClassesExceptions);

            this.fSkipMatchingClasses = new ArrayListGlue(skipMatchingClasses);

            this.fForceProcessClassesPostmain = new ArrayListGlue(forceProcessClassesPostmain);
            this.fForceProcessClassesPremain = new ArrayListGlue(forceProcessClassesPremain);

            this.fSkipDynamicInstrumentationContainerPrefixes = new ArrayListGlue(skipDynamicInstrumentationContainerPrefixes);
            this.fSkipDynamicInstrumentationContainers = new HashSetGlue(skipDynamicInstrumentationContainers);
            this.fSkipDynamicInstrumentationPackagePrefixes = new ArrayListGlue(skipDynamicInstrumentationPackagePrefixes);
            this.fSkipDynamicInstrumentationPackages = new HashSetGlue(skipDynamicInstrumentationPackages);
            this.fSkipDynamicInstrumentationClasses = new HashSetGlue(skipDynamicInstrumentationClasses);

            this.fSkipIntelligentInstrumentationPackagePrefixes = new ArrayListGlue(skipIntelligentInstrumentationPackagePrefixes);
            this.fIncludeIntelligentInstrumentationPackagePrefixes = new ArrayListGlue(includeIntelligentInstrumentationPackagePrefixes);
        }

        public ListGlue getSkipIntelligentInstrumentationPackagePrefixes()
        {
            return this.fSkipIntelligentInstrumentationPackagePrefixes;
        }
        public ListGlue getIncludeIntelligentInstrumentationPackagePrefixes()
        {
            return this.fIncludeIntelligentInstrumentationPackagePrefixes;
        }

        public ListGlue getSkipDynamicInstrumentationContainerPrefixes()
        {
            return this.fSkipDynamicInstrumentationContainerPrefixes;
        }

        public SetGlue getSkipDynamicInstrumentationContainers()
        {
            return this.fSkipDynamicInstrumentationContainers;
        }

        public ListGlue getSkipDynamicInstrumentationPackagePrefixes()
        {
            return this.fSkipDynamicInstrumentationPackagePrefixes;
        }

        public SetGlue getSkipDynamicInstrumentationPackages()
        {
            return this.fSkipDynamicInstrumentationPackages;
        }

        public SetGlue getSkipDynamicInstrumentationClasses()
        {
            return this.fSkipDynamicInstrumentationClasses;
        }

        /// <summary>
        /// Get the set of skipped classes.
        /// </summary>
        public SetGlue getSkipClasses()
        {
            return this.fSkipClasses;
        }

        /// <summary>
        /// Get the set of packages to skip.
        /// </summary>
        public SetGlue getSkipPackages()
        {
            return this.fSkipPackages;
        }

        /// <summary>
        /// Get the list of package prefixes to skip.
        /// </summary>
        public ListGlue getSkipPackagePrefixes()
        {
            return this.fSkipPackagePrefixes;
        }

        /// <summary>
        /// Get the set of containers to skip.
        /// </summary>
        public SetGlue getSkipContainers()
        {
            return this.fSkipContainers;
        }

        /// <summary>
        /// Get the list of container prefixes to skip.
        /// </summary>
        public ListGlue getSkipContainerPrefixes()
        {
            return this.fSkipContainerPrefixes;
        }

        /// <summary>
        /// Get the skip methods map from classes to sets of method matchers.
        /// </summary>
        public MapGlue getSkipMethodsForClasses()
        {
            return this.fSkipMethodsForClasses;
        }

        /// <summary>
        /// Get the skip methods map from classes to sets of method names to not skip regardless
        /// of the skip methods map from classes.
        /// </summary>
        public MapGlue getSkipMethodsForClassesExceptions()
        {
            return this.fSkipMethodsForClassesExceptions;
        }

        /// <summary>
        /// Get the set of method matchers to skip.
        /// </summary>
        public SetGlue getSkipMethods()
        {
            return this.fSkipMethods;
        }

        /// <summary>
        /// Gets the skip matching classes.
        /// </summary>
        public ListGlue getSkipMatchingClasses()
        {
            return this.fSkipMatchingClasses;
        }

        /// <summary>
        /// Get the set of classes to force process.
        /// </summary>
        internal ListGlue getForceProcessClassesPostmain()
        {
            return this.fForceProcessClassesPostmain;
        }

        /// <summary>
        /// Get the set of classes to force process.
        /// </summary>
        internal ListGlue getForceProcessClassesPremain()
        {
            return this.fForceProcessClassesPremain;
        }

        /// <summary>
        /// Get a list of all the bootstrap classes that can be instrumented.
        /// </summary>
        /// <returns>ListGlue containing all bootstrap classes that can be instrumented</returns>
        public ListGlue getAllInstrumentableBootstrapClasses()
        {
            // A fresh list is built so callers cannot change the filter's own lists. Postmain
            // entries come first, and a class listed in both appears twice.
            ArrayListGlue result = new ArrayListGlue();

            result.addAll(this.fForceProcessClassesPostmain);
            result.addAll(this.fForceProcessClassesPremain);

            return result;
        }

        /// <summary>
        /// Get a list of all the bootstrap classes that can be instrumented after main is called.
        /// </summary>
        /// <returns>ListGlue containing all bootstrap classes that can be instrumented after main is called</returns>
        public ListGlue getInstrumentableBootstrapClassesPostmain()
        {
            return this.fForceProcessClassesPostmain;
        }

        /// <summary>
        /// Get a list of all the bootstrap classes that can be instrumented at agent premain.
        /// </summary>
        /// <returns>ListGlue containing all bootstrap classes that can be instrumented at premain</returns>
        public ListGlue getInstrumentableBootstrapClassesPremain()
        {
            return this.fForceProcessClassesPremain;
        }

        private string normalize(string className)
        {
            return NameUtilities.normalizeClassName(className);
        }

        /// <summary>
        /// Return true if the class is in one of the force process lists.
        /// </summary>
        /// <param name="className">the class name to check</param>
        /// <returns>true if the class should be force processed.</returns>
        public bool shouldInstrument(string className)
        {
            // The name is normalized the same way the force lists are expected to be stored, and a
            // match in either the premain or the postmain list counts.
            string theClassName = normalize(className);
            bool result = this.fForceProcessClassesPostmain.contains(theClassName) || this.fForceProcessClassesPremain.contains(theClassName);

            return result;
        }

        /// <summary>
        /// Return true if class should not be instrumented.
        /// </summary>
        /// <param name="theClass">the class object to test.</param>
        /// <returns>true if the class should be skipped when processing classes.</returns>
        public bool shouldSkip(IModeledClass theClass)
        {
            // Matchers run before any name checks; the first one that matches decides the result,
            // and the name-based rules are never consulted.
            int size = this.fSkipMatchingClasses.size();

            for (int i = 0; i < size; i++)
            {
                IClassMatcher theMatcher = (IClassMatcher)this.fSkipMatchingClasses.getValue(i);

                if (theMatcher.IClassMatcher_matches(theClass))
                {
                    return true;
                }
            }

            // The name passed on carries the container, package and class parts, so the container
            // checks in the string overload can find the container.
            string theName = theClass.getClassName().getContainerAndPackageAndNameString();

            return this.shouldSkip(theName);
        }

        /// <summary>
        /// Return true if class should not be instrumented. The supplied class name
        /// (which may not be null) may use either '/' or '.' delimiters, and molecules are accepted.
        /// <p>
        /// The logic is as follows:<br/>
        ///   if in skip class list, return true<br/>
        ///   if in skip container list, return true<br/>
        ///   if in skip package list, return true<br/>
        ///   if in skip package prefix list, return true<br/>
        /// </p>
        /// </summary>
        /// <param name="className">the class name to check</param>
        /// <returns>true if the class should be skipped when processing classes.</returns>
        public bool shouldSkip(string className)
        {
            // Every lookup below works on the normalized name, so entries in the skip lists must
            // already be in normalized form or they never match.
            className = this.normalize(className);

            // An exact class-name match is tried first, then the name as returned by
            // ClassFileUtilities.filterForClasses, so a skip entry in either form catches the
            // class.
            if (this.fSkipClasses.contains(className) || this.fSkipClasses.contains(ClassFileUtilities.filterForClasses(className)))
            {
                return true;
            }

            int theContainerIndex = NameUtilities.findContainerEndIndex(className);

            // An index of zero or less means no container was found, so the container checks are
            // skipped and only the package and class checks apply.
            if (theContainerIndex > 0)
            {
                // The container name keeps the character at theContainerIndex, so the delimiter
                // ends up in the string; entries in the skip container set and the container
                // prefixes are compared against this longer form. For example, an end index of 4
                // gives the first five characters.
                string theContainerName = className.Substring(0, (theContainerIndex + 1) - (0));

                if (this.fSkipContainers.contains(theContainerName))
                {
                    return true;
                }

                int theSize = this.fSkipContainerPrefixes.size();

                for (int i = 0; i < theSize; i++)
                {
                    string thePrefix = (string)this.fSkipContainerPrefixes.getValue(i);

                    if (theContainerName.StartsWith(thePrefix))
                    {
                        return true;
                    }
                }
            }

            int thePackageIndex = NameUtilities.findPackageEndIndex(className);

            if (thePackageIndex > 0)
            {
                // Unlike the container name, the package name stops before the character at
                // thePackageIndex, so package set entries are compared without the trailing
                // delimiter.
                string thePackageName = className.Substring(0, thePackageIndex);
                if (this.fSkipPackages.contains(thePackageName) || this.fSkipPackages.contains(ClassFileUtilities.filterForClasses(thePackageName)))
                {
                    return true;
                }
            }

            // Package prefixes are matched against the whole normalized class name rather than the
            // package alone, so they run even when no package part was found, and a prefix can
            // also catch a class name directly.
            int theSize2 = this.fSkipPackagePrefixes.size();
            for (int i = 0; i < theSize2; i++)
            {
                string thePrefix = (string)this.fSkipPackagePrefixes.getValue(i);

                if (className.StartsWith(thePrefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Return true if class should not be dynamically instrumented.
        /// The supplied class name may use either '/' or '.' delimiters, and molecules are accepted.
        /// </summary>
        /// <param name="className">the class name to check</param>
        /// <returns>true if the class should be skipped when processing classes for dynamic instrumentation</returns>
        public bool shouldSkipDynamicInstrumentation(string className)
        {
            className = this.normalize(className);

            if (this.fSkipDynamicInstrumentationClasses.contains(className) || this.fSkipDynamicInstrumentationClasses.contains(ClassFileUtilities.filterForClasses(className)))
            {
                return true;
            }

            int theContainerIndex = NameUtilities.findContainerEndIndex(className);

            if (theContainerIndex > 0)
            {
                // Same slicing as in shouldSkip: the container name keeps its ending delimiter,
                // and entries must be written to match that.
                string theContainerName = className.Substring(0, (theContainerIndex + 1) - (0));

                if (this.fSkipDynamicInstrumentationContainers.contains(theContainerName))
                {
                    return true;
                }

                int theSize = this.fSkipDynamicInstrumentationContainerPrefixes.size();

                for (int i = 0; i < theSize; i++)
                {
                    string thePrefix = (string)this.fSkipDynamicInstrumentationContainerPrefixes.getValue(i);

                    if (theContainerName.StartsWith(thePrefix))
                    {
                        return true;
                    }
                }
            }

            int thePackageIndex = NameUtilities.findPackageEndIndex(className);

            if (thePackageIndex > 0)
            {
                string thePackageName = className.Substring(0, thePackageIndex);
                if (this.fSkipDynamicInstrumentationPackages.contains(thePackageName) || this.fSkipDynamicInstrumentationPackages.contains(ClassFileUtilities.filterForClasses(thePackageName)))
                {
                    return true;
                }
            }

            // As in shouldSkip, these prefixes are compared with the full class name, so they
            // apply even when the class has no package part.
            int theSize2 = this.fSkipDynamicInstrumentationPackagePrefixes.size();
            for (int i = 0; i < theSize2; i++)
            {
                string thePrefix = (string)this.fSkipDynamicInstrumentationPackagePrefixes.getValue(i);

                if (className.StartsWith(thePrefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Return true if class should not be intelligently instrumented.
        /// The supplied class name may use either '/' or '.' delimiters, and molecules are accepted.
        /// </summary>
        /// <param name="className">the class name to check</param>
        /// <returns>true if the class should be skipped when processing classes for intelligent instrumentation</returns>
        public bool shouldSkipIntelligentInstrumentation(string className)
        {
            string theClassName = this.normalize(className);

            // Include prefixes are checked before skip prefixes, so a class that matches both is
            // still instrumented. An empty include list leaves the decision to the skip prefixes,
            // and a class that matches neither list is not skipped.
            int theSize = this.fIncludeIntelligentInstrumentationPackagePrefixes.size();

            for (int i = 0; i < theSize; i++)
            {
                string thePrefix = (string)this.fIncludeIntelligentInstrumentationPackagePrefixes.getValue(i);
                if (theClassName.StartsWith(thePrefix))
                {
                    return false;
                }
            }

            int theSize2 = this.fSkipIntelligentInstrumentationPackagePrefixes.size();
            for (int i = 0; i < theSize2; i++)
            {
                string thePrefix = (string)this.fSkipIntelligentInstrumentationPackagePrefixes.getValue(i);

                if (theClassName.StartsWith(thePrefix))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the combination of class and method is filtered from instrumentation. This check does not include
        /// a check to see if the entire class should be skipped. If you need this, then call the overload
        /// taking a checkClass flag.
        /// </summary>
        public bool shouldSkip(IModeledClass theClass, IModeledMethod theMethod)
        {
            return this.shouldSkip(theClass, theMethod, false);
        }

        /// <summary>
        /// Walks every entry instead of doing a direct key lookup, because keys are compared with
        /// ClassFileUtilities.looselyMatches rather than by equality. An entry with a null method
        /// set is ignored, and the first matching method matcher ends the search.
        /// </summary>
        private static bool findInClassMethodSet(MapGlue classMethodSet, IClassName theClass, IModeledMethod theMethod)
        {
            IteratorGlue theIterator = classMethodSet.entrySet().iterator();
            while (theIterator.hasNext())
            {
                MapEntryGlue theEntry = (MapEntryGlue)theIterator.next();
                IClassName theClassNameKey = (IClassName)theEntry.getKey();

                SetGlue theSetValue = (SetGlue)theEntry.getValue();
                if (ClassFileUtilities.looselyMatches(theClassNameKey, theClass) && theSetValue != null)
                {
                    IteratorGlue theInnerIt = theSetValue.iterator();
                    while (theInnerIt.hasNext())
                    {
                        IMethodMatcher theMatcher = (IMethodMatcher)theInnerIt.next();

                        if (theMatcher.IMethodMatcher_matches(theMethod))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if the combination of class and method is filtered from instrumentation.
        /// </summary>
        /// <param name="theClass">the class to check</param>
        /// <param name="theMethod">the method to check</param>
        /// <param name="checkClass">should entire class be checked as well to see if skipped.</param>
        /// <returns>true if the combination is filtered from instrumentation, false otherwise.</returns>
        public bool shouldSkip(IModeledClass theClass, IModeledMethod theMethod, bool checkClass)
        {
            IClassName theClassName = theClass.getClassName();

            // See if it's in the skip methods for classes exceptions (methods to NOT skip! :-).
            if (findInClassMethodSet(fSkipMethodsForClassesExceptions, theClassName, theMethod))
            {
                return false;
            }

            // The whole-class check happens only on request. The short overload passes false, so
            // it only looks at the per-class method map.
            if (checkClass && this.shouldSkip(theClass))
            {
                return true;
            }

            return findInClassMethodSet(fSkipMethodsForClasses, theClassName, theMethod);
        }

        /// <summary>
        /// Returns true if the method is filtered from instrumentation. This doesn't care about the class, just the method name.
        /// </summary>
        public bool shouldSkip(IModeledMethod theMethod)
        {
            bool result = false;
            IteratorGlue itr = this.fSkipMethods.iterator();
            // The loop stops at the first matcher that matches. With an empty set, no method is
            // skipped.
            while (itr.hasNext() && !result)
            {
                IMethodMatcher theMethodMatcher = (IMethodMatcher)itr.next();
                if (theMethodMatcher.IMethodMatcher_matches(theMethod))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Equality covers only some fields: the method exceptions map, the premain force list and
        /// all dynamic and intelligent instrumentation lists are left out. Two filters that differ
        /// only in those fields count as equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is ClassModificationFilter)
            {
                ClassModificationFilter quickFilter = (ClassModificationFilter)obj;
                return (Object.Equals(this.fSkipClasses, quickFilter.fSkipClasses)
                            && Object.Equals(this.fSkipPackages, quickFilter.fSkipPackages)
                            && Object.Equals(this.fSkipPackagePrefixes, quickFilter.fSkipPackagePrefixes)
                            && Object.Equals(this.fSkipContainers, quickFilter.fSkipContainers)
                            && Object.Equals(this.fSkipContainerPrefixes, quickFilter.fSkipContainerPrefixes)
                            && Object.Equals(this.fSkipMethods, quickFilter.fSkipMethods)
                            && Object.Equals(this.fSkipMethodsForClasses, quickFilter.fSkipMethodsForClasses)
                            && Object.Equals(this.fSkipMatchingClasses, quickFilter.fSkipMatchingClasses)
                            && Object.Equals(this.fForceProcessClassesPostmain, quickFilter.fForceProcessClassesPostmain));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same fields as Equals, so equal filters get equal hash codes. Any field added
        /// to Equals must be added here too, and the reverse.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 17;

            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipClasses.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipPackages.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipPackagePrefixes.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipContainers.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipContainerPrefixes.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipMethods.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipMethodsForClasses.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fSkipMatchingClasses.GetHashCode());
            hashCode = HashCodeUtils.accumulateHashCode(hashCode, fForceProcessClassesPostmain.GetHashCode());

            return hashCode;
        }
    }
}
