/*
 * Records socket activity in the agent's application map. A static constructor resolves the agent
 * and the trace setting once. initializeIfNeccessary then checks the backend map support, reads
 * the reporting properties and, when reporting is on, locates the map service; that lookup is the
 * only place initializeStatus becomes true. addToAppMapIfEnabled pushes a socket node onto up to
 * four stack types and returns bit flags naming what it pushed, and the caller hands those flags
 * and the same component to removeFromAppMapIfEnabled to undo exactly those pushes.
 * markForAppMapIfEnabled instead replays the node against an earlier invocation through
 * ReflectionHelper.
 */
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.@extension;

namespace com.melsabex.introscope.agent.probe.net
{
    public class ManagedSocketMapHelper
    {
        /// <summary>
        /// This is the declared type of the last parameter of the reflected replay method in
        /// ReflectionHelper, so instances of it can travel through that reflective call.
        /// </summary>
        public interface ManagedSocketHelperReplayer
        {
            void executeOnStack(IAppMapStack stack);
        }

        /// <summary>
        /// Carries one component name and its node parameters into a replay; markForAppMapIfEnabled
        /// builds one per enabled stack type.
        /// </summary>
        private class SocketComponentReplayer : ManagedSocketHelperReplayer
        {
            private readonly string component;
            /// <summary>
            /// The same map instance is shared by every replayer built in one
            /// markForAppMapIfEnabled call, so changing it in one replayer affects the others.
            /// </summary>
            private readonly HashMapGlue @params;

            public SocketComponentReplayer(string component, HashMapGlue @params)
            {
                this.component = component;
                this.@params = @params;
            }

            /// <summary>
            /// Adds the component with its parameters and then removes it again straight away,
            /// leaving a matched add and remove pair on the stack it is given.
            /// </summary>
            public virtual void executeOnStack(IAppMapStack stack)
            {
                stack.directAddMapComponent(component, @params);
                stack.directRemoveMapComponent(component, null);
            }
        }

        /// <summary>
        /// This stays false until lookupAppMapService finds both the map class and its getStackType
        /// method, and nothing here sets it back to false. While it is false, addToAppMapIfEnabled
        /// and markForAppMapIfEnabled do nothing.
        /// </summary>
        private static bool initializeStatus = false;
        /// <summary>
        /// This is the master switch read by propertiesReader. The four edge flags below are only
        /// re-read while it is true, and otherwise keep their earlier values, which start as false.
        /// </summary>
        private static bool reportToAppMap = false;
        private static bool reportClassApplicationEdge = false;
        private static bool reportMethodApplicationEdge = false;
        private static bool reportClassBTEdge = false;
        private static bool reportMethodBTEdge = false;
        /// <summary>
        /// This is read directly by ReflectionHelper for its error logging. It is null when the
        /// agent could not be found.
        /// </summary>
        internal static IAgent sAgent;
        /// <summary>
        /// The trace setting is cached so the hot paths skip a feedback lookup. It is refreshed
        /// only by reEvaluateLogLevel.
        /// </summary>
        private static bool kIsTraceEnabled = false;
        /// <summary>
        /// These are distinct powers of two, so any combination of added edges fits in one int. For
        /// example, a class application edge plus a method BT edge gives 0x1 | 0x8 = 0x9.
        /// </summary>
        private const int kAddedClassApplicationEdge = 0x1;
        private const int kAddedClassMethodApplicationEdge = 0x2;
        private const int kAddedClassBTEdge = 0x4;
        private const int kAddedClassMethodBTEdge = 0x8;
        /// <summary>
        /// addToAppMapIfEnabled returns this value alone when sampling skips the stack, and
        /// removeFromAppMapIfEnabled treats exactly this value as nothing to undo.
        /// </summary>
        private const int kSkippedForFlag = 0x10;
        /// <summary>
        /// This is the module tag for every feedback message here and in ReflectionHelper.
        /// </summary>
        internal static readonly Module kManagedSocketModule = new Module("ManagedSocket");
        private const string kSocketNodeType = "Socket";

