using System;

namespace com.melsabex.powerpack.webservices.dotnet
{

	/// <summary>
	/// Shared keys, placeholders and metric names used by the tracers and name formatters.
	/// </summary>
	public class KConstants
	{
		/// <summary> The classloader that is used by the WSDMExtension (used by the Java side of the WebServices PP).</summary>
		public static readonly System.String kWSDMExtensionClassLoaderKey = "com.melsabex.powerpack.webservices.extension.WSDMClassLoader";

		/// <summary> The string "UnknownNamespace" which is used when a more human readable value is not availble.</summary>
		public static readonly System.String kUnknownNamespace = "UnknownNamespace";

		/// <summary> The string "UnknownOperationName" which is used when a more human readable value is not availble.</summary>
		public static readonly System.String kUnknownOperationName = "UnknownOperationName";

		/// <summary> The name used to qualify the namespace of a web service in case there are multiple web services.
		/// 
		/// </summary>
		public static readonly System.String kNamespaceKey = "com.melsabex.powerpack.webservices.trace.NamespaceKey";

		/// <summary>
		/// Replaced in metric names by ANameFormatter from the namespace stored in the invocation
		/// data.
		/// </summary>
		public static readonly System.String kNamespacePlaceholder = "{namespace}";

		/// <summary> The name of the operation of the web service.  This is used in metric names. </summary>
		public static readonly System.String kOperationNamePlaceholder = "{operationname}";

		public static readonly System.String kOperationNameKey = "com.melsabex.powerpack.webservices.trace.OperationNameKey";

		/// <summary> A list of characters that are not allowed in Resource names, which are generally used in metric names.</summary>
		public static readonly System.Char[] kIllegalResourceChars = new System.Char[]{':'};
		
		/// <summary> A replacement character that is used to replace illegal characters in resource names.</summary>
		public static readonly char kResourceReplacementChar = '_'; // there are some streaming libraries which would not like '|' for some reason 

		/// <summary> The constant defining the empty string.</summary>
		public static readonly System.String kEmptyString = "";
		
        /// <summary> A replacement string that is used to replace URL path characters in resource names.</summary>
		public static readonly System.String kURLTokenReplacementString = "_";

		/// <summary>
		/// Characters that are replaced by kURLTokenReplacementString when a URL is turned into a
		/// resource name.
		/// </summary>
		public static readonly System.Char[] kURLTokens = new System.Char[]{'/', '\\', ':', '?', '@', '=', '&', '$', '-', '+', '!', '*', '(', ')'};

		public static readonly System.String kDotnetWSDMObserverAssemblyName = "melsabex.dotnetWSDMObserver, Version=7.2.0.0, Culture=neutral, PublicKeyToken=2b41fdfb6cd662a5, Custom=null";

		/// <summary>
		/// Also the value used for the namespace when a formatter returns none, so this token
		/// itself can end up in a metric name.
		/// </summary>
		public static readonly System.String kDefaultNSplaceholder = "{classname}";

		/// <summary> The name of the service of the web service.  This is used in metric names. </summary>
		public static readonly System.String kServiceNamePlaceholder = "{servicename}";

		public static readonly System.String kClientObservation = "Client";

		public static readonly System.String kServerObservation = "Server";

		/// <summary> The name of the service that the operation belongs to during this transaction.
		/// 
		/// </summary>
		public static readonly System.String kServiceNameKey = "com.melsabex.powerpack.webservices.trace.ServiceNameKey";

		/// <summary>
		/// Parameter key shared by service name and namespace; the tracers put the namespace last,
		/// so it wins.
		/// </summary>
		public static readonly System.String kTTParamNameSpace = "namespace";

		public static readonly System.String kTTParamOperation = "operationname";

		public static readonly System.String kSkipMethod = "get_RemoteAddress";

		public static readonly System.String kSkipNamespace = "System.ServiceModel";

		/// <summary> The metadata key used to store whether instrumentation should be added to the given class</summary>
		public static readonly System.String kShouldTrace = "SHOULD_TRACE";

		// Upgrade : Constants used in WCF fault management
		/// <summary>
		/// Default metric name for soap faults
		/// </summary>
		public static readonly System.String kSoapFaultMetricDefault = "SOAP Faults Per Interval";

		// These constants are already present in definition file also 
		
		public static readonly System.String kMethodName = "{methodName}";
		// METADATA_TRANSFORM_PATTERNS
		public static readonly System.String kClassName = "{classname}";
		public static readonly System.String kContractPlaceHolder = "{contract}";
		public static readonly System.String kHostNamePlaceHolder = "{hostname}";
		public static readonly System.String kPortPlaceHolder = "{port}";
		public static readonly System.String kServiceUriPlaceHolder = "{serviceuri}";
    }
}
