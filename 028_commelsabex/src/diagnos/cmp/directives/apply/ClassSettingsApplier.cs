/*
 * Instruments one modeled class from the compiler settings. apply first rejects a filtered or
 * already-instrumented class and marks it, then attaches tracers, then runs transformation
 * mutations. Tracers are gathered into a map from each declared method to the set of tracers whose
 * group, class matcher, filters and method matcher all admit it. A tracer that reaches the same
 * method again goes into a parallel duplicate map, which is used only for logging. Each method
 * with tracers gets one aggregated mutation, and every method with bytecode is added to a counter
 * shared across the process.
 */
using System;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.adt;

namespace com.melsabex.diagnos.cmp.directives.apply
{
    public class ClassSettingsApplier
    {
        private static bool fExceededMaxIntelligentInstrumentations = false;

        public static void setExceededMaxIntelligentInstrumentations(bool flag)
        {
            fExceededMaxIntelligentInstrumentations = flag;
        }

        private static bool sLogIntelligentInstrumentation = false;
        /// <summary>
        /// Static, so it totals analyzed methods across every applier in the process; each
        /// applyTracerMutations call adds its class's count in one step.
        /// </summary>
        private static readonly IntegerCounter kAnalyzedMethodsCounter = new IntegerCounter(0);

        /// <summary>
        /// Every read and update locks on the instance, so appliers on different threads can add to
        /// the shared total without losing updates.
        /// </summary>
        private class IntegerCounter
        {
            private int count;
            internal IntegerCounter(int initialValue)
            {
                count = initialValue;
            }

            public virtual int get()
            {
                lock (this)
                {
                    return count;
                }
            }

            /// <summary>
            /// Returns the sum computed inside the lock, so the caller sees the value its own
            /// addition produced even if another thread adds right after; e.g. count 10, add(3)
            /// returns 13.
            /// </summary>
            public virtual int add(int delta)
            {
                int c;
                lock (this)
                {
                    count = c = count + delta;
                }
                return c;
            }

            public virtual void increment()
            {
                lock (this)
                {
                    ++count;
                }
            }

            public virtual void decrement()
            {
                lock (this)
                {
                    --count;
                }
            }
        }

        public static void setLogIntelligentInstrumentation()
        {
            sLogIntelligentInstrumentation = true;
        }
        private DGCompilerSettings fSettings;
        private ICompilerLog fLog;
        private IClassMutator fTargetClassMutator;
        private IModeledClass fTargetClass;
        private String[] fPossibleKeys;
        private int debug_consideredTracers;

        /// <summary>
        /// When the class is narrowed, its keys restrict extractTracers to tracers filed under
        /// those keys plus the all-keys bucket. Any other class leaves fPossibleKeys null and is
        /// matched against every tracer. The log must be non-null.
        /// </summary>
        public ClassSettingsApplier(DGCompilerSettings settings, ICompilerLog log, IModeledClass targetClass, IClassMutator targetClassMutator)
        {
            com.melsabex.wilyassert.Assertion.melsabexAssert(log != null);
            fSettings = settings;
            fLog = log;
            fTargetClass = targetClass;
            fTargetClassMutator = targetClassMutator;
            if (targetClass is INarrowedMatchingClass)
            {
                INarrowedMatchingClass narrowedClass = (INarrowedMatchingClass)targetClass;
                fPossibleKeys = narrowedClass.getPossibleKeys();
            }
            else
            {
                fPossibleKeys = null;
            }
        }

        /// <summary>
        /// Order matters: preflight may throw before any tracer or transformation touches the
        /// class, and tracer mutations run before transformation-driven ones.
        /// </summary>
        public virtual void apply()
        {
            preflight();
            applyTracerMutations();
            applyTransformationDrivenMutations();
        }

