/*
 * Formats a component name as the ASP application name of the current invocation, falling back to
 * "UnknownApp" when no name is found or reading it throws. quickGetComponentName is static and
 * takes the agent and feedback channel as arguments.
 */
using System;

namespace com.melsabex.introscope.appmap.agent.trace.hc2
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using IOSGiPlugin = com.melsabex.introscope.agent.activation.IOSGiPlugin;
	using PageInfoTracer = com.melsabex.introscope.agent.trace.asp.hc2.PageInfoTracer;
	using INameFormatter = com.melsabex.introscope.agent.trace.INameFormatter;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using Module = com.melsabex.util.feedback.Module;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using AbstractMapGlue = com.melsabex.dotnetglue.java.util.AbstractMapGlue;

	public class AppMapApplicationNameFormatter : INameFormatter, IOSGiPlugin
	{
		private const string kName = "hc2.AppMapApplicationNameFormatter";

		private static readonly Module kModule = new Module("hc2.AppMapApplicationNameFormatter");

		private IAgent fAgent;
		internal IModuleFeedbackChannel fFeedback;

		public AppMapApplicationNameFormatter()
		{
		}

		public AppMapApplicationNameFormatter(IAgent agent)
		{
			 fAgent = agent;
			 fFeedback = ModuleFeedback;
		}

		public virtual string INameFormatter_format(string name, InvocationData data)
		{
			return quickGetComponentName(fAgent, ModuleFeedback, data);
		}

		public static string quickGetComponentName(IAgent agent, IModuleFeedbackChannel feedback, InvocationData data)
		{
			 try
			 {
				// The "Application Name" entry of the ASP parameter map is used when ASP support
				// is present. Otherwise PageInfoTracer's lookup is used if the call has at least
				// one invocation parameter. With neither, the result is "UnknownApp".
				if (data.hasASPSupport())
				{
					return (string) ((AbstractMapGlue) data.getASPParameterMap()).getValue("Application Name");
				}
				else if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
				{
					 return PageInfoTracer.getApplicationName(data);
				}
			 }
			 catch (System.Threading.ThreadAbortException t)
			 {
				// Thread aborts are rethrown so they are not logged as ordinary failures.
				throw t;
			 }
			 catch (Exception e)
			 {
				// A failure while logging is swallowed so that the fallback name is still
				// returned.
				try
				{
					feedback.verbose(e);
					feedback.error(kModule, "An error occurred getting the application name: " + e);
				}
				catch (System.Threading.ThreadAbortException t2)
				{
					throw t2;
				}
				catch (Exception)
				{
				}
			 }
			 return "UnknownApp";
		}

		private IModuleFeedbackChannel ModuleFeedback
		{
			get
			{
				// Reads fAgent on every use, so it needs the one-argument constructor.
				return fAgent.IAgent_getModuleFeedback();
			}
		}

		public virtual System.Type getPluginClass()
		{
			return typeof(AppMapApplicationNameFormatter);
		}

		public virtual string getName()
		{
			return getPluginClass().FullName;
		}
	}
}
