/*
 * Accumulates the settings of one named tracer group, such as enabled state, class matchers, skip
 * filters and dependencies on other groups, and turns them into a TracerGroup. A group becomes an
 * aggregate once it depends on others. Its operator then decides whether the dependents' enabled
 * states are combined by AND or OR, or whether their matchers and filters are merged (MATCH).
 * evaluate walks the dependency graph depth first, resolving dependencies before the groups that
 * need them and rejecting cycles. resolve captures the builder's fields into the group that
 * generateTracerGroup returns.
 */
using System;
using com.melsabex.util.validate;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.cmp.directives.builder
{
    public sealed class TracerGroupBuilder
    {
        private FlagName fFlagName;
        private DGCompoundClassMatcher fClassMatcher;
        private ListGlue fDependencies;
        private bool fDeclared;
        private bool fEnabled;
        /// <summary>
        /// While set, setEnabled is ignored, so the group stays disabled even when an aggregate
        /// operator computes true.
        /// </summary>
        private bool fLockDisabled;
        private bool fChangeable; // can this tracer group have settings applied to it?
        private bool fNameMatchingOnly;
        private bool fIsResolved;
        /// <summary>
        /// Set by addFlagDependency; decides whether resolve combines dependencies or just captures
        /// this builder as it stands.
        /// </summary>
        private bool fIsAggregate;
        private int fOperator;
        private ClassModificationFilterBuilder fFilter;
        private ICompilerLog fLog;
        /// <summary>
        /// Null until setResolved runs; resolve and generateTracerGroup hand out this object.
        /// </summary>
        private TracerGroup fTracerGroup;

        /// <summary>
        /// Combination rule for dependencies; a value other than NONE must be set before
        /// addFlagDependency is called.
        /// </summary>
        public const int OPERATOR_NONE = 0;
        public const int OPERATOR_AND = 1;
        public const int OPERATOR_OR = 2;
        public const int OPERATOR_MATCH = 3;

        public static readonly TracerGroupBuilder[] kZeroLengthArray = new TracerGroupBuilder[0];

        /// <summary>
        /// A fresh group starts undeclared and disabled, so it fails validation until
        /// setDeclared(true) is called.
        /// </summary>
        public TracerGroupBuilder(ICompilerLog log, FlagName flagName)
        {
            this.fLog = log;
            this.fFlagName = flagName;
            this.fClassMatcher = new DGCompoundClassMatcher();
            this.fDependencies = new ArrayListGlue();
            this.fDeclared = false;
            this.fEnabled = false;
            this.fLockDisabled = false;
            this.fChangeable = true;
            this.fNameMatchingOnly = false;
            this.fIsResolved = false;
            this.fIsAggregate = false;
            this.fOperator = OPERATOR_NONE;
            this.fFilter = new ClassModificationFilterBuilder(fLog);
            this.fTracerGroup = null;
        }

        /// <summary>
        /// Starts from an existing group: declared, with its enabled state, class matcher and
        /// filter copied in. The lock-disabled state starts false whatever the source group held,
        /// and the builder stays unresolved until evaluated.
        /// </summary>
        public TracerGroupBuilder(ICompilerLog log, TracerGroup tracerGroup)
        {
            this.fLog = log;
            this.fFlagName = tracerGroup.getName();
            this.fClassMatcher = new DGCompoundClassMatcher();
            this.fClassMatcher.addClassMatcher(tracerGroup.getClassMatcher());
            this.fDependencies = new ArrayListGlue();
            this.fDeclared = true;
            this.fEnabled = tracerGroup.isEnabled();
            this.fLockDisabled = false;
            this.fChangeable = true;
            this.fNameMatchingOnly = false;
            this.fIsResolved = false;
            this.fIsAggregate = false;
            this.fOperator = OPERATOR_NONE;
            this.fFilter = new ClassModificationFilterBuilder(fLog);
            this.fFilter.addClassModificationFilter(tracerGroup.getClassFilter());
            this.fTracerGroup = null;
        }

        public bool isDeclared()
        {
            return fDeclared;
        }

        public void setDeclared(bool declared)
        {
            this.fDeclared = declared;
        }

        public FlagName getName()
        {
            return fFlagName;
        }

        public int getOperator()
        {
            return fOperator;
        }

        public void setOperator(int oper)
        {
            this.fOperator = oper;
        }

        public void setNameMatchingOnly()
        {
            fNameMatchingOnly = true;
        }

        private bool usesNameMatchingOnly()
        {
            return fNameMatchingOnly;
        }

        public IClassMatcher getClassMatcher()
        {
            return fClassMatcher;
        }

        public void addClassMatcher(IClassMatcher matcher)
        {
            getCompoundClassMatcher().addClassMatcher(matcher);
        }

        private DGCompoundClassMatcher getCompoundClassMatcher()
        {
            return fClassMatcher;
        }

        private IteratorGlue getFlagDependencyIterator()
        {
            return fDependencies.iterator();
        }

        /// <summary>
        /// The assertions require setOperator to have chosen AND, OR or MATCH first, and they
        /// reject a dependency with this group's own name. Adding any dependency makes the group an
        /// aggregate.
        /// </summary>
        public void addFlagDependency(TracerGroupBuilder tracerGroupBuilder)
        {
            Assertion.melsabexAssert(fOperator == OPERATOR_AND || fOperator == OPERATOR_OR || fOperator == OPERATOR_MATCH);
            Assertion.melsabexAssert(!tracerGroupBuilder.fFlagName.Equals(fFlagName));
            fDependencies.add(tracerGroupBuilder);
            setAggregate(true);
        }

        /// <summary>
        /// An undeclared group is rejected first. With name matching only, every class matcher
        /// gathered so far must support name matching, and a single one that does not fails the
        /// whole group.
        /// </summary>
        private void validate()
        {
            if (!isDeclared())
            {
                throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Undeclared_Flag", getName().ToString(), false));
            }
            if (usesNameMatchingOnly())
            {
                IteratorGlue iter = getCompoundClassMatcher().getClassMatchers();
                while (iter.hasNext())
                {
                    IClassMatcher matcher = (IClassMatcher)iter.next();
                    if (!matcher.IClassMatcher_supportsNameMatching())
                    {
                        throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Flag_Uses_Name_Matching_Only", getName().ToString(), false));
                    }
                }
            }
        }

        /// <summary>
        /// Resolution is cached, so once resolved, later calls return the same group without
        /// validating again. A non-aggregate group is captured as it stands.
        /// </summary>
        private TracerGroup resolve()
        {
            if (isResolved())
                return fTracerGroup;

            validate();

            if (!isAggregate())
            {
                setResolved(true);
                return fTracerGroup;
            }

            // The flag starts from the first dependent's enabled state and folds in the rest. With
            // OR over A enabled and B disabled, true | false gives true, so this group is enabled
            // and takes only A's filter and matcher. With AND the result is false and nothing is
            // added.
            bool computedFlag = false;
            object[] dependents = fDependencies.toArray();
            int oper = getOperator();
            Assertion.melsabexAssert(oper == OPERATOR_AND || oper == OPERATOR_OR || oper == OPERATOR_MATCH);
            Assertion.melsabexAssert(dependents.Length > 0);
            TracerGroupBuilder depterg = (TracerGroupBuilder)dependents[0];
            computedFlag = depterg.isEnabled();
            if (!depterg.isResolved())
            {
                // evaluate resolves dependencies before their dependents, so this path returns the
                // current fTracerGroup, which is still null for a builder never resolved.
                Assertion.melsabexFail("should never have an unresolved dependent tracer group!");
                return fTracerGroup;
            }
            // MATCH leaves the flag at the first dependent's state and merges every dependent's
            // filter and matcher, whether or not that dependent is enabled.
            if (oper == OPERATOR_MATCH)
            {
                addClassFilter(depterg.getClassFilter());
                addClassMatcher(depterg.getCompoundClassMatcher());
            }
            for (int i = 1; i < dependents.Length; i++)
            {
                depterg = (TracerGroupBuilder)dependents[i];
                if (!depterg.isResolved())
                {
                    Assertion.melsabexFail("should never have an unresolved dependent tracer group!");
                    return fTracerGroup;
                }
                if (oper == OPERATOR_AND)
                {
                    computedFlag &= depterg.isEnabled();
                }
                else if (oper == OPERATOR_OR)
                {
                    computedFlag |= depterg.isEnabled();
                }
                else if (oper == OPERATOR_MATCH)
                {
                    addClassFilter(depterg.getClassFilter());
                    addClassMatcher(depterg.getCompoundClassMatcher());
                }
            }
            // A false result leaves fEnabled as it was. A true result goes through setEnabled, so
            // a locked-disabled group stays disabled but still receives the enabled dependents'
            // filters and matchers.
            if (computedFlag)
            {
                setEnabled(computedFlag);
                for (int i = 0; i < dependents.Length; i++)
                {
                    depterg = (TracerGroupBuilder)dependents[i];
                    if (depterg.isEnabled())
                    {
                        addClassFilter(depterg.getClassFilter());
                        addClassMatcher(depterg.getCompoundClassMatcher());
                    }
                }
            }

            setResolved(true);
            return fTracerGroup;
        }

        /// <summary>
        /// Iterative depth-first walk over two parallel stacks: the builder path from this group,
        /// and one dependency iterator per builder on it. A builder is resolved and popped once its
        /// iterator is exhausted, so dependencies resolve first; X needing Y, and Y needing Z,
        /// gives the order Z, Y, X. A dependency already on the path is a cycle and throws, named
        /// after this root group. A dependency shared by two paths is walked again, but its resolve
        /// returns the cached group.
        /// </summary>
        public TracerGroup evaluate()
        {
            TracerGroupBuilder currentFlag;
            var stackOfBuilders = new StackGlue();
            var stackOfIterators = new StackGlue();
            stackOfBuilders.push(this);
            stackOfIterators.push(getFlagDependencyIterator());

            while (!stackOfIterators.empty())
            {
                IteratorGlue iter = (IteratorGlue)stackOfIterators.peek();
                if (!iter.hasNext())
                {
                    currentFlag = (TracerGroupBuilder)stackOfBuilders.peek();
                    currentFlag.resolve();
                    stackOfIterators.pop();
                    stackOfBuilders.pop();
                }
                else
                {
                    currentFlag = (TracerGroupBuilder)iter.next();
                    if (stackOfBuilders.contains(currentFlag))
                    {
                        throw new ValidationException(new FormattedLocalizableMessage("Diagnos_Exception_Invalid_Settings_Circular_Dependencies", getName().ToString(), false));
                    }
                    stackOfBuilders.push(currentFlag);
                    stackOfIterators.push(currentFlag.getFlagDependencyIterator());
                }
            }

            // This group was resolved when its own iterator ran out, so this returns the cached
            // group.
            return this.resolve();
        }

        public void skipInstrumentationInClass(IClassName className)
        {
            fFilter.skipClass(className);
        }

        public void skipInstrumentationInPackage(IPackageName packageName)
        {
            fFilter.skipPackage(packageName);
        }

        public void skipInstrumentationInPackagePrefix(IPackagePrefix prefix)
        {
            fFilter.skipPackagePrefix(prefix);
        }

        public void skipInstrumentationInMethod(IMethodMatcher matcher)
        {
            fFilter.skipMethod(matcher);
        }

        public void skipInstrumentationInContainer(IContainerName containerName)
        {
            fFilter.skipContainer(containerName);
        }

        public void skipInstrumentationInContainerPrefix(IContainerPrefix prefix)
        {
            fFilter.skipContainerPrefix(prefix);
        }

        public void skipInstrumentationInMatchingClasses(IClassMatcher matcher)
        {
            fFilter.skipMatchingClass(matcher);
        }

        public bool isEnabled()
        {
            return fEnabled;
        }

        public void setEnabled(bool enabled)
        {
            if (!fLockDisabled)
            {
                fEnabled = enabled;
            }
        }

        public bool isChangeable()
        {
            return fChangeable;
        }

        public void setChangeable(bool value)
        {
            fChangeable = value;
        }

        /// <summary>
        /// Forces the group disabled and turns every later setEnabled into a no-op.
        /// </summary>
        public void lockDisabled()
        {
            fEnabled = false;
            fLockDisabled = true;
        }

        private ClassModificationFilterBuilder getClassFilter()
        {
            return fFilter;
        }

        private void addClassFilter(ClassModificationFilterBuilder filter)
        {
            fFilter.addClassModificationFilter(filter);
        }

        public bool isResolved()
        {
            return fIsResolved;
        }

        /// <summary>
        /// Builds a new TracerGroup from the current fields and generates the filter at that
        /// moment. The flags are copied as values, so calling setEnabled after resolution does not
        /// change the returned group.
        /// </summary>
        private void setResolved(bool isResolved)
        {
            this.fIsResolved = isResolved;
            this.fTracerGroup = new TracerGroup(fFlagName, fEnabled, fLockDisabled, fChangeable, fClassMatcher, fFilter.generateFilter());
        }

        public bool isAggregate()
        {
            return fIsAggregate;
        }

        public void setAggregate(bool isAggregate)
        {
            this.fIsAggregate = isAggregate;
        }

        public TracerGroup lookupTracerGroup(MapGlue tracerGroups)
        {
            return (TracerGroup)tracerGroups.getValue(getName());
        }

        /// <summary>
        /// Equality compares name, enabled state, name-matching mode, matcher and filter. The hash
        /// uses only the name, which stays consistent because equal builders share a name.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is TracerGroupBuilder)
            {
                TracerGroupBuilder tgb = (TracerGroupBuilder)obj;
                return (fFlagName.Equals(tgb.fFlagName) &&
                        (fEnabled == tgb.fEnabled) &&
                        (fNameMatchingOnly == tgb.fNameMatchingOnly) &&
                        fClassMatcher.Equals(tgb.fClassMatcher) &&
                        fFilter.Equals(tgb.fFilter));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return fFlagName.GetHashCode();
        }

        public override String ToString()
        {
            return fFlagName.ToString();
        }

        /// <summary>
        /// Computes nothing; throws until evaluate has resolved this builder.
        /// </summary>
        public TracerGroup generateTracerGroup()
        {
            if (!isResolved())
            {
                throw new SystemException("cannot generate tracer group for unresolved flag");
            }
            return fTracerGroup;
        }

        public bool debug_hasClassMatcher()
        {
            return getCompoundClassMatcher().size() > 0;
        }
    }
}
