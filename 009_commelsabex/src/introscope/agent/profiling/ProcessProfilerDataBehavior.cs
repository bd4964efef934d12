/*
 * Picks sampled methods, turns them into tracer directives, and can register those directives for
 * live instrumentation and write them to a sample PBD file in the agent's configuration directory.
 * CreatePBD is the entry point. It reads and resets flags held in TraceProfileProcessService, adds
 * directives to the static directiveEntrys list, then calls CheckAndCreateFile, which resolves the
 * file name and then calls WriteToAFile. The file name and its named mutex are chosen lazily, on
 * the first resolution, from the persistence policy. "Single" and "AppPool" guard each write with
 * a machine-wide mutex, while any other policy uses the agent name and no mutex.
 */
namespace com.melsabex.introscope.agent.profiling
{
    using com.melsabex.dotnetglue;
    using com.melsabex.introscope.agent.blame;
    using com.melsabex.introscope.agent.trace;
    using com.melsabex.introscope.agent.transactiontrace;
    using com.melsabex.introscope.agent.transformer.dynamic;
    using com.melsabex.util.adt;
    using com.melsabex.util.feedback;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.AccessControl;
    using System.Text;
    using System.Threading;

    public class ProcessProfilerDataBehavior
    {
        private static Module kModule = TraceProfileUtils.TraceProfilerModule;
        /// <summary>
        /// Static, so it is shared by every instance in the process. It gathers the five tracer
        /// header directives plus one entry per instrumented method, and only RemoveDirectiveEntrys
        /// removes from it, so each write outputs the whole accumulated set.
        /// </summary>
        private static List<string> directiveEntrys = new List<string>();

        private readonly string directoryName;
        private readonly IAgent agent;
        private readonly IModuleFeedbackChannel logger;

        /// <summary>
        /// Set only under the "Single" and "AppPool" policies, which also set shouldUseMutex;
        /// TryAcquireMutex and ReleaseMutex touch it only when that flag is true.
        /// </summary>
        private Mutex namedMutex;
        private String persistencePolicy;
        private bool shouldUseMutex;

        /**
         * Static string literals that are added to autoprobe.pbd (run time copy) to perform the tasks of instrumenting a method.
         */
        private const string SetTracerClassMapping = "SetTracerClassMapping: TraceProfileInstrumentTracer com.melsabex.introscope.agent.profiling.TraceProfileInstrumentTracer com.melsabex.introscope.probebuilder.validate.ResourceNameValidator";
        private const string SetTracerParameterComputemetrics = "SetTracerParameter: TraceProfileInstrumentTracer computemetrics false";
        private const string SetTracerParameterReentrancy = "SetTracerParameter: TraceProfileInstrumentTracer reentrancy methodname";
        private const string SetTracerParameterUseblame = "SetTracerParameter: TraceProfileInstrumentTracer useblame true";
        private const string SetTracerOrdering = "SetTracerOrdering: TraceProfileInstrumentTracer 200";
        private const string DirOneMethodForClassWithSpaceAndColon = "TraceOneMethodWithParametersOfClass: ";

        /// <summary>
        /// File name to write the deep instrumentation into
        /// </summary>
        private string fileName;

        /// <summary>
        /// Joined as deepTracingName, an optional "-" plus a name, then pbdName; under "Single"
        /// this gives "deepinstrumentation.pbd.sample".
        /// </summary>
        private string deepTracingName = "deepinstrumentation";

        private string pbdName = ".pbd.sample";

        /// <summary>
        /// File name to write the deep instrumentation into
        /// </summary>
        private string fileFullPath;

        /// <summary>
        /// Tells whether setTracer has already been set or not.
        /// </summary>
        private bool setTracer;

