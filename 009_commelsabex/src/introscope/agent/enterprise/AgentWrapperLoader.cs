using System;
using System.Reflection;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.extension;
using IPlugin = com.melsabex.util.extension.IPlugin;
using ExtensionUtilities = com.melsabex.util.extension.ExtensionUtilities;
using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;

namespace com.melsabex.introscope.agent.enterprise
{
    /// <summary>
    /// Loads and creates an Agent wrapper, if present.
    /// 
    /// Agent wrappers allow specialized behavior to be added to the agent
    /// without modifying the entire default agent class.
    /// 
    /// This process looks to see if a user extension is present for the
    /// kAgentWrapperPluginType plugin type.  If so, it retrieves the first
    /// plugin for the type, and tries to load the class given by its
    /// entry point.  If the class loads, and has an appropriate constructor,
    /// create that class, providing it with the original agent when the
    /// constructor is called.
    /// 
    /// Any failures along the way, such as loading or constructing the
    /// instance, will result in the originally passed agent instance being
    /// returned.
    /// </summary>
    sealed class AgentWrapperLoader
    {
        const string kAgentWrapperPluginType = "agentwrapper";
        const int kCurrentAgentWrapperPluginVersion = 1;
        private readonly static Type[] kAgentWrapperConstructorParameterTypes = new Type[] {typeof(IAgent)};

        public AgentWrapperLoader(IModuleFeedbackChannel feedback, IStringLocalizer localizer, ExtensionAdministrator extensionAdministrator)
        {
            fFeedback = feedback;
            fLocalizer = localizer;
            fExtensionAdministrator = extensionAdministrator;
        }

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return fFeedback;
        }

        private IStringLocalizer getStringLocalizer()
        {
            return fLocalizer;
        }

        public IAgent createAgentWrapper(IAgent delegate_Renamed)
        {
            // Only the first plugin of this type is used; any further wrapper plugins are ignored.
            IPlugin[] agentWrapperPlugins = fExtensionAdministrator.getAgentPluginsByType(kAgentWrapperPluginType);

            if (agentWrapperPlugins == null || agentWrapperPlugins.Length == 0)
            {
                // With no wrapper plugin present, the agent passed in is returned unchanged.
                return delegate_Renamed;
            }
            IPlugin agentWrapperPlugin = agentWrapperPlugins[0];
            // The entry point class is loaded against version 1 and IAgent; when it cannot be
            // loaded this yields null and the plain agent is kept.
            Type agentWrapperClass = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(), getStringLocalizer(), agentWrapperPlugin, kCurrentAgentWrapperPluginVersion, typeof(IAgent));

            if (agentWrapperClass != null)
            {
                try
                {
                    // The wrapper must offer a constructor taking a single IAgent, which receives
                    // the original agent to delegate to.
                    ConstructorInfo constructor = ClassGlue.getConstructor(agentWrapperClass, kAgentWrapperConstructorParameterTypes);
                    return (IAgent) constructor.Invoke(new object[] {delegate_Renamed});
                }
                catch (TargetInvocationException ex)
                {
                    // Invoke wraps anything thrown inside the wrapper's constructor, so the
                    // innermost exception is logged in its place.
                    Exception invocationException = ex.GetBaseException();

                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", agentWrapperClass.FullName));
                    getModuleFeedback().verbose(invocationException);
                }
                catch (MissingMethodException)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", agentWrapperClass.FullName));
                }
                catch (System.Security.SecurityException)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", agentWrapperClass.FullName));
                }
                catch (Exception e)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", agentWrapperClass.FullName));
                    getModuleFeedback().verbose(e);
                }
            }
            // Reached after every failed creation, so callers always get a usable agent back.
            return delegate_Renamed;
        }

        private IModuleFeedbackChannel fFeedback;
        private IStringLocalizer fLocalizer;
        private ExtensionAdministrator fExtensionAdministrator;
    }
}
