/*
 * Adds correlation headers to ASP.NET responses. On the outermost traced call on each thread,
 * ITracer_startTrace lazily loads the enabled flag and security mode from agent properties. It
 * then finds or creates a request GUID, registers it with the component tracer and writes it at
 * once in an x-melsabex-info header. Next it builds a second payload with local host, class and
 * agent-name data and stores it in the InvocationData. ITracer_finishTrace takes that payload
 * back, adds elapsed wall-clock time and tracked backends, and writes it as the x-melsabex-servlet
 * header. Configuration and the per-thread reentrancy counter live in static fields shared by
 * every instance.
 */
using System;
using System.Text;
using System.Web;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.servletheaderdecorator.common;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.servletheaderdecorator.ws;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.util;
using System.Reflection;
using System.Threading;

namespace com.melsabex.introscope.agent.servletheaderdecorator {
    /// <summary>
    /// Tracer whose start and finish callbacks bracket a request. All decorator state is static, so
    /// every instance reads and writes the same configuration.
    /// </summary>
    public class HTTPHeaderDecorator: PPSimpleTracer {

        private const bool g_kbDebugMsg = false;
        /// <summary>
        /// Key under which startTrace stores the outbound payload in the InvocationData for
        /// finishTrace to read back.
        /// </summary>
        private const string kstTranInfoParamName = "com.melsabex.decorator.traninfo";

        /// <summary>
        /// Agent property read by init_enabled. The decorator stays off unless this parses as true.
        /// </summary>
        internal const string kstAgentProfileProperty_Enabled = "introscope.agent.decorator.enabled";
        /// <summary>
        /// Agent property read by init_security. Its value must match one of the four
        /// kstDecoratorSecurity_ strings.
        /// </summary>
        internal const string kstAgentProfileProperty_Security = "introscope.agent.decorator.security";

        internal const string kstDecoratorSecurity_Clear = "clear";
        internal const string kstDecoratorSecurity_Base64 = "base64";
        internal const string kstDecoratorSecurity_Encrypt1 = "encrypted";
        internal const string kstDecoratorSecurity_Obfuscated = "obfuscated";
        /// <summary>
        /// These indices select entries in methodNames and overrideClassName, so each value must
        /// equal its array position.
        /// </summary>
        public const int kiMethod_getAttribute = 0;
        public const int kiMethod_setAttribute = 1;
        public const int kiMethod_IAgent_getName = 2;
        public const int kiMethod_IAgent_getHostProcessAgentTriplet = 3;
        public const int kiMethod_setHeader = 4;

        public const string kstTracerName = "HTTPHeaderDecorator";

        public static readonly string[] methodNames = new string[] {
          "getAttribute",
          "setAttribute",
          "IAgent_getName",
          "IAgent_getHostProcessAgentTriplet",
          "setHeader"
      };
        /// <summary>
        /// Parallel to methodNames by index. Both arrays feed the SimpleMethodCache built in the
        /// static constructor.
        /// </summary>
        public static readonly string[] overrideClassName = new string[] {
          kstClassName_HttpServletRequest,   // getAttribute
          kstClassName_HttpServletRequest,   // setAttribute
          null,   // IAgent_getName
          null,   // IAgent_getHostProcessAgentTriplet
          kstClassName_HttpServletResponse,  // setHeader
      };

        // Asp.net exists on ONE host, and that host is multithreaded
        // This is not a static context, but we save some memory by assuming a single context
        private static bool g_bInitialized = false;
        private static bool g_bEnabled = false;
        /// <summary>
        /// The static constructor overwrites this initializer with the clear encoding.
        /// init_security replaces it again once the decorator is enabled.
        /// </summary>
        private static int g_iSecurityMode = TranInfoPayload.kEncodingEncrypted;
        /// <summary>
        /// 0 means not yet probed, 2 means use the triplet method, 1 means use the name method, and
        /// -1 means neither was found. startTrace resolves it once and reuses the result.
        /// </summary>
        private static int g_iGetAgentNameState = 0;
        /// <summary>
        /// Per-thread call depth, so only the outermost start/finish pair on a thread writes
        /// headers.
        /// </summary>
        private static ThreadLocalGlue stackDepthLocal = new AnonymousClassThreadLocal();

