/*
 * Holds the compiled directive settings: personality, class filter, transformations, tracers (as
 * an array and keyed by name), tracer groups, and an optional intelligent-instrumentation tracer
 * with its thresholds. isLikelyToChange and hasTracers prefilter a runtime type. They wrap it in a
 * reflectively loaded codeless class model, then test each tracer's class and method matchers
 * against it. validateReloadedSettings compares a newly loaded instance with the active one and
 * rejects reloads that change structure-altering transformations or skip filters. Most state is
 * fixed by the constructor; only the intelligent-instrumentation tracer and thresholds have
 * setters, and the thresholds read as zero until set.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.personality;
using com.melsabex.introscope.agent;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;


namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class DGCompilerSettings
	{
        /// <summary>
        /// Returned by getTracersIterator(String) for keys with no list, so callers get an empty
        /// iterator instead of null.
        /// </summary>
        ListGlue kEmptyTracerList = new ArrayListGlue();
		
		private ICompilerPersonality fPersonality;
		private ClassModificationFilter fFilter;
		private String fInstrumentationInfo;
		private int fMinOffsetForJumpWidening;
		private ITransformation[] fTransformations;
		private MethodTracer[] fTracers;
		private MapGlue fTracersMap;
		private IClassName fTraceClassName;
		private MapGlue fGroupMap;
		private MethodTracer fIntelligentInstrumentationTracer;
		private int fIntelligentInstrumentationMinimumMethodCalls;
		private int fIntelligentInstrumentationMinimumBranchCount;
		private int fIntelligentInstrumentationMinimumCombined;

        /// <summary>
        /// Stores each argument reference as given, with no null checks; the three
        /// intelligent-instrumentation thresholds are not set here and stay zero until
        /// setIntelligentInstrumentationCriterea runs.
        /// </summary>
        public DGCompilerSettings(ICompilerPersonality personality, ClassModificationFilter filter, String instrumentationInfo, int minOffsetForJumpWidening, ITransformation[] transformations,
											MethodTracer[] tracers, MapGlue tracersMap, IClassName traceClassName, MapGlue groupMap, MethodTracer intelligentInstrumentationTracer)
		{
			fPersonality = personality;
			fFilter = filter;
			fInstrumentationInfo = instrumentationInfo;
			fMinOffsetForJumpWidening = minOffsetForJumpWidening;
			fTransformations = transformations;
			fTracers = tracers;
			fTracersMap = tracersMap;
			fTraceClassName = traceClassName;
			fGroupMap = groupMap;
			fIntelligentInstrumentationTracer = intelligentInstrumentationTracer;
		}

        public ICompilerPersonality getPersonality()
		{
			return fPersonality;
		}

        public ClassModificationFilter getFilter()
		{
			return fFilter;
		}

        public String getInstrumentationInfo()
		{
			return fInstrumentationInfo;
		}

        public int getMinOffsetForJumpWidening()
		{
			return fMinOffsetForJumpWidening;
		}

        public IClassName getInstrumentationTraceClass()
		{
			return fTraceClassName;
		}

        public IteratorGlue getTracersIterator()
		{
			// Builds a new list view over the tracer array on each call, in array order, which is
			// the order hasTracers scans for its first match.
			return ArraysGlue.asList(fTracers).iterator();
		}

        public IteratorGlue getTracersIterator(String key)
        {
            // The cast assumes map values are lists; a missing key yields null and falls back to
            // the shared empty list.
            ListGlue tracersList = (ListGlue)fTracersMap.getValue(key);
            if (tracersList == null)
            {
                return kEmptyTracerList.iterator();
            }
            return tracersList.iterator();
        }

        public int getTracersCount()
		{
			return fTracers.Length;
		}

        public IteratorGlue getTransformationsIterator()
		{
			return ArraysGlue.asList(fTransformations).iterator();
		}

        /// <summary>
        /// Keeps, in array order, the transformations reporting isClassStructureAltering; used both
        /// to compare reloaded settings and to mark groups as not instrumentable in
        /// getGroupInstrumentableMap.
        /// </summary>
        private ListGlue getClassStructureAlteringTransformations()
        {
            ListGlue result = new ArrayListGlue();
            for (int i = 0; i < fTransformations.Length; ++i)
            {
                ITransformation transformation = fTransformations[i];
                if (transformation.isClassStructureAltering())
                {
                    result.add(transformation);
                }
            }

            return result;
        }

		/// <exception cref="UnsupportedDGCompilerSettingModificationException"></exception>
		public DGCompilerSettings validateReloadedSettings(IModuleFeedbackChannel feedback, IStringLocalizer localizer, DGCompilerSettings activeSettings)
		{
			// A difference in structure-altering transformations is reported and thrown at once,
			// before any filter check runs.
			ListGlue newList = this.getClassStructureAlteringTransformations();
			ListGlue activeList = activeSettings.getClassStructureAlteringTransformations();
			if (!CollectionEquivalenceCheckers.listsAreEquivalent(activeList, newList))
			{
				feedback.info(localizer.IStringLocalizer_getLocalizedString("Diagnos_Directives_Unsupported_SubstituteClass_Instrumentation_Change_Info"));
				throw new UnsupportedDGCompilerSettingModificationException();
			}

			ClassModificationFilter activeFilter = activeSettings.fFilter;
			ClassModificationFilter newFilter = this.fFilter;

			// Each differing filter category logs its own message and the throw is deferred, so
			// every difference is reported in one pass; for example, changed skip classes and skip
			// packages give two info messages, then one exception.
			bool change = false;

			if (!object.Equals((Object)activeFilter.getSkipClasses(), (Object)newFilter.getSkipClasses()))
			{
				feedback.info(localizer.IStringLocalizer_getLocalizedString("Diagnos_Directives_Unsupported_Class_Skip_Instrumentation_Change_Info"));
				change = true;
			}

            if (!object.Equals((Object)activeFilter.getSkipPackages(), (Object)newFilter.getSkipPackages()))
            {
                feedback.info(localizer.IStringLocalizer_getLocalizedString("Diagnos_Directives_Unsupported_Package_Skip_Instrumentation_Change_Info"));
                change = true;
            }

            if (!object.Equals((Object)activeFilter.getSkipPackagePrefixes(), (Object)newFilter.getSkipPackagePrefixes()))
            {
                feedback.info(localizer.IStringLocalizer_getLocalizedString("Diagnos_Directives_Unsupported_Package_Prefix_Skip_Instrumentation_Change_Info"));
                change = true;
            }

            if (!object.Equals((Object)activeFilter.getSkipMethods(), (Object)newFilter.getSkipMethods()))
            {
                feedback.info(localizer.IStringLocalizer_getLocalizedString("Diagnos_Directives_Unsupported_Method_Skip_Instrumentation_Change_Info"));
                change = true;
            }

            // A difference in per-class method skips reuses the method-skip message key.
            if (!object.Equals((object)activeFilter.getSkipMethodsForClasses(), (object)newFilter.getSkipMethodsForClasses()))
            {
                feedback.info(localizer.IStringLocalizer_getLocalizedString("Diagnos_Directives_Unsupported_Method_Skip_Instrumentation_Change_Info"));
                change = true;
            }

			if (change)
			{
				throw new UnsupportedDGCompilerSettingModificationException();
			}

			// With no blocking difference the new instance itself is returned; tracers, groups and
			// other settings may differ freely.
			return this;
		}

        public Boolean isLikelyToChange(ICompilerLog fLog, Type c)
        {
            // More than one transformation marks every class as likely to change; with zero or one
            // the answer comes from hasTracers. For example, two transformations return true
            // without consulting tracers.
            if (this.fTransformations != null && fTransformations.Length > 1)
            {
                try
                {
                    IModuleFeedbackChannel agentFeedback = AgentShim.getAgent().IAgent_getModuleFeedback();
                    if (agentFeedback.isDebugEnabled())
                    {
                        // The debug write is best effort; an unavailable agent is ignored and the
                        // result stays true.
                        AgentShim.getAgent().IAgent_getModuleFeedback().debug("There are transformation, the classes are all likely to change");
                    }
                }
                catch (AgentNotAvailableException) { }

                return true;
            }
            return hasTracers(fLog, c);
        }

        /** Prefilter the class based on names, package, or package prefix */
        public Boolean hasTracers(ICompilerLog fLog, Type c)
        {
            IteratorGlue tracersIt = this.getTracersIterator();
            IModeledClass fTargetClass = null;
            // With no tracers the model is never built and fTargetClass stays null, so the scan
            // below finds nothing and the result is false.
            if (tracersIt.hasNext())
            {
                fTargetClass = this.createCodelessClass(c);
                // If the model cannot be built, the class is kept as a candidate instead of being
                // filtered out.
                if (fTargetClass == null)
                {
                    return true;
                }
            }

            // Passing a null method makes the overload scan every declared method of the class.
            return this.hasTracers(fLog, fTargetClass, (IModeledMethod)null);
        }

        public Boolean hasTracers(ICompilerLog fLog, IModeledClass fTargetClass, IModeledMethod m)
        {
            IteratorGlue tracersIt = this.getTracersIterator();
            // Returns true at the first tracer whose class matcher accepts the class and whose
            // method matcher accepts the given method, or any declared method when none is given;
            // false only after every tracer fails.
            while (tracersIt.hasNext())
            {
                MethodTracer tracer = (MethodTracer)tracersIt.next();
                if (tracer.getClassMatcher().IClassMatcher_matches(fTargetClass))
                {
                    IMethodMatcher methodMatcher = tracer.getMethodMatcher();
                    if (m != null)
                    {
                        if (this.hasTracerMethod(fLog, fTargetClass, tracer, methodMatcher, m))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        IteratorGlue methodsIt = fTargetClass.getAllDeclaredMethods();
                        while (methodsIt.hasNext())
                        {
                            IModeledMethod method = (IModeledMethod)methodsIt.next();
                            if (this.hasTracerMethod(fLog, fTargetClass, tracer, methodMatcher, method))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        private Boolean hasTracerMethod(ICompilerLog fLog, IModeledClass fTargetClass, MethodTracer tracer, IMethodMatcher methodMatcher, IModeledMethod method)
        {
            // The result depends only on the method matcher; the log, class and tracer arguments
            // do not affect it.
            if (methodMatcher.IMethodMatcher_matches(method))
            {
                return true;
            }

            return false;
        }

        private IModeledClass createCodelessClass(Type c)
        {
            IModeledClass codelessClass = null;
            try
            {
                // The model type is looked up by name and must have a constructor taking a single
                // Type.
                Type codelessClassType = ClassGlue.forName("com.melsabex.diagnos.personality.java.classfile.DGCodelessClass");
                if (codelessClassType != null)
                {
                    System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(codelessClassType, new Type[] { typeof(Type) });
                    if (constructor != null)
                    {
                        // Any of the reflection errors caught below leaves the result null, which
                        // hasTracers treats as a class that may have tracers.
                        codelessClass = (IModeledClass)constructor.Invoke(new Object[] { c });
                    }
                }
            }
            catch (MethodNotFoundError)
            {
            }
            catch (System.TypeLoadException)
            {
            }
            catch (System.Security.SecurityException)
            {
            }
            catch (System.MissingMethodException)
            {
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.MethodAccessException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            catch (System.Reflection.TargetInvocationException)
            {
            }

            return codelessClass;
        }

        public TracerGroup getTracerGroup(String groupName)
        {
            FlagName groupFlagName = null;
            try
            {
                groupFlagName = FlagName.getFlagName(groupName);
            }
            catch (DGInvalidFlagNameException)
            {
                // Do nothing, if it's not a valid name it won't be found.
            }
            if (groupFlagName == null)
            {
                return null;
            }

            // Also null when a valid name has no entry in the group map.
            return (TracerGroup)fGroupMap.getValue(groupFlagName);
        }

        public MapGlue getGroupInstrumentableMap()
        {
            // Every known group starts instrumentable (true), then groups tied to
            // structure-altering tracer-group transformations are overwritten with false. For
            // example, groups A and B with such a transformation for B give A true and B false; a
            // transformation group absent from the map is added as false.
            MapGlue groupInstrumentableMap = new HashMapGlue();
            IteratorGlue groupValuesIt = fGroupMap.values().iterator();
            while (groupValuesIt.hasNext())
            {
                groupInstrumentableMap.put(groupValuesIt.next(), BooleanGlue.kTrue);
            }
            ListGlue structTransformations = getClassStructureAlteringTransformations();
            IteratorGlue it = structTransformations.iterator();
            while (it.hasNext())
            {
                ITransformation transf = (ITransformation)it.next();
                if (transf != null && transf is ITracerGroupTransformation)
                {
                    TracerGroup structTracer = ((ITracerGroupTransformation)transf).getTracerGroup();
                    if (structTracer != null)
                    {
                        groupInstrumentableMap.put(structTracer, BooleanGlue.kFalse);
                    }
                }
            }
            return groupInstrumentableMap;
        }

        public MethodTracer getIntelligentInstrumentationMethodTracer()
		{
			return fIntelligentInstrumentationTracer;
		}

		public void setIntelligentInstrumentationTracer(MethodTracer intelligentTracer)
		{
			fIntelligentInstrumentationTracer = intelligentTracer;
		}

        public Boolean isIntelligentInstrumentationEnabled()
		{
			// Enabled exactly when a tracer is present, from the constructor or the setter; the
			// thresholds are not consulted.
			return fIntelligentInstrumentationTracer != null;
		}

		/// <summary>
		/// Stores the three thresholds as given, with no range or consistency checks.
		/// </summary>
		public void setIntelligentInstrumentationCriterea(int minimumMethodCallsProperty, int minimumBranchCountProperty, int minimumCombinedProperty)
		{
			fIntelligentInstrumentationMinimumMethodCalls = minimumMethodCallsProperty;
			fIntelligentInstrumentationMinimumBranchCount = minimumBranchCountProperty;
			fIntelligentInstrumentationMinimumCombined = minimumCombinedProperty;
		}

        public int getIntelligentInstrumentationMinimumMethodCalls()
		{
			return fIntelligentInstrumentationMinimumMethodCalls;
		}

        public int getIntelligentInstrumentationMinimumBranchCount()
		{
			return fIntelligentInstrumentationMinimumBranchCount;
		}

        public int getIntelligentInstrumentationMinimumCombined()
		{
			return fIntelligentInstrumentationMinimumCombined;
		}
    }
}
