using com.melsabex.introscope.agent;
using System;
namespace com.melsabex.powerpack.webservices.dotnet
{
	/// <summary>
	/// Holds the invocation data keys, name placeholders and metric text shared by the formatters
	/// and the tracer. The formatters inherit it only to reach these names.
	/// </summary>
	public class KConstants
	{
		/*
		******************Constants for the extension*******************
		*/
		public static readonly String kWSDMExtensionClassLoaderKey = "com.melsabex.powerpack.webservices.extension.WSDMClassLoader";
		/// <summary>
		/// Marker for a namespace that is not known yet. The formatters treat it like a missing
		/// value and resolve it again.
		/// </summary>
		public static readonly String kUnknownNamespace = "UnknownNamespace";
		/*Invocation data keys for caching namespaces and operation names.These will be used with the
		name formatter*/
		public static readonly String kNamespaceKey = "com.melsabex.powerpack.webservices.trace.NamespaceKey";
		/// <summary>
		/// Placeholders are replaced by plain text substitution in trace and metric names, so they
		/// must match the configured names exactly.
		/// </summary>
		public static readonly String kNamespacePlaceholder = "{namespace}";
		//operation names are searched on a per-probe basis too. This is the invocation data key to the
		//operation name currently being traced
		public static readonly String kOperationNamePlaceholder = "{operationname}";
		/// <summary>
		/// Marker for an operation that is not known yet. The formatters resolve it again when they
		/// see it.
		/// </summary>
		public static readonly String kUnknownOperationName = "UnknownOperationName";
		public static readonly String kOperationNameKey = "com.melsabex.powerpack.webservices.trace.OperationNameKey";
		//Constants for replacing ILLEGAL characters in URLs like http://bla and namespaces like  
		//http://ws.apache.org/ws-i/1.0/
		public static readonly char[] kIllegalResourceChars = new char[]{':'};
		public static readonly char kResourceReplacementChar = '_';
		public static readonly String kEmptyString = "";
		public static readonly String kURLTokenReplacementString = "_";
		//These are the URL tokens that apply for any application server or any web server that might
		//be used
		public static readonly char[] kURLTokens = new char[]{'/', '\\', ':', '?', '@', '=', '&', 
		'$', '-', '+', '!', '*', '(', ')'};
		public static readonly String kDotnetWSDMObserverAssemblyName = "melsabex.dotnetWSDMObserver, Version=7.2.0.0, Culture=neutral, PublicKeyToken=2b41fdfb6cd662a5, Custom=null";

		
		/// <summary>
		/// Both this and kClassName use "{classname}". Where it is used as a fallback value, it
		/// shows up literally in names.
		/// </summary>
		public static readonly String kDefaultNSplaceholder = "{classname}";
		public static readonly String kServiceNamePlaceholder = "{servicename}";
		public static readonly String kClientObservation = "Client";
		public static readonly String kServerObservation = "Server";
		public static readonly String kServiceNameKey = "com.melsabex.powerpack.webservices.trace.ServiceNameKey";
		/// <summary>
		/// Parameter names in transaction traces. The tracer puts both the service and the
		/// namespace under this one key.
		/// </summary>
		public static readonly String kTTParamNameSpace = "namespace";
		public static readonly String kTTParamOperation = "operationname";
		public static readonly String kSkipMethod = "get_RemoteAddress";
        public static readonly string kSkipNamespace = "System.ServiceModel";
        public static readonly string kShouldTrace = "SHOULD_TRACE";

        //Soap Faults
        public static readonly String kSoapFaultMetricDefault = "SOAP Faults Per Interval";

        public static readonly String kMethodName = "{methodName}";
        public static readonly String kClassName = "{classname}";

        //WCF transactions trace name and metrics naming variables
        public static readonly String kContractPlaceHolder = "{contract}";
        public static readonly String kHostNamePlaceHolder = "{hostname}";
        public static readonly String kPortPlaceHolder = "{port}";
        public static readonly String kServiceUriPlaceHolder = "{serviceuri}";

	}
}
