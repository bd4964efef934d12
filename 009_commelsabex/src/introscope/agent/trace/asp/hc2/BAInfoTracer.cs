/*
 * Prepares browser-agent data for response decoration. A one-time static Init registers hot
 * properties for the user-ID cookie name and the APM data switch, and builds a map of encrypted
 * host, process and agent names. On each start, when response decoration is on, it finds the
 * ASP.NET request through reflection on a Request property and passes it, with the cookie name, to
 * CookieUtils.getUserIDCookie. It then stores a map of the encrypted user ID plus the agent info
 * in BTThreadLocalAdministrator under AGENTINFO, and finishTrace removes that entry and the user
 * ID. g_lock guards initialization and the copying of the shared agent map.
 */
using System.Web;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using System.Web.UI;
using com.melsabex.introscope.agent.trace.utils;
using System.Reflection;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.asp.hc2 {
	public class BAInfoTracer : ASingleInstanceTracerFactory, ITracer {
		private static Module BA_MODULE = new Module("BrowserAgent");
		/// <summary>
		/// Set at the start of Init inside g_lock; the constructor and BRTMCorrelationTracer read
		/// it without the lock to decide whether to call Init.
		/// </summary>
		public static volatile bool g_initialized = false;
		private static string PROPERTYNAME_USERIDCOOKIE = "introscope.agent.decorator.userid.cookie.name";
		/// <summary>
		/// Stays empty until the cookie-name property is applied, and is passed to CookieUtils on
		/// each start.
		/// </summary>
		public static string userIDCookieName = "";

		public static string PROPERTYNAME_APMDataEnabled = "introscope.agent.browseragent.response.decoration.apmData.enabled";
		public static bool apmDataEnabled = true;
		/// <summary>
		/// Filled once by getAgentInfoMap and copied into each per-request map while apmDataEnabled
		/// is true.
		/// </summary>
		private static MapGlue agentInfoMap = new HashMapGlue();
		private static IAgent agent;
		private static IModuleFeedbackChannel feedback;
		private static object g_lock = new object();
		/// <summary>
		/// Per-thread depth that starts at 0 through ThreadLocalGlueWrapper1; startTrace returns
		/// early when the incremented depth is above 1.
		/// </summary>
		private ThreadLocalGlue stackDepthLocal = new ThreadLocalGlueWrapper1();

		public BAInfoTracer(IAgent a, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
			: base(a, parameters, probe, sampleTracedObject) {
		    

			if (! g_initialized) {
				Init(a);
			}
		}

		public static void Init(IAgent at)
		{
			lock (g_lock) {
				g_initialized = true;
				agent = at;

				feedback = new DelegatingFeedbackChannel(agent.IAgent_getModuleFeedback(), BA_MODULE);

				agent.IAgent_getConfigurationManager().add(new UserIDCookieNameProperty(agent), true);
				agent.IAgent_getConfigurationManager().add(new APMDataEnabledConfigurationProperty(agent), true);
				getAgentInfoMap();
			}
		}


		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
           // With response decoration off, no cookie is read and no AGENTINFO entry is inserted.
           if(! BTThreadLocalAdministrator.getInstance().isResponseDecorationEnabled()) return;

			int stackDepth = (int)  stackDepthLocal.getValue();
			stackDepth += 1;
			if (stackDepth > 1) {
				return;
			}
		    object request = null;
		    string methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
            string clsName = data.getProbeInformation().getProbeIdentification().getRuntimePackageAndClassName();
            // For the MVC EndExecuteCore probe the request comes from the traced object's Request
            // property. The bundle handler class is passed over, and every other probe reads the
            // Request property of the first argument, cast to HttpRequest.
            if (methodName.Equals("EndExecuteCore"))
            {
                request = data.getInvocationObject();//get MVC http request
                object request_Aspx = GetPropValue(request, "Request");//get Asp Http request
                if (request_Aspx != null) {

					CookieUtils.getUserIDCookie(agent, request_Aspx, userIDCookieName);
                }else {
                    feedback.debug(BA_MODULE,"request is null");
                }

            }
		    else if (clsName.Equals("System.Web.Optimization.BundleHandler"))//filter the blank call
		    {

            }
            else
            {

                //for webforms ,the first parameter in the call stack holds the HttpRequest

                request = data.getInvocationParameterAsObject(0);

                 System.Web.HttpRequest request_Asax = (System.Web.HttpRequest)GetPropValue(request, "Request");
				 if (request_Asax != null) {

					 CookieUtils.getUserIDCookie(agent, request_Asax, userIDCookieName);
				 }else {
					 feedback.debug(BA_MODULE,"request is null");
				 }
		      
            }

			// Built after the cookie call above, so it reads whatever USERID value is stored by
			// that point.
			MapGlue agentInfoParams = createInfoParamsMap(data);
		    feedback.debug("Agent info map size:"+agentInfoParams.size());

			BTThreadLocalAdministrator.getInstance().insert(KBRTMConstants.AGENTINFO, agentInfoParams);

		}

		/// <summary>
		/// Reads a public instance property by name through reflection on the runtime type of src.
		/// </summary>
		public static object GetPropValue(object src, string propName)
		{
			return src.GetType().GetProperty(propName).GetValue(src, null);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// Both thread-local entries are removed before the decoration check, so they are
			// cleared even if decoration was switched off during the request.
			BTThreadLocalAdministrator.getInstance().remove(KBRTMConstants.USERID);
			BTThreadLocalAdministrator.getInstance().remove(KBRTMConstants.AGENTINFO);
			if (! BTThreadLocalAdministrator.getInstance().isResponseDecorationEnabled())
				return;
			int stackDepth = (int) stackDepthLocal.getValue();
			stackDepth -= 1;
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			// The factory is active only when the agent is not in old mode and response decoration
			// is enabled; in every other case it reports itself shut off.
			bool old = agent.IAgent_getComponentTracer().isAgentOldMode();
			if (!old && BTThreadLocalAdministrator.getInstance().isResponseDecorationEnabled())
			{
				return false;
			}

			return true;
		}

		public static MapGlue createInfoParamsMap(InvocationData invocationData)
		{
		    MapGlue paramsMap = new HashMapGlue();
			// The user ID is encrypted before it is stored under AGENTINFO_APM_USERID, and a null
			// encryption result leaves it out; the shared agent map is copied under g_lock, and
			// only while apmDataEnabled is true.
			object userIDObj = BTThreadLocalAdministrator.getInstance().get(KBRTMConstants.USERID);
			if (userIDObj!=null)
			{
				string encUserId = EncryptionDecryptionUtils.encrypt(userIDObj.ToString(), agent, feedback);
				if(encUserId != null)
				{
					paramsMap.put(KBRTMConstants.AGENTINFO_APM_USERID,encUserId); //consumer userid
				}
			}

			lock (g_lock)
			{
				if (apmDataEnabled && agentInfoMap != null)
				{
					paramsMap.putAll(agentInfoMap); //agent info map
				}
			}

			return paramsMap;
		}

	    private static void getAgentInfoMap()
		{
		    // The triplet is read as host, process and agent name at indexes 0 to 2. A null name
		    // becomes "UnknownAgent" before encryption, and each value whose encryption returns
		    // null is left out of the map and logged at trace level.
		    string[] info = agent.IAgent_getHostProcessAgentTriplet();
			if (info != null)
			{
				string encryptedHost = EncryptionDecryptionUtils.encrypt(info[0], agent, feedback);
				string encryptedProcess = EncryptionDecryptionUtils.encrypt(info[1], agent, feedback);
				if (info[2]==null)
				{
					info[2] = "UnknownAgent";
				}
				string encryptedName =  EncryptionDecryptionUtils.encrypt(info[2], agent, feedback);
				if (encryptedHost != null)
				{
					agentInfoMap.put (KBRTMConstants.AGENTINFO_APM_AGENTHOST, encryptedHost);
				}
				else  if (feedback.isTraceEnabled()){
					feedback.trace(BA_MODULE,"cannot get host name");
				}
				if (encryptedProcess != null)
				{
					agentInfoMap.put (KBRTMConstants.AGENTINFO_APM_AGENTPROCESS, encryptedProcess);
				}
				else  if (feedback.isTraceEnabled()){
					feedback.trace(BA_MODULE,"cannot get process name");	
				}
				if (encryptedName != null)
				{
					agentInfoMap.put (KBRTMConstants.AGENTINFO_APM_AGENTNAME, encryptedName);
				}
				else  if (feedback.isTraceEnabled()){
					feedback.trace(BA_MODULE,"cannot get agent name");
				}
			}
			else
			{
				// Without a triplet, only the agent's own name is encrypted and stored.
				string encryptedName = EncryptionDecryptionUtils.encrypt(agent.IAgent_getName(), agent, feedback);
				if (encryptedName != null)
				{
					agentInfoMap.put (KBRTMConstants.AGENTINFO_APM_AGENTNAME, encryptedName);
				}
				else if (feedback.isTraceEnabled())
				{
					feedback.trace(BA_MODULE,"cannot get agent name");
				}
			}
		}
		
		internal class ThreadLocalGlueWrapper1:ThreadLocalGlue {
			protected override object  initialValue()
			{
				// Returns a boxed 0, so the first read of the depth on each thread unboxes to 0.
				return 0;
			}
		}



		internal class APMDataEnabledConfigurationProperty:BooleanConfigurationProperty {
			internal APMDataEnabledConfigurationProperty(IAgent agent) : base(PROPERTYNAME_APMDataEnabled, BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), BA_MODULE, agent.IAgent_getStringLocalizer()) {
			}

			public override void set_Renamed(object newValue) {
				// Defaults to true; each hot update replaces the static switch that
				// createInfoParamsMap reads.
				apmDataEnabled = ((BooleanGlue) newValue).booleanValue();
			}
		}

		internal class UserIDCookieNameProperty:ConfigurationProperty {
			public UserIDCookieNameProperty(IAgent agent) : base(PROPERTYNAME_USERIDCOOKIE, "", agent.IAgent_getModuleFeedback(), BA_MODULE, agent.IAgent_getStringLocalizer()) {
			}

			public override void set_Renamed(object newValue) {
				// Defaults to empty; each update replaces the cookie name passed to CookieUtils on
				// later starts.
				userIDCookieName = (string) newValue;
			}
		}
	}
}
