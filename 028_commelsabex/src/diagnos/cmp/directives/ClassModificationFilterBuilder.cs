/*
 * Collects class-modification skip rules and turns them into a ClassModificationFilter. Callers
 * register rules one at a time through the skip, doNotSkip and bootstrap-class methods, or merge
 * whole sets from another builder or from an existing filter, and then call generateFilter, which
 * hands every collection over in one constructor call. Classes, packages and containers are stored
 * as their string forms, and method and class matchers are stored as objects. The per-class method
 * rules are kept in maps keyed by the IClassName itself. Equality and hashing cover only the core
 * skip and force-process collections.
 */
namespace com.melsabex.diagnos.cmp.directives {
    using System;
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.diagnos.cmp.tracer.builder;
    using com.melsabex.util;
    using com.melsabex.util.classfile;

    /// <summary>
    /// Entries are only ever added: no method here removes or clears one, so every rule registered
    /// or merged stays in effect for each later generateFilter call.
    /// </summary>
    public sealed class ClassModificationFilterBuilder {
        /// <summary>
        /// Each string list appends without checking for duplicates, so registering the same prefix
        /// twice keeps two entries.
        /// </summary>
        private ListGlue /* String */ fSkipContainerPrefixes;
        private ListGlue /* String */ fSkipContainers;
        private ListGlue /* String */ fSkipPackagePrefixes;
        private ListGlue /* String */ fSkipPackages;
        private ListGlue /* String */ fSkipClasses;
        private ListGlue /* IMethodMatcher */ fSkipMethods;
        /// <summary>
        /// Maps a class name to the set of method matchers to skip in that class;
        /// skipMethodForClass creates the set the first time that class is seen.
        /// </summary>
        private MapGlue /* IClassName -> .SetGlue */ /* IMethodMatcher */ fSkipMethodsForClasses;
        /// <summary>
        /// Same shape as the map above, holding the matchers that doNotSkipMethodForClass records
        /// as exceptions; this builder never checks one map against the other.
        /// </summary>
        private MapGlue /* IClassName -> .SetGlue */ /* IMethodMatcher */ fSkipMethodsForClassesExceptions;
        private ListGlue /* IClassMatcher */ fSkipMatchingClasses;
        /// <summary>
        /// Combined class-name strings from addInstrumentableBootstrapClassPostmain; the premain
        /// list below is filled the same way by its own method.
        /// </summary>
        private ListGlue /* String */ fForceProcessClassesPostmain;
        private ListGlue /* String */ fForceProcessClassesPremain;
        private ICompilerLog fLog;
        /// <summary>
        /// A separate group of skip lists filled only by the skipDynamicInstrumentation methods;
        /// these lists are merged and passed to the filter but are left out of Equals and
        /// GetHashCode.
        /// </summary>
        private ListGlue /* String */ fSkipDynamicInstrumentationContainerPrefixes;
        private ListGlue /* String */ fSkipDynamicInstrumentationContainers;
        private ListGlue /* String */ fSkipDynamicInstrumentationPackagePrefixes;
        private ListGlue /* String */ fSkipDynamicInstrumentationPackages;
        private ListGlue /* String */ fSkipDynamicInstrumentationClasses;
        /// <summary>
        /// The intelligent-instrumentation skip and include prefix lists are, like the dynamic
        /// lists, also excluded from equality and hashing.
        /// </summary>
        private ListGlue /* String */ fSkipIntelligentInstrumentationPackagePrefixes;
        private ListGlue /* String */ fIncludeIntelligentInstrumentationPackagePrefixes;

        /// <summary>
        /// Every collection starts empty, so the add methods and merges never meet a null
        /// collection; the log is only stored.
        /// </summary>
        public ClassModificationFilterBuilder(ICompilerLog log) {
            this.fSkipContainerPrefixes = new ArrayListGlue();
            this.fSkipContainers = new ArrayListGlue();
            this.fSkipPackagePrefixes = new ArrayListGlue();
            this.fSkipPackages = new ArrayListGlue();
            this.fSkipClasses = new ArrayListGlue();
            this.fSkipMethods = new ArrayListGlue();
            this.fSkipMethodsForClasses = new HashMapGlue();
            this.fSkipMethodsForClassesExceptions = new HashMapGlue();
            this.fSkipMatchingClasses = new ArrayListGlue();
            this.fForceProcessClassesPostmain = new ArrayListGlue();
            this.fForceProcessClassesPremain = new ArrayListGlue();
            this.fLog = log;
            this.fSkipDynamicInstrumentationContainerPrefixes = new ArrayListGlue();
            this.fSkipDynamicInstrumentationContainers = new ArrayListGlue();
            this.fSkipDynamicInstrumentationPackagePrefixes = new ArrayListGlue();
            this.fSkipDynamicInstrumentationPackages = new ArrayListGlue();
            this.fSkipDynamicInstrumentationClasses = new ArrayListGlue();
            this.fSkipIntelligentInstrumentationPackagePrefixes = new ArrayListGlue();
            this.fIncludeIntelligentInstrumentationPackagePrefixes = new ArrayListGlue();
        }