        private void preflight()
        {
            // Both checks run before markInstrumented; if either throws, the class is neither
            // marked nor passed to the mutator's preflight.
            checkIfShouldSkipClass(fTargetClass);
            fTargetClassMutator.throwIfAlreadyInstrumented(fTargetClass);
            fTargetClassMutator.markInstrumented(fSettings, fTargetClass);
            fTargetClassMutator.preflight(fSettings, fTargetClass);
        }

        protected internal virtual void checkIfShouldSkipClass(IModeledClass theClass)
        {
            if (fSettings.getFilter().shouldSkip(theClass))
            {
                throw new DGSetAsSkippedException();
            }
        }

        protected internal virtual DGCompilerSettings getSettings()
        {
            return fSettings;
        }

        /// <summary>
        /// Runs the mutations one at a time in array order; an exception from one stops the rest.
        /// </summary>
        public static void executeBatchMutations(IMutation[] mutations)
        {
            for (int i = 0; i < mutations.Length; i++)
            {
                mutations[i].mutate();
            }
        }

        /// <summary>
        /// Every transformation generates its mutations before any mutation runs, so no
        /// generateMutations call comes after another transformation's mutations were applied.
        /// Execution follows transformation order, then each array's order.
        /// </summary>
        public virtual void applyTransformationDrivenMutations()
        {
            ListGlue allMutations = new ArrayListGlue();
            IteratorGlue transIters = fSettings.getTransformationsIterator();
            while (transIters.hasNext())
            {
                ITransformation transform = (ITransformation)transIters.next();
                IMutation[] xforms = transform.generateMutations(fSettings, fTargetClass, fTargetClassMutator);
                appendToList(allMutations, xforms);
            }
            IteratorGlue allMutationsIter = allMutations.iterator();
            while (allMutationsIter.hasNext())
            {
                IMutation mutation = (IMutation)allMutationsIter.next();
                mutation.mutate();
            }
        }

        private static void appendToList(ListGlue target, Object[] newElements)
        {
            for (int i = 0; i < newElements.Length; i++)
            {
                target.add(newElements[i]);
            }
        }

        /// <summary>
        /// repository maps a method to a hash set, so an equal tracer is stored once. Each further
        /// arrival is appended to a list under the same method in duplicate, and that list keeps
        /// repeats. For example, a tracer matched three times for one method leaves one entry in
        /// repository and two in duplicate.
        /// </summary>
        private void addTracer(IModeledMethod method, MethodTracer tracer, MapGlue repository, MapGlue duplicate)
        {
            CollectionGlue tracers = (CollectionGlue)repository.getValue(method);
            if (tracers == null)
            {
                tracers = new HashSetGlue();
                repository.put(method, tracers);
            }
            if (!tracers.contains(tracer))
            {
                tracers.add(tracer);
            }
            else
            {
                // duplicate tracers are still correctly instrumented, but an error is logged.
                CollectionGlue l = (CollectionGlue)duplicate.getValue(method);
                if (l == null)
                {
                    l = new ArrayListGlue();
                    duplicate.put(method, l);
                }
                l.add(tracer);
            }
        }

