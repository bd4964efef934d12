// Stand-in for the native CLR profiler (outside this project), an example for the web services
// extension: it does by hand only what the rewritten IL of build/WebServices/WebServices.pbd would do,
// and nothing more. All measuring, naming, correlating and reporting is the agent's and the extension's.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web.Services;
using System.Web.Services.Protocols;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using TracerUtilities = com.melsabex.diagnos.cmp.tracer.TracerUtilities;

namespace com.melsabex.stubs.profiler.webservices
{
	/// <summary>
	/// WebServicesExample.exe [rounds]: starts the agent as the profiler's first rewritten method does
	/// (the agent reads IntroscopeAgent.profile from the working folder), serves a WCF BasicHttpBinding
	/// service on 127.0.0.1, then each second (default 30 rounds) calls it once through an ASMX client
	/// (SoapHttpClientProtocol) and once through a WCF client (ChannelFactory); every fourth round the
	/// operation called throws, so the service sends a SOAP fault. Each probe of WebServices.pbd is
	/// applied where the framework reaches the method it names: a SOAP extension runs the probe of
	/// SoapMessage.RunExtensions at each message stage, endpoint behaviors the probes of the ClientRuntime
	/// and DispatchRuntime constructors and of IOperationInvoker.Invoke, a remoting proxy the probe of the
	/// client channel's call (Mono's ClientRealProxy.Invoke, where the directives name the framework's
	/// ServiceChannelProxy.InvokeService, played by a stand-in), and the application's IErrorHandler.ProvideFault is wrapped.
	/// </summary>
	public static class WebServicesExample
	{
		internal const string kNamespace = "http://calc.example/";

		// The encodings: ",<tracer class>,<parameters>" for each tracer the directives put on the method.
		private const string kTrace = "com.melsabex.powerpack.webservices.extension.agent.trace.";
		private const string kFormatter = "nameformatter=com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet.";
		internal const string kRunExtensionsEncoding = ",com.melsabex.introscope.agent.trace.webservices.WebServicesCorIDTracer,name=Web Service"
			+ "," + kTrace + "fault.dotnet.SOAPFaultTracer,name=Web Service|{webservicetype}|{namespace}|Operations|{operationname}:SOAP Faults Per Interval&" + kFormatter + "WSFaultFormatter";
		internal const string kAsmxClientEncoding = "," + kTrace + "WebServiceBlamePointTracer,name=Web Service|Clients|{namespace}|Operations|{method}&" + kFormatter + "ClientNameFormatter"
			+ "," + kTrace + "fault.dotnet.ErrorReportingTracer,name=Web Service|Clients|{namespace}|Operations|{method}:Errors Per Interval&" + kFormatter + "ClientNameFormatter";
		internal const string kRuntimeEncoding = ",com.melsabex.introscope.agent.trace.webservices.WCFCorIDTracer,name=WCF Service";
		internal const string kInvokeEncoding = "," + kTrace + "WebServiceBlamePointTracer,name=WCF Service|Services|{namespace}|Operations|{operationname}&" + kFormatter + "WCFHandlerFormatter&service=true";
		internal const string kProvideFaultEncoding = "," + kTrace + "fault.dotnet.WCFSOAPFaultTracer,name=WCF Service|Services|{namespace}|Operations|{operationname}:SOAP Faults Per Interval&" + kFormatter + "WCFHandlerFormatter";
		internal const string kWcfClientEncoding = "," + kTrace + "WCFWebServiceBlamePointTracer,name=WCF Service|Clients|{hostname}_{port}|{contract}|{operationname}&" + kFormatter + "WCFClientNameFormatter"
			+ "," + kTrace + "fault.dotnet.WCFErrorReportingTracer,name=WCF Service|Clients|{hostname}_{port}|{contract}|{operationname}:Errors Per Interval&" + kFormatter + "WCFClientNameFormatter";

		internal const string kVoid = "[mscorlib]System.Void";
		internal const string kInt = "[mscorlib]System.Int32";
		internal const string kObject = "[mscorlib]System.Object";