        public void skipIntelligentInstrumentationPackagePrefix(IPackagePrefix prefix) {
            // Only the prefix string is kept, so two prefix objects with the same string become
            // equal entries.
            fSkipIntelligentInstrumentationPackagePrefixes.add(prefix.getPrefixString());
        }

        public void includeIntelligentInstrumentationPackagePrefix(IPackagePrefix prefix) {
            fIncludeIntelligentInstrumentationPackagePrefixes.add(prefix.getPrefixString());
        }

        public void skipDynamicInstrumentationClass(IClassName className) {
            // Classes are recorded by their combined container, package and name string, the same
            // form that skipClass and the bootstrap-class lists use.
            fSkipDynamicInstrumentationClasses.add(className.getContainerAndPackageAndNameString());
        }

        public void skipDynamicInstrumentationPackage(IPackageName packageName) {
            // Package and container names are recorded through ToString, while prefixes use
            // getPrefixString.
            fSkipDynamicInstrumentationPackages.add(packageName.ToString());
        }

        public void skipDynamicInstrumentationPackagePrefix(IPackagePrefix prefix) {
            fSkipDynamicInstrumentationPackagePrefixes.add(prefix.getPrefixString());
        }

        public void skipDynamicInstrumentationContainer(IContainerName containerName) {
            fSkipDynamicInstrumentationContainers.add(containerName.ToString());
        }

        public void skipDynamicInstrumentationContainerPrefix(IContainerPrefix prefix) {
            fSkipDynamicInstrumentationContainerPrefixes.add(prefix.getPrefixString());
        }

        public void skipClass(IClassName className) {
            fSkipClasses.add(className.getContainerAndPackageAndNameString());
        }

        public void skipMethodForClass(IClassName className, IMethodMatcher matcher) {
            // The new set is stored in the map before the matcher is added, so later calls for the
            // same class add into that same set. For example, (A, m1) then (A, m2) gives {A: {m1,
            // m2}}. Finding an existing entry depends on IClassName equality, and duplicate
            // matchers collapse according to the matcher's own Equals and GetHashCode.
            SetGlue /* IMethodMatcher */ skipMethodsForThisClass = (SetGlue)fSkipMethodsForClasses.getValue(className);
            if (skipMethodsForThisClass == null) {
                skipMethodsForThisClass = new HashSetGlue();
                fSkipMethodsForClasses.put(className, skipMethodsForThisClass);
            }

            skipMethodsForThisClass.add(matcher);
        }

        public void doNotSkipMethodForClass(IClassName className, IMethodMatcher matcher) {
            // Mirrors skipMethodForClass for the exception map; the two maps are independent, so
            // one class can have entries in both.
            SetGlue /* IMethodMatcher */ skipMethodsExceptionsForThisClass = (SetGlue)fSkipMethodsForClassesExceptions.getValue(className);
            if (skipMethodsExceptionsForThisClass == null) {
                skipMethodsExceptionsForThisClass = new HashSetGlue();
                fSkipMethodsForClassesExceptions.put(className, skipMethodsExceptionsForThisClass);
            }

            skipMethodsExceptionsForThisClass.add(matcher);
        }

        public void skipMethod(IMethodMatcher methodName) {
            // Matchers added here go into a plain list and are not keyed by any class.
            fSkipMethods.add(methodName);
        }

        public void skipPackage(IPackageName packageName) {
            fSkipPackages.add(packageName.ToString());
        }

        public void skipPackagePrefix(IPackagePrefix prefix) {
            fSkipPackagePrefixes.add(prefix.getPrefixString());
        }

        public void skipContainer(IContainerName containerName) {
            fSkipContainers.add(containerName.ToString());
        }

