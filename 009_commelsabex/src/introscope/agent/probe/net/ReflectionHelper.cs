/*
 * Resolves application map types and methods by reflection through the map plugin's class loader
 * and calls them for ManagedSocketMapHelper. The four stack type getters invoke the getStackType
 * method that ManagedSocketMapHelper.lookupAppMapService stores in kGetStackTypeMethod, so that
 * lookup has to succeed first. Each getter caches its stack type in a static field once a non-null
 * result comes back. invokeReplay finds the static replay method on first use and calls it with a
 * socket replayer. Exceptions are caught, logged under the managed socket module, and answered
 * with a null result.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using System;

namespace com.melsabex.introscope.agent.probe.net
{
    internal class ReflectionHelper
    {
        /// <summary>
        /// Each field caches one combination of level and owner type. Null means not fetched yet,
        /// so a null answer from the service is fetched again on the next call.
        /// </summary>
        private static IStackType kStackTypeClassMethodApp;
        private static IStackType kStackTypeClassApp;
        private static IStackType kStackTypeClassMethodBT;
        private static IStackType kStackTypeClassBT;
        /// <summary>
        /// Both plugin searches compare against this name, ignoring case.
        /// </summary>
        internal const string appmapPluginName = "App Map Tracing Service Plugin Entry Point";
        /// <summary>
        /// This field is set once the replay method is found and never cleared. Being volatile, the
        /// write is seen by other threads' later reads.
        /// </summary>
        private static volatile System.Reflection.MethodInfo replayerStaticMethod;
        internal const string kAppMapClassName = "com.melsabex.introscope.appmap.agent.AppMapService";
        /// <summary>
        /// This and kGetStackTypeMethod are written by ManagedSocketMapHelper.lookupAppMapService,
        /// not by this class.
        /// </summary>
        internal static System.Type kAppMapClass;
        internal static System.Reflection.MethodInfo kGetStackTypeMethod;
        internal const string kGetStackType = "getStackType";
        /// <summary>
        /// The two arguments are the level and then the owner type, as in ("MethodClass",
        /// "Application").
        /// </summary>
        internal static readonly Type[] kGetStackTypeSignature = new Type[]
                                                                         {
                                                                             typeof (string),
                                                                             typeof (string)
                                                                         };
        /// <summary>
        /// This is cleared only when the lookup throws. lookupAppMapReplayerMethod catches its own
        /// errors and returns null, so a not-found result leaves this true and the lookup is
        /// retried on the next invokeReplay.
        /// </summary>
        private static bool successFindMethod = true;
        private const string kAppmapPluginName = "App Map Tracing Service Plugin Entry Point";
        private const string kReplayerClassName = "com.melsabex.introscope.appmap.agent.trace.hc2.AppMapReplayer";
        private const string kReplayMethodName = "replayForSockets";
        /// <summary>
        /// The order here must match the argument array built in invokeReplay: owner type, level,
        /// start, cursor index and replayer.
        /// </summary>
        private static readonly Type[] kReplayTypeSignature = new[]
                                                                  {
                                                                      typeof (string),
                                                                      typeof (string),
                                                                      typeof (InvocationData),
                                                                      typeof (IntegerGlue),
                                                                      typeof (ManagedSocketMapHelper.ManagedSocketHelperReplayer)
                                                                  };

        /// <summary>
        /// Returns the stack produced by the replay method, or null when the method is missing or
        /// the call throws. Note that ownerType comes before level here, the reverse of the
        /// getStackType argument order.
        /// </summary>
        internal static IAppMapStack invokeReplay(string ownerType, string level, InvocationData start,
            IntegerGlue callingCursorIndex, ManagedSocketMapHelper.ManagedSocketHelperReplayer replayer)
        {
            // Concurrent first calls may each run the lookup, and the last write wins.
            if (replayerStaticMethod == null && successFindMethod)
            {
                try
                {
                    replayerStaticMethod = lookupAppMapReplayerMethod(ManagedSocketMapHelper.sAgent);
                }
                catch (Exception exc)
                {
                    successFindMethod = false;
                    ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().error(ManagedSocketMapHelper.kManagedSocketModule,"Failure while trying to locate Replay service ");
                    if (ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().debug(exc);
                    }
                }
            }
            // The field is re-checked because the lookup above may have left it null.
            if (replayerStaticMethod != null)
            {
                try
                {
                    // The replay method is static, so the target is null.
                    return
                        (IAppMapStack)
                        MethodGlue.invoke(replayerStaticMethod, null,
                            new object[] {ownerType, level, start, callingCursorIndex, replayer});
                }
                catch (Exception exc)
                {
                    ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().error(ManagedSocketMapHelper.kManagedSocketModule,"Failure while trying to invoke Replay service ");
                    if (ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().isDebugEnabled())
                    {
                        ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().debug(exc);
                    }
                }
            }
            return null;
        }
      
        /// <summary>
        /// Returns the method-level application stack type, fetching it only on the first call that
        /// gets a non-null result. Any exception, including a failed cast, yields null.
        /// </summary>
        internal static IStackType getStackTypeClassMethodApp()
        {
            IStackType result = null;
            try
            {
                if (kStackTypeClassMethodApp != null)
                {
                    result = kStackTypeClassMethodApp;
                }
                else
                {
                    // The level comes first and the owner type second, matching
                    // kGetStackTypeSignature.
                    object obj = MethodGlue.invoke(kGetStackTypeMethod, null,
                        new object[] { "MethodClass", "Application" });
                    result = (IStackType)obj;
                    kStackTypeClassMethodApp = result;
                }
            }
            catch (Exception exc)
            {
                ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().error(ManagedSocketMapHelper.kManagedSocketModule,"Failure while trying to locate appmap service ");
                if (ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().isDebugEnabled())
                {
                    ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().debug(exc);
                }
            }
            return result;
        }

        /// <summary>
        /// This getter follows the same cache-or-fetch pattern for the class-level application
        /// stack type.
        /// </summary>
        internal static IStackType getStackTypeClassApp()
        {
            IStackType result = null;
            try
            {
                if (kStackTypeClassApp != null)
                {
                    result = kStackTypeClassApp;
                }
                else
                {
                    object obj = MethodGlue.invoke(kGetStackTypeMethod, null,
                        new object[] { "Class", "Application" });
                    result = (IStackType)obj;
                    kStackTypeClassApp = result;
                }
            }
            catch (Exception exc)
            {
                ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().error(ManagedSocketMapHelper.kManagedSocketModule,"Failure while trying to locate appmap service ");
                if (ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().isDebugEnabled())
                {
                    ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().debug(exc);
                }
            }
            return result;
        }

        /// <summary>
        /// This getter follows the same pattern for the method-level business transaction stack
        /// type.
        /// </summary>
        internal static IStackType getStackTypeClassMethodBT()
        {
            IStackType result = null;
            try
            {
                if (kStackTypeClassMethodBT != null)
                {
                    result = kStackTypeClassMethodBT;
                }
                else
                {
                    object obj = MethodGlue.invoke(kGetStackTypeMethod, null,
                        new object[] { "MethodClass", "BusinessTransactionComponent" });
                    result = (IStackType)obj;
                    kStackTypeClassMethodBT = result;
                }
            }
            catch (Exception exc)
            {
                ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().error(ManagedSocketMapHelper.kManagedSocketModule,"Failure while trying to locate appmap service ");
                if (ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().isDebugEnabled())
                {
                    ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().debug(exc);
                }
            }
            return result;
        }

        /// <summary>
        /// This getter follows the same pattern for the class-level business transaction stack
        /// type.
        /// </summary>
        internal static IStackType getStackTypeClassBT()
        {
            IStackType result = null;
            try
            {
                if (kStackTypeClassBT != null)
                {
                    result = kStackTypeClassBT;
                }
                else
                {
                    object obj = MethodGlue.invoke(kGetStackTypeMethod, null,
                        new object[] { "Class", "BusinessTransactionComponent" });
                    result = (IStackType)obj;
                    kStackTypeClassBT = result;
                }
            }
            catch (Exception exc)
            {
                ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().error(ManagedSocketMapHelper.kManagedSocketModule,"Failure while trying to locate appmap service ");
                if (ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().isDebugEnabled())
                {
                    ManagedSocketMapHelper.sAgent.IAgent_getModuleFeedback().debug(exc);
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the "service synch" plugins for the map plugin and loads the replayer class
        /// through its class loader. It returns the first static replay method that matches
        /// kReplayTypeSignature, or null if no plugin yields one.
        /// </summary>
        internal static System.Reflection.MethodInfo lookupAppMapReplayerMethod(IAgent agent)
        {
            try
            {
                var plugins = agent.IAgent_getExtensionAdministrator().getAgentPluginsByType("service synch");
                for (int i = 0; i < plugins.Length; i++)
                {
                    if (StringGlue.equalsIgnoreCase(plugins[i].IPlugin_getName(), appmapPluginName))
                    {
                        ClassLoaderGlue cl = plugins[i].IPlugin_getOwningExtension().IExtension_getClassLoader();
                        System.Type replayer = ClassGlue.forName(kReplayerClassName, true, cl);
                        System.Reflection.MethodInfo mthd  = ClassGlue.getDeclaredMethod(replayer, kReplayMethodName, kReplayTypeSignature);
                        // A plugin whose class or method does not resolve is skipped, and the
                        // search moves on to the next plugin.
                        if (replayer != null && mthd != null)
                        {
                            return mthd;
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                agent.IAgent_getModuleFeedback().error("Failure while trying to locate Replayer");
                if (agent.IAgent_getModuleFeedback().isDebugEnabled())
                {
                    agent.IAgent_getModuleFeedback().debug(exc);
                }
            }

            return null;
        }
    }
}
