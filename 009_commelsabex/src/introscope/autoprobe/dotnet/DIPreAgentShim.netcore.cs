/*
 * Tracks methods instrumented at run time inside an enclosing traced method, and mirrors that
 * registry into a native profiler through P/Invoke. Enabling an enclosing method swaps its tracer
 * factory in PreAgentShim for a wrapping shim and opens an empty list for it. Adding an
 * instrumented method stores a DynamicallyInstrumentedMethodInfo under a 64-bit id (class id in
 * the high 32 bits plus metadata token), appends the method to that list, and registers the class
 * names and the method pair natively. Removal reverses these steps, and once the last listed
 * method is gone the original factory is put back. Thread-static tracer stacks carry the trace
 * calls of dynamically instrumented methods.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Runtime;

using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.introscope.autoprobe.dotnet.metadata;

namespace com.melsabex.introscope.autoprobe.dotnet
{
    /// <summary>
    /// Static members reach instance state through theInstance, so the constructor must have run
    /// before hasPBDInstrumentation or initTraceDI is called.
    /// </summary>
    public class DynamicPreAgentShim
    {

        /// <summary>
        /// Set by the constructor to the most recently created instance.
        /// </summary>
        internal static volatile DynamicPreAgentShim theInstance;
        /// <summary>
        /// Nesting count of registry mutations in progress: each mutating method increments it on
        /// entry and decrements it on every exit path, including the early false return in
        /// addDynamicallyInstrumentedMethod.
        /// </summary>
        internal static int fDynamicInstrumentationState;
        /// <summary>
        /// Mutating methods poll this every 10 ms and continue only once it is zero; this class
        /// only reads it.
        /// </summary>
        internal static int fDynamicInstrumentationCounter = 0;


        /// <summary>
        /// Native profiler entry points: a method trace pairs an instrumented method with its
        /// enclosing one, each given as a class id from GetUniqueClassId plus a metadata token;
        /// callers here ignore the int results.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("melsabex.NativeProfiler.dll")]
        public static extern int Native_RegisterMethodTrace(UInt64 classId, UInt32 methodToken, UInt64 enclClassId, UInt32 enclMethodToken);
        [System.Runtime.InteropServices.DllImport("melsabex.NativeProfiler.dll")]
        public static extern int Native_UnregisterMethodTrace(UInt64 classId, UInt32 methodToken);
        /// <summary>
        /// Sends the class name as a BSTR together with the id that GetUniqueClassId assigned to
        /// that name.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("melsabex.NativeProfiler.dll")]
        public static extern int Native_RegisterClassIdentifier([In][MarshalAs(UnmanagedType.BStr)]System.String className, [In]UInt64 classId);

        internal com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("DynamicPreAgentShim");
        private PreAgentShim fPreAgentShim;
        internal IModuleFeedbackChannel fFeedback;

        /// <summary>
        /// Function id of each traced method (MethodInfo to int); having an entry here is what lets
        /// a method act as an enclosing method, and the int is the key into PreAgentShim's tracer
        /// factory table.
        /// </summary>
        private readonly com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fMethodInfoToFuctionIDMap;
        /// <summary>
        /// Temporary DI records keyed by unique id, which is the class id plus the method's
        /// metadata token.
        /// </summary>
        private readonly com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fDynamicallyInstrumentedMethodInfoMap;
        /// <summary>
        /// Records promoted by makeInstrumentationPermanent, keyed by tracer id; these records also
        /// stay in the temporary map.
        /// </summary>
        private readonly com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fPermanentDIMethodInfoMap;
        /// <summary>
        /// Enclosing MethodInfo to an ArrayList of instrumented MethodInfos; a key exists only
        /// while that method's factory is swapped for the DI wrapper.
        /// </summary>
        private readonly com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fDIEnabledEnclosingMethodMap;
        /// <summary>
        /// DeclaringType.FullName to a UInt64 class id holding the counter value in its high 32
        /// bits.
        /// </summary>
        private readonly com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fClassname2ClassIdMap;
        /// <summary>
        /// Starts at 2 and is incremented before use, so the first class id is 3 &lt;&lt; 32.
        /// </summary>
        private UInt64 fNextClassId;

        /// <summary>
        /// Thread-static fields get no initializer run per thread, so each of these is created
        /// lazily by its getter on first use in a thread.
        /// </summary>
        [ThreadStatic]
        private static StackedTracer gTracerStackDI;

        [ThreadStatic]
        private static System.Collections.Stack gDIMethodsWithEnclosingTracers;

        [ThreadStatic]
        private static ThreadLocalDynamicInstrumentationHelper gDIThreadLocalHelper;

        /// <summary>
        /// The false initializer runs for one thread only; every other thread also starts at false
        /// because that is the default value.
        /// </summary>
        [ThreadStatic]
        internal static bool gValidDIData = false;

        /// <summary>
        /// Last tracer id handed out; 0 means none yet, so the first permanent id is 1.
        /// </summary>
        private volatile int fNextTracerId;

        internal IAgent fAgent;

        /// <summary>
        /// Registers itself as theInstance and takes the agent and its feedback channel from
        /// AgentShim.
        /// </summary>
        internal DynamicPreAgentShim(PreAgentShim preagentshim)
        {
            theInstance = this;
            fAgent = AgentShim.getAgent();
            fPreAgentShim = preagentshim;
            this.fMethodInfoToFuctionIDMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();
            
            this.fDynamicallyInstrumentedMethodInfoMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();

            this.fPermanentDIMethodInfoMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();

            this.fDIEnabledEnclosingMethodMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();

            this.fClassname2ClassIdMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();

            this.fNextClassId = 2;

            fFeedback = fAgent.IAgent_getModuleFeedback();

            this.fNextTracerId = 0;
            
        }

        /// <summary>
        /// A later put for the same method replaces the earlier id.
        /// </summary>
        public void addInMethodInfo2FunctionIDMap(MethodInfo method, int id)
        {
            fMethodInfoToFuctionIDMap.put(method, id);
        }

        /// <summary>
        /// Accepts MethodBase, so a constructor can be looked up as well, though only MethodInfo
        /// keys are ever added.
        /// </summary>
        public bool hasEntryForMethod(MethodBase method)
        {
            return fMethodInfoToFuctionIDMap.containsKey(method);
        }

        /// <summary>
        /// Returns one placeholder DIData per method listed under enclosing (three listed methods
        /// give three entries), or null rather than an empty array when enclosing is not
        /// DI-enabled.
        /// </summary>
        public DIData[] createDataArrayForNativeProfiler(MethodInfo enclosing)
        {
            if (fDIEnabledEnclosingMethodMap.containsKey(enclosing))
            {
                ArrayList diMethods = (ArrayList)fDIEnabledEnclosingMethodMap.get(enclosing);
                DIData[] diDatas = new DIData[diMethods.Count];
                for (int i = 0; i < diMethods.Count; i++)
                {
                    diDatas[i] = new DIData(0, 0L, 0L, 0, 0, -1);
                }
                return diDatas;
            }
            return null;

        }

        /// <summary>
        /// No lock is needed because each thread reads and writes its own field.
        /// </summary>
        public static ThreadLocalDynamicInstrumentationHelper getDIThreadLocalHelper()
        {
            if (gDIThreadLocalHelper == null)
            {
                gDIThreadLocalHelper = new ThreadLocalDynamicInstrumentationHelper();
            }
            return gDIThreadLocalHelper;
        }

        /// <summary>
        /// If enclosing has no function id, it must itself be a DI method, and its recorded
        /// enclosing method is used instead; failing that, the call returns false. It returns true
        /// even when the resolved enclosing method is not DI-enabled, in which case the record is
        /// stored and registered natively but not listed.
        /// </summary>
        public bool addDynamicallyInstrumentedMethod(MethodInfo instrumented, MethodInfo enclosing)
        {
            Interlocked.Increment(ref fDynamicInstrumentationState);

            // Busy-waits in 10 ms steps until no execution is counted.
            while (fDynamicInstrumentationCounter > 0)
            {
                string traceMsg1 = "addDynamicallyInstrumentedMethod Sleep:\n";
                fFeedback.debug(kModule, traceMsg1);
                
                Thread.Sleep(10);
            }
            bool ret = true;

            MethodInfo id = enclosing;
            if (!fMethodInfoToFuctionIDMap.containsKey(enclosing))
            {
                // This lookup may allocate a class id for enclosing's type even when no record is
                // found.
                DynamicallyInstrumentedMethodInfo enclosingDIMI = getDynamicallyInstrumentedMethodInfo(enclosing);
                if (enclosingDIMI == null)
                {
                    string traceMsg2 = "Unable to find enclosing method's tracer," + "Method:" + instrumented.DeclaringType.FullName + "." + instrumented.Name +
                    " Enclosing method:" + enclosing.DeclaringType.FullName + "." + enclosing.Name;
                    fFeedback.debug(kModule, traceMsg2);
                    
                    Interlocked.Decrement(ref fDynamicInstrumentationState);
                    return false;
                }
                // Moves one level up, so a DI method nested in another DI method is tracked
                // against the outer method's enclosing method.
                id = enclosingDIMI.enclosingMethodInfo;
            }

            DynamicallyInstrumentedMethodInfo dimi = new DynamicallyInstrumentedMethodInfo(instrumented.MetadataToken, instrumented, id);
            UInt64 methodClassId = GetUniqueClassId(instrumented);
            // Example: first class id 0x0000000300000000 plus token 0x06000012 gives
            // 0x0000000306000012; tokens sit in the low 32 bits, so ids of different classes stay
            // apart.
            UInt64 methodInfoId = methodClassId + (UInt64)instrumented.MetadataToken;
            fDynamicallyInstrumentedMethodInfoMap.put(methodInfoId, dimi);

            if (fDIEnabledEnclosingMethodMap.containsKey(id))
            {
                ArrayList enclosingDIList = (ArrayList)fDIEnabledEnclosingMethodMap.get(id);
                enclosingDIList.Add(instrumented);
            }
            else
            {
                // The record stays in the temporary map and is still registered natively below,
                // but no list tracks it for later reverting.
                string traceMsg3 = "Enclosing method's tracer is not enabled for DI," + "Method:" + instrumented.DeclaringType.FullName + "." + instrumented.Name +
                    " Enclosing method:" + enclosing.DeclaringType.FullName + "." + enclosing.Name;
                fFeedback.debug(kModule, traceMsg3);
                

            }
            // For a class already seen, GetUniqueClassId returns the stored id, so
            // instrumentedClassId equals methodClassId above.
            UInt64 enclosingClassId = GetUniqueClassId(id);

            UInt64 instrumentedClassId = GetUniqueClassId(instrumented);

            string traceMsg4 = "addDynamicallyInstrumentedMethod called Native_RegisterClassIdentifier:\n";
            fFeedback.debug(kModule, traceMsg4);
            
            // Both class names are sent before the method trace that uses their ids; sending a
            // known class again repeats the same id.
            Native_RegisterClassIdentifier(id.DeclaringType.FullName, enclosingClassId);
            Native_RegisterClassIdentifier(instrumented.DeclaringType.FullName, instrumentedClassId);

            Native_RegisterMethodTrace(instrumentedClassId, (uint)instrumented.MetadataToken, enclosingClassId, (uint)id.MetadataToken);
            Interlocked.Decrement(ref fDynamicInstrumentationState);
            return ret;
        }

        /// <summary>
        /// Undoes addDynamicallyInstrumentedMethod for instrumented under its enclosing method
        /// methodInfo. Nothing happens unless methodInfo has a function id. Removing the last
        /// listed method reverts the enclosing tracer after the native unregister. The result is
        /// true in every case.
        /// </summary>
        public bool uninstrumentMethod(MethodInfo instrumented, MethodInfo methodInfo)
        {
            Interlocked.Increment(ref fDynamicInstrumentationState);
            while (fDynamicInstrumentationCounter > 0)
            {
                string traceMsg5 = "uninstrumentMethod Sleep:\n";
                fFeedback.debug(kModule, traceMsg5);
                
                Thread.Sleep(10);
            }
            
            bool revertEnclosingTracer = false;

            int methodInfoToken = methodInfo.MetadataToken;
            if (fMethodInfoToFuctionIDMap.containsKey(methodInfo))
            {
                if (fDIEnabledEnclosingMethodMap.containsKey(methodInfo))
                {
                    ArrayList diMethods = (ArrayList)fDIEnabledEnclosingMethodMap.get(methodInfo);
                    // ArrayList.Remove drops the first equal entry and does nothing if the method
                    // is absent.
                    diMethods.Remove(instrumented);
                    removeDynamicallyInstrumentedMethod(instrumented);
                    if (diMethods.Count == 0)
                    {
                        revertEnclosingTracer = true;
                    }
                }
                UInt64 methodClassId = GetUniqueClassId(instrumented);

                // The native unregister takes class id and token separately, not the combined key
                // used by the managed map.
                UInt32 methodInfoId = (UInt32)instrumented.MetadataToken;
                Native_UnregisterMethodTrace(methodClassId, methodInfoId);
            }
            if (revertEnclosingTracer)
            {
                // Runs after the native unregister and increments the state counter again, so the
                // nesting reaches two here.
                revertEnclosingTracerForDynamicInstrumentation(methodInfo);
            }
            Interlocked.Decrement(ref fDynamicInstrumentationState);
            return true;
        }

        /// <summary>
        /// Returns the declaring type's class id, allocating the next one on first sight: the first
        /// new class gets 3 &lt;&lt; 32, the next 4 &lt;&lt; 32. Read-only lookups such as
        /// getDynamicallyInstrumentedMethodInfo therefore add entries too.
        /// </summary>
        public UInt64 GetUniqueClassId(MethodInfo methodInfo)
        {
            UInt64 id;
            if (fClassname2ClassIdMap.containsKey(methodInfo.DeclaringType.FullName))
            {
                id = (UInt64)fClassname2ClassIdMap.get(methodInfo.DeclaringType.FullName);

            }
            else
            {
                fNextClassId++;
                id = fNextClassId;
                id <<= 32;
                fClassname2ClassIdMap.put(methodInfo.DeclaringType.FullName, id);
            }

            return id;
        }
        /// <summary>
        /// Removes only the temporary record and returns false if its unique id is absent; any
        /// permanent map entry stays.
        /// </summary>
        public bool removeDynamicallyInstrumentedMethod(MethodInfo instrumentdMethodInfo)
        {
            bool ret = true;

            UInt64 methodClassId = GetUniqueClassId(instrumentdMethodInfo);
            UInt64 methodInfoId = methodClassId + (UInt64)instrumentdMethodInfo.MetadataToken;
            if (fDynamicallyInstrumentedMethodInfoMap.containsKey(methodInfoId))
            {
                fDynamicallyInstrumentedMethodInfoMap.remove(methodInfoId);

            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Takes an already combined class id plus token; returns null if absent.
        /// </summary>
        public DynamicallyInstrumentedMethodInfo getDynamicallyInstrumentedMethodInfoFromUniqueId(UInt64 uniqueClassMethodId)
        {
            DynamicallyInstrumentedMethodInfo dimi = null;

            if (fDynamicallyInstrumentedMethodInfoMap.containsKey(uniqueClassMethodId))
            {
                dimi = (DynamicallyInstrumentedMethodInfo)fDynamicallyInstrumentedMethodInfoMap.get(uniqueClassMethodId);
            }
            return dimi;
        }

        public DynamicallyInstrumentedMethodInfo getDynamicallyInstrumentedMethodInfo(MethodInfo methodinfo)
        {
            DynamicallyInstrumentedMethodInfo dimi = null;

            UInt64 methodClassId = GetUniqueClassId(methodinfo);
            UInt64 methodInfoId = methodClassId + (UInt64)methodinfo.MetadataToken;
            if (fDynamicallyInstrumentedMethodInfoMap.containsKey(methodInfoId))
            {
                dimi = (DynamicallyInstrumentedMethodInfo)fDynamicallyInstrumentedMethodInfoMap.get(methodInfoId);
            }
            return dimi;
        }

        public bool hasDynamicallyInstrumentedMethods()
        {
            return fDynamicallyInstrumentedMethodInfoMap.size() > 0;
        }
        /// <summary>
        /// Returns null rather than an empty collection when no records exist.
        /// </summary>
        public CollectionGlue getAllDynamicallyInstrumentedMethodInfos()
        {
            CollectionGlue cg = null;
            if (hasDynamicallyInstrumentedMethods())
            {
                cg = this.fDynamicallyInstrumentedMethodInfoMap.values();
            }
            return cg;
        }

        /// <summary>
        /// Marks the record non-temporary and stores it under a fresh tracer id, which is also
        /// written into the record and returned; it remains in the temporary map under its unique
        /// id.
        /// </summary>
        public int makeInstrumentationPermanent(DynamicallyInstrumentedMethodInfo dimi)
        {
            int key = -1;
            key = getNextTracerId();

            dimi.isTemporary = false;
            dimi.id = key;
            fPermanentDIMethodInfoMap.put(key, dimi);
            return key;
        }

        public DynamicallyInstrumentedMethodInfo getInstrumentedMethodInfoById(int id)
        {
            DynamicallyInstrumentedMethodInfo dimi = null;
            if (fPermanentDIMethodInfoMap.containsKey(id))
            {
                dimi = (DynamicallyInstrumentedMethodInfo)fPermanentDIMethodInfoMap.get(id);
            }
            return dimi;
        }

        /// <summary>
        /// Scans only the temporary map, which also holds promoted records; the result is a list in
        /// every case, empty when nothing matches.
        /// </summary>
        public ListGlue getInstrumentedMethodInfoByLabel(string label)
        {
            ListGlue retlist = new ArrayListGlue();
            CollectionGlue cg = fDynamicallyInstrumentedMethodInfoMap.values();
            IteratorGlue ig = cg.iterator();
            while (ig.hasNext())
            {
                DynamicallyInstrumentedMethodInfo dimi = (DynamicallyInstrumentedMethodInfo)ig.next();
                if (dimi.label.Equals(label))
                {
                    retlist.add(dimi);
                }
            }
            return retlist;
        }
        /// <summary>
        /// Incremented under the instance lock; starting from 0, the first call returns 1.
        /// </summary>
        private int getNextTracerId()
        {
            lock (this)
            {
                this.fNextTracerId++;
            }
            return this.fNextTracerId;
        }


        /// <summary>
        /// The original factory must be an EmptyTracerShim or derive from it, otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        private IIndividualTracerShimFactory getDIEnclosingTracerShimFactory(int id, int methodToken, MethodInfo mi, IIndividualTracerShimFactory originalShim)
        {
            return (IIndividualTracerShimFactory)new DynamicInstrumentationMethodTracerShim(fAgent, id, methodToken, mi, (EmptyTracerShim)originalShim);
        }

        /// <summary>
        /// Returns early if already enabled and ignores methods without a function id. Otherwise it
        /// replaces the factory at the function id with the DI wrapper and opens an empty list for
        /// instrumented methods.
        /// </summary>
        public void enableEnclosingTracerForDynamicInstrumentation(MethodInfo methodInfo)
        {
            int methodInfoToken = methodInfo.MetadataToken;
            if (fDIEnabledEnclosingMethodMap.containsKey(methodInfo))
            {
                return;
            }
            if (fMethodInfoToFuctionIDMap.containsKey(methodInfo))
            {
                int id = (int)fMethodInfoToFuctionIDMap.get(methodInfo);
                IIndividualTracerShimFactory originalShim = fPreAgentShim.getTracerShimFactory(id);
                IIndividualTracerShimFactory diEnclosingShim = getDIEnclosingTracerShimFactory(id, methodInfoToken, methodInfo, originalShim);
                fPreAgentShim.insertTracerShimFactory(id, diEnclosingShim);
                fDIEnabledEnclosingMethodMap.put(methodInfo, new ArrayList());
            }
        }

        /// <summary>
        /// Inverse of enable: puts the wrapped original factory back, then removes the list and
        /// every listed temporary record.
        /// </summary>
        private void revertEnclosingTracerForDynamicInstrumentation(MethodInfo methodInfo)
        {
            Interlocked.Increment(ref fDynamicInstrumentationState);

            int methodInfoToken = methodInfo.MetadataToken;
            if (fMethodInfoToFuctionIDMap.containsKey(methodInfo))
            {
                int id = (int)fMethodInfoToFuctionIDMap.get(methodInfo);
                // The cast assumes the slot still holds the DI wrapper installed by
                // enableEnclosingTracerForDynamicInstrumentation.
                DynamicInstrumentationMethodTracerShim diEnclosingShim = (DynamicInstrumentationMethodTracerShim)fPreAgentShim.getTracerShimFactory(id);
                if (diEnclosingShim != null)
                {
                    IIndividualTracerShimFactory originalShim = diEnclosingShim.getOriginalTracerShimFactory();
                    fPreAgentShim.insertTracerShimFactory(id, originalShim);
                }
                if (fDIEnabledEnclosingMethodMap.containsKey(methodInfo))
                {
                    ArrayList diMethodList = (ArrayList)fDIEnabledEnclosingMethodMap.remove(methodInfo);
                    foreach (MethodInfo miToRemove in diMethodList)
                    {
                        removeDynamicallyInstrumentedMethod(miToRemove);
                    }
                    fFeedback.debug(kModule, "Removed all dynamic instrumentation under enclosing method :" + methodInfo.Name);
                    
                }
            }
            Interlocked.Decrement(ref fDynamicInstrumentationState);
        }

        /// <summary>
        /// Compares the runtime type's simple name, so any factory type not named exactly
        /// EmptyTracerShim, subclasses included, counts as PBD instrumentation.
        /// </summary>
        public static bool hasPBDInstrumentation(MethodInfo methodInfo)
        {
            if (theInstance.fMethodInfoToFuctionIDMap.containsKey(methodInfo))
            {
                int id = (int)theInstance.fMethodInfoToFuctionIDMap.get(methodInfo);
                IIndividualTracerShimFactory factory = theInstance.fPreAgentShim.getTracerShimFactory(id);
                String factoryClassName = factory.GetType().Name;
                if (!factoryClassName.Equals("EmptyTracerShim"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// These overloads forward to the calling thread's DI tracer stack, which is created on
        /// first use.
        /// </summary>
        public static void loadTraceDI()
        {
            getTracerStackDI().loadTrace();
        }

        public static void loadTraceDI(object calledObject)
        {
            getTracerStackDI().loadTrace(calledObject);
        }

        public static void startTraceDI()
        {
            getTracerStackDI().startTrace();
        }

        public static void finishTraceDI()
        {
            getTracerStackDI().finishTrace();
        }

        public static void finishTraceDI(object returnValue)
        {
            getTracerStackDI().finishTrace(returnValue);
        }

        public static void finishTraceDI(long finishTime)
        {
            getTracerStackDI().finishTrace(finishTime);
        }

        /// <summary>
        /// Called from instrumented code: any exception is reported through PreAgentShim and turned
        /// into TraceLevel.None, so it never reaches the traced method.
        /// </summary>
        public static int initTraceDI(MethodInfo mi, long startTime, long finishTime)
        {
            try
            {
                return theInstance.pushTracerShimDI(mi, startTime, finishTime);
            }
            catch (Exception t)
            {
                PreAgentShim.reportException(t);
            }
            return TraceLevel.None;
        }

        /// <summary>
        /// Finds the tracer factory keyed by the metadata token in PreAgentShim's table, or creates
        /// one, then pushes a shim. The per-thread in-progress flag blocks reentry: a traced call
        /// made while a shim is being set up returns None instead of recursing.
        /// </summary>
        private int pushTracerShimDI(MethodInfo mi, long startTime, long finishTime)
        {
            int methodInfoToken = mi.MetadataToken;
            StackedTracer tracerStack = getTracerStackDI();


            if (tracerStack.isTracingInProgress())
            {
                return TraceLevel.None;
            }

            int retTraceLevel = TraceLevel.None;
            try
            {
                tracerStack.setTracingInProgress(true);
                if (fPreAgentShim.containsKeyForTracerShimFactory(methodInfoToken))
                {
                    retTraceLevel = pushTracerShimDI(fPreAgentShim.getTracerShimFactory(methodInfoToken), startTime, finishTime);
                }
                else
                {
                    IIndividualTracerShimFactory factory = getTracerShimFactoryDI(methodInfoToken, mi);
                    retTraceLevel = pushTracerShimDI(factory, startTime, finishTime);
                    // Cached after the first push, so later calls with the same token reuse this
                    // factory.
                    fPreAgentShim.insertTracerShimFactory(methodInfoToken, factory);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the method then returns None, or whatever level was
                // already assigned before the failure.
                fFeedback.debug(kModule, "Exception: " + e.Message + "  " + e.StackTrace);
                
            }
            finally
            {
                // Cleared in finally, so a failure does not leave tracing switched off for this
                // thread.
                tracerStack.setTracingInProgress(false);
            }

            return retTraceLevel;
        }

        /// <summary>
        /// Shims at level None are not pushed, so only calls that are actually traced add a stack
        /// entry.
        /// </summary>
        private int pushTracerShimDI(IIndividualTracerShimFactory factory, long startTime, long finishTime)
        {
            ITracerShim shim = ((EmptyTracerShim)factory).createTracerShim(startTime, finishTime);
            if (shim.getTraceLevel() > TraceLevel.None)
            {
                getTracerStackDI().push(shim);
            }
            return shim.getTraceLevel();
        }

        /// <summary>
        /// Builds a probe from the modeled class name, method name and signature, passing the class
        /// name twice, with properties marking the tracer dynamic and temporary.
        /// </summary>
        private IIndividualTracerShimFactory getTracerShimFactoryDI(int id, MethodBase methodBase)
        {
            com.melsabex.util.classfile.IModeledMethod mm = ReflectedModeledMethod.getModeledMethod(methodBase);

            string propertiesString = ",com.melsabex.introscope.agent.trace.DynamicInstrumentationTracer,name=DynamicInstrument|" + "{classname}|{method}" + "&dynamic=true&temporary=true";

            string classname = mm.getModeledClass().getClassName().getContainerAndPackageAndNameString();
            string method = mm.getMethodName().getNameString();
            string signature = mm.getMethodName().getSignature().getSignatureString();

            ProbeIdentification pi = new ProbeIdentification(classname, method, signature, classname);

            return new MethodTracerShim(fAgent, id, pi, propertiesString, true);
        }

        private static StackedTracer getTracerStackDI()
        {
            if (gTracerStackDI == null)
            {
                gTracerStackDI = new StackedTracer();
            }

            return gTracerStackDI;
        }

        /// <summary>
        /// Per-thread stack of enclosing methods; handleDynamicallyInstrumentedMethods reads its
        /// top entry.
        /// </summary>
        public static System.Collections.Stack getEnclosingTracerStack()
        {
            if (gDIMethodsWithEnclosingTracers == null)
            {
                gDIMethodsWithEnclosingTracers = new System.Collections.Stack(); ;
            }
            return gDIMethodsWithEnclosingTracers;
        }

        /// <summary>
        /// Acts on the innermost enclosing method only (Peek without Pop); an empty stack does
        /// nothing.
        /// </summary>
        public static void handleDynamicallyInstrumentedMethods()
        {
            Stack stack = getEnclosingTracerStack();

            if (stack.Count > 0)
            {
                MethodInfo peek = (MethodInfo)stack.Peek();
                DynamicInstrumentationMethodTracerShim.executeDynamicallyInstrumented(peek);
            }
        }

        /// <summary>
        /// Count is read once before the loop, so the number of finishTrace calls is fixed even if
        /// each call changes the stack.
        /// </summary>
        public static void abortDIForThisThread()
        {
            StackedTracer stackDI = getTracerStackDI();
            int count = stackDI.getCount();
            for (int i = 0; i < count; i++)
            {
                stackDI.finishTrace();
            }
        }


    }
}