        /** Reentrancy tracking */
        internal class AnonymousClassThreadLocal : ThreadLocalGlue {
            /// <summary>
            /// Each thread's first read gets its own new counter, so threads never share a depth.
            /// </summary>
            protected override object initialValue() {
                return new MutableInteger();
            }

            public AnonymousClassThreadLocal() {
            }
        }
        /// <summary>
        /// Set when the loaded agent assembly's major version is above 7. It is cleared again if
        /// the reflective correlation call fails.
        /// </summary>
        private static bool g_bVersion8 = false;

        static HTTPHeaderDecorator()
        {
            g_iSecurityMode = TranInfoPayload.kEncodingClear;
            // Builds the shared method cache from the two parallel arrays. The method name
            // constants index into this cache later.
            PPAbstractTracer.m_methodCache = new SimpleMethodCache(methodNames.Length, methodNames, overrideClassName);
        }

        public HTTPHeaderDecorator(IAgent agent, AttributeListing arg1, ProbeIdentification arg2, Object arg3) : base(agent, arg1, arg2, arg3)
        {
        }

        public override string getTracerName()
        {
            return kstTracerName;
        }



        /// <summary>
        /// Security and version checks run only after the enabled flag is read, and are skipped
        /// while the decorator is off.
        /// </summary>
        private void init(IAgent agent)
        {
            init_enabled(agent);
            if (!g_bEnabled)
            {
                return;
            }
            init_security(agent);
            init_checkVersion(agent);
        }

        /// <summary>
        /// A missing or empty property returns early and leaves g_bEnabled at its current value. A
        /// read failure is reported and also leaves it unchanged.
        /// </summary>
        private void init_enabled(IAgent agent)
        {
            try
            {
                String enabled = agent.IAgent_getIndexedProperties().getProperty(kstAgentProfileProperty_Enabled);
                if ((enabled == null) || (enabled.Length == 0))
                {
                    return;
                }
                g_bEnabled = BooleanGlue.valueOf(enabled).booleanValue();
            }
            catch (Exception e)
            {
                agent.IAgent_safeReportError("HttpHeader: " + getTracerName() + ": Could not check for global Decorator shutoff", e);
            }
        }

        /// <summary>
        /// Maps the property text to a TranInfoPayload encoding. A missing property defaults to
        /// "encrypted", and matching is exact and case-sensitive after trimming.
        /// </summary>
        private void init_security(IAgent agent)
        {
            try
            {
                PropertiesGlue iagentProps = (PropertiesGlue) agent.IAgent_getIndexedProperties();
                String security = iagentProps.getProperty(kstAgentProfileProperty_Security, kstDecoratorSecurity_Encrypt1).Trim();
                if ((security == null) || (security.Length == 0))
                {
                    g_iSecurityMode = TranInfoPayload.kEncodingEncrypted;
                    return;
                }
                if (security.Equals(kstDecoratorSecurity_Clear))
                {
                    g_iSecurityMode = TranInfoPayload.kEncodingClear;
                }
                else if (security.Equals(kstDecoratorSecurity_Obfuscated))
                {
                    g_iSecurityMode = TranInfoPayload.kEncodingObfuscated;
                }
                else if (security.Equals(kstDecoratorSecurity_Base64))
                {
                    g_iSecurityMode = TranInfoPayload.kEncodingBase64;
                }
                else if (security.Equals(kstDecoratorSecurity_Encrypt1))
                {
                    g_iSecurityMode = TranInfoPayload.kEncodingEncrypted;
                }
                else
                {
                    // Any unrecognized mode, for example "Clear" with a capital C, turns the whole
                    // decorator off rather than falling back to a default.
                    agent.IAgent_safeReportError("HttpHeader: " + getTracerName() + ": Invalid Decorator security mode. Disabling Decorator.", null);
                    g_bEnabled = false;
                }
            }
            catch (Exception e)
            {
                agent.IAgent_safeReportError("HttpHeader: " + getTracerName() + ": Could not get Decorator security mode. Disabling Decorator.", e);
                g_bEnabled=false;
            }
        }

