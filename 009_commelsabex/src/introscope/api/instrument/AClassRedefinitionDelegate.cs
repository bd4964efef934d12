using System;
using System.Reflection;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.introscope.api.instrument.dynamic;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.autoprobe.dotnet;
using System.Runtime.InteropServices;
using System.IO;
using com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.api.instrument
{
    public class AClassRedefinitionDelegate : IClassRedefinitionDelegate
    {
        /// <summary>
        /// This no-op callback lets the overloads that take no callback share one code path without
        /// null checks.
        /// </summary>
        private static readonly IClassRedefinitionCallback kEmptyCallback = new AnonymousClassIClassRedefinitionCallback1();
        private static Module kModule = new Module("AClassRedefinitionDelegate");
        private static Module kPerformanceModule = new Module("DynamicInstrumentation.Performance");
        private object fInstrumentation;
        private IAgent fAgent;
        private ADynamicInstrumentationPropertyDelegate fProperties;
        private ClassRedefinitionWriter fClassRedefinitionWriter;
        private static bool fIsPerformanceDebugEnabled = false;

        //Assemblies are unique by its full path,eg assembly can be in GAC and private bin with same name
        private SetGlue assemblyMasterList = new HashSetGlue();
        private LinkedQueue assemblyPathList = new LinkedQueue();
        private ListGlue classesList = new ArrayListGlue();

        
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_RegisterMethodTrace")]
        public static extern int Native_RegisterMethodTrace(uint methodToken, uint enclMethodToken);

        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_UnregisterMethodTrace")]
        public static extern int Native_UnregisterMethodTrace(int methodToken);

        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_ToggleEnterLeaveFunctionHooks")]
        public static extern int Native_ToggleEnterLeaveFunctionHooks(int turnON);

        public AClassRedefinitionDelegate(object t,IAgent agent)
        {
            fInstrumentation = t;
            fAgent = agent;
            fProperties = new ADynamicInstrumentationPropertyDelegate();
            fClassRedefinitionWriter = ClassRedefinitionWriter.getClassRedefinitionWriter(fAgent);
        }

        /// <summary>
        /// DI redefines class as long as the target agent support class instrumentation
        /// </summary>
        /// <returns>true</returns>
        public bool isClassRedefinitionEnabled()
        {
            // Callers may rely on this always being true.
            return true;
        }

        public bool IClassRedefinitionDelegate_redefineAllAsynchronously(IRedefinitionCallback callback)
        {
            return IClassRedefinitionDelegate_redefineAllAsynchronously(callback,null,kEmptyCallback);
        }

        public bool IClassRedefinitionDelegate_redefineAllAsynchronously(IRedefinitionCallback callback, IClassRedefinitionCallback classCallback)
        {
            return IClassRedefinitionDelegate_redefineAllAsynchronously(callback, null, classCallback);
        }

        public bool IClassRedefinitionDelegate_redefineAllAsynchronously(IRedefinitionCallback callback, IRedefinedClassRepository classes, IClassRedefinitionCallback classCallback)
        {
            // The work runs on a new thread, so this returns true before any class is processed.
            // Completion is signalled through callback, if one was given.
            IClassRedefinitionDelegate delegat = this;
            ThreadGlue redefine_thread = new ThreadGlue(
                                         new LocalRunnableClass(delegat, callback, classes, classCallback));
            redefine_thread.start();
            return true;
        }
        
        public bool IClassRedefinitionDelegate_redefineAllAsynchronously(int batchInterval, int batchAmount)
        {
            return this.IClassRedefinitionDelegate_redefineAllAsynchronously(batchInterval, batchAmount, kEmptyCallback);
        }
        public bool IClassRedefinitionDelegate_redefineAllAsynchronously(int batchInterval, int batchAmount, IClassRedefinitionCallback callback)
        {
           
            int batchInt = batchAmount;
            IRedefinedClassRepository classes = getRedefinableClassRepository();

            // The counter receives batchAmount as its batch size. The worker below sleeps for
            // batchInterval between batches.
            LocalRedefinedCounter classCounter = new LocalRedefinedCounter(this, classes, batchInt);
            ThreadGlue redefine_thread = new ThreadGlue(
                                         new LocalRunnableClass1(this, callback, classes, classCounter, batchInterval));
            redefine_thread.start();
            return true;
        }

        private class LocalRedefinedCounter : IRedefinedClassCounter
        {

            private IRedefinedClassRepository repository;
            private IClassRedefinitionDelegate delegat;
            private int count;
            private int index;
            private int batch;
            public LocalRedefinedCounter(IClassRedefinitionDelegate delegat, IRedefinedClassRepository repository, int batchInt)
            {
                this.repository = repository;
                this.delegat = delegat;
                this.batch = batchInt;
            }

            public void increaseCount()
            {
                count++;
            }
            public bool isLimitReached()
            {
                // The batch ends when the index passes the last class or when the number of
                // classes actually redefined reaches the batch size. With a batch of 3, a run
                // stops right after the third class that changes, even if many filtered-out
                // classes were stepped over before it.
                return index >= repository.getAllClassInVM().Length || !(count < batch);
            }

            public int getIndex()
            {
                // This returns the current position and then advances it. Each call uses up one
                // slot, so every caller must use the returned index exactly once.
                return index++;
            }
            public void resetCount()
            {
                count = 0;
            }
            public bool isCounterFinished()
            {
                if (index >= repository.getAllClassInVM().Length)
                {
                    return true;
                }
                return false;
            }
            public void debug_printStats()
            {
                AClassRedefinitionDelegate classRedefinitionDelegate = (AClassRedefinitionDelegate)delegat;
                // index counts positions visited, and count counts classes actually redefined in
                // the current batch only, because it is reset between batches.
                classRedefinitionDelegate.fAgent.IAgent_getModuleFeedback().debug(AClassRedefinitionDelegate.kModule, "Processed classes = " + index);
                classRedefinitionDelegate.fAgent.IAgent_getModuleFeedback().debug(AClassRedefinitionDelegate.kModule, "Modified classes = " + count);
            }

            public void debug_printStats(long time)
            {
                AClassRedefinitionDelegate classRedefinitionDelegate = (AClassRedefinitionDelegate)delegat;
                classRedefinitionDelegate.fAgent.IAgent_getModuleFeedback().debug(AClassRedefinitionDelegate.kPerformanceModule, "Time: " + time + " ms; Processed classes = " + index + "; Modified classes = " + count);
            }
        }

        /**
          * <p>Identify classes that are in VM to be redefined and set their bytes for redefinition
          * No JVM call until this point.
          *
          * Goes over all the classes that have bytecode available in VM to see if instrumentor can redefine them
          * </p>
          * @return
          */
        public bool IClassRedefinitionDelegate_redefineAll()
        {
            return IClassRedefinitionDelegate_redefineAll(kEmptyCallback);
        }

        /**
        * Identify classes that are in VM to be redefined and set their bytes for redefinition
        * No JVM call until this point.
        */
        public bool IClassRedefinitionDelegate_redefineAll(IClassRedefinitionCallback callback)
        {
            return IClassRedefinitionDelegate_redefineAll(getRedefinableClassRepository(), callback);
        }

        /**
        * Identify classes that are in VM to be redefined and set their bytes for redefinition
        * No JVM call until this point.
        */
        public bool IClassRedefinitionDelegate_redefineAll(IRedefinedClassRepository repository)
        {
            return IClassRedefinitionDelegate_redefineAll(repository, kEmptyCallback);
        }

        public interface IRedefinedClassCounter
        {
            void increaseCount();
            int getIndex();
            bool isLimitReached();
            void resetCount();
            bool isCounterFinished();
            void debug_printStats();
            void debug_printStats(long time);
        }

        /**
        * Goes over a set of classes to determine which ones can be instrumented and set their bytes for redefinition
        * No JVM call until this point.
        */
        public bool IClassRedefinitionDelegate_redefineAll(IRedefinedClassRepository repository, IClassRedefinitionCallback callback)
        {
            IRedefinedClassCounter counter = new RedefineAllCounter(repository);
            return IClassRedefinitionDelegate_redefineAll(counter, repository, callback);
        }
       
        private class RedefineAllCounter : IRedefinedClassCounter
        {
            IRedefinedClassRepository repository;
            private int index;
            private int count;
            public RedefineAllCounter(IRedefinedClassRepository input)
            {
                this.repository = input;
            }

            public void increaseCount()
            {
                count = count + 1;
            }

            public bool isLimitReached() { return (index >= repository.getAllClassInVM().Length); }

            public int getIndex() { return index++; }

            /// <summary>
            /// A single full pass has no batches, so there is nothing to reset.
            /// </summary>
            public void resetCount() { }

            public bool isCounterFinished() { return isLimitReached(); }

            public void debug_printStats() { }
            public void debug_printStats(long time) { }
        }

        /**
        * Goes over a set of classes to determine which ones can be instrumented and set their bytes for redefinition
        * No JVM call until this point.
        */
        public bool IClassRedefinitionDelegate_redefineAll(IRedefinedClassCounter counter, IRedefinedClassRepository repository, IClassRedefinitionCallback callback)
        {
            long start = 0;
            if (fIsPerformanceDebugEnabled)
            {
                // Ticks are 100 ns units. Subtracting and dividing by TicksPerMillisecond gives
                // milliseconds; for example, 25,000,000 ticks become 2500 ms.
                start = DateTime.Now.Ticks;
            }
  
            bool ret = true;
            // The counter alone decides how far this pass goes. RedefineAllCounter walks the whole
            // repository, while LocalRedefinedCounter stops after one batch and keeps its index
            // for the next call.
            while (!counter.isLimitReached())
            {
                int index = counter.getIndex();

                try
                {
                    // Because ret starts true, OR-ing keeps it true for the rest of the loop. The
                    // batch loop that calls this method ends through isCounterFinished, not
                    // through this return value.
                    ret = ret | this.redefineClass(fInstrumentation, fAgent, repository.getAllClassInVM()[index], counter, callback);
                }
                catch (IOException)
                {
                    fAgent.IAgent_getModuleFeedback().warn(AClassRedefinitionDelegate.kModule, "Unable to find bytecode for class " + repository.getAllClassInVM()[index].Name);
                }
                catch (UnsupportedDIOperationException)
                {
                    fAgent.IAgent_getModuleFeedback().warn(AClassRedefinitionDelegate.kModule, "Unable to redefine class " + repository.getAllClassInVM()[index].Name + " at java instrument API level");
                }
            }
            counter.debug_printStats();
            if(fIsPerformanceDebugEnabled)
            {
                long end = DateTime.Now.Ticks;
                counter.debug_printStats((end - start) / TimeSpan.TicksPerMillisecond);
            }
           
            return ret;
        }


        /**
        * Goes over a set of classes to determine if a given interface can be instrumented and set their bytes for redefinition.
        * Given an FQN interface, it will instrument method calls of all classes that implement the given interface.
        * No JVM call until this point.
        */
        public bool IClassRedefinitionDelegate_redefine(IClassName classInterfaceIdentifier, IClassRedefinitionCallback callback)
        {
            bool ret = true;
            bool has_triedRedefining = false;
            IRedefinedClassRepository repository = getRedefinableClassRepository();
            //catch and call handler after looping
            UnsupportedDIOperationException ex = null;
            System.Type failureCandidate = null;
            System.Type[] allClasses = repository.getAllClassInVM();
            for (int i = 0; i < allClasses.Length; i++)
            {
                System.Type candidate = allClasses[i] as System.Type;
                // Once a match fails to redefine, ret is false and every later match is skipped.
                if (ret && candidate.FullName.Equals(classInterfaceIdentifier.getReflectionFriendlyQualifiedNameString()))
                {
                    bool result = false;
                    try
                    {
                        
                        result = this.redefineClassInterface(allClasses, candidate, callback);
                        has_triedRedefining = true;
                        ret &= result;
                    }
                    catch (UnsupportedDIOperationException e)
                    {
                        // Only the last unsupported-operation failure is kept. The callback below
                        // runs at most once, after the loop, and receives that failure.
                        ex = e;
                        failureCandidate = candidate;
                    }
                }
            }
            if (ex != null)
            {
                callback.executeOnUnsupportedOperation(ex, failureCandidate, ex.getByteStream());
            }
            // False when no loaded class matched the name, even though nothing failed.
            return has_triedRedefining && ret;
        }

        public bool IClassRedefinitionDelegate_redefineTree(IClassName classInterfaceIdentifier)
        {
            return IClassRedefinitionDelegate_redefineTree(classInterfaceIdentifier, kEmptyCallback);
        }

        public bool IClassRedefinitionDelegate_redefineTree(IClassName classInterfaceIdentifier, IClassRedefinitionCallback callback)
        {
            bool ret = true;
            //probe using hierarchy traversal, using the already rectified set of classes
            IRedefinedClassRepository repository = getRedefinableClassRepository();
            System.Type[] allClasses = repository.getAllClassInVM();
            for (int i = 0; i < allClasses.Length; i++)
            {
                System.Type candidate = allClasses[i] as System.Type;
                if (candidate.FullName.Equals(classInterfaceIdentifier.getReflectionFriendlyQualifiedNameString()))
                {
                    ret &= this.IClassRedefinitionDelegate_redefineTree(allClasses, candidate, callback);
                }
            }
            return ret;
        }

        /// <summary>
        /// If the candidate is an interface, redefine all loaded classes that implement it;
        /// if the candidate is a class just call its redefinition method: there's no tree here.
        /// </summary>
        /// <param name="allClassesInVM">All classes actively loaded in the app</param>
        /// <param name="candidate">The class that we are about to check</param>
        /// <param name="callback">Callback to be invoke after redefinition (one per class)</param>
        /// <returns>True if succeeded, false otherwise</returns>
        private bool redefineClassInterface(System.Type[] allClassesInVM, System.Type candidate,IClassRedefinitionCallback callback)
        {
            // An interface stands for all its loaded implementers. A plain class is redefined on
            // its own.
            if (CoreCompat.IsInterface(candidate))
            {
                return IClassRedefinitionDelegate_redefineTree(allClassesInVM, candidate, callback);
            }
            else
            {
                //this is an already loaded class, try to redefine it right here
                try
                {
                    return this.redefineClass(fInstrumentation, fAgent, candidate, null /* counter */,callback);
                }
                catch (Exception)
                {
                    // Every failure here is logged as missing bytecode and ends as false rather
                    // than an exception.
                    fAgent.IAgent_getModuleFeedback().error("Unable to find bytecode for class " + candidate.Name);
                    return false;
                }

            }
        }

        /**
        * <p>Identify classes that are in VM to be redefined and set their bytes for redefinition
        * No JVM call until this point.
        * </p>
        * For a given class it checks if it is in the loaded array of classes, for all of them, probes others that implements/extends it
        * @param cls
        * @return
        */
        private bool IClassRedefinitionDelegate_redefineTree(Type[] allClassesInVM, Type candidate, IClassRedefinitionCallback callback)
        {
            bool ret = true;
            bool has_triedRedefining = false;
            for (int j = 0; j < allClassesInVM.Length; j++)
            {
                Type loaded = allClassesInVM[j];
                //assignable from is just checking if there's any assignation possibility, an implementation or extension, ie, poly
                if (candidate.IsAssignableFrom(loaded))
                {
                    try
                    {
                        //inner redefine, note you really have to obtain the base bytes from the class
                        ret &= this.redefineClass(fInstrumentation, fAgent, loaded, null,callback);
                        has_triedRedefining = true;
                    }
                    catch (IOException)
                    {
                        // do not stop. This may happen at runtime while redefining 
                        //some bootstrap classes.
                        fAgent.IAgent_getModuleFeedback().warn("Unable to find bytecode for class " + loaded.Name);
                    }
                    catch (UnsupportedDIOperationException)
                    {
                        //do not stop
                        fAgent.IAgent_getModuleFeedback().warn("Unable to redefine class " + loaded.Name + " at java instrument API level");
                    }
                }

            }
            // False when no loaded type was assignable, or when every attempt threw before setting
            // has_triedRedefining.
            return ret & has_triedRedefining;
        }

        /**
         * Handle redefinition of class $cls
         */
        private bool redefineClass(object fInstrumentation, IAgent agent, System.Type cls, IRedefinedClassCounter counter,IClassRedefinitionCallback callback)
        {
            return this.redefineClass(fInstrumentation, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), fProperties.getClassFileSizeLimit(), cls, counter,callback);
        }

        /**
        * Verify/Check if the class $cls can be instrumented and perform instrumentation afterwards
        */
        private bool redefineClass(object fInstrumentation, IModuleFeedbackChannel fFeedback, IStringLocalizer fLocalizer, int fClassFileSizeLimit, Type cls, IRedefinedClassCounter counter,IClassRedefinitionCallback callback)
        {
            bool changeHasTakenPlace = false;
            if (fFeedback.isDebugEnabled())
            {
                fFeedback.debug("[Dynamic Instrumentation]Attempting to re-define Class " + cls.Name);
            }
            //check if the class is a candidate for instrumentation: namespaces, assemblies, known exclusions,etc
            bool canBeInstrumented = checkClass(cls);
            // A class rejected by the filter is reported as handled (true) without being touched.
            // Only a real redefinition below raises the counter, so skipped classes never use up
            // batch capacity.
            if (!canBeInstrumented)
            {
                fFeedback.debug("[Dynamic Instrumentation]Class " + cls.Name + " is not going to be redefined");
                changeHasTakenPlace = true;
            }
            bool changeLikeliHood = probeChangeLikehood(cls);
            // This is only reached when the filter accepted the class. Classes that probably would
            // not change are also skipped and reported as handled.
            if (!changeHasTakenPlace && !changeLikeliHood)
            {
                fFeedback.debug("[Dynamic Instrumentation]Class " + cls.Name + " is not going to be redefined because it is likely not to have any change anyway");
                changeHasTakenPlace = true;
            }
            if (!changeHasTakenPlace)
            {
                try
                {
                    doClassRedefinition(fInstrumentation, fFeedback, fLocalizer, fClassFileSizeLimit, cls,callback);
                    if (counter != null)
                    {
                        //If an actual class is being instrumented, either by Async or by Sync probing, increase count
                        counter.increaseCount();
                    }
                    changeHasTakenPlace = true;
                }
                catch (IOException e)
                {
                    fFeedback.debug("Could not obtain class bytes for the class -" + cls.Name, e);
                    // Bytecode and unsupported-operation failures go back to the caller, which
                    // logs them and moves on to the next class. Any other failure is logged here
                    // and leaves the result false.
                    throw e;                  //rethrow the exception
                }
                catch (UnsupportedDIOperationException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    fFeedback.debug(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Class_Redefine_Failed", "") + e.ToString());
                    //fail quietly
                }
            }
            return changeHasTakenPlace;
        }

        /**
        * Actual redefinition of $cls bytecode.
        * After verifications, this is called to actually perform redefinition of the bytes of $cls
        */
        protected void doClassRedefinition(object fInstrumentation, IModuleFeedbackChannel fFeedback, IStringLocalizer fLocalizer, int fClassFileSizeLimit, Type cls,IClassRedefinitionCallback callback)
        {
            // The thread-local helper carries the target method, the calling method and the remove
            // flag. This method only fills in the class and the resolved MethodInfo.
            ThreadLocalDynamicInstrumentationHelper helper = PreAgentShim.getDIThreadLocalHelper();
            helper.targetClass = cls;
            ACodeIntrospectionService svc = (ACodeIntrospectionService)fAgent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getCodeIntrospectionService();
            // helper.methodName chooses the method. If the class has no such method, nothing
            // changes, yet the caller still counts the class as redefined.
            MethodInfo candidateMethod = svc.getMethodInfoFromClass(cls, helper.methodName);
            if (candidateMethod != null)
            {
                helper.targetMethodInfo = candidateMethod;
                if (helper.shouldRemoveInstrumentation == true)
                {
                    // Enter/leave hooks are switched off while the set of traced methods changes,
                    // so the profiler never sees it half updated.
                    Native_ToggleEnterLeaveFunctionHooks(0);
                    PreAgentShim.uninstrumentMethod(helper.targetMethodInfo, helper.callingMethodInfo);
                    // After a removal, hooks come back on only if some method is still dynamically
                    // instrumented. Removing the last one leaves them off.
                    if (PreAgentShim.hasDynamicallyInstrumentedMethods() == true)
                        Native_ToggleEnterLeaveFunctionHooks(1);
                }
                else
                {
                    Native_ToggleEnterLeaveFunctionHooks(0);
                    PreAgentShim.addDynamicallyInstrumentedMethod(helper.targetMethodInfo, helper.callingMethodInfo);
                    // Adding always turns hooks back on, because at least the newly added method
                    // now needs them.
                    Native_ToggleEnterLeaveFunctionHooks(1);
                }
            }
            return;
        }

        /***
        * If Triage mode is on, TransformerAdministrator can indicate if the class got any traceable methods
        * @param cls
        * @return
        */
        private bool probeChangeLikehood(System.Type cls)
        {
            return fAgent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationFilter().isLikelyToChangeIfRedefined(cls);
        }

        /**
        * Checks with the dynamic instrumentation filter whether the class can be redefined
        */
        private bool checkClass(System.Type cls)
        {
            return fAgent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationFilter().canRedefine(cls);
        }

        private bool hasTracers(System.Type cls)
        {
            return fAgent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationFilter().hasTracers(cls);
        }

        public bool IClassRedefinitionDelegate_deactivate()
        {
            return true;
        }

        public void IClassRedefinitionDelegate_activate()
        {
            
        }

        private Type[] getAllLoadedClasses()
        {
            getLoadedAssemblies();
            Assembly assembly = null;
            string assemblyPath = null;
            // The queue is drained completely. Each assembly's types are added once to
            // classesList.
            while (!assemblyPathList.isEmpty())
            {
                assembly = (Assembly)assemblyPathList.poll(0);
                assemblyPath = assembly.Location;
                //exclude known exclusions
                while (assemblyPath != null && matchAssemblyExcludeList(assemblyPath))
                {
                    fAgent.IAgent_getModuleFeedback().debug(kModule, "Assembly -Excluded :" + assemblyPath);
                    assembly = (Assembly)assemblyPathList.poll(0);
                    assemblyPath = assembly.Location;
                }
                fAgent.IAgent_getModuleFeedback().debug(kModule, "Assembly -Included :" + assemblyPath);
                if (assemblyPath != null)
                {
                    getClassesFromAssembly(assembly);
                }
            }
            // classesList is never cleared. Each call returns the types from every earlier scan
            // plus any new ones, in the order they were first found.
            return (Type[])classesList.toArray(new Type[0]);
        }

        /***
        * get .NET classes from a given assembly and store them in the classes list
        * @param theAssembly The assembly to get the classes from
        */
        private void getClassesFromAssembly(Assembly theAssembly)
        {
            fAgent.IAgent_getModuleFeedback().debug(kModule, "Fetching classes from :" + theAssembly.Location);
            // GetTypes can throw for assemblies whose types cannot all be loaded; in that case
            // the types that did load are kept.
            Type[] classes;
            try
            {
                classes = theAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                classes = e.Types;
            }
            foreach (Type Class in classes)
            {
                if (Class != null)
                {
                    classesList.add(Class);
                }
            }
        }

        /**
          * Get all assemblies loaded in the current domain; each assembly location is queued only once
          */
        private void getLoadedAssemblies()
        {
            Assembly[] appDomainAssemblies = CoreCompat.GetCurrentDomainAssemblies();
            
            for (int i = 0; i < appDomainAssemblies.Length; i++)
            {
                try
                {
                    String location = appDomainAssemblies[i].Location;
                   
                    // On RHEL .Location for ALL assemblies is null
                    if (location != null && location.Length > 1 && (!assemblyMasterList.contains(location)))
                    {
                        fAgent.IAgent_getModuleFeedback().debug(kModule, "Assembly loaded :" + location);
                        assemblyMasterList.add(location);
                        assemblyPathList.offer(appDomainAssemblies[i], 0);
                    }
                } catch (Exception)
                {
                    //No Assembly no Instrumentation
                }
            }
        }

        /**
         * Checks whether an assembly path is excluded from instrumentation; currently nothing is excluded
         * @param path
         * @return
         */
        private bool matchAssemblyExcludeList(String path)
        {
            // Because this returns false, every assembly with a location is scanned.
            return false;
        }

        /**
        * Inner class implementing redefinable classes repository interface.
        * Will contain the redefinable classes in the current process/VM (C#: DOMAIN).
        */
    private class LocalIRedefinedClassRepository : IRedefinedClassRepository
    {
        public AClassRedefinitionDelegate Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }

        }
        private System.Type[] fRedefinableClasses;

            private AClassRedefinitionDelegate enclosingInstance;
            public LocalIRedefinedClassRepository(AClassRedefinitionDelegate enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(AClassRedefinitionDelegate enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public System.Type[] getAllClassInVM()
            {
                // The filtered list is built on first use and cached for this repository object.
                // getRedefinableClassRepository creates a new object on every call, so each caller
                // gets a fresh filter pass.
                if (fRedefinableClasses == null)
                {
                    System.Type[] allClasses = enclosingInstance.getAllLoadedClasses();
                    //its going to reserve space for something like "maxCapacity"
                    ListGlue aList = new ArrayListGlue(allClasses.Length);

                    for (int i = 0; i < allClasses.Length; i++)
                    {
                        if (enclosingInstance.checkClass(allClasses[i]))
                        {
                            aList.add(allClasses[i]);
                        }
                    }
                    fRedefinableClasses = (System.Type[])aList.toArray(new System.Type[0]);
                    allClasses = null;
                    aList = null;
                }
                return fRedefinableClasses;
            }
        }

        private class LocalFastIRedefinedClassRepository : IRedefinedClassRepository
        {
        public AClassRedefinitionDelegate Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }

        }
        private System.Type[] fRedefinableClasses;
        private AClassRedefinitionDelegate enclosingInstance;
            public LocalFastIRedefinedClassRepository(AClassRedefinitionDelegate enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(AClassRedefinitionDelegate enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public System.Type[] getAllClassInVM()
            {
                if (fRedefinableClasses == null)
                {
                    // No filtering happens here. Every scanned type is returned, including ones
                    // the filter would reject.
                    System.Type[] allClasses = this.enclosingInstance.getAllLoadedClasses();
                    fRedefinableClasses = allClasses;
                    allClasses = null;
                }
                return fRedefinableClasses;
            }
        }

        private class LocalTracedIRedefinedClassRepository : IRedefinedClassRepository
        {
        public AClassRedefinitionDelegate Enclosing_Instance
        {
            get
            {
                return enclosingInstance;
            }

        }
        private System.Type[] fRedefinableClasses;

        private AClassRedefinitionDelegate enclosingInstance;
            public LocalTracedIRedefinedClassRepository(AClassRedefinitionDelegate enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(AClassRedefinitionDelegate enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public System.Type[] getAllClassInVM()
            {
                if (fRedefinableClasses == null)
                {
                    System.Type[] allClasses = enclosingInstance.getAllLoadedClasses();
                    ListGlue aList = new ArrayListGlue(allClasses.Length);
                    for (int i = 0; i < allClasses.Length; i++)
                    {
                        if (enclosingInstance.checkClass(allClasses[i]))
                        {
                            // A type is kept only if it passes the filter and also has tracers.
                            if (enclosingInstance.hasTracers(allClasses[i]))
                            {
                                aList.add(allClasses[i]);
                            }
                        }
                    }
                    fRedefinableClasses = (System.Type[])aList.toArray(new System.Type[0]);
                    allClasses = null;
                    aList = null;
                }
                // The cached list is returned even when it is empty, so an empty result is not
                // rebuilt on later calls.
                return fRedefinableClasses;
            }
        }

        public IRedefinedClassRepository getRedefinableClassRepository()
        {
            // A new repository on every call means classes loaded since the last call can be
            // found. The cost is a fresh filter pass each time.
            return new LocalIRedefinedClassRepository(this);
        }

        /// <summary>
        /// Returns a repository with all loaded classes, without filtering them
        /// </summary>
        /// <returns></returns>
        public IRedefinedClassRepository getFastRedefinableClassRepository()
        {
            return new LocalFastIRedefinedClassRepository(this);
        }

        /// <summary>
        /// Will return the redefinable classes that have traced methods
        /// </summary>
        /// <returns>The redefinable class (should rename).</returns>
        public IRedefinedClassRepository getRedefinableTracedClassRepository()
        {
            return new LocalTracedIRedefinedClassRepository(this);
        }

        /// <summary>
        /// iterates over repository classes to find class candidates for instrumentation: Called on bootstrap to fetch classes to load
        /// </summary>
        /// <param name="className">Given a classname, return its Class definition loaded</param>
        /// <returns>the Class Definition</returns>
        private ListGlue getInstrumentableClasses(string className)
        {
            ListGlue result = new ArrayListGlue();
            Type[] loadedClasses = this.getRedefinableClassRepository().getAllClassInVM();
            foreach (Type Class in loadedClasses)
            {
                var currClassName = Class.FullName;
                // FullName can be null, for example for generic type parameters. Such types never
                // match.
                if (currClassName != null && currClassName.Equals(className))
                {
                    result.add(Class);
                }
            }
            loadedClasses = null;
            return result;
        }

        public Type getInstrumentableClass(string className)
        {
            ListGlue instrumentableClasses = getInstrumentableClasses(className);
            // When several loaded types share the name, for instance from assemblies at different
            // paths, the first one found wins.
            if (instrumentableClasses.size() > 0)
                return (Type)instrumentableClasses.getValue(0);
            else
                return null;
        }

        public Type getInstrumentableClass(string className, ClassLoaderGlue loader)
        {
            return null;
        }
        

        private class LocalRunnableClass : RunnableGlue
        {
            private IClassRedefinitionDelegate delegat;
            private IRedefinitionCallback callback;
            private IClassRedefinitionCallback classCallback;
            
            private IRedefinedClassRepository classes;

            public LocalRunnableClass(IClassRedefinitionDelegate delegat, IRedefinitionCallback callback, 
                IRedefinedClassRepository classes, IClassRedefinitionCallback classCallback)
            {
                this.delegat = delegat;
                this.callback = callback;
                this.classCallback = classCallback;
                this.classes = classes;
                
            }

            public void run()
            {
                // The worker thread registers this delegate as its thread-local instrumentation
                // helper for the run and clears it at the end.
                com.melsabex.introscope.agent.transformer.dynamic.ThreadLocalClassHelper.setInstrumentationHelper(delegat);
                // A null repository means the default filtered repository is built on the worker
                // thread itself.
                if (classes == null)
                {
                    delegat.IClassRedefinitionDelegate_redefineAll(classCallback);
                }
                else
                {
                    delegat.IClassRedefinitionDelegate_redefineAll(classes, classCallback);
                }
                if(callback != null)
                {
                    callback.executeOnComplete(true);
                }
                com.melsabex.introscope.agent.transformer.dynamic.ThreadLocalClassHelper.setInstrumentationHelper(null);
                return;
            }
        }


        private class LocalRunnableClass1 : RunnableGlue
        {
            private IClassRedefinitionDelegate delegat;
            private IClassRedefinitionCallback callback;
            
            private IRedefinedClassRepository classes;
            private LocalRedefinedCounter classCounter;

            private int batchInt;

            public LocalRunnableClass1(IClassRedefinitionDelegate delegat, IClassRedefinitionCallback callback, 
                IRedefinedClassRepository classes, LocalRedefinedCounter classCounter, int batchInt)
            {
                this.delegat = delegat;
                this.callback = callback;
                this.classes = classes;
                this.batchInt = batchInt;
                this.classCounter = classCounter;
            }

            public void run()
            {
                com.melsabex.introscope.agent.transformer.dynamic.ThreadLocalClassHelper.setInstrumentationHelper(delegat);
                
                IRedefinedClassRepository repository = delegat.getRedefinableClassRepository();
                // The counter takes its bounds from classes, but the types are read from
                // repository. Both are filtered from the same accumulated classesList, so their
                // lengths match unless assemblies load between the two getAllClassInVM calls.
                IRedefinedClassCounter counter = classCounter;

                // Each pass handles one batch, then sleeps batchInt milliseconds, then clears the
                // per-batch count. It stops once the index has passed the last class, so a later
                // pass resumes where the previous one ended.
                while (((AClassRedefinitionDelegate)delegat).IClassRedefinitionDelegate_redefineAll(counter, repository, callback))
                {
                    try
                    {
                        ThreadGlue.sleep(batchInt);
                        // The count is cleared only after the sleep. Otherwise the next pass would
                        // hit the limit straight away and process nothing.
                        counter.resetCount();
                        // The loop is checked here as well as by its condition, so the worker ends
                        // after the final batch without sleeping again.
                        if (counter.isCounterFinished())
                        {
                            break;
                        }
                        
                    }
                    catch (System.Threading.ThreadInterruptedException ex)
                    {
                        AClassRedefinitionDelegate redefinitionDelegate = (AClassRedefinitionDelegate)delegat;
                        redefinitionDelegate.fAgent.IAgent_getModuleFeedback().error(AClassRedefinitionDelegate.kModule, "Unable to process classes in background: " + ex.Message);
                        redefinitionDelegate.fAgent.IAgent_getModuleFeedback().debug(AClassRedefinitionDelegate.kModule, "Unable to process classes in background: " + ex.Message);
                        break;
                    }
                }

                counter.debug_printStats();
                com.melsabex.introscope.agent.transformer.dynamic.ThreadLocalClassHelper.setInstrumentationHelper(null);
            }
        }
        private class AnonymousClassIClassRedefinitionCallback1 : IClassRedefinitionCallback
        {
            public virtual void executeOnRedefinition(System.Type redefinedClass, MemoryStream stream)
            {
            }

            public virtual void executeOnUnsupportedOperation(UnsupportedDIOperationException exception, Type candidate, MemoryStream stream)
            {
            }
        }
    }
}