        /// <summary>
        /// For each declared method with bytecode, MethodTracerAggregator merges the tracers
        /// collected for it into one aggregate, whose single mutation instruments the method.
        /// Methods with no entry are only counted.
        /// </summary>
        private void applyTracerMutations()
        {
            MapGlue duplicate = new HashMapGlue();
            MapGlue tracers = extractTracers(duplicate);
            IteratorGlue allMethodsIter = fTargetClass.getAllDeclaredMethods();
            bool skipTracerMatchingMethods = !fSettings.isIntelligentInstrumentationEnabled();
            // Each method with bytecode counts once, whether or not a tracer matches it.
            int analyzedMethodsCount = 0;
            while (allMethodsIter.hasNext())
            {
                IModeledMethod theMethod = (IModeledMethod)allMethodsIter.next();

                if (theMethod.hasBytecode())
                {
                    analyzedMethodsCount++;
                    CollectionGlue interestingTracers = (CollectionGlue)tracers.getValue(theMethod);
                    if (interestingTracers != null)
                    {
                        DGAggregateMethodTracer agtracer = MethodTracerAggregator.aggregate(interestingTracers);

                        IMutation mutation = agtracer.newMutation(fTargetClassMutator, theMethod);
                        try
                        {
                            // Logging follows a successful mutate, so a skipped method reports
                            // neither tracing nor its duplicates.
                            mutation.mutate();
                            fLog.ICompilerLog_logMethodTraced(theMethod);
                            logDuplicatedTracersForMethod(tracers, duplicate, theMethod);
                            agtracer.logAggregateMethodTracer(fLog, theMethod);
                        }
                        catch (DGMethodSkippedException)
                        {
                            // The skipped method is logged and the loop goes on to the next
                            // method.
                            fLog.ICompilerLog_logSkippedMethod(theMethod.getModeledClass().getClassName(), theMethod.getMethodName());
                        }
                        catch (System.IO.IOException e)
                        {
                            // The exception is logged and then propagates, ending the loop, so
                            // this class's count never reaches kAnalyzedMethodsCounter.
                            fLog.ICompilerLog_logMessage(e.Message);
                            throw e;
                        }
                    }
                }
            }
            kAnalyzedMethodsCounter.add(analyzedMethodsCount);
        }

        /// <summary>
        /// Without narrowed keys, every tracer in the settings is considered. With keys, each key's
        /// tracers are read in turn, then those filed under kAllKeysKey. Tracer sets are kept per
        /// method, so a tracer equal to one already taken under another key for the same method
        /// lands in duplicate.
        /// </summary>
        private MapGlue extractTracers(MapGlue duplicate)
        {
            MapGlue tracers = new HashMapGlue();
            if (fPossibleKeys == null)
            {
                IteratorGlue tracersIter = fSettings.getTracersIterator();
                extractTracersFromIteratorInMap(tracers, duplicate, tracersIter);
            }
            else
            {
                for (int i = 0; i < fPossibleKeys.Length; i++)
                {
                    IteratorGlue rTracersIter = fSettings.getTracersIterator(fPossibleKeys[i]);
                    extractTracersFromIteratorInMap(tracers, duplicate, rTracersIter);
                }
                IteratorGlue mappedTracersIter = fSettings.getTracersIterator(IClassMatcher_Fields.kAllKeysKey);
                extractTracersFromIteratorInMap(tracers, duplicate, mappedTracersIter);
            }
            return tracers;
        }

        /// <summary>
        /// Each pass consumes exactly one tracer through iterateThroughTracers; the debug count of
        /// considered tracers grows only while assertions are enabled.
        /// </summary>
        private void extractTracersFromIteratorInMap(MapGlue repository, MapGlue duplicate, IteratorGlue iterator)
        {
            while (iterator.hasNext())
            {
                if (com.melsabex.wilyassert.Assertion.isEnabled())
                {
                    debug_consideredTracers++;
                }
                iterateThroughTracers(repository, duplicate, iterator);
            }
        }