        /// <summary>
        /// Constructor for ProcessProfiler class.
        /// </summary>
        /// <param name="fAgent">IAgent</param>
        /// <param name="fLogger">IModuleFeedbackChannel</param>
        public ProcessProfilerDataBehavior(IAgent fAgent, IModuleFeedbackChannel fLogger)
        {
            this.agent = fAgent;

            string location = this.agent.IAgent_getConfigurationResource().IResource_getLocation();
            // Keeps the location up to and including its last separator, so "C:\cfg\agent.profile"
            // becomes "C:\cfg\". With no separator, LastIndexOf returns -1 and the result is
            // empty.
            this.directoryName = location.Substring(0, location.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            // Read once here with a default of "Single". Later changes to the property have no
            // effect on this instance.
            this.persistencePolicy = this.agent.IAgent_getIndexedProperties().getTrimmedProperty("introscope.agent.probegen.persistence.policy", "Single");
            this.logger = fLogger;
        }


        /// <summary>
        /// Create PBD file for the instrumented methods.
        /// </summary>
        public void CreatePBD()
        {
            var enableProfiler = TraceProfileProcessService.enableInstrument;
            var enablePBD = TraceProfileProcessService.enablePBD;
            // enableInstrument pushes directives to the transformer and requests ReJIT, while
            // enablePBD allows the file write; either flag alone still records directive entries.
            if (enableProfiler || enablePBD)
            {
                var gapMethods = TraceProfileProcessService.gapMethods;
                // With more than 100 candidates, the shared list is sorted in place by descending
                // Score and the first 100 are kept. For example, 150 methods leave the 100 highest
                // scores.
                if (gapMethods.Count > 100)
                {
                    gapMethods.Sort((a, b) => b.Score.CompareTo(a.Score));
                    gapMethods = gapMethods.GetRange(0, 100);
                }

                // Create Directive entries for target methods
                foreach (var gapMethod in gapMethods)
                {
                    TraceProfiler.SampledMethodInfo sampledMethodInfo = gapMethod.MethodInfo;
                    // Nothing is recorded when ReJIT is unsupported. instrumentedMethods persists
                    // across calls, so a method seen in an earlier round is skipped rather than
                    // added twice.
                    if (ReJITUtils.SupportsReJIT() && TraceProfileProcessService.instrumentedMethods.IndexOf(sampledMethodInfo) < 0)
                    {
                        TraceProfileProcessService.instrumentedMethods.Add(sampledMethodInfo);

                        IDynamicInstrumentationTransformer dynamicTransformer = this.agent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer();
                        // The header directives are added once per instance, ahead of the first
                        // method directive. They go to the transformer only when live
                        // instrumentation is enabled.
                        if (!setTracer)
                        {
                            if (enableProfiler)
                            {
                                dynamicTransformer.addDynamicDirective(SetTracerClassMapping);
                                dynamicTransformer.addDynamicDirective(SetTracerParameterComputemetrics);
                                dynamicTransformer.addDynamicDirective(SetTracerParameterReentrancy);
                                dynamicTransformer.addDynamicDirective(SetTracerParameterUseblame);
                                dynamicTransformer.addDynamicDirective(SetTracerOrdering);
                            }
                            directiveEntrys.Add(SetTracerClassMapping);
                            directiveEntrys.Add(SetTracerParameterComputemetrics);
                            directiveEntrys.Add(SetTracerParameterReentrancy);
                            directiveEntrys.Add(SetTracerParameterUseblame);
                            directiveEntrys.Add(SetTracerOrdering);
                            setTracer = true;
                        }
                        // The entry carries only class and method names, so overloads of one
                        // method produce identical directives.
                        string directive = GetDirectiveClassMethodEntry(sampledMethodInfo.ClassName, sampledMethodInfo.GetMethodBase().Name);
                        directiveEntrys.Add(directive);
                        if (enableProfiler)
                        {
                            dynamicTransformer.addDynamicDirective(directive);
                            // The directive is registered with the transformer before ReJIT is
                            // requested for the same method.
                            ReJITUtils.RequestReJIT(sampledMethodInfo.GetMethodBase());
                        }
                    }
                }

                // If new methods sampled, create pbd
                if (enablePBD && TraceProfileProcessService.createPBD)
                {
                    CheckAndCreateFile();
                    TraceProfileProcessService.createPBD = false;
                    TraceProfileProcessService.enablePBD = false;
                    TraceProfileProcessService.gapMethods.Clear();
                }
            }
        }

        /// <summary>
        /// Returns directive string for instrumenting a method using stored strings linking class, method, and tracer.
        /// </summary>
        /// <param name="className">className</param>
        /// <param name="methodName">methodName</param>
        /// <returns>Directive class + method + TPIT tracer</returns>
        private string GetDirectiveClassMethodEntry(string className, string methodName)
        {
            // For class "Shop.Cart" and method "Add" this yields:
            // TraceOneMethodWithParametersOfClass: Shop.Cart Add TraceProfileInstrumentTracer
            // "{classname}|{method}". RemoveDirectiveEntrys depends on rebuilding exactly this
            // string.
            StringBuilder directive = new StringBuilder(DirOneMethodForClassWithSpaceAndColon);   //"TraceOneMethodWithParametersOfClass: "
            directive.Append(className);
            directive.Append(" ");
            directive.Append(methodName);
            directive.Append(" ");
            directive.Append("TraceProfileInstrumentTracer \"{classname}|{method}\"");
            return directive.ToString();
        }

        /// <summary>
        /// Writes DirectiveEntry to a PBD file.
        /// </summary>
        private void WriteToAFile()
        {
            // fileFullPath is assigned only by CheckAndCreateFile.
            if (string.IsNullOrEmpty(this.fileFullPath))
            {
                this.logger.info(TraceProfileProcessService.kModule, "Can not get runtime pbd fileName, skip creating pbd... ");
                return;
            }
            if (directiveEntrys.Count == 0)
            {
                this.logger.info(TraceProfileProcessService.kModule, "No new directiveEntrys for " + this.fileFullPath + ", skip creating pbd... ");
                return;
            }

            // Three waits of 1000 ms, so up to about three seconds. If the mutex is not acquired,
            // the write is skipped without a log message.
            bool aquired = this.TryAcquireMutex(3, 1000);

            if (aquired)
            {
                try
                {
                    // false means overwrite rather than append, so the file always holds the full
                    // current list.
                    using (var writer = CoreCompat.NewStreamWriter(this.fileFullPath, false))
                    {
                        writer.WriteLine("######################################################################## ");
                        writer.WriteLine("######### This is an Automatically generated file.");
                        writer.WriteLine("########################################################################");
                        // WriteLine of a NewLine emits two line breaks, leaving a blank line
                        // before the directives.
                        writer.WriteLine(Environment.NewLine);

                        foreach (String directive in directiveEntrys)
                        {
                            writer.WriteLine(directive);
                        }
                    }
                    this.logger.info(kModule, "Created deep instrumentation pbd file: " + this.fileFullPath);
                }
                catch (Exception e)
                {
                    this.logger.error(kModule, String.Format("Error while creating deep instrumentation pbd. Exception  = {0}, stack trace = {1}", e, e.StackTrace));
                }
                finally
                {
                    // Reached only after a successful acquire, so the mutex is released only by
                    // the thread that owns it, as Mutex.ReleaseMutex requires.
                    this.ReleaseMutex();
                }
            }

        }

        private void CheckAndCreateFile()
        {
            bool debug = this.logger.isDebugEnabled();
            // Resolving the name also creates or opens the named mutex for the mutex-based
            // policies, which must happen before WriteToAFile tries to lock.
            string rootName = this.getRootfileNameInitPolicyIfNeeded();
            // Under the agent-name policy the name is not cached, so an agent still named
            // "UnknownAgent" is retried on the next call.
            if (rootName.Contains("UnknownAgent"))
            {
                if (debug)
                {
                    this.logger.debug(kModule, "No proper agent name available yet. Creating deep instrumentation pbd is skipped.");
                }
                return;
            }

            // The path is fixed at the first successful resolution, and later name changes are
            // ignored.
            if (this.fileFullPath == null)
            {
                this.fileFullPath = this.directoryName + Path.DirectorySeparatorChar + rootName;
                this.logger.debug(kModule, "Set filename to " + this.fileFullPath);
            }

            WriteToAFile();
        }

        private string getRootfileNameInitPolicyIfNeeded()
        {
            // Cached only by the "Single" and "AppPool" branches; the agent-name branch recomputes
            // on every call.
            if (this.fileName != null)
            {
                return this.fileName;
            }

            if (CoreCompat.IEqual(this.persistencePolicy, "Single"))
            {
                // The "Global\" prefix puts the mutex in the machine-wide Windows namespace, so
                // processes in other sessions share the same lock.
                this.namedMutex = GetNamedMutex("Global\\com.melsabex.introscope.agent.profiling");
                this.shouldUseMutex = true;
                this.fileName = this.deepTracingName + this.pbdName;
                return this.fileName;
            }

            if (CoreCompat.IEqual(this.persistencePolicy, "AppPool"))
            {
                string pname = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                const string w3WpName = "w3wp";
                var shouldFindAppPool = pname.Equals(w3WpName);
                if (!shouldFindAppPool)
                {
                    this.logger.debug(kModule, string.Format("Using Process Name = {0}", pname));
                    // A process named "MyService" gets "deepinstrumentation-MyService.pbd.sample".
                    this.fileName = this.deepTracingName + "-" + pname + this.pbdName;
                }
                else
                {
                    // The app pool name is taken from this process's command line (the StartInfo
                    // of a process not started here is empty), as the first quoted token after
                    // "-ap". If "-ap" is absent, fileName stays null and the mutex name ends with
                    // nothing.
                    string args = System.Environment.CommandLine;
                    if (!string.IsNullOrEmpty(args))
                    {
                        int index = args.IndexOf("-ap");
                        if (index > 0)
                        {
                            // For a command line containing -ap "DefaultAppPool", the index moves
                            // past the first quote after "-ap", index2 finds the closing quote,
                            // and the file becomes
                            // "deepinstrumentation-DefaultAppPool.pbd.sample".
                            index = args.IndexOf("\"", index) + 1;
                            int index2 = index;
                            index2 = args.IndexOf("\"", index2);
                            this.fileName = this.deepTracingName + "-" + args.Substring(index, index2 - index) + this.pbdName;
                        }
                    }
                    else
                    {
                        this.logger.debug(kModule, string.Format("Failed to find the app pool name. Default to Single File."));
                    }
                }
                // The mutex name includes the file name, so processes writing different files do
                // not block one another.
                this.namedMutex = GetNamedMutex("Global\\com.melsabex.introscope.agent.profiling." + this.fileName);
                this.shouldUseMutex = true;
                return this.fileName;
            }

            else
            {
                // No mutex is used here, and no name is cached.
                this.shouldUseMutex = false;
                this.logger.debug(kModule, "Using Agent name for the deep instrumentation file.");
                string name = this.agent.IAgent_getName();
                // An agent name "Web%Agent" gives "deepinstrumentation-Web_Agent.pbd.sample".
                name = name.Replace("%", "_");
                return this.deepTracingName + "-" + name + this.pbdName;
            }
        }

        private Mutex GetNamedMutex(string mutexName)
        {
            Mutex mutex = null;
            var noMutex = false;
            var created = false;
            try
            {
                // Opening first reuses a mutex that another process already made. Only when none
                // exists is one created, without initial ownership.
                mutex = Mutex.OpenExisting(mutexName);
                this.logger.debug(kModule, "Opened existing Mutex");
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                noMutex = true;
            }

            if (noMutex)
            {
                mutex = new Mutex(false, mutexName, out created);

                if (created)
                {
                    this.logger.debug(kModule, "Created the mutex.");
                }
                else
                {
                    // created is false when another process made the mutex between the two calls.
                    // The returned Mutex still refers to that same named mutex, so both branches
                    // return a usable handle.
                    this.logger.debug(kModule, "Unable to create the mutex.");
                    return mutex;
                }
            }
            return mutex;
        }


        private bool TryAcquireMutex(int retryCount, int waitTime)
        {
            if (!this.shouldUseMutex)
            {
                return true;
            }

            bool locked = false;
            // Post-decrement runs the loop exactly retryCount times, three for WriteToAFile. Each
            // WaitOne times out after waitTime milliseconds and stops retrying on the first
            // success.
            while ((retryCount--) > 0)
            {
                locked = this.namedMutex.WaitOne(waitTime);
                if (locked)
                {
                    this.logger.debug(kModule, string.Format("Acquired Mutex {0}", this.namedMutex));
                    break;
                }
            }

            return locked;
        }

        private void ReleaseMutex()
        {
            if (this.shouldUseMutex)
            {
                this.namedMutex.ReleaseMutex();
                this.logger.debug(kModule, string.Format("Released Mutex {0}", this.namedMutex));
            }
        }


        /// <summary>
        /// Builds the access rules, including inherited ones, each showing identity, allow or deny
        /// type and rights, with identities shown as NTAccount names. It does this only when debug
        /// logging is on for the module.
        /// </summary>
        private void LogMutexSecurity(MutexSecurity security)
        {
            bool debug = this.logger.isDebugEnabled(kModule);
            if (debug)
            {
                var sb = new StringBuilder("\r\nCurrent access rules:\r\n");
                foreach (MutexAccessRule rule in security.GetAccessRules(true, true, typeof(System.Security.Principal.NTAccount)))
                {
                    sb.Append(String.Format("        User: {0}", rule.IdentityReference));
                    sb.Append(String.Format("        Type: {0}", rule.AccessControlType));
                    sb.Append(String.Format("      Rights: {0}", rule.MutexRights));
                }
                this.logger.debug(kModule, String.Format("Mutext Security: {0}", sb));
            }
        }

        /// <summary>
        /// Allow EE to remove INVENTORY results by removing corresponding PBD entries and DirectiveEntries
        /// </summary>
        public void RemoveDirectiveEntrys(string className, string methodName)
        {
            // Rebuilds the same string CreatePBD stored, so List.Remove matches by value. Only the
            // first match is removed, from the static list shared by every instance. The
            // transformer and instrumentedMethods are untouched, and the file changes only on its
            // next full rewrite.
            string directive = GetDirectiveClassMethodEntry(className, methodName);
            bool removed = ProcessProfilerDataBehavior.directiveEntrys.Remove(directive);
            if (removed)
            {
                this.logger.info(kModule, $"Removing directiveEntry for class:{className} method:{methodName}");
            }
        }
    }
}