        /// <summary>
        /// Scans the assemblies loaded in the current AppDomain for one named "melsabex.Agent" and
        /// reads its version.
        /// </summary>
        private void init_checkVersion(IAgent agent)
        {
            Assembly[] assemblies = (Assembly[]) AppDomain.CurrentDomain.GetAssemblies();

            AssemblyName name = null;
            foreach (Assembly assemblyInstance in assemblies)
            {
                name = assemblyInstance.GetName();
                if (String.Compare(name.Name, "melsabex.Agent") == 0)
                {
                    agent.IAgent_getModuleFeedback().debug("HTTPHeader: " + getTracerName() + ": Find Introscope .NET agent: " + name.Name);
                    break;
                }
            }
            Version version = name.Version;
            if (version != null && version.ToString() != null)
            {
                int majorVersion = System.Convert.ToInt32(version.ToString().Split('.')[0]);
                if (majorVersion > 7)
                {
                    g_bVersion8 = true;
                }
                agent.IAgent_getModuleFeedback().debug("HTTPHeader: " + getTracerName() + ": Introscope .NET agent assembly version is " + version.ToString() + " Enable dynamic load agent: " + g_bVersion8);
            }
            else
            {
                agent.IAgent_getModuleFeedback().warn("HTTPHeader: " + getTracerName() + ": Internal error: attempt to get the Introscope .NET agent assembly version with null: operation will be ignored");
            }
        }

        //*************** ITracerFactory impl ****************************

        /**
         * Required ITracerFactory method
         */
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            // No reentrancy filtering is requested here; nesting is handled by the stackDepthLocal
            // counter instead.
            return ReentrancyLevel.kNone;
        }

        /**
         * Required ITracerFactory method
         */
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        // Possibly to ensure casting works, we pull a context out as its own object
        private HttpContext getHttpContext(InvocationData invocationData)
        {
            // 1st check whether it is in ThreadContext or not
            HttpContext httpContext = invocationData.getInvocationParameterAsObject(0) as HttpContext;
            // The first invocation parameter is used when it is an HttpContext. Otherwise the
            // context bound to the current request thread is used.
            if (httpContext == null)
            {
                //startTrace was called inside the same request thread
                //we can use HttpContext.Current
                httpContext = HttpContext.Current;
            }
            return httpContext;
        }

