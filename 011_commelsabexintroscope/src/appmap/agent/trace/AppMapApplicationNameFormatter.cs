/*
 * Produces an application name for an invocation by running a ServletApplicationNameLoader that
 * writes into a StringBuilder. It returns null when nothing was written and an interned string
 * otherwise, and the incoming name argument is ignored.
 */
using System.Text;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.activation;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.servlet;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.appmap.agent.trace {
	
	public class AppMapApplicationNameFormatter : INameFormatter, IOSGiClassPlugin, IOSGiPlugin {
		
		private const System.String kName = "AppMapApplicationNameFormatter";
		private static readonly Module kModule = new Module(kName);
		
		public AppMapApplicationNameFormatter() {
		}

		internal IAgent fAgent;

		/// <summary>
		/// The agent supplies the module feedback channel that getModuleFeedback hands to the
		/// loader; the parameterless constructor leaves fAgent unset.
		/// </summary>
		public AppMapApplicationNameFormatter(IAgent agent) : base() {
			this.fAgent = agent;
		}

		public virtual System.String INameFormatter_format(System.String name, InvocationData data) {
			return newGetComponentName(data);
		}

		protected internal virtual System.String newGetComponentName(InvocationData data) {
			System.String result = null;
			StringBuilder sb = new StringBuilder(256);
			ServletApplicationNameLoader loader = new ServletApplicationNameLoader(getModuleFeedback(), kModule, sb);
			loader.executeSafe(data);
			// An empty builder means no name was found. Interning lets equal names share one
			// string instance.
			if (sb.Length != 0) {
				result = sb.ToString();
			}
			if (result == null) {
				return null;
			}
			return string.Intern(result);
		}
		
		private IModuleFeedbackChannel getModuleFeedback() {
			return fAgent.IAgent_getModuleFeedback();
		}
		
		public virtual System.Type getPluginClass() {
			return typeof(AppMapApplicationNameFormatter);
		}

		public virtual System.String getName() {
			return typeof(AppMapApplicationNameFormatter).FullName;
		}
	}
}
