/*
 * Adapts the servlet-side application name loader to the ASP implementation. The constructor
 * builds one AspApplicationNameLoader from the same feedback, module and buffer, and each call is
 * passed straight to it.
 */
using System.Text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.socket;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.servlet
{
	public class ServletApplicationNameLoader
	{
		private AspApplicationNameLoader fAspApplicationNameLoader;
		public ServletApplicationNameLoader(IModuleFeedbackChannel feedback, Module module, StringBuilder buffer)
		{
		    fAspApplicationNameLoader = new AspApplicationNameLoader(feedback, module, buffer);
		}

        public void execute(InvocationData data) 
        {
            fAspApplicationNameLoader.execute(data);
        }

        /// <summary>
        /// Makes the same delegate execute call as execute, with no extra handling here.
        /// </summary>
        public void executeSafe(InvocationData data)
        {
            fAspApplicationNameLoader.execute(data);
        }
	}
}