        /// <summary>
        /// Runs once per process, before any static member is used. If findAgent returns null,
        /// tracing stays off.
        /// </summary>
        static ManagedSocketMapHelper()
        {
            sAgent = findAgent();
            kIsTraceEnabled = getAgent() != null && getAgent().IAgent_getModuleFeedback().isTraceEnabled();
        }

        /// <summary>
        /// Each call pings again and re-reads the properties, but a successful service lookup is
        /// never undone. If the ping fails, the properties and service are left as they were.
        /// </summary>
        public static void initializeIfNeccessary()
        {
            bool initializePingStatus = pingAppMapHelperBean();
            if (initializePingStatus)
            {
                propertiesReader();
                if (reportToAppMap)
                {
                    lookupAppMapService();
                }
            }
        }

        /// <summary>
        /// Returns true only if loading the backend map factory trace support succeeds. Any
        /// exception means map support is treated as unavailable.
        /// </summary>
        private static bool pingAppMapHelperBean()
        {
            bool result = false;
            try
            {
                // in cases where the backend appmap server module is disabled
                // skip the appmap initialization  
                getAgent()
                    .IAgent_getTracerAdministrator()
                    .loadTraceSupport("com.melsabex.introscope.spec.server.appmap.impl.AppMapOracleFactory", "")
                    .getTraceSupportInstance();
                result = true;
            }
            catch (System.Exception exp)
            {
                // With a null agent, the call in the try block and both logging calls throw
                // NullReferenceException. That second failure is swallowed here, so the method
                // simply returns false.
                try
                {
                    getAgent()
                        .IAgent_getModuleFeedback()
                        .warn(kManagedSocketModule, "Appmap support for sockets disabled");
                    getAgent()
                        .IAgent_getModuleFeedback()
                        .verbose(kManagedSocketModule, "Appmap support for sockets disabled", exp);
                }
                catch (System.Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null instead of throwing when the agent is not available. It reports the problem
        /// through AgentShim.handleError, and any failure of that report is swallowed.
        /// </summary>
        private static IAgent findAgent()
        {
            try
            {
                return AgentShim.getAgent();
            }
            catch (AgentNotAvailableException exception)
            {
                try
                {
                    AgentShim.handleError("Unable to gather socket data because the Agent is not available",
                        exception);
                }
                catch (System.Threading.ThreadAbortException exceptionToRethrow)
                {
                    throw exceptionToRethrow;
                }
                catch (System.Exception)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Requires a non-null agent, since the agent is dereferenced without a check.
        /// </summary>
        public static void reEvaluateLogLevel()
        {
            kIsTraceEnabled = getAgent().IAgent_getModuleFeedback().isTraceEnabled();
        }

        /// <summary>
        /// Missing properties take their defaults: reporting on, class-level application and BT
        /// edges off, and method-level application and BT edges on. With no properties set,
        /// addToAppMapIfEnabled can therefore return at most 0x2 | 0x8 = 0xA.
        /// </summary>
        private static void propertiesReader()
        {
            // A null agent turns every flag read here to false rather than throwing.
            reportToAppMap = getAgent() != null
                             && getAgent()
                                 .IAgent_getIndexedProperties()
                                 .getBooleanProperty(
                                     "introscope.agent.sockets.managed.reportToAppmap", true);
            if (reportToAppMap)
            {
                reportClassApplicationEdge = getAgent() != null
                                             && getAgent()
                                                 .IAgent_getIndexedProperties()
                                                 .getBooleanProperty(
                                                     "introscope.agent.sockets.managed.reportClassAppEdge",
                                                     false);

                reportMethodApplicationEdge = getAgent() != null
                                              && getAgent()
                                                  .IAgent_getIndexedProperties()
                                                  .getBooleanProperty(
                                                      "introscope.agent.sockets.managed.reportMethodAppEdge",
                                                      true);

                reportClassBTEdge = getAgent() != null
                                    && getAgent()
                                        .IAgent_getIndexedProperties()
                                        .getBooleanProperty(
                                            "introscope.agent.sockets.managed.reportClassBTEdge", false);

                reportMethodBTEdge = getAgent() != null
                                     && getAgent()
                                         .IAgent_getIndexedProperties()
                                         .getBooleanProperty(
                                             "introscope.agent.sockets.managed.reportMethodBTEdge", true);
            }
        }

        /// <summary>
        /// Returns a bit set of the edges this call pushed, 0 when nothing was pushed, or exactly
        /// kSkippedForFlag. The caller must keep the value and pass it with the same component to
        /// removeFromAppMapIfEnabled. The agent must be non-null, since the agent is dereferenced
        /// before any check.
        /// </summary>
        public static int addToAppMapIfEnabled(string component)
        {
            int result = 0;

            ComponentTracer currentComponentTracer = getAgent().IAgent_getComponentTracer();
            bool agentIsOldMode = currentComponentTracer.isAgentOldMode();
            // Pushes happen only in the agent's old mode, with reporting on and the service
            // located. Otherwise the result is 0.
            if (agentIsOldMode && reportToAppMap && initializeStatus)
            {
                IBlameStack stack = currentComponentTracer.getCurrentThreadStack(true);

                // When sampling skips this stack, the method returns 0x10 at once, with no edges
                // pushed.
                if (currentComponentTracer.getSamplingSkipFlag(stack))
                {
                    return result |= kSkippedForFlag;
                }

                // The parameter map is created on the first push that needs it and then reused by
                // each later push in this call.
                HashMapGlue @params = null;

                if (reportClassApplicationEdge)
                {
                    IStackType stackType = ReflectionHelper.getStackTypeClassApp();

                    // A stack type whose last map component is already this component is left
                    // alone. Its bit stays clear, so the matching remove will not pop it either.
                    if (!currentComponentTracer.peekLastMapComponentWasMe(stack, stackType, component))
                    {
                        if (@params == null)
                        {
                            @params = new HashMapGlue();
                            @params.put("nodeType", kSocketNodeType);
                        }
                        // If the stack type lookup failed, a null stackType is passed through as
                        // it is.
                        currentComponentTracer.addMapComponent(stack, stackType, component, @params);
                        result |= kAddedClassApplicationEdge;
                        if (kIsTraceEnabled)
                        {
                            getAgent()
                                .IAgent_getModuleFeedback()
                                .trace(kManagedSocketModule, "adding to appmap (class level application) " + component);
                        }
                    }
                    else if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .trace(kManagedSocketModule,
                                "skipping add to appmap (class level application) " + component);
                    }
                }

                // This block follows the same peek, push and flag pattern for the method-level
                // application stack type.
                if (reportMethodApplicationEdge)
                {
                    IStackType stackType = ReflectionHelper.getStackTypeClassMethodApp();

                    if (!currentComponentTracer.peekLastMapComponentWasMe(stack, stackType, component))
                    {
                        if (@params == null)
                        {
                            @params = new HashMapGlue();
                            @params.put("nodeType", kSocketNodeType);
                        }
                        currentComponentTracer.addMapComponent(stack, stackType, component, @params);
                        result |= kAddedClassMethodApplicationEdge;
                        if (kIsTraceEnabled)
                        {
                            getAgent()
                                .IAgent_getModuleFeedback()
                                .info(kManagedSocketModule, "adding to appmap (method level application)" + component);
                        }
                    }
                    else
                    {
                        if (kIsTraceEnabled)
                        {
                            getAgent()
                                .IAgent_getModuleFeedback()
                                .info(kManagedSocketModule,
                                    "skipping add to appmap (method level application)" + component);
                        }
                    }
                }

                // This block does the same for the class-level business transaction stack type.
                if (reportClassBTEdge)
                {
                    IStackType stackType = ReflectionHelper.getStackTypeClassBT();

                    if (!currentComponentTracer.peekLastMapComponentWasMe(stack, stackType, component))
                    {
                        if (@params == null)
                        {
                            @params = new HashMapGlue();
                            @params.put("nodeType", kSocketNodeType);
                        }
                        currentComponentTracer.addMapComponent(stack, stackType, component, @params);
                        result |= kAddedClassBTEdge;
                        if (kIsTraceEnabled)
                        {
                            getAgent()
                                .IAgent_getModuleFeedback()
                                .info(kManagedSocketModule, "adding to appmap (class level BT) " + component);
                        }
                    }
                    else if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "skipping add to appmap (class level BT) " + component);
                    }
                }

                // This block does the same for the method-level business transaction stack type.
                if (reportMethodBTEdge)
                {
                    IStackType stackType = ReflectionHelper.getStackTypeClassMethodBT();

                    if (!currentComponentTracer.peekLastMapComponentWasMe(stack, stackType, component))
                    {
                        if (@params == null)
                        {
                            @params = new HashMapGlue();
                            @params.put("nodeType", kSocketNodeType);
                        }
                        currentComponentTracer.addMapComponent(stack, stackType, component, @params);
                        result |= kAddedClassMethodBTEdge;
                        if (kIsTraceEnabled)
                        {
                            getAgent()
                                .IAgent_getModuleFeedback()
                                .info(kManagedSocketModule, "adding to appmap (method level BT) " + component);
                        }
                    }
                    else if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "skipping add to appmap (method level BT) " + component);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Undoes the pushes recorded in addedComponentInfo, checking bits in the same order as
        /// addToAppMapIfEnabled. It does not re-check reporting or initialization, because the
        /// flags already show what was pushed.
        /// </summary>
        public static void removeFromAppMapIfEnabled(int addedComponentInfo, string component)
        {
            var currentComponentTracer = getAgent().IAgent_getComponentTracer();
            bool agentIsOldMode = currentComponentTracer.isAgentOldMode();
            // A value of 0 means nothing was pushed, and exactly 0x10 means the stack was skipped,
            // so neither removes anything. A value such as 0xA passes and removes the method-level
            // application and BT edges.
            if (agentIsOldMode && addedComponentInfo > 0 &&
                (addedComponentInfo != kSkippedForFlag))
            {
                var stack = currentComponentTracer.getCurrentThreadStack(true);
                IStackType stackType = null;

                if ((addedComponentInfo & kAddedClassApplicationEdge) == kAddedClassApplicationEdge)
                {
                    stackType = ReflectionHelper.getStackTypeClassApp();
                    currentComponentTracer.removeMapComponent(stack, stackType, component);
                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "removing from appmap (class level application) " + component);
                    }
                }

                if ((addedComponentInfo & kAddedClassMethodApplicationEdge) == kAddedClassMethodApplicationEdge)
                {
                    stackType = ReflectionHelper.getStackTypeClassMethodApp();
                    currentComponentTracer.removeMapComponent(stack, stackType, component);
                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule,
                                "removing from appmap (method level application)" + component);
                    }
                }

                if ((addedComponentInfo & kAddedClassBTEdge) == kAddedClassBTEdge)
                {
                    stackType = ReflectionHelper.getStackTypeClassBT();
                    currentComponentTracer.removeMapComponent(stack, stackType, component);
                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "removing from appmap (class level BT) " + component);
                    }
                }