        /**
        * Prepare for both sides of the instrumentation.
        * Inserts outbound headers from static methods if in a server-side transaction,
        * else inserts a snapshot identifier if this is a client transaction (and thus this is the root of a web application)
         */
        public override void ITracer_startTrace(int arg0, InvocationData invocationData)
        {
            // g_bInitialized is set only after the enabled and depth checks pass, so init runs
            // again on each call while the decorator stays disabled.
            if (!g_bInitialized)
            {
                init(getAgent());
            }

            if (!g_bEnabled)
            {
                return;
            }

            // The depth goes up before any early return, and finishTrace lowers it again. For a
            // nested pair, outer start (1) runs, inner start (2) returns, inner finish (1) returns
            // and outer finish (0) runs.
            MutableInteger depth = (MutableInteger)stackDepthLocal.getValue();
            depth.inc();
            if (depth.getValue() > 1)
            {
                return;
            }
            g_bInitialized = true;

            // Starts the wall-clock timer that finishTrace reads back as the elapsed value.
            invocationData.storeWallClockStartTime();
            HttpContext httpContext = getHttpContext(invocationData);
            if (httpContext == null)
            {
                getModuleFeedback().debug("HTTPHeader: Entered startTrace " + getTracerName() + " Http context is null");
                return;
            }
            HttpRequest iRequest = httpContext.Request;
            if (iRequest == null)
            {
                getModuleFeedback().debug("HTTPHeader: Entered startTrace " + getTracerName() + " Http request is null");
                return;
            }
            HttpResponse iResponse = httpContext.Response;
            if (iResponse == null)
            {
                getModuleFeedback().debug("HTTPHeader: Entered startTrace " + getTracerName() + " Http response is null");
                return;
            }

            TranInfoPayload payload = new TranInfoPayload();
            // The GUID is found or generated through the request and response, and the same value
            // goes to the correlation parameter, the InvocationData and the info header.
            String guid = GUIDUtilsReflected.findOrGenerateAndSetGuidWithReflection(iRequest, iResponse, invocationData);
            if (g_bVersion8) {
                try
                {
                    var arguments = new Object[2] { "CorGUID", guid };
                    ComponentTracer ct = new ComponentTracer(getAgent(), BlameStackSnapshotPolicy.kOneLevelBlame);
                    // The method is invoked by name through reflection, so the call works only
                    // with agents that provide it.
                    ct.GetType().InvokeMember("addCorrelationParameter", System.Reflection.BindingFlags.InvokeMethod, null, ct, arguments);
                }
                catch (Exception e)
                {
                    // Turning the flag off means later requests skip the reflective call after the
                    // first failure.
                    g_bVersion8 = false;
                    getModuleFeedback().warn("HttpHeader: " + getTracerName() + ": Not able to load agent dynamically ", e);
                }
            }
            // here we use invocationData to make sure that if there are httpTraces which are nested,
            // we use the correct guid for each trace. otherwise one trace can mess up the other
            getAgent().IAgent_getComponentTracer().addExtraParameter("CorGUID", guid);
            invocationData.put("x-melsabex-guid", guid);
            payload.addParameter(0, guid);
            // Set up the response header -- do this in startTrace, because finishTrace of a root transaction is evaluated after the response is sent
            try
            {
                // This header is written in startTrace because a root transaction's finishTrace
                // runs after the response has already been sent.
                setResponseHeader(iResponse, payload, invocationData, "x-melsabex-info");
            }
            catch (ThreadAbortException te)
            {
                // Thread aborts are rethrown so the general catch below does not log and swallow
                // them.
                throw te;
            }
            catch (Exception e)
            {
                getAgent().IAgent_getModuleFeedback().error("HTTPHeader: " + getTracerName() + ": error in setting MelsabexInfo header", e);
            }

            // Figure out the local data
            TranInfoPayload outbound = new TranInfoPayload();
            // Only the outbound payload gets the configured security encoding. The info payload
            // above keeps the TranInfoPayload default.
            outbound.setEncoding(g_iSecurityMode);
            ProbeIdentification probeIdentification = invocationData.getProbeInformation().getProbeIdentification();
            String simpleClassName = probeIdentification.getRuntimeSimpleClassName();
            outbound.addParameter(3, simpleClassName);
            try
            {
                // Uses the first address that DNS returns for the local host name. On failure,
                // slot 1 is simply left unset.
                string ip = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName()).AddressList[0].ToString();
                outbound.addParameter(1, ip);
            }
            catch (Exception e)
            {
                getAgent().IAgent_getModuleFeedback().error("HTTPHeader: " + getTracerName() + ": Could not figure out my own IP", e);
            }

            // Lazily find the correct "get my agent name" approach
            if (g_iGetAgentNameState == 0)
            {
                // NOTE -- CANNOT DO THIS IN STATIC RO CONSTRUCTOR -- agent not ready for introspection
                bool hasTriplet = PPAbstractTracer.isMethodPresent(getAgent(), kiMethod_IAgent_getHostProcessAgentTriplet, PPAbstractTracer.kEmptyClassArray);
                bool hasProcess = PPAbstractTracer.isMethodPresent(getAgent(), kiMethod_IAgent_getName, PPAbstractTracer.kEmptyClassArray);
                // The triplet method is preferred over the name method when both are present.
                if (hasTriplet)
                {
                    g_iGetAgentNameState = 2;
                }
                else if (hasProcess)
                {
                    g_iGetAgentNameState = 1;
                }
                else
                {
                    g_iGetAgentNameState = -1;   // can't find any help
                }
            }

            // Figure out the .NET agent sense of its own process name
            switch (g_iGetAgentNameState)
            {
                case 2:     // good
                    // The triplet fills slots 9, 10 and 2 in order, and empty or null entries are
                    // skipped. Slot 2 is the same slot the single-name path uses.
                    String[] names = (String[])PPAbstractTracer.getObjectResult(getAgent(), null, kiMethod_IAgent_getHostProcessAgentTriplet);
                    if (names != null)
                    {
                        if (names[0] != null && names[0].Length > 0)
                            outbound.addParameter(9, names[0]);
                        if (names[1] != null && names[1].Length > 0)
                            outbound.addParameter(10, names[1]);
                        if (names[2] != null && names[2].Length > 0)
                            outbound.addParameter(2, names[2]);
                    }
                    break;
                case 1:     // tolerable
                    String processName = (String)PPAbstractTracer.getObjectResult(getAgent(), null, kiMethod_IAgent_getName);
                    if (processName != null && processName.Length > 0)
                        outbound.addParameter(2, processName);
                    break;
                default:   // nothing available
                    break;
            }

