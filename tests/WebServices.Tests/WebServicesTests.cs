using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.webservices;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.install;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.powerpack.webservices.extension;
using com.melsabex.powerpack.webservices.extension.agent.trace;
using com.melsabex.powerpack.webservices.extension.agent.trace.fault.dotnet;
using com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet;
using com.melsabex.util.properties;
using Xunit;

namespace WebServices.Tests
{
	/// <summary>
	/// The web services extension as the agent runs it: the agent of this process loads
	/// WebServices.ext.dll from its extensions folder, and the tracers are reached through the
	/// AgentShim entry points, as rewritten code reaches them (a SOAP extension stands in for the
	/// probe on SoapMessage.RunExtensions, an endpoint behavior for the probes on the runtimes'
	/// constructors). A WCF BasicHttpBinding service on 127.0.0.1 serves an ASMX client and a WCF
	/// client. The correlation id must cross in the WSCorIDSOAPHeader header and be adopted on the
	/// service side; a SOAP fault must be counted under the operation its
	/// message names.
	/// </summary>
	public class WebServicesTests
	{
		internal const string kNamespace = "http://calc.example/";
		private const string kVoid = "[mscorlib]System.Void()";

		private static readonly object sLock = new object();
		private static IAgent sAgent;
		private static ServiceHost sHost;
		private static string sUrl;

		[Fact]
		public void SoapFaultReceivedByAnAsmxClientIsCountedUnderTheOperationOfItsMessage()
		{
			IAgent agent = start();
			CalcProxy proxy = new CalcProxy();
			proxy.Url = sUrl;
			Assert.Equal(9, proxy.Add(4, 5));
			Assert.ThrowsAny<Exception>(() => proxy.Fail(1));

			// WSFaultFormatter: the client side, the namespace of the SOAP action, the method
			string metric = "Web Service|Client|http_//calc.example/ICalc|Operations|Fail:SOAP Faults Per Interval";
			Assert.Equal(1L, (long) harvest(agent, metric).getValueAsDouble(-1));
			Assert.Equal(0, harvest(agent, "Web Service|Client|http_//calc.example/ICalc|Operations|Add:SOAP Faults Per Interval").getDataPointCount());
		}

		[Fact]
		public void CorrelationIdOfAnAsmxClientReachesTheWcfServiceInItsHeader()
		{
			start();
			CalcProxy proxy = new CalcProxy();
			proxy.Url = sUrl;
			string seen = proxy.SeenCorrelationId();

			Assert.NotNull(TracedSoapExtension.sSentCorId);
			Assert.Equal(TracedSoapExtension.sSentCorId.Split(',')[0], seen);
		}

		[Fact]
		public void CorrelationIdOfAWcfClientReachesTheWcfServiceInItsHeader()
		{
			IAgent agent = start();
			ChannelFactory<ICalc> factory = new ChannelFactory<ICalc>(new BasicHttpBinding(), sUrl);
			HeaderCatcher catcher = new HeaderCatcher();
			factory.Endpoint.Behaviors.Add(new CorIDBehavior(catcher));
			try
			{
				string seen = factory.CreateChannel().SeenCorrelationId();

				Assert.NotNull(catcher.fSentCorId);
				Assert.Equal(catcher.fSentCorId.Split(',')[0], seen);
				// the operation as WCFHandlerFormatter names it: the namespace the inspector kept, the service class
				Assert.InRange(harvest(agent, "WCF Service|Services|http_//calc.example/|CalcService:Responses Per Interval").getValueAsDouble(-1), 1, 2);
			}
			finally
			{
				factory.Close();
			}
		}

		[Fact]
		public void ErrorReportingTracerLeavesTheBlameStackAsItFoundIt()
		{
			IAgent agent = start();
			IBlameStack stack = agent.IAgent_getComponentTracer().getCurrentThreadStack(true);
			Assert.True(stack.IBlameStack_isEmpty());
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "Web Service|Client|Calc:Errors Per Interval");
			parameters.put(ITracerFactory_Fields.kUseBlameKey, "true");
			AgentShim.ProbeBuilderEntryPoint_loadTracer(9106, typeof(SoapHttpClientProtocol).FullName, "Invoke", kVoid, null, typeof(com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet.ErrorReportingTracer).FullName + "," + parameters.save()).IMethodTracer_finishTrace();
			Assert.True(stack.IBlameStack_isEmpty());
		}

