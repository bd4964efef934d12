using System;
using System.Web;
using System.IO;
using System.Text;
using com.melsabex.util;
using com.melsabex.util.feedback;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.runtime.dotnet.enterprise;

namespace com.melsabex.introscope.agent.trace.asp
{


    /// <summary> Helper class that will complete the formatting for the <code>InvocationData</code> 
    /// parameter defined when this class was created.
    /// </summary>
    public class AspApplicationNameLoader
    {
        /// <summary> Member variable for the <code>IModuleFeedbackChannel</code> this instance will use.</summary>
        private IModuleFeedbackChannel fFeedback;

        /// <summary>Member variable holding the buffer this instance will use to string together the metric name.</summary>
        private StringBuilder fBuffer;

        /// <summary>Member variable holding the <code>Module</code> this instance will post feedback (info, warnings, and errors)
        /// regarding the formatting of the metric.
        /// </summary>
        private Module fModule;

        /// <summary>
        /// This separator is used to cut the application path down to its first segment.
        /// </summary>
        private static String kWebAppPathSeparator = "/";
        
        /// <summary>
        /// The agent is resolved lazily and cached. It is volatile so that other threads see the
        /// assigned value.
        /// </summary>
        private static volatile IAgent sAgent;
        private const string kApplicationNameKey = "introscope.agent.application.name";

        /// <summary>Constructor taking the <code>IModuleFeedbackChannel</code>, the <code>Module</code> channel the feedback will use and the buffer
        /// this instance will use to string together the metric name.
        /// </summary>
        public AspApplicationNameLoader(IModuleFeedbackChannel feedback, Module module, StringBuilder buffer)
        {
            fFeedback = feedback;
            fBuffer = buffer;
            fModule = module;
        }

        /// <summary> Completes the format for the metric name
        /// This formatter is concerned only with the parameter in position [ 0 ] and attempts to find the telemetry specified. 
        /// The find string from the parameter must be the appPath keyword.
        /// </summary>
        /// <param name="data">The data parameter is the data that is available at the time the post processor takes control during a metric invocation
        ///</param>
        public void execute(InvocationData data)
        {

            // The global.asax is not going to have an invocation context that will help the formatter.
            // This can be used for E2E or any other formatters that are concerned with the real project path that
            // this request is actually running in.  NOTE: that If this is run in huge stack with multiple apps on
            // one stack this will need modified to get the right App path for this request.  May also need to
            // check to see if the stack is a huge stack and then if the ASP App path is available to fix the app
            // path string.
            if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
            {
                // find the context that will help get the Path the Application is run in from.
                HttpContext context = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));