        public void skipContainerPrefix(IContainerPrefix prefix) {
            fSkipContainerPrefixes.add(prefix.getPrefixString());
        }

        /// <summary>
        /// Class matchers are kept as objects, unlike the string-based class skips.
        /// </summary>
        public void skipMatchingClass(IClassMatcher matcher) {
            fSkipMatchingClasses.add(matcher);
        }

        /// <summary>
        /// Bootstrap classes are recorded by the same combined string as skipped classes, in a list
        /// of their own.
        /// </summary>
        public void addInstrumentableBootstrapClassPostmain(IClassName className) {
            fForceProcessClassesPostmain.add(className.getContainerAndPackageAndNameString());
        }

        public void addInstrumentableBootstrapClassPremain(IClassName className) {
            fForceProcessClassesPremain.add(className.getContainerAndPackageAndNameString());
        }

        /// <summary>
        /// Appends the other builder's entries to this one's, covering all eighteen rule
        /// collections but not the log; list entries already present here are added again. The two
        /// per-class maps use putAll, which copies entries by key, so when both builders hold a set
        /// for the same class name, those two sets are not combined element by element here.
        /// </summary>
        public void addClassModificationFilter(ClassModificationFilterBuilder filter) {
            fSkipContainers.addAll(filter.fSkipContainers);
            fSkipContainerPrefixes.addAll(filter.fSkipContainerPrefixes);
            fSkipPackages.addAll(filter.fSkipPackages);
            fSkipPackagePrefixes.addAll(filter.fSkipPackagePrefixes);
            fSkipClasses.addAll(filter.fSkipClasses);
            fSkipMethods.addAll(filter.fSkipMethods);
            fSkipMethodsForClasses.putAll(filter.fSkipMethodsForClasses);
            fSkipMethodsForClassesExceptions.putAll(filter.fSkipMethodsForClassesExceptions);
            fSkipMatchingClasses.addAll(filter.fSkipMatchingClasses);
            fForceProcessClassesPostmain.addAll(filter.fForceProcessClassesPostmain);
            fForceProcessClassesPremain.addAll(filter.fForceProcessClassesPremain);
            fSkipDynamicInstrumentationContainers.addAll(filter.fSkipDynamicInstrumentationContainers);
            fSkipDynamicInstrumentationContainerPrefixes.addAll(filter.fSkipDynamicInstrumentationContainerPrefixes);
            fSkipDynamicInstrumentationPackages.addAll(filter.fSkipDynamicInstrumentationPackages);
            fSkipDynamicInstrumentationPackagePrefixes.addAll(filter.fSkipDynamicInstrumentationPackagePrefixes);
            fSkipDynamicInstrumentationClasses.addAll(filter.fSkipDynamicInstrumentationClasses);
            fSkipIntelligentInstrumentationPackagePrefixes.addAll(filter.fSkipIntelligentInstrumentationPackagePrefixes);
            fIncludeIntelligentInstrumentationPackagePrefixes.addAll(filter.fIncludeIntelligentInstrumentationPackagePrefixes);
        }

        /// <summary>
        /// Performs the same merge but reads the collections through the filter's getters, so a
        /// generated filter can be folded back into a builder.
        /// </summary>
        public void addClassModificationFilter(ClassModificationFilter filter) {
            fSkipContainers.addAll(filter.getSkipContainers());
            fSkipContainerPrefixes.addAll(filter.getSkipContainerPrefixes());
            fSkipPackages.addAll(filter.getSkipPackages());
            fSkipPackagePrefixes.addAll(filter.getSkipPackagePrefixes());
            fSkipClasses.addAll(filter.getSkipClasses());
            fSkipMethods.addAll(filter.getSkipMethods());
            fSkipMethodsForClasses.putAll(filter.getSkipMethodsForClasses());
            fSkipMethodsForClassesExceptions.putAll(filter.getSkipMethodsForClassesExceptions());
            fSkipMatchingClasses.addAll(filter.getSkipMatchingClasses());
            fForceProcessClassesPostmain.addAll(filter.getForceProcessClassesPostmain());
            fForceProcessClassesPremain.addAll(filter.getForceProcessClassesPremain());
            fSkipDynamicInstrumentationContainers.addAll(filter.getSkipDynamicInstrumentationContainers());
            fSkipDynamicInstrumentationContainerPrefixes.addAll(filter.getSkipDynamicInstrumentationContainerPrefixes());
            fSkipDynamicInstrumentationPackages.addAll(filter.getSkipDynamicInstrumentationPackages());
            fSkipDynamicInstrumentationPackagePrefixes.addAll(filter.getSkipDynamicInstrumentationPackagePrefixes());
            fSkipDynamicInstrumentationClasses.addAll(filter.getSkipDynamicInstrumentationClasses());
            fSkipIntelligentInstrumentationPackagePrefixes.addAll(filter.getSkipIntelligentInstrumentationPackagePrefixes());
            fIncludeIntelligentInstrumentationPackagePrefixes.addAll(filter.getIncludeIntelligentInstrumentationPackagePrefixes());
        }

