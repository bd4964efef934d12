/*
 * Wraps a native sampling profiler DLL through P/Invoke and maps the function IDs it samples back
 * to reflection MethodBase objects. TraceProfiler holds thin static wrappers that start a session
 * for a method or a native thread, stop it, read its counts and snapshot arrays, and close it. It
 * also resolves function IDs into SampledMethodInfo, checking a time-expiring cache first, then
 * resolving either by module path and metadata token or, when a configuration flag is set, by type
 * name. TraceProfileSession owns one native handle: the constructor starts sampling, EndSampling
 * stops it, and the first read of counts or samples copies the native data and closes the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using com.melsabex.util.clock;
using com.melsabex.dotnetglue;
using com.melsabex.util.feedback;
using com.melsabex.util;
using System.Diagnostics;
using Module = System.Reflection.Module;

namespace com.melsabex.introscope.agent.profiling
{
    public class TraceProfiler
    {
        #region  Deep Instrumentation Session
        /// <summary>
        /// Boolean agent property read once in the static constructor; when true,
        /// GetSampledMethodInfo resolves through GetMethodBaseWithTypeCache instead of
        /// GetMethodBase.
        /// </summary>
        private const string kUseClassCacheKey = "introscope.agent.deep.instrumentation.useClassCache";
        private static bool sUseClassCache = false;
        /// <summary>
        /// Maps an assembly simple name to a weak reference, locked on itself, so a cached entry
        /// does not keep the Assembly alive; a collected target reads as null and forces a fresh
        /// search.
        /// </summary>
        private static Dictionary<string, WeakReference> sAssemblyCache = new Dictionary<string, WeakReference>();
        /// <summary>
        /// Keyed by the module name exactly as the native layer reports it; weak references and
        /// locking work as for sAssemblyCache.
        /// </summary>
        private static Dictionary<string, WeakReference> sModuleCache = new Dictionary<string, WeakReference>();

        /// <summary>A cache of recently reported MethodInfo objects.
        /// Cache size has an upper bound, but has no fixed size limit.
        /// Entries that are idle for more than the cache's ExpirationPeriod (by lastAccess time) are removed from cache.
        /// </summary>
        private static SampledMethodInfoLRUCache sMethodInfoCache = new SampledMethodInfoLRUCache();

        /// <summary>A cache for unresolved method base, so that we don't have to allocate storage for each frame.
        /// This is not exposed for public use, user code should consider this value as null
        /// </summary>
        private static MethodBase sUnresolvedMethod;
        /// <summary>
        /// Every native entry point lives in the same profiler DLL; the public wrappers below pass
        /// their int results through unchanged, and a negative session result is treated as failure
        /// by TraceProfileSession.
        /// </summary>
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_StartProfilingForMethod")]
        private static extern int Native_StartProfilingForMethod([In] [MarshalAs(UnmanagedType.LPWStr)] string moduleName, [In] int methodToken, [In] int flags);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_StartProfilingForThread")]
        private static extern int Native_StartProfilingForThread([In] int nativeThreadId, [In] int methodToken);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_StopProfiling")]
        private static extern int Native_StopProfiling([In] int handle);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_ReadStackSnapshotEntryCount")]
        private static extern int Native_ReadStackSnapshotEntryCount([In] int handle);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_ReadStackSampleCount")]
        private static extern int Native_ReadStackSampleCount([In] int handle);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_ReadFailedStackSampleCount")]
        private static extern int Native_ReadFailedStackSampleCount([In] int handle);
        /// <summary>
        /// The caller allocates the four parallel arrays; the return value is how many entries were
        /// written, and PopulateSampledData copies only that many.
        /// </summary>
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_ReadStackSnapshots")]
        private static extern int Native_ReadStackSnapshots([In] int handle, [Out] ulong[] childIDs, [Out] ulong[] parentIDs, [Out] int[] depths, [Out] int[] counts);

        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_CloseProfilingSession")]
        private static extern int Native_CloseProfilingSession([In] int handle);

        /// <summary>
        /// Writes the type name into the caller's buffer, limited to buflen characters; an empty
        /// result means no type was found.
        /// </summary>
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_GetClassForFunctionId")]
        private static extern void Native_GetClassForFunctionId([In] UInt64 functionId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder receiveddata, int buflen);
        /// <summary>
        /// A return value of 0 is the only one GetMethodBase treats as success; the module name and
        /// token are read only then.
        /// </summary>
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_GetModuleAndMetadataTokensForFunctionId")]
        private static extern int Native_GetModuleAndMetadataTokensForFunctionId([In] UInt64 functionId, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder moduleNameBuffer, int buflen, out uint methodToken);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_GetMetadataTokenForFunctionId")]
        private static extern int Native_GetMetadataTokenForFunctionId([In] UInt64 functionId);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_PushSamplingInterval")]
        private static extern void Native_PushSamplingInterval([In] uint interval);
        [DllImport("melsabex.NativeProfiler.dll", EntryPoint = "Native_PopSamplingInterval")]
        private static extern void Native_PopSamplingInterval();

        /// <summary>
        /// Runs once per process, so changing the useClassCache property later has no effect on
        /// which resolver is used.
        /// </summary>
        static TraceProfiler()
        {
            sUseClassCache = AgentShim.getAgent().IAgent_getIndexedProperties().getBooleanProperty(kUseClassCacheKey, false);
            // Looks up the private empty Unresolved method so it can serve as a shared sentinel
            // instead of allocating a new marker for every unresolved frame.
            sUnresolvedMethod = typeof(TraceProfiler).GetMethod(nameof(Unresolved), BindingFlags.Static | BindingFlags.NonPublic);
        }

        /// <summary>
        /// sampleLimit is forwarded as the native flags argument.
        /// </summary>
        public static int StartProfilingForMethod(MethodBase method, int sampleLimit = 0)
        {
            String moduleName = method.Module.FullyQualifiedName;
            // The module's full path plus the method's metadata token identify the method to the
            // native layer; the result is a session handle, or a negative value on failure.
            return Native_StartProfilingForMethod(moduleName, method.MetadataToken, sampleLimit);
        }

        public static int StartProfilingForThread(int nativeThreadId, int sampleLimit = 0)
        {
            // sampleLimit is forwarded as the second native argument.
            return Native_StartProfilingForThread(nativeThreadId, sampleLimit);
        }

        public static int StopProfiling(int handle)
        {
            return Native_StopProfiling(handle);
        }

        public static void PushSamplingInterval(uint interval)
        {
            Native_PushSamplingInterval(interval);
        }

        public static void PopSamplingInterval()
        {
            Native_PopSamplingInterval();
        }

        public static int ReadStackSampleCount(int handle)
        {
            return Native_ReadStackSampleCount(handle);
        }

        public static int ReadFailedStackSampleCount(int handle)
        {
            return Native_ReadFailedStackSampleCount(handle);
        }

        public static int ReadStackSnapshotEntryCount(int handle)
        {
            return Native_ReadStackSnapshotEntryCount(handle);
        }

        public static int ReadStackSnapshots(int handle, ulong[] childIDs, ulong[] parentIDs, int[] depths, int[] counts)
        {
            return Native_ReadStackSnapshots(handle, childIDs, parentIDs, depths, counts);
        }

        public static int CloseProfilingSession(int handle)
        {
            return Native_CloseProfilingSession(handle);
        }

        /// <summary>
        /// Wraps one MethodBase; Equals and GetHashCode delegate to the wrapped method, so two
        /// wrappers of the same method compare equal and hash alike.
        /// </summary>
        public class SampledMethodInfo : IEquatable<SampledMethodInfo>
        {
            private MethodBase fMethod;
            public string Name { get { return fMethod.Name; } }
            public string ClassName { get { return ReflectionUtil.SafeFullName(fMethod.DeclaringType); }}
            public string NamespaceName { get { return fMethod.DeclaringType.Namespace; }}
            public string Module { get { return fMethod.DeclaringType.Assembly.FullName; } }

            public SampledMethodInfo(MethodBase method)
            {
                this.fMethod = method;
            }

            public MethodBase GetMethodBase()
            {
                return fMethod;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as SampledMethodInfo);
            }

            public bool Equals(SampledMethodInfo other)
            {
                return other != null &&
                       EqualityComparer<MethodBase>.Default.Equals(fMethod, other.fMethod);
            }

            public override int GetHashCode()
            {
                // Adds a fixed offset to the method's hash; a null method hashes as 0 through the
                // default comparer, giving the constant alone.
                return 1239596204 + EqualityComparer<MethodBase>.Default.GetHashCode(fMethod);
            }
        }

        /// <summary>
        /// Keyed by native function ID; it does no locking of its own.
        /// </summary>
        public class SampledMethodInfoLRUCache
        {
            private TimeSpan fExpirationPeriod = TimeSpan.FromMinutes(15);
            private Dictionary<ulong, LRUValue> fCache = new Dictionary<ulong, LRUValue>();

            public TimeSpan ExpirationPeriod
            {
                get
                {
                    return fExpirationPeriod;
                }
                set
                {
                    fExpirationPeriod = value;
                }
            }

            /// <summary>
            /// A hit refreshes lastAccess in place, so entries that keep being read are never swept
            /// as expired.
            /// </summary>
            public bool TryGetValue(ulong key, out SampledMethodInfo value)
            {
                LRUValue lruValue;
                if(fCache.TryGetValue(key, out lruValue))
                {
                    lruValue.lastAccess = DateTime.Now;
                    value = lruValue.methodInfo;
                    return true;
                }
                value = null;
                return false;
            }

            private int fInsertCount = 0;

            /// <summary>
            /// Every 500th insert sweeps expired entries before storing the new one, so the sweep
            /// costs nothing on most inserts; with the 15-minute default, an entry last read 16
            /// minutes ago is dropped at the next 500th insert.
            /// </summary>
            public void SetValue(ulong key, SampledMethodInfo value)
            {
                fInsertCount++;
                if (fInsertCount == 500)
                {
                    fInsertCount = 0;
                    ClearExpired();
                }
                // Storing under an existing key replaces the entry and resets its timestamp.
                fCache[key] = new LRUValue(value);
            }

            /// <summary>
            /// Keys are gathered first and removed afterwards, because removing from a Dictionary
            /// while enumerating it throws InvalidOperationException.
            /// </summary>
            private void ClearExpired()
            {
                var now = DateTime.Now;
                List<ulong> keysToRemove = new List<ulong>();
                foreach (var item in fCache)
                {
                    var delta = now.Subtract(item.Value.lastAccess);
                    if (delta > fExpirationPeriod)
                    {
                        keysToRemove.Add(item.Key);
                    }
                }
                foreach(ulong key in keysToRemove)
                {
                    fCache.Remove(key);
                }
            }

            /// <summary>
            /// A class rather than a struct, so TryGetValue can update lastAccess on the stored
            /// object without writing it back.
            /// </summary>
            private class LRUValue
            {
                public SampledMethodInfo methodInfo;
                public DateTime lastAccess;

                public LRUValue(SampledMethodInfo methodInfo)
                {
                    this.methodInfo = methodInfo;
                    this.lastAccess = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Returns a cached wrapper if present; otherwise resolves the ID and wraps the result. An
        /// ID that GetMethodBase cannot resolve usually yields a wrapper around the sentinel (check
        /// with IsUnresolved), whereas GetMethodBaseWithTypeCache returns null and then this method
        /// returns null.
        /// </summary>
        public static SampledMethodInfo GetSampledMethodInfo(ulong functionId)
        {
            SampledMethodInfo result = null;
            if (sMethodInfoCache.TryGetValue(functionId, out result))
            {
                return result;
            }
            var method = sUseClassCache ? GetMethodBaseWithTypeCache(functionId) : GetMethodBase(functionId);
            if (method != null)
            {
                result = new SampledMethodInfo(method);
                // Only the insert depends on this flag; lookups above still consult the cache
                // either way.
                if(TraceProfileProcessService.methodInfoCacheEnabled)
                {
                    sMethodInfoCache.SetValue(functionId, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null both on a miss and when the weakly held Module has been collected.
        /// </summary>
        static Module GetCachedModuleByName(string moduleName)
        {
            Module result = null;
            lock (sModuleCache)
            {
                WeakReference modRef;
                if (sModuleCache.TryGetValue(moduleName, out modRef))
                {
                    result = modRef.Target as Module;
                }
            }
            return result;
        }

        /// <summary>
        /// Empty on purpose: it exists only so the static constructor can take its MethodBase as
        /// the unresolved sentinel.
        /// </summary>
        static void Unresolved() { }

        /// <summary>
        /// Reference comparison against the single sentinel instance.
        /// </summary>
        public static bool IsUnresolved(MethodBase method)
        {
            return method == sUnresolvedMethod;
        }

        /// <summary>
        /// Cleared after the first failed resolution, so the detailed module dump below is logged
        /// at most once per process.
        /// </summary>
        static bool sDebugReportOnce = true;
        /// <summary>
        /// Resolves by asking the native layer for the module path and method token, finding the
        /// matching loaded Module, then resolving the token. The result starts as the sentinel and
        /// stays so on any failure.
        /// </summary>
        static MethodBase GetMethodBase(ulong functionId)
        {
            var result = sUnresolvedMethod;
            // 2048-character buffer for the module path; its capacity is passed as the native
            // buffer length.
            StringBuilder moduleNameBuilder = new StringBuilder(2048);
            uint methodToken = 0;
            Module module = null;
            int hr = Native_GetModuleAndMetadataTokensForFunctionId(functionId, moduleNameBuilder, moduleNameBuilder.Capacity,out methodToken);
            if(hr == 0)
            {
                string moduleName = moduleNameBuilder.ToString();
                module = GetCachedModuleByName(moduleName);
                if (module == null)
                {
                    // First pass: exact match on full path or scope name across every loaded
                    // assembly; the first match wins.
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        foreach (Module mod in assembly.GetModules())
                        {
                            if (mod.FullyQualifiedName == moduleName || mod.ScopeName == moduleName)
                            {
                                module = mod;
                                break;
                            }
                        }
                        if (module != null) break;
                    }
                    // Second pass for a .dll that was not matched: compare only the file name. For
                    // example, a native path C:\app\bin\Foo.dll yields Foo.dll, which matches a
                    // loaded module at D:\deploy\Foo.dll.
                    if (module == null && moduleName.EndsWith(".dll"))
                    {
                        //modules can be moved, totally fine so we just match on dll name
                        int lastdirsep = moduleName.LastIndexOf(Path.DirectorySeparatorChar);
                        // Falls back to the alternate separator when the primary one is absent; if
                        // neither occurs, no file name is cut out and the second pass is skipped.
                        if (lastdirsep < 0) lastdirsep = moduleName.LastIndexOf(Path.AltDirectorySeparatorChar);
                        if (lastdirsep >= 0)
                        {
                            string dllName = moduleName.Substring(lastdirsep + 1);
                            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                            {
                                foreach (Module mod in assembly.GetModules())
                                {
                                    if (mod.FullyQualifiedName.EndsWith(dllName) || mod.ScopeName.EndsWith(dllName))
                                    {
                                        module = mod;
                                        break;
                                    }
                                }
                                if (module != null) break;
                            }
                        }
                    }

                    if(module != null)
                    {
                        lock (sModuleCache)
                        {
                            // Cached under the native name, so the next ID from the same module
                            // skips both scans.
                            sModuleCache[moduleName] = new WeakReference(module);
                        }
                    }
                }

                if (module != null)
                {
                    try
                    {
                        // The native uint token is cast to int, as ResolveMethodHandle requires.
                        var methodHandle = module.ModuleHandle.ResolveMethodHandle((int)methodToken);
                        try
                        {
                            result = MethodBase.GetMethodFromHandle(methodHandle);
                        }
                        catch (Exception e)
                        {
                            // an exception is thrown when the referenced method belongs to a generic type whose
                            // instantiation is not provided by the handle; retry with the declaring type's handle.
                            if (e.Message != null)
                            {
                                // The regex captures the type name from the exception message; if
                                // the message does not match, the result stays the sentinel.
                                var match = sGenericTypeExceptionRegex.Match(e.Message);
                                if (match.Success)
                                {
                                    string typename = match.Groups[1].Value;
                                    // Cuts the name at the first '[' so GetType gets the open type
                                    // name, e.g. Ns.List`1[System.Int32] becomes Ns.List`1; a name
                                    // without '[' makes Substring throw, which the outer catch
                                    // logs.
                                    typename = typename.Substring(0, typename.IndexOf('['));
                                    // throwOnError is false, so an unknown name gives null and the
                                    // following TypeHandle access throws, which the outer catch
                                    // handles.
                                    var type = module.Assembly.GetType(typename, false);
                                    result = MethodBase.GetMethodFromHandle(methodHandle, type.TypeHandle);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any resolution failure is only logged at debug level; result remains the
                        // sentinel.
                        TraceProfileUtils.logger.debug(e);
                    }
                }
            }
            // Because result starts as the sentinel, this is reached only when GetMethodFromHandle
            // itself returned null.
            if(result == null)
            {
                TraceProfileUtils.logger.debug("Failed to find method for functionId " + functionId);

                if (sDebugReportOnce)
                {
                    sDebugReportOnce = false;
                    TraceProfileUtils.logger.info("HR: " + hr + " moduleName: " + moduleNameBuilder.ToString() + " module: " + module);
                    if (module == null)
                    {
                        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            foreach (Module mod in assembly.GetModules())
                            {
                                TraceProfileUtils.logger.info("\tmodule FQN: " + mod.FullyQualifiedName + " scope: " + mod.ScopeName + " name: " + mod.Name);
                            }
                        }
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Greedy groups; group 1 is the text between "type of the method handle " and the last "
        /// is generic".
        /// </summary>
        private static Regex sGenericTypeExceptionRegex = new Regex(".*type of the method handle (.*) is generic.*");
        /// <summary>
        /// Resolves by type name instead: the native layer returns a name of the form "Type,
        /// Assembly", the type is found directly or through the assembly cache, and the metadata
        /// token is resolved in that type's module. Returns null, not the sentinel, on failure.
        /// </summary>
        static MethodBase GetMethodBaseWithTypeCache(ulong functionId)
        {
            MethodBase result = null;
            string typeName = null;
            string assemblyName = null;
            StringBuilder typeNameBuffer = new StringBuilder(2048);
            Native_GetClassForFunctionId(functionId, typeNameBuffer, typeNameBuffer.Capacity);
            string className = typeNameBuffer.ToString();
            // Passing false makes Type.GetType return null rather than throw when the name cannot
            // be loaded.
            Type clrType = Type.GetType(className, false);
            // An empty name skips straight to the "Failed to get type" message.
            if (className.Length >0) { //method may be a predefined function
                // Splits the name at its first comma: "Ns.Cls, MyAsm" gives assemblyName "MyAsm"
                // and typeName "Ns.Cls".
                assemblyName = className.Substring(className.IndexOf(", ") + 2);
                typeName = className.Substring(0, className.IndexOf(","));
                if (clrType == null)
                {
                    Assembly ownerAssembly = null;
                    lock (sAssemblyCache)
                    {
                        WeakReference ownerAssemblyRef = null;
                        // Searches again on a cache miss or when the cached Assembly has been
                        // collected; the assignment inside the condition keeps a live target for
                        // use below.
                        if (!sAssemblyCache.TryGetValue(assemblyName, out ownerAssemblyRef) || (ownerAssembly = (Assembly)ownerAssemblyRef.Target) == null)
                        {
                            if(CoreCompat.GetCurrentDomainAssemblies() == null)
                            {
                                Console.WriteLine("Failed to get method for type " + typeNameBuffer);
                                // Returning inside the lock is fine; the lock statement releases
                                // it on exit.
                                return null;
                            }

                            foreach (Assembly loadedModule in CoreCompat.GetCurrentDomainAssemblies())
                            {
                                // Compares the simple assembly name, not the full display name.
                                if (loadedModule.GetName().Name == assemblyName)
                                {
                                    ownerAssembly = loadedModule;
                                    sAssemblyCache[assemblyName] = new WeakReference(loadedModule);
                                    break;
                                }
                            }
                        }
                    }
                    if (ownerAssembly != null)
                    {
                        clrType = ownerAssembly.GetType(typeName);
                    }
                }
            }
            if(clrType != null) {
                int token = Native_GetMetadataTokenForFunctionId(functionId);
                try
                {
                    // Resolves the token within the module that defines the type found above.
                    result = CoreCompat.GetModule(clrType).ResolveMethod(token);
                }
                catch(Exception)
                {
                    // Retry path: each loaded assembly whose simple name matches is tried in turn,
                    // and the first one whose module resolves the token wins; errors from
                    // individual tries are swallowed.
                    if(CoreCompat.GetCurrentDomainAssemblies() == null)
                    {
                        Console.WriteLine("Failed to get method for type " + typeNameBuffer);
                        return null;
                    }
                    int loopcnt = 0;
                    foreach (Assembly loadedModule in CoreCompat.GetCurrentDomainAssemblies())
                    {
                        if (loadedModule.GetName().Name == assemblyName)
                        {
                            // Counts attempts only for the debug log lines.
                            loopcnt++;
                            clrType = loadedModule.GetType(typeName);
                            if (TraceProfileUtils.logger.isDebugEnabled()) TraceProfileUtils.logger.debug(TraceProfileProcessService.kModule, "ResolveMethod Try [" + loopcnt + "] functionId = " + functionId + ",domainAssembly=" + loadedModule.FullName);
                            try
                            {
                                result = CoreCompat.GetModule(clrType).ResolveMethod(token);
                                if (result != null)
                                {
                                    if (TraceProfileUtils.logger.isDebugEnabled()) TraceProfileUtils.logger.debug(TraceProfileProcessService.kModule, "ResolveMethod Found [" + loopcnt + "] functionId = " + functionId + ", domainAssembly=" + loadedModule.FullName + ", method=" + result.Name);
                                    break;
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }

                // Failures on this path go to the console rather than the agent logger.
                if(result == null)
                {
                   Console.WriteLine("Failed to get method for type " + typeNameBuffer);
                }
            } else {
                Console.WriteLine("Failed to get type for " + typeNameBuffer);
            }

            return result;
        }


        #endregion //Deep Instrumentation Session
    }

    /// <summary>
    /// Owns one native profiling session from start until its data is read. The handle is negative
    /// when the start failed, and is set to -3 once the data has been copied and the native session
    /// closed.
    /// </summary>
    public class TraceProfileSession : ITraceProfileSessionData
    {
        private int fHandle = -1;
        private bool fIsSampling;
        /// <summary>
        /// Both counts stay -1 until PopulateSampledData reads them, and stay -1 permanently if the
        /// session never started.
        /// </summary>
        private int fSampleCount = -1;
        private int fFailedSampleCount = -1;
        /// <summary>
        /// Null until populated; for a session that never started, GetSamples returns null.
        /// </summary>
        private List<TraceProfileFrame> fSampledFrames;

        //Useful for an external method to recognize the beginning of a sampling session immediately following a deep instrumentation.
        public long StartTime { get { return fStartTime; } }
        /// <summary>
        /// Stays -1 unless the native start succeeded.
        /// </summary>
        private long fStartTime = -1;
        private Stopwatch fSessionTimer = new Stopwatch();

        /// <summary>
        /// One row of the native snapshot arrays, copied from the same index of each array.
        /// </summary>
        public struct TraceProfileFrame
        {
            public int stackDepth;
            public ulong functionId;
            public ulong parentId;
            public int count;

            public TraceProfileFrame(ulong functionId, ulong parentId, int depth, int count)
            {
                this.functionId = functionId;
                this.parentId = parentId;
                this.stackDepth = depth;
                this.count = count;
            }
        }

        /// <summary>
        /// The timer and sampling flag start only when the native call returned a non-negative
        /// handle, so a failed start never reports as sampling.
        /// </summary>
        public TraceProfileSession(MethodBase method)
        {
            fHandle = TraceProfiler.StartProfilingForMethod(method);
            //Though hr represents an error code, 'fHandle' represents method handle upon success
            if (fHandle >= 0)
            {
                fSessionTimer.Start();
                fIsSampling = true;
                fStartTime = MasterClock.currentTimeMillis();
            }
        }

        public TraceProfileSession(int nativeThreadId, int sampleLimit = 0)
        {
            fHandle = TraceProfiler.StartProfilingForThread(nativeThreadId, sampleLimit);
            //Though hr represents an error code, 'fHandle' represents method handle upon success
            if (fHandle >= 0)
            {
                fSessionTimer.Start();
                fIsSampling = true;
                fStartTime = MasterClock.currentTimeMillis();
            }
        }

        public int Handle { get { return fHandle; } }

        /// <summary>
        /// Guarded by fIsSampling, so repeated calls stop the timer and native session once.
        /// </summary>
        public void EndSampling()
        {
            if (fIsSampling)
            {
                fIsSampling = false;
                fSessionTimer.Stop();
                  TraceProfiler.StopProfiling(fHandle);
            }
        }

        /// <summary>
        /// Stops sampling if needed, then releases the native session; PopulateSampledData also
        /// closes the handle itself after copying the data.
        /// </summary>
        public void CloseSession()
        {
            EndSampling();
            TraceProfiler.CloseProfilingSession(this.fHandle);
        }

        /// <summary>
        /// Reading this triggers PopulateSampledData, so it throws InvalidOperationException while
        /// sampling is still active.
        /// </summary>
        public int SampleCount
        {
            get
            {
                PopulateSampledData();
                return this.fSampleCount;
            }
        }

        public int FailedSampleCount
        {
            get
            {
                PopulateSampledData();
                return this.fFailedSampleCount;
            }
        }

        /// <summary>
        /// Reports 0 while the timer runs, so only a finished session has a duration.
        /// </summary>
        public long DurationMs
        {
            get
            {
                if (fSessionTimer.IsRunning) { return 0; }
                return fSessionTimer.ElapsedMilliseconds;
            }
        }

        /// <summary>
        /// Average milliseconds per attempted sample, using integer division: 2000 ms over 180 good
        /// and 20 failed samples gives 2000 / 200 = 10.
        /// </summary>
        public long SampleIntervalMs
        {
            get
            {
                int totalSamples = this.SampleCount + this.FailedSampleCount;
                if (totalSamples <= 0) { return 0; }
                return this.DurationMs / totalSamples;
            }
        }

        public List<TraceProfileFrame> GetSamples()
        {
            PopulateSampledData();
            return fSampledFrames;
        }

        /// <summary>
        /// Copies counts and frames out of the native session once. Later calls find the handle at
        /// -3 and return early, keeping the values already read.
        /// </summary>
        private void PopulateSampledData()
        {
            if (fIsSampling)
            {
                throw new InvalidOperationException("Profiling session is still sampling. Call EndSampling()");
            }

            // A negative handle means either a failed start or data already read; either way
            // nothing native is touched.
            if (fHandle < 0) //if hr, sampling session never started
            {
                return;
            }

            fSampleCount = TraceProfiler.ReadStackSampleCount(fHandle);
            fFailedSampleCount = TraceProfiler.ReadFailedStackSampleCount(fHandle);
            int snapshotEntryCount = TraceProfiler.ReadStackSnapshotEntryCount(fHandle);

            if (snapshotEntryCount > 0)
            {
                ulong[] childIDs = new ulong[snapshotEntryCount];
                ulong[] parentIDs = new ulong[snapshotEntryCount];
                int[] depths = new int[snapshotEntryCount];
                int[] counts = new int[snapshotEntryCount];
                // The native call may fill fewer entries than were allocated; only the returned
                // number is copied into frames.
                int retrieved = TraceProfiler.ReadStackSnapshots(fHandle, childIDs, parentIDs, depths, counts);

                fSampledFrames = new List<TraceProfileFrame>(retrieved);
                for(int i=0;i<retrieved;i++)
                {
                    fSampledFrames.Add(new TraceProfileFrame(childIDs[i], parentIDs[i], depths[i], counts[i]));
                }
            }
            else
            {
                fSampledFrames = new List<TraceProfileFrame>(0);
            }

            // Closes the native session right after copying, then marks the handle with -3 so
            // later reads return early instead of reaching the closed session.
            TraceProfiler.CloseProfilingSession(fHandle);
            fHandle = -3;
        }
    }
}