		/// <summary>Runs a tracer of the extension on the current call, as a probe on it does.</summary>
		internal static void trace(int probeHashCode, string className, string methodName, object tracedObject, Type tracer, string name, Type formatter)
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, name);
			if (formatter != null)
			{
				parameters.put(ITracerFactory_Fields.kNameFormatterKey, formatter.FullName);
			}
			IMethodTracer t = AgentShim.ProbeBuilderEntryPoint_loadTracer(probeHashCode, className, methodName, kVoid, tracedObject, tracer.FullName + "," + parameters.save());
			Assert.IsType<InvocationData>(t);
			t.IMethodTracer_finishTrace();
		}

		/// <summary>
		/// The service-side blame tracer of an operation (the probe on IOperationInvoker.Invoke,
		/// argument 0 the service instance), named by WCFHandlerFormatter.
		/// </summary>
		internal static void traceOperation(object service)
		{
			AttributeListing parameters = new AttributeListing();
			parameters.put(ITracerFactory_Fields.kNameKey, "WCF Service|Services|{namespace}|{servicename}");
			parameters.put(ITracerFactory_Fields.kNameFormatterKey, typeof(WCFHandlerFormatter).FullName);
			parameters.put("service", "true");
			IParameterizedMethodTracer t = AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(9105, typeof(IOperationInvoker).FullName, "Invoke", kVoid, null, typeof(WebServiceBlamePointTracer).FullName + "," + parameters.save());
			t.IParameterizedMethodTracer_setParameter(0, service);
			t.IMethodTracer_startTrace();
			t.IMethodTracer_finishTrace();
		}

		private static ATimeslicedValue harvest(IAgent agent, string metricName)
		{
			IDataAccumulator accumulator = agent.IAgent_getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(metricName);
			return Assert.Single(accumulator.IDataAccumulator_getGatherer().IGatherer_harvest(SystemGlue.currentTimeMillis()));
		}

		/// <summary>The agent of this process (extensions from the test output folder) and the service.</summary>
		private static IAgent start()
		{
			lock (sLock)
			{
				if (sAgent == null)
				{
					string home = Path.Combine(Path.GetTempPath(), "webservices-tests-" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(home);
					string profile = Path.Combine(home, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
					string extensions = Path.GetDirectoryName(typeof(SOAPFaultTracer).Assembly.Location);
					File.WriteAllText(profile,
						"introscope.agent.agentName=WebServicesTests\n" +
						"introscope.agent.ext.directory=" + extensions + "\n");
					SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
					AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("WebServicesTests");
					sAgent = AgentShim.getAgent();
					Assert.NotNull(sAgent);

					TcpListener free = new TcpListener(IPAddress.Loopback, 0);
					free.Start();
					int port = ((IPEndPoint) free.LocalEndpoint).Port;
					free.Stop();
					sUrl = "http://127.0.0.1:" + port + "/calc";
					sHost = new ServiceHost(typeof(CalcService));
					ServiceEndpoint endpoint = sHost.AddServiceEndpoint(typeof(ICalc), new BasicHttpBinding(), sUrl);
					endpoint.Behaviors.Add(new CorIDBehavior(null));
					sHost.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
					sHost.Open();
				}
				return sAgent;
			}
		}
	}

	[ServiceContract(Namespace = WebServicesTests.kNamespace)]
	public interface ICalc
	{
		[OperationContract]
		int Add(int a, int b);

		[OperationContract]
		int Fail(int a);

		[OperationContract]
		string SeenCorrelationId();
	}

	public class CalcService : ICalc
	{
		public int Add(int a, int b)
		{
			return a + b;
		}

		public int Fail(int a)
		{
			throw new FaultException("no such account " + a);
		}

		/// <summary>
		/// The correlation id this call's thread holds; the inspector has also kept the operation
		/// namespace (of the body element) for the thread. The thread's transaction ends with the
		/// traced operation, which drops its cross-process data.
		/// </summary>
		public string SeenCorrelationId()
		{
			Assert.Equal(WebServicesTests.kNamespace, WSMThreadLocal.getOpNSFromCurrentThreadContext());
			string corId = com.melsabex.introscope.agent.blame.ComponentTracer.staticGetCrossProcessDataCache().getCorrelationID();
			WebServicesTests.traceOperation(this);
			return corId;
		}
	}

	/// <summary>ASMX proxy of the service, its operations run through TracedSoapExtension.</summary>
	[WebServiceBinding(Namespace = WebServicesTests.kNamespace)]
	public class CalcProxy : SoapHttpClientProtocol
	{
		[SoapDocumentMethod(WebServicesTests.kNamespace + "ICalc/Add", RequestNamespace = WebServicesTests.kNamespace, ResponseNamespace = WebServicesTests.kNamespace)]
		[Traced]
		public int Add(int a, int b)
		{
			return (int) Invoke("Add", new object[]{a, b})[0];
		}

		[SoapDocumentMethod(WebServicesTests.kNamespace + "ICalc/Fail", RequestNamespace = WebServicesTests.kNamespace, ResponseNamespace = WebServicesTests.kNamespace)]
		[Traced]
		public int Fail(int a)
		{
			return (int) Invoke("Fail", new object[]{a})[0];
		}

		[SoapDocumentMethod(WebServicesTests.kNamespace + "ICalc/SeenCorrelationId", RequestNamespace = WebServicesTests.kNamespace, ResponseNamespace = WebServicesTests.kNamespace)]
		[Traced]
		public string SeenCorrelationId()
		{
			return (string) Invoke("SeenCorrelationId", new object[0])[0];
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class TracedAttribute : SoapExtensionAttribute
	{
		public override Type ExtensionType
		{
			get { return typeof(TracedSoapExtension); }
		}

		public override int Priority { get; set; }
	}

	/// <summary>At each stage of a message, what the probes on SoapMessage.RunExtensions do.</summary>
	public class TracedSoapExtension : SoapExtension
	{
		internal static string sSentCorId;

		public override object GetInitializer(Type serviceType)
		{
			return null;
		}

		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
		{
			return null;
		}

		public override void Initialize(object initializer)
		{
		}

		public override void ProcessMessage(SoapMessage message)
		{
			WebServicesTests.trace(9101, typeof(SoapMessage).FullName, "RunExtensions", message, typeof(WebServicesCorIDTracer), "Web Service", null);
			WebServicesTests.trace(9102, typeof(SoapMessage).FullName, "RunExtensions", message, typeof(SOAPFaultTracer), "Web Service|{webservicetype}|{namespace}|Operations|{operationname}:SOAP Faults Per Interval", typeof(WSFaultFormatter));
			if (message.Stage == SoapMessageStage.BeforeSerialize)
			{
				foreach (SoapHeader header in message.Headers)
				{
					SoapUnknownHeader unknown = header as SoapUnknownHeader;
					if (unknown != null && unknown.Element.LocalName == WebServicesCorIDTracer.kCorrelationIdElementName)
					{
						sSentCorId = unknown.Element.GetAttribute(WebServicesCorIDTracer.kCorrelationIdAttributeName);
					}
				}
			}
		}
	}

	/// <summary>What the probes on the ClientRuntime and DispatchRuntime constructors do.</summary>
	public class CorIDBehavior : IEndpointBehavior
	{
		private readonly HeaderCatcher fCatcher;

		public CorIDBehavior(HeaderCatcher catcher)
		{
			fCatcher = catcher;
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			WebServicesTests.trace(9103, typeof(ClientRuntime).FullName, ".ctor", clientRuntime, typeof(WCFCorIDTracer), "WCF Service", null);
			clientRuntime.MessageInspectors.Add(fCatcher);
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			WebServicesTests.trace(9104, typeof(DispatchRuntime).FullName, ".ctor", endpointDispatcher.DispatchRuntime, typeof(WCFCorIDTracer), "WCF Service", null);
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
	}

	/// <summary>Reads the correlation header the extension's inspector put on an outgoing request.</summary>
	public class HeaderCatcher : IClientMessageInspector
	{
		internal string fSentCorId;

		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			int index = request.Headers.FindHeader(WSCorIDSOAPHeaderNames.WSCorIDSOAPHeaderName, WSCorIDSOAPHeaderNames.WSCorIDSOAPHeaderNamespace);
			if (index >= 0)
			{
				fSentCorId = CorIDSOAPHeader.ReadHeader(request.Headers.GetReaderAtHeader(index)).Key;
			}
			return null;
		}

		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
		}
	}
}