        private void iterateThroughTracers(MapGlue repository, MapGlue duplicate, IteratorGlue iterator)
        {
            // The tracer is first checked against the class by its group and class matcher. Only
            // then is each declared method tested in turn by the group's method skip, the settings
            // filter and the tracer's method matcher.
            MethodTracer tracer = (MethodTracer)iterator.next();
            if (!shouldSkipClassForTracerGroup(fLog, fTargetClass, tracer.getTracerGroup()) &&
                tracer.getClassMatcher().IClassMatcher_matches(fTargetClass))
            {
                IMethodMatcher methodMatcher = tracer.getMethodMatcher();
                IteratorGlue methodsIter = fTargetClass.getAllDeclaredMethods();
                while (methodsIter.hasNext())
                {
                    IModeledMethod om = (IModeledMethod)methodsIter.next();
                    if (!shouldSkipMethodInClassForTracerGroup(fLog, fTargetClass, om, tracer.getTracerGroup()) &&
                        !shouldSkipMethodForClass(fLog, fTargetClass, om) &&
                        methodMatcher.IMethodMatcher_matches(om))
                    {
                        addTracer(om, tracer, repository, duplicate);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the method-to-tracers map without mutating anything; duplicates found along the
        /// way are discarded.
        /// </summary>
        public virtual MapGlue getTracersMap()
        {
            MapGlue duplicate = new HashMapGlue();
            MapGlue tracers = extractTracers(duplicate);
            return tracers;
        }

        /// <summary>
        /// The duplicate list may hold the same tracer object more than once, so it is first
        /// reduced by identity. Each remaining tracer is compared with the tracers kept for the
        /// method, and the first equal one decides the message.
        /// </summary>
        private void logDuplicatedTracersForMethod(MapGlue repository, MapGlue duplicatedTracersMap, IModeledMethod method)
        {
            ListGlue tracers = (ListGlue)duplicatedTracersMap.getValue(method);
            if (tracers != null)
            {
                IdentityHashSet olist = new IdentityHashSet();
                int i;
                for (i = 0; i < tracers.size(); i++)
                {
                    Object o = tracers.getValue(i);
                    olist.add(o);
                }
                IteratorGlue iter = olist.iterator();
                while (iter.hasNext())
                {
                    MethodTracer tracer = (MethodTracer)iter.next();
                    CollectionGlue list = (CollectionGlue)repository.getValue(method);
                    IteratorGlue iter2 = list.iterator();
                    while (iter2.hasNext())
                    {
                        MethodTracer t = (MethodTracer)iter2.next();
                        if (t.Equals(tracer))
                        {
                            String name = t.getFileName();
                            String duplicateFilename = tracer.getFileName();
                            // The kept tracer has no file name, so only the duplicate's file and
                            // the kept tracer's class and line are logged.
                            if (name == null)
                            {
                                fLog.ICompilerLog_logMessage("ClassSettingsApplier.logDuplicatedTracersForMethod duplicateFilename=" + duplicateFilename + " className=" + t.getTracerClass().getContainerAndPackageAndNameString() + " line=" + t.getLine());
                                break;
                            }
                            if (!name.Equals(duplicateFilename) || name.Equals(duplicateFilename) && t.getLine() != tracer.getLine())
                            {
                                fLog.ICompilerLog_logMessage("Duplicate tracer found @ " + duplicateFilename + "; line " + tracer.getLine() + " of tracer @ " + name + "; line " + t.getLine());
                                break;
                            }
                            break;
                        }
                    }
                }
            }
        }

        private bool shouldSkipMethodForClass(ICompilerLog log, IModeledClass targetClass, IModeledMethod method)
        {
            return fSettings.getFilter().shouldSkip(targetClass, method, false);
        }

        /// <summary>
        /// A null group never skips. A disabled group always skips, with no log entry. An enabled
        /// group skips only when it excludes this class, and that case is logged with the group's
        /// name.
        /// </summary>
        public static bool shouldSkipClassForTracerGroup(ICompilerLog log, IModeledClass theClass, TracerGroup tracerGroup)
        {
            bool result = false;
            if (tracerGroup != null)
            {
                if (tracerGroup.isEnabled())
                {
                    if (tracerGroup.shouldSkipInstrumentationInClass(theClass))
                    {
                        log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        private bool shouldSkipMethodInClassForTracerGroup(ICompilerLog log, IModeledClass theClass, IModeledMethod theMethod, TracerGroup tracerGroup)
        {
            return com.melsabex.diagnos.cmp.directives.utility.CompilerSettingsUtility.shouldSkipMethodInClassForTracerGroup(log, theClass, theMethod, false, tracerGroup);
        }

        /**
         * Returns the total number of all analyzed methods on static class level.
         */
        public static int getTotalNumberOfAnalyzedMethods()
        {
            // Read under the counter's lock; the total covers every applyTracerMutations call that
            // finished its loop.
            return kAnalyzedMethodsCounter.get();
        }
    }
}
