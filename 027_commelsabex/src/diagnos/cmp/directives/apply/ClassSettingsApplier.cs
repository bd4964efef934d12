namespace com.melsabex.diagnos.cmp.directives.apply
{
	using System;
    using System.IO;
	using com.melsabex.util;
    using com.melsabex.util.adt;
    using com.melsabex.util.classfile;
    using com.melsabex.util.feedback;
    using com.melsabex.diagnos.cmp.classmatcher;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.directives.utility;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.diagnos.cmp.methodmatcher;
    using com.melsabex.diagnos.cmp.mutate;
    using com.melsabex.diagnos.cmp.transform;
    using com.melsabex.diagnos.cmp.tracer;
    using com.melsabex.wilyassert;
    using com.melsabex.dotnetglue.java.util;

	/// <summary> Container-level singleton that reads from DGCompilerSettings
	/// and applies operations to a single class.
	/// 
	/// ClassSettings are applied both in BatchClassSettingsApplier and in the
	/// dynamic instrumentation engine.</summary>
	public class ClassSettingsApplier
	{
        /// <summary>
        /// Static, so the value is shared by every applier in the process and stays set until it is
        /// changed again.
        /// </summary>
        private static bool fExceededMaxIntelligentInstrumentations = false;

        /// <summary>
        /// Static and shared across threads, which is why it uses a locked counter.
        /// </summary>
        private static readonly IntegerCounter kAnalyzedMethodsCounter = new IntegerCounter(0);

        private DGCompilerSettings fSettings;
        private ICompilerLog fLog;
        private IClassMutator fTargetClassMutator;
        private IModeledClass fTargetClass;

        /// <summary>
        /// This stays null unless the class is an INarrowedMatchingClass; null means tracers are
        /// taken from the full settings list instead of by key.
        /// </summary>
        private System.String[] fPossibleKeys;

        /// <summary>
        /// This is only incremented while assertions are enabled.
        /// </summary>
        private int debug_consideredTracers;

        /// <summary>A lock option to allow user to artificially set where intelligent config is disabled 
        /// programmatically
        /// 
        /// Backdoor lock for testing so we can determine is threshold was crossed and count the number of
        /// methods analyzed (without actually) instrumenting them 
        /// </summary>
        public static void setExceededMaxIntelligentInstrumentations(bool flag)
        {
            fExceededMaxIntelligentInstrumentations = flag;
        }

        private static bool sLogIntelligentInstrumentation = false;

        public static void setLogIntelligentInstrumentation()
        {
            sLogIntelligentInstrumentation = true;
        }

        public ClassSettingsApplier(DGCompilerSettings settings, ICompilerLog log, IModeledClass targetClass, IClassMutator targetClassMutator)
        {
            // The log is required because every skip and duplicate path writes to it.
            Assertion.melsabexAssert(!(log == null));
            fSettings = settings;
            fLog = log;
            fTargetClass = targetClass;
            fTargetClassMutator = targetClassMutator;

            if (targetClass is INarrowedMatchingClass)
            {
                INarrowedMatchingClass pmc = (INarrowedMatchingClass)targetClass;
                fPossibleKeys = pmc.getPossibleKeys();
            }
            else
            {
                fPossibleKeys = null;
            }
        }

        /// <summary>
        /// The order matters. preflight may throw to skip the class, and it marks the class as
        /// instrumented before any mutation runs. Tracer mutations run before the
        /// transformation-driven ones.
        /// </summary>
        public virtual void apply()
        {
            preflight();
            applyTracerMutations();
            applyTransformationDrivenMutations();
        }

        private void preflight()
        {
            // This throws DGSetAsSkippedException, so a filtered class gets no mark and no
            // mutations.
            checkIfShouldSkipClass(fTargetClass);
            // Instrumenting the same class twice is rejected here. The mark is set right after
            // this check, so a second apply on the same class fails at this point.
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

        public static void executeBatchMutations(IMutation[] mutations)
        {
            for (int i = 0; i < mutations.Length; i++)
            {
                mutations[i].mutate();
            }
        }

        public virtual void applyTransformationDrivenMutations()
        {
            // All transformations generate their mutations first, and only then are any of them
            // applied; each transformation therefore sees the class before any
            // transformation-driven change.
            ListGlue mutations = new ArrayListGlue();
            IteratorGlue transformations = fSettings.getTransformationsIterator();

            while (transformations.hasNext())
            {
                ITransformation transformation = (ITransformation)transformations.next();
                IMutation[] newMutations = transformation.generateMutations(fSettings, fTargetClass, fTargetClassMutator);
                appendToList(mutations, newMutations);
            }

            IteratorGlue iteratorOfMutations = mutations.iterator();

            while (iteratorOfMutations.hasNext())
            {
                IMutation mutation = (IMutation)iteratorOfMutations.next();
                mutation.mutate();
            }
        }

        /// <summary>Copies the members of the array to the end of the List</summary>
        private static void appendToList(ListGlue target, object[] newElements)
        {
            for (int i = 0; i < newElements.Length; i++)
            {
                target.add(newElements[i]);
            }
        }

        private void addTracer(IModeledMethod method, MethodTracer tracer, MapGlue repository, MapGlue duplicate)
        {
            // This groups tracers per method in a hash set. A tracer that is equal to one already
            // in the set is not added again; it goes into the duplicate list instead.
            CollectionGlue repositoryEntry = (CollectionGlue)repository.getValue(method);

            if (repositoryEntry == null)
            {
                repositoryEntry = new HashSetGlue();
                repository.put(method, repositoryEntry);
            }

            if (!repositoryEntry.contains(tracer))
            {
                repositoryEntry.add(tracer);
            }
            else
            {
                CollectionGlue dupes = (CollectionGlue)duplicate.getValue(method);

                if (dupes == null)
                {
                    // The duplicate list keeps every repeat. For example, three equal tracers
                    // leave one in the set and two in this list.
                    dupes = new ArrayListGlue();
                    duplicate.put(method, dupes);
                }

                dupes.add(tracer);
            }
        }

        /// <summary> Applies all the tracer mutations in the settings to the class.
        /// First preprocesses the DGCompilerSettings' tracers and groups
        /// them by MethodMatcher, then converts the map of MIDs -> ordered list of tracers
        /// to a map of Method -> hash set of tracers, and accepts the visitors.
        /// 
        /// Now we generate individual mutations for each method
        /// and then call that mutation.</summary>
        /// <seealso cref="extractTracers()">
        /// </seealso>
        /// <seealso cref="DGCompilerSettingsInstrumenter.applyTracerSettingsToTargetCF()">
        /// </seealso>
        private void applyTracerMutations()
        {
            MapGlue massagedDuplicateTracers = new HashMapGlue();
            MapGlue massagedTracers = extractTracers(massagedDuplicateTracers);
            // Only methods that have bytecode and at least one matched tracer get a mutation. All
            // the tracers for a method are merged into one aggregate tracer, so each method gets a
            // single mutation.
            IteratorGlue iterator = fTargetClass.getAllDeclaredMethods();
            bool iiEnabled = fSettings.isIntelligentInstrumentationEnabled();
            // Each method with bytecode counts once, whether or not a tracer matches it.
            int numberOfMethodsApplied = 0;

            while (iterator.hasNext())
            {
                IModeledMethod method = (IModeledMethod)iterator.next();

                if (method.hasBytecode())
                {
                    numberOfMethodsApplied++;
                    CollectionGlue setOfTracers = (CollectionGlue)massagedTracers.getValue(method);

                    if (setOfTracers != null)
                    {
                        DGAggregateMethodTracer aggregatedTracer = MethodTracerAggregator.aggregate(setOfTracers);

                        IMutation mutation = aggregatedTracer.newMutation(fTargetClassMutator, method);

                        try
                        {
                            mutation.mutate();
                            fLog.ICompilerLog_logMethodTraced(method);
                            // Duplicates are reported only for methods that were actually mutated.
                            logDuplicatedTracersForMethod(massagedTracers, massagedDuplicateTracers, method);
                            aggregatedTracer.logAggregateMethodTracer(fLog, method);
                        }
                        catch (DGMethodSkippedException)
                        {
                            fLog.ICompilerLog_logSkippedMethod(method.getModeledClass().getClassName(), method.getMethodName());
                        }
                        catch (System.IO.IOException ioe)
                        {
                            fLog.ICompilerLog_logMessage(ioe.Message);
                            throw ioe;
                        }
                    }
                }
            }

            // Totals up the number of method analyzed for this application thus far (summed over all applced classes)
            kAnalyzedMethodsCounter.add(numberOfMethodsApplied);
        }

        /// <summary> (This is what utterly kills the bastard, performance-wise.)
        /// Returns a map of the format:
        /// MID -> {Tracer},
        /// where {Tracer} is a set of all tracers that matched the class.  
        /// Internally, the DGCompilerSettings has the bastard format:
        /// MethodMatcher -> ({Tracer}, ClassMatcher),
        /// where {Tracer} is a list of Tracers that matched the MethodMatcher
        /// but may or may not match the ClassMatcher.  The ClassMatcher
        /// is then decomposed into an esoteric traversal structure known as a
        /// MatchingExpression.  The MIDs are constructed from the paragon signature
        /// of the method and have a performance cost.</summary>
        private MapGlue extractTracers(MapGlue duplicate)
        {
            // With narrowed keys, only the tracers stored under each possible key are read, plus
            // those under kAllKeysKey, which apply to every class. A tracer found under more than
            // one key is reported as a duplicate.
            MapGlue repository = new HashMapGlue();

            if (fPossibleKeys == null)
            {
                IteratorGlue iterator = fSettings.getTracersIterator();
                extractTracersFromIteratorInMap(repository, duplicate, iterator);
            }
            else
            {
                for (int i = 0; i < fPossibleKeys.Length; i++)
                {
                    IteratorGlue iterator = fSettings.getTracersIterator(fPossibleKeys[i]);
                    extractTracersFromIteratorInMap(repository, duplicate, iterator);
                }

                IteratorGlue iteratorForAllKeys = fSettings.getTracersIterator(IClassMatcher_Fields.kAllKeysKey);
                extractTracersFromIteratorInMap(repository, duplicate, iteratorForAllKeys);
            }

            return repository;
        }

        private void extractTracersFromIteratorInMap(MapGlue repository, MapGlue duplicate, IteratorGlue iterator)
        {
            while (iterator.hasNext())
            {
                if (Assertion.isEnabled())
                {
                    debug_consideredTracers++;
                }

                // Each call consumes exactly one tracer from the iterator.
                iterateThroughTracers(repository, duplicate, iterator);
            }
        }

        private void iterateThroughTracers(MapGlue repository, MapGlue duplicate, IteratorGlue iterator)
        {
            MethodTracer aTracer = (MethodTracer)iterator.next();
            // This check runs before the class matcher, so a tracer from a disabled group costs no
            // matching work.
            if (shouldSkipClassForTracerGroup(fLog, fTargetClass, aTracer.getTracerGroup()))
            {
                return;
            }

            if (aTracer.getClassMatcher().IClassMatcher_matches(fTargetClass))
            {
                IMethodMatcher methodMatcher = aTracer.getMethodMatcher();
                IteratorGlue iterMethods = fTargetClass.getAllDeclaredMethods();

                while (iterMethods.hasNext())
                {
                    IModeledMethod method = (IModeledMethod)iterMethods.next();
                    // The group's method filter runs first, then the global settings filter; a
                    // method rejected by either one never gets this tracer.
                    if (shouldSkipMethodInClassForTracerGroup(fLog, fTargetClass, method, aTracer.getTracerGroup()))
                    {
                        continue;
                    }

                    if (shouldSkipMethodForClass(fLog, fTargetClass, method))
                    {
                        continue;
                    }

                    if (methodMatcher.IMethodMatcher_matches(method))
                    {
                        addTracer(method, aTracer, repository, duplicate);
                    }
                }
            }
        }

        /// <summary>Used only in testing.</summary>
        public virtual MapGlue getTracersMap()
        {
            return extractTracers(new HashMapGlue());
        }

        /// <summary>Check the repository map for duplicate tracers, and 
        /// for each duplicate, check it against the expected location as defined below.  
        /// Take the expected location from  the tracer in the current repository
        /// which is the last to be compiled and therefore the intended tracer per
        /// - certainly not rigorous
        /// </summary>
        private void logDuplicatedTracersForMethod(MapGlue repository, MapGlue duplicatedTracersMap, IModeledMethod method)
        {
            ListGlue dupes = (ListGlue)duplicatedTracersMap.getValue(method);

            if (dupes != null)
            {
                // Identity is used here, so one tracer instance added several times is checked
                // only once. Tracers that are equal but distinct objects are all checked.
                IdentityHashSet dupesSet = new IdentityHashSet();

                // eliminate any dupes within the duplicated tracers map itself (given 3 tracers in repository only one dupe in repository)
                for (int i = 0; i < dupes.size(); i++)
                {
                    object o = dupes.getValue(i);
                    dupesSet.add(o); // add only if it doesn't already exist
                }

                for (IteratorGlue iDupes = dupesSet.iterator(); iDupes.hasNext(); )
                {
                    MethodTracer aTracer = (MethodTracer)iDupes.next();
                    CollectionGlue r = (CollectionGlue)repository.getValue(method);

                    for (IteratorGlue iRepository = r.iterator(); iRepository.hasNext(); )
                    {
                        MethodTracer repositoryMethodTracer = (MethodTracer)iRepository.next();

                        if (repositoryMethodTracer.Equals(aTracer))
                        {
                            // bugzilla 5214
                            System.String repositoryFileName = repositoryMethodTracer.getFileName();
                            System.String duplicateFilename = aTracer.getFileName();

                            // Without a repository file name there is nothing to compare against,
                            // so only the class and line are logged.
                            if (repositoryFileName == null)
                            {
                                fLog.ICompilerLog_logMessage("ClassSettingsApplier.logDuplicatedTracersForMethod " +
                                                "duplicateFilename=" + duplicateFilename + " " +
                                                "className=" + repositoryMethodTracer.getTracerClass().getContainerAndPackageAndNameString() + " " +
                                                "line=" + repositoryMethodTracer.getLine());
                                break;
                            }

                            bool equals1 = repositoryFileName.Equals(duplicateFilename);
                            // This condition reduces to "same file and same line". A duplicate
                            // from the same spot is not reported; any other pairing is logged as a
                            // duplicate.
                            if (equals1 && (!equals1 || repositoryMethodTracer.getLine() == aTracer.getLine()))
                            {
                                break;
                            }

                            fLog.ICompilerLog_logMessage("Duplicate tracer found @ " + duplicateFilename + "; line " + aTracer.getLine() + " of tracer @ " + repositoryFileName + "; line " + repositoryMethodTracer.getLine());
                            break;
                            // preserve original tracer, ignore new tracer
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
        /// A null group never skips, and a disabled group always skips. An enabled group skips only
        /// when its class filter matches, and that skip is logged against the flag name.
        /// </summary>
        public static bool shouldSkipClassForTracerGroup(ICompilerLog log, IModeledClass theClass, TracerGroup tracerGroup)
        {
            bool skip = false;

            if (tracerGroup != null)
            {
                if (tracerGroup.isEnabled())
                {
                    // Apply class filter to tracer groups
                    if (tracerGroup.shouldSkipInstrumentationInClass(theClass))
                    {
                        log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
                        skip = true;
                    }
                }
                else
                {
                    skip = true;
                }
            }

            return skip;
        }

        private bool shouldSkipMethodInClassForTracerGroup(ICompilerLog log, IModeledClass theClass, IModeledMethod theMethod, TracerGroup tracerGroup)
        {
            return CompilerSettingsUtility.shouldSkipMethodInClassForTracerGroup(log, theClass, theMethod, false, tracerGroup);
        }

        /// <returns> a count of the total number of methods analyzed across all apply() runs in the lifetime of the VM
        /// 
        /// Use for debug / testing purposes only 
        /// </returns>
        public static int getTotalNumberOfAnalyzedMethods()
        {
            // The value is a total over every apply run in the process.
            return kAnalyzedMethodsCounter.get_Renamed();
        }

        /// <summary>Thread-safe counter with no public methods for add or subtraction.  This was created to better understand
        /// where there might be performance problems associated with a pure java integer counter being accessed from
        /// multiple threads 
        /// </summary>
        private class IntegerCounter
        {
            private int count;

            internal IntegerCounter(int initialValue)
            {
                count = initialValue;
            }

            public virtual int get_Renamed()
            {
                int result;

                lock (this)
                {
                    result = count;
                }
                return result;
            }

            public virtual int add(int delta)
            {
                int newCounterValue;

                lock (this)
                {
                    newCounterValue = (count += delta);
                }
                return newCounterValue;
            }

            public virtual void increment()
            {
                lock (this)
                {
                    count++;
                }
            }

            public virtual void decrement()
            {
                lock (this)
                {
                    count--;
                }
            }
        }
	}
}