                if ((addedComponentInfo & kAddedClassMethodBTEdge) == kAddedClassMethodBTEdge)
                {
                    stackType = ReflectionHelper.getStackTypeClassMethodBT();
                    currentComponentTracer.removeMapComponent(stack, stackType, component);
                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "removing from appmap (method level BT) " + component);
                    }
                }
            }
        }

        /// <summary>
        /// This is the replay form of the add. For each enabled edge it asks ReflectionHelper to
        /// replay a socket node at the invocation start and cursor index. It does not check the
        /// old-mode flag and returns no flags, since each replayer adds and removes its own node.
        /// </summary>
        public static void markForAppMapIfEnabled(string component, InvocationData start,
            IntegerGlue callingCursorIndex)
        {
            if (reportToAppMap && initializeStatus)
            {
                // A single parameter map is built here and shared by all four replayers.
                var @params = new HashMapGlue();
                @params.put("nodeType", "Socket");
                if (reportClassApplicationEdge)
                {
                    // The stack returned by the replay is not used. If the replay method cannot be
                    // found, the call returns null and this edge is silently skipped.
                    ReflectionHelper.invokeReplay("Application", "Class", start, callingCursorIndex,
                        new SocketComponentReplayer(component, @params));

                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .trace(kManagedSocketModule, "adding to appmap (class level application) " + component);
                    }
                }

                if (reportMethodApplicationEdge)
                {
                    ReflectionHelper.invokeReplay("Application", "MethodClass", start, callingCursorIndex,
                        new SocketComponentReplayer(component, @params));

                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "adding to appmap (method level application)" + component);
                    }
                }

                if (reportClassBTEdge)
                {
                    ReflectionHelper.invokeReplay("BusinessTransactionComponent", "Class", start, callingCursorIndex,
                        new SocketComponentReplayer(component, @params));

                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "adding to appmap (class level BT) " + component);
                    }
                }

                if (reportMethodBTEdge)
                {
                    ReflectionHelper.invokeReplay("BusinessTransactionComponent", "MethodClass", start, callingCursorIndex,
                        new SocketComponentReplayer(component, @params));
                    if (kIsTraceEnabled)
                    {
                        getAgent()
                            .IAgent_getModuleFeedback()
                            .info(kManagedSocketModule, "adding to appmap (method level BT) " + component);
                    }
                }
            }
        }

        /// <summary>
        /// Looks among the "service synch" plugins for the map plugin by name, ignoring case. It
        /// loads the map service class through that plugin's class loader and resolves its
        /// getStackType method into ReflectionHelper, where the stack type getters use it.
        /// </summary>
        private static void lookupAppMapService()
        {
            try
            {
                IPlugin[] plugins = getAgent()
                    .IAgent_getExtensionAdministrator()
                    .getAgentPluginsByType("service synch");
                for (int i = 0; i < plugins.Length; i++)
                {
                    if (StringGlue.equalsIgnoreCase(plugins[i].IPlugin_getName(), ReflectionHelper.appmapPluginName))
                    {
                        ClassLoaderGlue classLoader = plugins[i].IPlugin_getOwningExtension().IExtension_getClassLoader();
                        ReflectionHelper.kAppMapClass = ClassGlue.forName(ReflectionHelper.kAppMapClassName, true, classLoader);
                        ReflectionHelper.kGetStackTypeMethod = ClassGlue.getDeclaredMethod(ReflectionHelper.kAppMapClass,
                            ReflectionHelper.kGetStackType, ReflectionHelper.kGetStackTypeSignature);
                        // Only a plugin that yields both the class and the method marks
                        // initialization done, and the search stops at the first such plugin. If
                        // none does, initializeStatus stays false.
                        if (ReflectionHelper.kAppMapClass != null && ReflectionHelper.kGetStackTypeMethod != null)
                        {
                            initializeStatus = true;
                            //Stop if found
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exc)
            {
                getAgent().IAgent_getModuleFeedback().error(kManagedSocketModule, "Failure while trying to locate appmap service ");
                if (getAgent().IAgent_getModuleFeedback().isDebugEnabled())
                {
                    getAgent().IAgent_getModuleFeedback().debug(exc);
                }
            }
        }

        /// <summary>
        /// Returns the agent cached by the static constructor, which may be null.
        /// </summary>
        public static IAgent getAgent()
        {
            return sAgent;
        }
    }
}