            // Storing the payload per invocation keeps nested or concurrent traces from
            // overwriting each other's data.
            invocationData.put(kstTranInfoParamName, outbound);
        }



        public override void ITracer_finishTrace(int arg0, InvocationData invocationData)
        {

            // Only the enabled flag is checked here, because init runs in startTrace.
            if (!g_bEnabled)
            {
                return;
            }

            // This mirrors the increment in startTrace. Only the call that returns the depth to
            // zero goes on to write the header.
            MutableInteger depth = (MutableInteger)stackDepthLocal.getValue();
            depth.dec();
            if (depth.getValue() > 0)
            {
                return;
            }

            HttpContext httpContext = getHttpContext(invocationData);
            if (httpContext == null)
            {
                getModuleFeedback().debug("HTTPHeader: Entered finishTrace" + getTracerName() + " Http context is null");
                return;
            }
            HttpResponse iResponse = httpContext.Response;
            if (iResponse == null)
            {
                getModuleFeedback().debug("HTTPHeader: Entered finishTrace" + getTracerName() + " Http response is null");
                return;
            }

            // A missing entry means startTrace returned before storing it, for example when the
            // context or response was null.
            TranInfoPayload outbound = (TranInfoPayload)invocationData.get_Renamed(kstTranInfoParamName);
            if (outbound == null)
            {
                getAgent().IAgent_getModuleFeedback().error("HTTPHeader: " + getTracerName() + ": cannot fetch TranInfoPayload from invocationData.  This means startTrace and finishTrace aren't communicating properly.");
                return;
            }
            // The elapsed value is measured from storeWallClockStartTime in startTrace and stored
            // as text in slot 4.
            String strElapsed = Convert.ToString(invocationData.getWallClockElapsedTimeAsInt());
            outbound.addParameter(4, strElapsed);
            addBackends(outbound);

            // Send the response header after computing elapsed time, so that the elapsed time is computed using Portal's WallClock instead of .NET's
            try
            {
                setResponseHeader(iResponse, outbound, invocationData, "x-melsabex-servlet");
            }
            catch (ThreadAbortException te)
            {
                throw te;
            }
            catch (Exception e)
            {
                getAgent().IAgent_getModuleFeedback().error("HTTPHeader: " + getTracerName() + ": error in setting MelsabexServlet header (finishTrace)", e);
            }
        }

        /// <summary>
        /// Records the current backend for this thread, then joins the tracked backends as
        /// host:port pairs separated by commas, for example "db1:1433,cache:6379".
        /// </summary>
        private void addBackends(TranInfoPayload payload)
        {
            StringBuilder backendParam = new StringBuilder();

            DecoratorBackendFeature feature = DecoratorBackendFeatureFactory.getFeatureForCurrentThread();
            feature.recordBackend();
            TreeSetGlue trackedBackends = feature.getTrackedBackends();

            if (trackedBackends != null)
            {
                IteratorGlue iter = trackedBackends.iterator();

                bool first = true;
                while (iter.hasNext())
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        backendParam.Append(',');
                    }

                    TrackedBackendInfo trackedBackend = (TrackedBackendInfo)iter.next();

                    backendParam.Append(trackedBackend.getHost());
                    backendParam.Append(':');
                    backendParam.Append(trackedBackend.getPort());
                }
            }

            // Slot 8 is always set, and it holds an empty string when no backends are tracked.
            payload.addParameter(8, backendParam.ToString());
        }


        /// <summary>
        /// Errors from AddHeader are sent to AgentShim.handleError here instead of being thrown
        /// straight to the caller.
        /// </summary>
        private void setResponseHeader(Object response, TranInfoPayload payload, InvocationData invocationData, String headerName)
        {
            HttpResponse iResponse = (HttpResponse)response;

            try
            {
                iResponse.AddHeader(headerName, payload.toPayloadString());
            }
            catch (Exception e)
            {
                AgentShim.handleError(getTracerName() + ": error in setting Response header ", e);
            }
        }
    }
}