        /// <summary>
        /// Compares the nine lists with CollectionEquivalenceCheckers and the two per-class maps
        /// with their own Equals. The dynamic and intelligent instrumentation lists and the log are
        /// not compared, so two builders that differ only there are equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is ClassModificationFilterBuilder) {
                ClassModificationFilterBuilder mods = (ClassModificationFilterBuilder)obj;
                return CollectionEquivalenceCheckers.listsAreEquivalent(fSkipClasses, mods.fSkipClasses) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fSkipPackages, mods.fSkipPackages) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fSkipPackagePrefixes, mods.fSkipPackagePrefixes) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fSkipContainers, mods.fSkipContainers) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fSkipContainerPrefixes, mods.fSkipContainerPrefixes) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fSkipMethods, mods.fSkipMethods) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fSkipMatchingClasses, mods.fSkipMatchingClasses) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fForceProcessClassesPostmain, mods.fForceProcessClassesPostmain) &&
                    CollectionEquivalenceCheckers.listsAreEquivalent(fForceProcessClassesPremain, mods.fForceProcessClassesPremain) &&
                    fSkipMethodsForClasses.Equals(mods.fSkipMethodsForClasses) &&
                    fSkipMethodsForClassesExceptions.Equals(mods.fSkipMethodsForClassesExceptions);
            } else {
                // Any other type, and null, is never equal.
                return false;
            }
        }

        public override int GetHashCode() {
            // Folds in the hashes of the same eleven collections that Equals compares, so builders
            // that Equals treats as the same do not differ here because of the lists it ignores.
            int hash = 17 /* seed with prime number */;
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipClasses.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipPackages.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipPackagePrefixes.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipContainers.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipContainerPrefixes.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipMethods.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipMethodsForClasses.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipMethodsForClassesExceptions.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fSkipMatchingClasses.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fForceProcessClassesPostmain.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, fForceProcessClassesPremain.GetHashCode());
            return hash;
        }

        public ClassModificationFilter generateFilter() {
            // The arguments are positional and do not follow the field declaration order. Classes
            // come before packages, for example, and dynamic container prefixes come before
            // dynamic containers. They must line up with the ClassModificationFilter constructor's
            // parameters. The builder's own collections are passed, and no copies are made here.
            return new ClassModificationFilter(fSkipClasses, fSkipPackages, fSkipPackagePrefixes, fSkipContainers, fSkipContainerPrefixes, fSkipMethods, fSkipMethodsForClasses, fSkipMethodsForClassesExceptions, fSkipMatchingClasses, fForceProcessClassesPostmain, fForceProcessClassesPremain, fSkipDynamicInstrumentationContainerPrefixes, fSkipDynamicInstrumentationContainers, fSkipDynamicInstrumentationPackagePrefixes, fSkipDynamicInstrumentationPackages, fSkipDynamicInstrumentationClasses, fSkipIntelligentInstrumentationPackagePrefixes, fIncludeIntelligentInstrumentationPackagePrefixes);
        }

        public int debug_getSkipCount() {
            // Adds list sizes and map sizes; a map's size counts class names, not matchers, so {A:
            // {m1, m2}} adds one. The bootstrap lists and the dynamic and intelligent lists are
            // not counted.
            return fSkipContainerPrefixes.size() + fSkipContainers.size() + fSkipPackagePrefixes.size() + fSkipPackages.size() + fSkipClasses.size() + fSkipMethods.size() + fSkipMethodsForClasses.size() + fSkipMethodsForClassesExceptions.size() + fSkipMatchingClasses.size() + fSkipMethodsForClasses.size();
        }
    }
}
