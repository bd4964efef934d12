/*
 * Exposes the servlet parameter loader interface on top of AspParameterLoader. Instance methods
 * act on one wrapped loader, which the constructor builds from the feedback channel, context name
 * and parameter map. The static setters configure AspParameterLoader by context name, so they work
 * without an instance.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.servlet
{
	public class ServletParameterLoader
	{
		private AspParameterLoader fAspParameterLoader;
		/// <summary>
		/// Only the feedback, the context and the parameter map reach the ASP loader. It is built
		/// once and reused for every execute call.
		/// </summary>
		public ServletParameterLoader(IAgent agent, IModuleFeedbackChannel feedback, String context, MapGlue  params_Renamed) 
		{
		   	fAspParameterLoader = new AspParameterLoader(feedback, context, params_Renamed);
		}

        /// <summary>
        /// These two toggles are instance calls on the wrapped loader, unlike the static setters
        /// below, which are keyed by context.
        /// </summary>
        public void setLoadExtraParams(bool b)
        {
            fAspParameterLoader.setLoadExtraParams(b);
        }
        public void setLoadPostParams(bool b)
        {
            fAspParameterLoader.setLoadPostParams(b);
        }
        /// <summary>
        /// Static settings are forwarded with the context name they belong to; this class stores
        /// nothing.
        /// </summary>
        public static void setCharEncoding(IModuleFeedbackChannel feedback, String context, String charencoding)
        {
            AspParameterLoader.setCharEncoding(feedback, context, charencoding);
        }
        /// <summary>
        /// Each setting has two overloads, one taking a single list string and one taking a string
        /// array. Both forward their arguments unchanged, so parsing the list form is left to
        /// AspParameterLoader.
        /// </summary>
        public static void setLoadHeaderParams(IModuleFeedbackChannel feedback, String context, String paramList)
        {
            AspParameterLoader.setLoadHeaderParams(feedback, context, paramList);
        }
        public static void setLoadHeaderParams(IModuleFeedbackChannel feedback, String context, String[] params_Renamed)
        {
            AspParameterLoader.setLoadHeaderParams(feedback, context, params_Renamed);
        }
        public static void setLoadRequestParams(IModuleFeedbackChannel feedback, String context, String paramList)
        {
            AspParameterLoader.setLoadRequestParams(feedback, context, paramList);
        }
        public static void setLoadRequestParams(IModuleFeedbackChannel feedback, String context, String[] params_Renamed)
        {
            AspParameterLoader.setLoadRequestParams(feedback, context, params_Renamed);
        }
        public static void setLoadRequestAttributes(IModuleFeedbackChannel feedback, String context, String attrList)
        {
            AspParameterLoader.setLoadRequestAttributes(feedback, context, attrList);
        }
        public static void setLoadRequestAttributes(IModuleFeedbackChannel feedback, String context, String[] attrs)
        {
            AspParameterLoader.setLoadRequestAttributes(feedback, context, attrs);
        }
        public static void setLoadSessionAttributes(IModuleFeedbackChannel feedback, String context, String attrList)
        {
            AspParameterLoader.setLoadSessionAttributes(feedback, context, attrList);
        }
        public static void setLoadSessionAttributes(IModuleFeedbackChannel feedback, String context, String[] attrs)
        {
            AspParameterLoader.setLoadSessionAttributes(feedback, context, attrs);
        }
        public static void setLoadUserId(IModuleFeedbackChannel feedback, String context, String userIDMethod, String key)
        {
            AspParameterLoader.setLoadUserId(feedback, context, userIDMethod, key);
        }
        public void execute(InvocationData data)
        {
            fAspParameterLoader.execute(data);
        }

        /// <summary>
        /// Makes the same delegate call as execute.
        /// </summary>
        public void executeSafe(InvocationData data)
        {
            fAspParameterLoader.execute(data);
        }

        /// <summary>
        /// Passes the caller's HTTP context wrapper, together with the invocation data, to the
        /// two-argument execute of the ASP loader.
        /// </summary>
        public void executeSafe(InvocationData data, IHttpContextWrapper context)
        {
            fAspParameterLoader.execute(data, context);
        }
	}
}