                // The name is appended to the shared buffer only when a context and a name were
                // both found. Otherwise the buffer is left as it was.
                if (context != null)
                {
                    string appPath = loadApplicationName(data, context);

                    if (appPath != null)
                        fBuffer.Append(appPath);
                }
            } // end if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
        }

        #region Agent Access
        /// <summary> Get the agent that is being run in this core.  Every class must access the agent to get the correct <code>IModuleFeedbackChannel</code>
        /// for this instance.
        /// 
        /// </summary>
        /// <returns> Returns the current agent that is running in the Enterprise Agent Manager.
        /// </returns>
        public static DotNet11EnterpriseAgent GetAgent()
        {
            if (sAgent == null)
            {
                try
                {
                    // A failed lookup is swallowed, and sAgent stays null, so the lookup is tried
                    // again on the next call.
                    sAgent = AgentShim.getAgent();
                }
                catch (System.Exception)
                {
                }
            }

            // This returns null when the agent is not a DotNet11EnterpriseAgent.
            return sAgent as DotNet11EnterpriseAgent;
        }
        #endregion

        /// <summary>
        /// This method can be used for the formatApplicationName that formatter uses.
        /// </summary>
        /// <param name="applicationPath">optional Application path for the current invocation</param>
        /// <returns> The application name to represnet this instrumented application
        /// </returns>
        public static string formatApplicationName(string applicationPath)
        {
            // Properties will override any value we compute
            DotNet11EnterpriseAgent configAgent = AspApplicationNameLoader.GetAgent();
            string configAppName = configAgent != null ? configAgent.IAgent_getIndexedProperties().getProperty(ApplicationNameFormatter.kApplicationNameKey) : null;
            // A configured name overrides everything below, including the wwwroot handling.
            if (configAppName != null && configAppName.Length > 0)
                return configAppName;

            //try to loop at the application URL - if there is absoluteUrl, just take first part of the path (the application name)
            if (applicationPath != null)
            {
                // Only the first path segment is kept. For example, "/shop/admin" becomes "/shop",
                // while "/shop" stays "/shop".
                try
                {
                    //discard the front /
                    applicationPath = applicationPath.Substring(1);

                    //is next char is a /, then take just the first part of the application URL
                    int nextSlash = applicationPath.IndexOf(kWebAppPathSeparator);
                    // A slash at index 0 (as in "//x") is not treated as a separator, so that path
                    // is left without its leading slash.
                    if (nextSlash > 0)
                    {
                        applicationPath = applicationPath.Substring(0, nextSlash);
                        //append discared /
                        applicationPath = applicationPath.Insert(0, kWebAppPathSeparator);
                    }
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    //we will just use the existing path
                }
            }

            // We munge with the application path above to localize the naming in the IIS operator.
            // We need to make sure we don't return this loctalized name for the application name.
            return GetProperApplicationName(applicationPath);
        }

        /// <summary>
        /// The request path gets replaced when it is null, empty, or contains "wwwroot".
        /// </summary>
        public static string GetProperApplicationName(string applicationPath)
        {
            if (applicationPath == null || applicationPath.Length == 0 || applicationPath.Contains("wwwroot"))
            {
                // Use .appPath instead of .appVPath because the virtual path in an app on a machine level virtual directory are always / compared to the actual physical paths.
                string appPath = System.Threading.Thread.GetDomain().GetData(".appPath") as string;
                // The last folder of the physical application directory is preferred over the site
                // name and the agent name.
                if (!String.IsNullOrEmpty(appPath))
                {
                    applicationPath = appPath.ExtractLastFolderNameFromPath();
                }

                if (String.IsNullOrEmpty(applicationPath))
                {
                    DotNet11EnterpriseAgent agent = AspApplicationNameLoader.GetAgent();
                    // The site name is used only when the agent is configured for it.
                    if (agent != null && agent.ShouldUseSiteNameAsAppName())
                    {
                        applicationPath = agent.GetWebSiteName();
                    }
                    if (String.IsNullOrEmpty(applicationPath))
                    {
                        // Without an agent there is no agent name, so "rootContext" is used.
                        string agentName = agent != null ? agent.IAgent_getName() : null;
                        // An invalid agent name falls back to "rootContext", so this branch always
                        // ends with a non-empty value.
                        applicationPath = DotNet11EnterpriseAgent.IsGoodAgentName(agentName) ? agentName : "rootContext";  // never return null or ""
                    }
                }
            }

            // A path that was non-empty and free of "wwwroot" is returned exactly as it was given.
            return applicationPath;
        }

        /// <summary>
        /// Helper method that reads the application path from the request of the given context and formats it as the application name.
        /// </summary>
        /// <param name="data">The invocation data</param>
        /// <param name="context">The HTTP context of the current request</param>
        /// <returns>The formatted application name, or null if there is no request</returns>
        private string loadApplicationName(InvocationData data, HttpContext context)
        {
            // A null request yields null, and execute then leaves the buffer unchanged.
            HttpRequest request = context.Request;
            if (request == null)
                return null;

            // Format the application name based on the application path if we don't have an explicit string in the agent.config
            string appPath = request.ApplicationPath;
            return formatApplicationName(appPath);
        }
    }
}
// end namespace com.melsabex.introscope.agent.trace.asp