		/// <summary>The correlation id the last outgoing request carried in its header (read by the example, to print).</summary>
		[ThreadStatic]
		internal static string sSentCorId;

		public static int Main(string[] args)
		{
			int rounds = args.Length > 0 ? int.Parse(args[0]) : 30;
			// InstrumentPoint: AgentInitialization
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim(typeof(WebServicesExample).FullName);

			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint) free.LocalEndpoint).Port + "/calc";
			free.Stop();
			ServiceHost host = new ServiceHost(typeof(CalcService));
			host.AddServiceEndpoint(typeof(ICalc), new BasicHttpBinding(), url).Behaviors.Add(new DispatchProbes());
			host.Description.Behaviors.Add(new ErrorShieldBehavior());
			host.Open();
			Console.WriteLine("CalcService on " + url);

			CalcProxy asmx = new CalcProxy();
			asmx.Url = url;
			ChannelFactory<ICalc> factory = new ChannelFactory<ICalc>(new BasicHttpBinding(), url);
			factory.Endpoint.Behaviors.Add(new ClientRuntimeProbe());
			ICalc wcf = ClientCallProbe.wrap(factory.CreateChannel());

			for (int i = 0; i < rounds; i++)
			{
				bool fail = i % 4 == 3;
				Console.WriteLine("round " + i + ": ASMX " + call(() => fail ? asmx.Fail(i) : asmx.Add(i, 1)) + "; WCF " + call(() => fail ? wcf.Fail(i) : wcf.Add(i, 2)));
				System.Threading.Thread.Sleep(1000);
			}
			factory.Close();
			host.Close();
			return 0;
		}

		/// <summary>One call: its result (or the fault's text), the correlation id it sent and the one the service held.</summary>
		private static string call(Func<int> operation)
		{
			sSentCorId = null;
			CalcService.sSeenCorId = null;
			string result;
			try
			{
				result = "= " + operation();
			}
			catch (Exception e)
			{
				result = e.GetType().Name + " \"" + e.Message + "\"";
			}
			// the id is the header's first field; the rest is the caller's cross-process data
			string sent = sSentCorId == null ? null : sSentCorId.Split(',')[0];
			return result + " (CorID sent " + sent + ", service in " + CalcService.sSeenCorId + ")";
		}

		internal static IMethodTracer load(string className, string method, string descriptor, object self, string encoding)
		{
			return AgentShim.ProbeBuilderEntryPoint_loadTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}

		internal static IParameterizedMethodTracer loadParameterized(string className, string method, string descriptor, object self, string encoding)
		{
			return AgentShim.ProbeBuilderEntryPoint_loadParameterizedTracer(TracerUtilities.calculateProbeHashCode(className, method, descriptor, encoding), className, method, descriptor, self, encoding);
		}
	}

	[ServiceContract(Namespace = WebServicesExample.kNamespace)]
	public interface ICalc
	{
		[OperationContract]
		int Add(int a, int b);

		[OperationContract]
		int Fail(int account);
	}

	/// <summary>The application's service (not traced itself: the invoker that runs it is).</summary>
	public class CalcService : ICalc
	{
		/// <summary>The correlation id of the transaction the operation runs in (read by the example, to print).</summary>
		internal static string sSeenCorId;

		public int Add(int a, int b)
		{
			sSeenCorId = com.melsabex.introscope.agent.blame.ComponentTracer.staticGetCrossProcessDataCache().getCorrelationID();
			return a + b;
		}

		public int Fail(int account)
		{
			sSeenCorId = com.melsabex.introscope.agent.blame.ComponentTracer.staticGetCrossProcessDataCache().getCorrelationID();
			throw new FaultException(new FaultReason("no such account " + account), new FaultCode("Client"));
		}
	}

	/// <summary>The application's ASMX proxy of the service; each operation as rewritten (TraceAttributeMarkedMethodsIfFlagged).</summary>
	[WebServiceBinding(Namespace = WebServicesExample.kNamespace)]
	public class CalcProxy : SoapHttpClientProtocol
	{
		[SoapDocumentMethod(WebServicesExample.kNamespace + "ICalc/Add", RequestNamespace = WebServicesExample.kNamespace, ResponseNamespace = WebServicesExample.kNamespace)]
		[RunExtensionsProbe]
		public int Add(int a, int b)
		{
			return traced("Add", kIntInt, () => (int) Invoke("Add", new object[]{a, b})[0]);
		}

		[SoapDocumentMethod(WebServicesExample.kNamespace + "ICalc/Fail", RequestNamespace = WebServicesExample.kNamespace, ResponseNamespace = WebServicesExample.kNamespace)]
		[RunExtensionsProbe]
		public int Fail(int account)
		{
			return traced("Fail", kInt, () => (int) Invoke("Fail", new object[]{account})[0]);
		}

		private const string kIntInt = WebServicesExample.kInt + "(" + WebServicesExample.kInt + "," + WebServicesExample.kInt + ")";
		private const string kInt = WebServicesExample.kInt + "(" + WebServicesExample.kInt + ")";

		/// <summary>Load the tracers (they start), the original body, its exception, finish.</summary>
		private int traced(string method, string descriptor, Func<int> body)
		{
			IMethodTracer tracer = WebServicesExample.load(typeof(CalcProxy).FullName, method, descriptor, this, WebServicesExample.kAsmxClientEncoding);
			try
			{
				int result = body();
				tracer.IMethodTracer_setReturnValue(result);
				return result;
			}
			catch (Exception e)
			{
				tracer.IMethodTracer_setThrownException(e);
				throw;
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}
	}

	/// <summary>Puts RunExtensionsProbeExtension on an ASMX proxy method's messages.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RunExtensionsProbeAttribute : SoapExtensionAttribute
	{
		public override Type ExtensionType
		{
			get { return typeof(RunExtensionsProbeExtension); }
		}

		public override int Priority { get; set; }
	}

	/// <summary>
	/// SoapMessage.RunExtensions as rewritten (TraceOneMethodIfInherits), reached at each message stage:
	/// load the tracers (they start), the framework's body, finish.
	/// </summary>
	public class RunExtensionsProbeExtension : SoapExtension
	{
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
			IMethodTracer tracer = WebServicesExample.load(typeof(SoapMessage).FullName, "RunExtensions",
				WebServicesExample.kVoid + "([System.Web.Services]System.Web.Services.Protocols.SoapExtension[],[mscorlib]System.Boolean)", message, WebServicesExample.kRunExtensionsEncoding);
			tracer.IMethodTracer_finishTrace();
			// the example reads the header the agent put on the outgoing message, to print it
			foreach (SoapHeader header in message.Headers)
			{
				SoapUnknownHeader unknown = header as SoapUnknownHeader;
				if (message.Stage == SoapMessageStage.BeforeSerialize && unknown != null && unknown.Element.LocalName == "WSCorIDSOAPHeader")
				{
					WebServicesExample.sSentCorId = unknown.Element.GetAttribute("CorID");
				}
			}
		}
	}

	/// <summary>The ClientRuntime constructor as rewritten (TraceOneMethodOfClass): its tracer finishes on the new runtime.</summary>
	public class ClientRuntimeProbe : IEndpointBehavior
	{
		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			WebServicesExample.load(typeof(ClientRuntime).FullName, ".ctor", WebServicesExample.kVoid + "()", clientRuntime, WebServicesExample.kRuntimeEncoding).IMethodTracer_finishTrace();
			ClientCallProbe.sRuntime = clientRuntime;
			// the example reads the header the agent put on the outgoing message, to print it
			clientRuntime.MessageInspectors.Add(new SentHeaderReader());
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
	}

	/// <summary>Part of the example, not of the probes: reads the correlation header of a WCF request.</summary>
	public class SentHeaderReader : IClientMessageInspector
	{
		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			int index = request.Headers.FindHeader("WSCorIDSOAPHeader", "http://www.vendor.example/apm");
			if (index >= 0)
			{
				WebServicesExample.sSentCorId = request.Headers.GetReaderAtHeader(index).GetAttribute("CorID");
			}
			return null;
		}

		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
		}
	}

	/// <summary>
	/// The DispatchRuntime constructor as rewritten (TraceOneMethodOfClass), and IOperationInvoker.Invoke
	/// as rewritten (TraceOneMethodWithParametersIfInherits) in the invoker of each operation.
	/// </summary>
	public class DispatchProbes : IEndpointBehavior
	{
		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			DispatchRuntime runtime = endpointDispatcher.DispatchRuntime;
			WebServicesExample.load(typeof(DispatchRuntime).FullName, ".ctor", WebServicesExample.kVoid + "()", runtime, WebServicesExample.kRuntimeEncoding).IMethodTracer_finishTrace();
			foreach (DispatchOperation operation in runtime.Operations)
			{
				operation.Invoker = new InvokeProbe(operation.Invoker);
			}
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
	}

	/// <summary>The framework's invoker with its Invoke as rewritten: the tracer, the original Invoke, finish.</summary>
	public class InvokeProbe : IOperationInvoker
	{
		private readonly IOperationInvoker fInvoker;

		public InvokeProbe(IOperationInvoker invoker)
		{
			fInvoker = invoker;
		}

		public object Invoke(object instance, object[] inputs, out object[] outputs)
		{
			IParameterizedMethodTracer tracer = WebServicesExample.loadParameterized(fInvoker.GetType().FullName, "Invoke",
				WebServicesExample.kObject + "(" + WebServicesExample.kObject + "," + WebServicesExample.kObject + "[]," + WebServicesExample.kObject + "[]&)", fInvoker, WebServicesExample.kInvokeEncoding);
			tracer.IParameterizedMethodTracer_setParameter(0, instance);
			tracer.IParameterizedMethodTracer_setParameter(1, (object) inputs);
			tracer.IMethodTracer_startTrace();
			try
			{
				object result = fInvoker.Invoke(instance, inputs, out outputs);
				tracer.IParameterizedMethodTracer_setReturnValue(result);
				return result;
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
				throw;
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}

		public object[] AllocateInputs()
		{
			return fInvoker.AllocateInputs();
		}

		public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
		{
			return fInvoker.InvokeBegin(instance, inputs, callback, state);
		}

		public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
		{
			return fInvoker.InvokeEnd(instance, out outputs, result);
		}

		public bool IsSynchronous
		{
			get { return fInvoker.IsSynchronous; }
		}
	}

	/// <summary>The application's service behavior: its error handler on every channel dispatcher.</summary>
	public class ErrorShieldBehavior : IServiceBehavior
	{
		public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
		{
			foreach (ChannelDispatcherBase dispatcher in host.ChannelDispatchers)
			{
				((ChannelDispatcher) dispatcher).ErrorHandlers.Add(new ErrorShield());
			}
		}

		public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
		{
		}

		public void Validate(ServiceDescription description, ServiceHostBase host)
		{
		}
	}

	/// <summary>The application's error handler, its ProvideFault as rewritten (TraceOneMethodWithParametersIfInherits).</summary>
	public class ErrorShield : IErrorHandler
	{
		public bool HandleError(Exception error)
		{
			return false;
		}

		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			IParameterizedMethodTracer tracer = WebServicesExample.loadParameterized(typeof(ErrorShield).FullName, "ProvideFault",
				WebServicesExample.kVoid + "([mscorlib]System.Exception,[System.ServiceModel]System.ServiceModel.Channels.MessageVersion,[System.ServiceModel]System.ServiceModel.Channels.Message&)", this, WebServicesExample.kProvideFaultEncoding);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) error);
			tracer.IParameterizedMethodTracer_setParameter(1, (object) version);
			tracer.IParameterizedMethodTracer_setParameter(2, (object) fault);
			tracer.IMethodTracer_startTrace();
			// the original body: a FaultException becomes the fault, with its code and text
			FaultException faultException = error as FaultException;
			if (faultException != null)
			{
				fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
				// a plain SOAP 1.1 fault: Mono would add an Action header (mustUnderstand) that ASMX clients refuse
				fault.Headers.Clear();
			}
			tracer.IMethodTracer_finishTrace();
		}
	}

	/// <summary>
	/// The WCF client's channel call as rewritten (TraceOneMethodWithParametersOfClass): Mono's proxy of the
	/// channel (ClientRealProxy) does the call; the probe is that of the framework's
	/// ServiceChannelProxy.InvokeService the directives name, on the stand-ins below, with the call message
	/// and the operation as its arguments.
	/// </summary>
	public class ClientCallProbe : RealProxy
	{
		/// <summary>The client runtime of the example's one channel factory (ClientRuntimeProbe keeps it).</summary>
		internal static ClientRuntime sRuntime;

		private readonly RealProxy fChannelProxy;
		private readonly ServiceChannelProxy fFrameworkProxy;

		private ClientCallProbe(object channel, Type contract) : base(contract)
		{
			fChannelProxy = RemotingServices.GetRealProxy(channel);
			fFrameworkProxy = new ServiceChannelProxy(((IClientChannel) channel).RemoteAddress.Uri, sRuntime.ContractName);
		}

		internal static T wrap<T>(T channel)
		{
			return (T) new ClientCallProbe(channel, typeof(T)).GetTransparentProxy();
		}

		public override IMessage Invoke(IMessage message)
		{
			ClientOperation operation = sRuntime.Operations[((IMethodCallMessage) message).MethodName];
			IParameterizedMethodTracer tracer = WebServicesExample.loadParameterized("System.ServiceModel.Channels.ServiceChannelProxy", "InvokeService",
				"[mscorlib]System.Runtime.Remoting.Messaging.IMethodReturnMessage([mscorlib]System.Runtime.Remoting.Messaging.IMethodCallMessage,[System.ServiceModel]System.ServiceModel.Dispatcher.ProxyOperationRuntime)",
				fFrameworkProxy, WebServicesExample.kWcfClientEncoding);
			tracer.IParameterizedMethodTracer_setParameter(0, (object) message);
			tracer.IParameterizedMethodTracer_setParameter(1, (object) new ProxyOperationRuntime(operation.Name, operation.Action));
			tracer.IMethodTracer_startTrace();
			try
			{
				IMessage result = fChannelProxy.Invoke(message);
				IMethodReturnMessage returned = result as IMethodReturnMessage;
				if (returned != null && returned.Exception != null)
				{
					tracer.IParameterizedMethodTracer_setThrownException(returned.Exception);
				}
				else
				{
					tracer.IParameterizedMethodTracer_setReturnValue((object) result);
				}
				return result;
			}
			catch (Exception e)
			{
				tracer.IParameterizedMethodTracer_setThrownException(e);
				throw;
			}
			finally
			{
				tracer.IMethodTracer_finishTrace();
			}
		}
	}

	/// <summary>
	/// Stand-in for the framework's internal System.ServiceModel.Channels.ServiceChannelProxy, which Mono's
	/// System.ServiceModel does not have: only the private members WCFClientNameFormatter reads from it
	/// (serviceChannel, its RemoteAddress and clientRuntime, the address's uri, the runtime's contractName),
	/// holding the values of Mono's real channel.
	/// </summary>
	public class ServiceChannelProxy
	{
		private readonly ServiceChannel serviceChannel;

		internal ServiceChannelProxy(Uri address, string contract)
		{
			serviceChannel = new ServiceChannel(address, contract);
		}

		public class ServiceChannel
		{
			private readonly RuntimeNames clientRuntime = new RuntimeNames();

			internal ServiceChannel(Uri address, string contract)
			{
				RemoteAddress = new Address(address);
				clientRuntime.contractName = contract;
			}

			public Address RemoteAddress { get; private set; }
		}

		public class Address
		{
			private readonly Uri uri;

			internal Address(Uri address)
			{
				uri = address;
			}

			public override string ToString()
			{
				return uri.ToString();
			}
		}

		internal class RuntimeNames
		{
			internal string contractName;
		}
	}

	/// <summary>Stand-in for the framework's internal ProxyOperationRuntime: the operation's name and action fields.</summary>
	public class ProxyOperationRuntime
	{
		private readonly string name;
		private readonly string action;

		internal ProxyOperationRuntime(string name, string action)
		{
			this.name = name;
			this.action = action;
		}
	}
}
