using System;
using System.Collections.Generic;
using System.IO;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.install
{
    /// <summary>
    /// Every member is a const, a static readonly or a static field, and the class is abstract, so
    /// it is never instantiated and is read through the type name. A const is copied into each
    /// assembly that reads it when that assembly is compiled. Changing a const value therefore
    /// reaches another assembly only after that assembly is rebuilt. A static readonly or static
    /// field is read from this assembly at run time.
    /// </summary>
    public abstract class KIntroscopeConfigConstants
    {
        /// <summary>
        /// explicitly record the transport
        /// </summary>
        public const string kProtocolTCP = "TCP";

        /// <summary>
        /// deprecated.. do not use
        /// </summary>
        public const string kProtocolUUDP = "UUDP";


        /// <summary>
        /// Set to "true" to include the Enterprise Manager in the Agent.
        /// </summary>
        public const string kAgentTurnOn = "com.melsabex.introscope.agentTurnOn";

        /// <summary>
        /// Path to profile path
        /// </summary>
        public const string kAgentProfilePathKey = "com.melsabex.introscope.agentProfile";

        /// <summary>
        /// Path to profile path
        /// </summary>
        public const string kDefaultAgentProfilePathKey = @"./IntroscopeAgent.profile";

        /// <summary>
        /// location of agent profile path in class path.
        /// if present, this will take precedence over having a file in the file system
        /// </summary>
        public const string kAgentProfileResourceLocationKey = "com.melsabex.introscope.agentResource";

        /// <summary>
        /// Path to IntroscopeAgent.jar
        /// </summary>
        public const string kAgentPathKey = "com.melsabex.introscope.agentLocation";
        /// <summary>
        /// This is static readonly rather than const, but its initializer uses only the const
        /// kAgentName. Const values are fixed at compile time, so declaring kAgentName further down
        /// does not leave this field unset. Value: "./" + "Agent.jar" = "./Agent.jar".
        /// </summary>
        public static readonly String kDefaultAgentPathKey = "./" + kAgentName;

        /// <summary>
        /// Name of agent jar that will be used to insert into the extension jar classpath
        /// </summary>
        public const string kAgentName = "Agent.jar";

        /// <summary>
        /// Property key only. No default value is declared alongside it in this class.
        /// </summary>
        public const string kDisplayVirtualMachines = "com.melsabex.introscope.displayVirtualMachines";

        public const string kVirtualMachineDisplayName = "com.melsabex.introscope.virtualMachineDisplayName";

        public const string kVirtualMachineId = "com.melsabex.introscope.virtualMachineId";

        /// <summary>
        /// Property key only. A caller that reads it supplies its own fallback when the property is
        /// absent.
        /// </summary>
        public const string kAgentDeactivated = "com.melsabex.introscope.agentDeactivated";

        /// <summary>
        /// Enables dynamic attach
        /// </summary>
        public const string kAgentAttach = "com.melsabex.introscope.agentAttach";

        /// <summary>
        /// Enables class redefinition
        /// </summary>
        public const string kAgentRedefineClasses = "com.melsabex.introscope.agentRedefineClasses";


        /// <summary>
        /// String that separates different properties in argument parameters.
        /// </summary>
        public const string kArgumentPropertySplitter = ",";

        /// <summary>
        /// String that separates a property name and its associated value.
        /// </summary>
        public const string kArgumentPropertySeparator = "=";

        /// <summary>Set to "true" if the Perfmon monitor is turned on.</summary>
        public const string kAgentPlatformMonitorSystemPropertyKey = "introscope.agent.platform.monitor.system";

        /// <summary>
        /// Key for the check count whose default is kDefaultPlatformMonitorValidateCheckCount (24).
        /// </summary>
        public const string kAgentPlatformMonitorValidateCheckCount = "introscope.agent.platform.validateCheckCount";

        public const string kAgentSocketsReportRateMetrics = "introscope.agent.sockets.reportRateMetrics";

        /// <summary>
        /// kAgentMetricCountLimitKey is initialised from this constant, so both resolve to the same
        /// key, "introscope.agent.metricClamp". Changing this string changes both.
        /// </summary>
        public const string kAgentMetricClamp = "introscope.agent.metricClamp";


        // The following symbols are used for naming the threads and classes instrumented

        /// <summary>
        /// Character to use in the agent name between different fields
        /// </summary>
        public const char kAgentUniqueNameSeparatorChar = '%';

        /// <summary>
        /// The three chars below are distinct values: a space, an underscore and an upper-case
        /// letter. They are not interchangeable when names are built.
        /// </summary>
        public const char kAgentInvalidProcessFallbackChar = ' ';
        public const char kAgentInvalidNameFallbackChar = '_';
        public const char kAgentValidFirstCharacter = 'A';

        /// <summary>
        /// String to use when a class is unnamed
        /// </summary>
        public const String kAgentPackageForClassWithNoPackage = "<Unnamed Package>";

        /// <summary>
        /// Namespace name to use when a class is unnamed
        /// </summary>
        public const String kAgentNamespaceForClassWithNoPackage = "<Unnamed Namespace>";

        /// <summary>
        /// Assembly name to use when a class is unnamed
        /// </summary>
        public const String kAgentUnknownAssembly = "<Unknown Assembly>";
        /// <summary>
        /// This is a different char from kAgentUniqueNameSeparatorChar ('%'). A name can contain
        /// both without ambiguity only while the two stay different.
        /// </summary>
        public const Char kAgentClonedNameSeparatorChar = '-';

        public const String kClonedAgentPropertyKey = "introscope.agent.clonedAgent";
        /// <summary>
        /// The default for kClonedAgentPropertyKey when that property is absent.
        /// </summary>
        public const Boolean kClonedAgentDefaultValue = false;

        /// <summary>
        /// List of Enterprise Managers that the agent will attempt to connect to
        /// </summary>
        public const String kAgentServerConnectionOrderPropertyKey = "introscope.agent.enterprisemanager.connectionorder";

        /// <summary>
        /// Communication protocol used for sending data to the  Enterprise Manager
        /// </summary>
        public const String kAgentServerTransportPropertyKey = "introscope.agent.enterprisemanager.transport";

        /// <summary>
        /// Host name of the Enterprise Manager to connect to
        /// </summary>
        public const String kAgentServerTCPHostnamePropertyKey = "introscope.agent.enterprisemanager.transport.tcp.host";

        /// <summary>
        /// TCP port number on which the Enterprise Manager is listening
        /// </summary>
        public const String kAgentServerTCPPortPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.port";

        /// <summary>
        /// specify the local port to use for this Agent to connect to the EM
        /// </summary>
        public const String kAgentServerTCPLocalPortPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.local.port";

        /// <summary>
        /// specify the local network adapter to use for this Agent to connect to the EM
        /// </summary>
        public const String kAgentServerTCPLocalIPAddressPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.local.ipaddress";

        /// <summary>
        /// Size of the read buffer in bytes
        /// </summary>
        public const String kAgentServerTCPReadBufferPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.readBufferSize";

        /// <summary>
        /// Size of the write buffer in bytes
        /// </summary>
        public const String kAgentServerTCPWriteBufferPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.writeBufferSize";

        /// <summary>
        /// Cipher suites String
        /// </summary>
        public const String kAgentServerTCPCipherSuitesPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.ciphersuites";

        /// <summary>
        /// Truststore path String
        /// </summary>
        public const String kAgentServerTCPTruststorePropertyKey = "introscope.agent.enterprisemanager.transport.tcp.truststore";

        public const String kAgentServerTCPTrustPasswordPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.trustpassword";
        public const String kAgentServerTCPKeystorePropertyKey = "introscope.agent.enterprisemanager.transport.tcp.keystore";
        public const String kAgentServerTCPKeyPasswordPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.keypassword";

        /// <summary>
        /// maximum number of seconds to wait for a response from the server
        /// </summary>
        public const String kAgentServerTCPSocketReadTimeoutInSecondsPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.socketReadTimeoutInSeconds";

        /// <summary>
        /// The bare form "agentManager" and this ".url" form are separate keys. A lookup for one
        /// does not find a value stored under the other.
        /// </summary>
        public const String kAgentEMServerConnectionUrlPropertyKey = "agentManager.url";
        public const String kAgentEMServerConnectionUrlCmdPropertyKey = "agentManager";
        public const String kAgentServerTCPHostnameShortPropertyKey = "agentManager.host";
        public const String kAgentServerTCPPortShortPropertyKey = "agentManager.port";
        /// <summary>
        /// Each "agentManager.*" short key below sits beside a long
        /// "introscope.agent.enterprisemanager.*" key for the same setting. Nothing here ties a
        /// pair together, so a rename has to be made to both strings.
        /// </summary>
        public const String kAgentServerTransportShortPropertyKey = "agentManager.transport";

        /// <summary>
        /// Unlike the long-form keys, the short-key set has a socket factory key and a credential
        /// key with no long-form partner in this class.
        /// </summary>
        public const String kAgentServerTCPSocketFactoryShortPropertyKey = "agentManager.socketfactory";
        public const String kAgentEMServerCredentialShortPropertyKey = "agentManager.credential";

        public const String kAgentServerTCPLocalPortShortPropertyKey = "agentManager.localPort";
        public const String kAgentServerTCPLocalIPAddressShortPropertyKey = "agentManager.localIpaddress";
        public const String kAgentServerTCPReadBufferShortPropertyKey = "agentManager.readBufferSize";
        public const String kAgentServerTCPWriteBufferShortPropertyKey = "agentManager.writeBufferSize";
        public const String kAgentServerTCPSocketReadTimeoutInSecondsShortPropertyKey = "agentManager.socketReadTimeoutInSeconds";

        public const String kAgentServerTCPKeystoreShortPropertyKey = "agentManager.keyStore";
        public const String kAgentServerTCPKeyPasswordShortPropertyKey = "agentManager.keyStorePassword";
        public const String kAgentServerTCPCipherSuitesShortPropertyKey = "agentManager.cipherSuites";
        /// <summary>
        /// This name ends in "PropertyShortKey", not "ShortPropertyKey" like its neighbours. Look
        /// it up by the exact name.
        /// </summary>
        public const String kAgentServerTCPTruststorePropertyShortKey = "agentManager.trustStore";
        public const String kAgentServerTCPTrustPasswordShortPropertyKey = "agentManager.trustStorePassword";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kAgentServerHttpsTeardownPropertyKey = "agentManager.https.teardown";

        /// <summary>
        /// Proxy settings exist only in the short "agentManager.httpProxy.*" form.
        /// </summary>
        public const String kAgentServerProxyHostShortPropertyKey = "agentManager.httpProxy.host";
        public const String kAgentServerProxyPortShortPropertyKey = "agentManager.httpProxy.port";
        public const String kAgentServerProxyUserShortPropertyKey = "agentManager.httpProxy.username";
        public const String kAgentServerProxyPwdShortPropertyKey = "agentManager.httpProxy.password";
        public const String kAgentServerProxyRealmShortPropertyKey = "agentManager.httpProxy.realm";

        /// <summary>
        /// The "collector.*" keys have no "introscope." prefix, so they sit in a namespace apart
        /// from most keys here.
        /// </summary>
        public const String kARFCollectorUrlPropertyKey = "collector.url";
        public const String kARFCollectorEnabledPropertyKey = "collector.enabled";
        public const String kARFMaxQueuedMessagesPropertyKey = "collector.max.queued.messages";

        /// <summary>
        /// Suffix on connect URL to indicate that this is using a PO and that we should wait till the very end to upgrade
        /// our communication protocol.
        /// </summary>
        public const String kAgentDefaultServerConnectionUrlSuffixKey = ".1";

        /// <summary>
        /// Name of the Https protocol.
        /// </summary>
        public const String kHttpsProtocol = "https";
        /// <summary>
        /// Name of the HTTP protocol. Not to be used for firewalls
        /// </summary>
        public const String kHttpProtocol = "http";

        /// <summary>
        /// Name of the Ssl protocol.
        /// </summary>
        public const String kSSLProtocol = "ssl";
        
        /// <summary>
        /// Name of the Tcp protocol.
        /// </summary>
        public const String kTcpProtocol = "tcp";

        /// <summary>
        /// socket factory types for the Agent to talk to the EM
        /// </summary>
        public const String kAgentServerTCPSocketFactory = "com.melsabex.isengard.postofficehub.link.net.DefaultSocketFactory";
        /// <summary>
        /// These are fully qualified type names held as plain strings. Renaming or moving one of
        /// those types does not update the strings, and a name-based lookup then finds nothing.
        /// </summary>
        public const String kAgentServerSSLSocketFactory = "com.melsabex.isengard.postofficehub.link.net.SSLSocketFactory";
        public const String kAgentServerHttpSocketFactory = "com.melsabex.isengard.postofficehub.link.net.HttpTunnelingSocketFactory";
        public const String kAgentServerHttpsSocketFactory = "com.melsabex.isengard.postofficehub.link.net.HttpsTunnelingSocketFactory";
        public const String kAgentServerObfuscatedSocketFactory = "com.melsabex.isengard.postofficehub.link.net.ObfuscatedSocketFactory";

        // configuration options for the agent, used by both the Enterprise Manager and the Agent
        /// <summary>
        /// delay to output log information about the connection attempt. Time is in milliseconds, defaults to no delay
        /// </summary>
        public const String kAgentLoggerDelayPropertyKey = "introscope.agent.logger.delay";
        /// <summary>
        /// 0 is the default for kAgentLoggerDelayPropertyKey. Per its summary the unit is
        /// milliseconds and 0 means no delay.
        /// </summary>
        public const Int32 kAgentDefaultLoggerDelayPropertyKey = 0;

        /// <summary>
        /// Held in upper case. Comparisons made with an ordinal, case-sensitive match will not
        /// accept "default".
        /// </summary>
        public const String kAgentDefaultConnectionKey = "DEFAULT";

        /// <summary>
        /// minimum delay added to connect to a different server than the one specified in properties.
        /// What this means is that the Agent will attempt to connect first to one of the first app servers connected.
        /// If in that much time, the app server has not connected, the Agent will move to those with a greater index
        /// </summary>
        public const String kAgentServerFailbackRetryIntervalPropertyKey = "introscope.agent.enterprisemanager.failbackRetryIntervalInSeconds";
        /// <summary>
        /// The default for kAgentServerFailbackRetryIntervalPropertyKey. Per that key's name, the
        /// unit is seconds.
        /// </summary>
        public const Int32 kDefaultAgentServerFailbackRetryInterval = 0;

        /// <summary>
        /// Default Agent profile name
        /// </summary>
        public const String kDefaultAgentProfileFileName = "IntroscopeAgent.profile";

        /// <summary>
        /// Static readonly, not const, but its initializer is the const kProtocolTCP, so its value
        /// is "TCP". It is read at run time, while kProtocolTCP itself is compiled into callers.
        /// </summary>
        public static readonly String kDefaultAgentServerTransport = kProtocolTCP;

        /// <summary>
        /// Host and local IP share the same "localhost" default but are separate constants.
        /// Changing one leaves the other as it is.
        /// </summary>
        public const String kDefaultAgentServerTCPHostname = "localhost";
        public const String kDefaultAgentServerTCPLocalIP = "localhost";

        /// <summary>
        /// The same port number also appears as the string kDefaultConsoleServerPortString
        /// ("5001"). The two literals are independent, so a change to one must be repeated in the
        /// other to keep them equal.
        /// </summary>
        public const Int32 kDefaultAgentServerTCPPort = 5001;
        /// <summary>
        /// -1 lies outside the TCP port range 0–65535, so it can never be mistaken for a real port
        /// number.
        /// </summary>
        public const Int32 kDefaultAgentServerTCPLocalPort = -1;
        /// <summary>
        /// 32768 bytes = 32 KiB for the write buffer, against 1024 bytes = 1 KiB for the read
        /// buffer below. The write buffer is 32 times larger.
        /// </summary>
        public const Int32 kDefaultAgentServerTCPWriteBufferSize = 32768;
        public const Int32 kDefaultAgentServerTCPReadBufferSize = 1024;
        /// <summary>
        /// 60 seconds. The value is Int32 and is named in seconds, so a caller that needs
        /// milliseconds multiplies by 1000 (60 000).
        /// </summary>
        public const Int32 kDefaultAgentServerTCPSocketReadTimeoutInSeconds = 60;
        /// <summary>
        /// A default of 15 seconds, used with the key kAgentReconnectDelayInSeconds.
        /// </summary>
        public const Int32 kAgentReconnectDefaultDelayInSeconds = 15;

        /// <summary>
        /// Number of times to check before declaring that perfmon is no longer available
        /// </summary>
        public const Int32 kDefaultPlatformMonitorValidateCheckCount = 24;

        /// <summary>
        /// Whether this instrumentation should default to using a getter instead of a field to get the value
        /// </summary>
        public const string kReduceAgentMemoryOverhead = "introscope.agent.reduceAgentMemoryOverhead";

        /// <summary>
        /// Property key for checking name of custom main class.
        /// </summary>
        public const String kAgentForceMainClassNamePropertyKey = "introscope.agent.customProcessName";

        /// <summary>
        /// How to name this process when its main java class cannot be determined
        /// </summary>
        public const String kAgentFallbackMainClassNamePropertyKey = "introscope.agent.defaultProcessName";
        /// <summary>
        /// The default for kAgentFallbackMainClassNamePropertyKey.
        /// </summary>
        public const String kDefaultAgentFallbackMainClassName = "UnknownProcess";

        public const String kAgentAutoNamingEnabledKey = "introscope.agent.agentAutoNamingEnabled";

        /// <summary>
        /// Auto-naming is off unless the property is set.
        /// </summary>
        public const Boolean kDefaultAutoNamingEnabled = false;

        public const String kAgentAutoNamingMaximumConnectionDelayInSeconds = "introscope.agent.agentAutoNamingMaximumConnectionDelayInSeconds";

        /// <summary>
        /// Default for kAgentAutoNamingMaximumConnectionDelayInSeconds: 120 seconds = 2 minutes.
        /// </summary>
        public const Int32 kDefaultAgentAutoNamingMaximumConnectionDelay = 120;

        public const String kAgentAutoRenamingIntervalInMinutes = "introscope.agent.agentAutoRenamingIntervalInMinutes";

        /// <summary>
        /// Default for kAgentAutoRenamingIntervalInMinutes: 10 minutes = 600 seconds.
        /// </summary>
        public const Int32 kDefaultAgentAutoRenamingInterval = 10;

        public const String kAgentNameSystemPropertyKey = "introscope.agent.agentNameSystemPropertyKey";

        /// <summary>
        /// Descriptive name to show in logs
        /// </summary>
        public const String kAgentNamePropertyKey = "introscope.agent.agentName";

        /// <summary>
        /// This string and kUnnamedAgentName are different values. A check for one does not catch
        /// the other.
        /// </summary>
        public const String kDefaultAgentName = "UnknownAgent";

        public const String kUnnamedAgentName = "UnnamedAgent";

        /// <summary>
        /// If the agent cannot connect due to unspecified reasons, re-try connecting by delaying this amount of time.  Value is in seconds.
        /// </summary>
        public const String kAgentReconnectDelayInSeconds = "introscope.agent.reconnectDelayInSeconds";

        /// <summary>
        /// The default priority is kAgentDefaultThreadPriority (2), declared static readonly, so
        /// unlike a const its value is read from this assembly at run time.
        /// </summary>
        public const String kAgentThreadPriorityPropertyKey = "introscope.agent.thread.all.priority";

        /// <summary>
        /// thread priorities on the sending side
        /// </summary>
        public static readonly Int32 kAgentDefaultThreadPriority = 2;

        /// <summary>
        /// If true, the total durations in aggregate tt spans will be shown.
        /// If false, the metric add-times from each of the trace components will be shown.
        /// <br></br>Values: {true, false} default: false
        /// </summary>
        /// <remarks> By default we no longer show the total duration.</remarks>
        public const String kShowTotalDuration= "introscope.workstation.transactiontracer.showTotalDuration";

        /// <summary>
        /// If true, the summation of durations from components in the trace will be shown.
        /// <br></br>Values: {true, false} default: false
        /// </summary>
        public const String kSumAllTraceComponents= "introscope.workstation.transactiontracer.showTotalDuration.sumAllTraceComponents";

        /// <summary>
        /// If true, transaction trace data is shown in root duration mode (for component count and the filter),
        /// otherwise, flat duration mode is used, essentially breaking correlation down 2 levels.
        /// <p> Example: ##### Transaction Trace Error: row doesn't show in the collector even with initial filter of just *.
        /// Normally when you see that you have to add "@" between other parts of the initial filter, indicating correlation to
        /// broken down to 2 level.
        /// </p> Default: false
        /// <br></br>Values: {true, false}
        /// <br></br>Note that the workstation must be restarted for changes to this property to take effect
        /// @see #kTransactionTraceComponentCountLimit
        /// @see Introscope_TheBook.book#workstation.propertiesfile.detail
        /// </summary>
        public const String kDeepCorrelation= "introscope.workstation.transactiontracer.deep.correlation";
        /// <summary>
        /// If true, show duration label will be in the micro second context. Otherwise milli second context is used
        /// <br></br>Values: {true, false} default: false
        /// </summary>
        public const String kShowMicroSecondLabel = "introscope.workstation.transactiontracer.enableMicroSecondFeature";

        /// <summary>
        /// Default is kDefaultDisableLogFileAutoNaming (false), so auto naming of log files stays
        /// on unless the property is set.
        /// </summary>
        public const String kAgentDisableLogFileAutoNamingKey = "introscope.agent.disableLogFileAutoNaming";

        public const Boolean kDefaultDisableLogFileAutoNaming = false;

        /// <summary>
        /// "ext.directory" and "extensions.directory" are two separate keys. A value stored under
        /// one is not seen through the other.
        /// </summary>
        public const String kAgentExtDirectoryPropertyKey = "introscope.agent.ext.directory";

        public const String kAgentExtensionDirectoryPropertyKey = "introscope.agent.extensions.directory";

        /// <summary>
        /// This is a display label, not a property key.
        /// </summary>
        public const String kAgentExtensionDirectoryPropertyMessage = "Agent Extensions Directory";

        public const String kAgentExtensionBundleLoadPropertyKey = "introscope.agent.extensions.bundles.load";

        public const String kAgentCommonDirectoryPropertyKey = "introscope.agent.common.directory";

        public const String kAgentJMXNamePrimaryKeysPropertyKey = "introscope.agent.jmx.name.primarykeys";

        public const String kAgentJMXNameJSR77PropertyKey = "introscope.agent.jmx.name.jsr77.disable";

        public const String kAgentJMXNameJSR77LegacyPropertyKey = "introscope.agent.jmx.name.jsr77.legacy.enable";

        public const String kAgentJMXAttributeIgnorePropertyKey = "introscope.agent.jmx.ignore.attributes";

        public const String kAgentJMXFilterPropertyKey = "introscope.agent.jmx.name.filter";

        public const String kAgentJMXRateCounterFilterPropertyKey = "introscope.agent.jmx.ratecounter.name.filter";

        /// <summary>
        /// The same "," as kArgumentPropertySplitter, held as a separate literal. Changing one does
        /// not change the other.
        /// </summary>
        public const String kAgentJMXPropertySeparator = ",";

        public const String kAgentJMXFilterNoSubStrMatchPropertyKey = "introscope.agent.jmx.filter.nosubstringmatch";

        /// <summary>
        /// Ends in ".", so a module name is appended directly. For example,
        /// "introscope.agent.pmi.enable." + "x" gives "introscope.agent.pmi.enable.x".
        /// kAgentPMIActivationKey is the same text without the trailing dot.
        /// </summary>
        public const String kAgentPMIModuleEnablingPrefix = "introscope.agent.pmi.enable.";



        /// <summary>
        /// Property that names the method to acquire UserID
        /// </summary>
        public const String kAgentTransactionTracerUserIDMethodPropertyKey = "introscope.agent.transactiontracer.userid.method";

        /// <summary>
        /// Property that names the key to acquire UserID
        /// </summary>
        public const String kAgentTransactionTracerUserIDKeyPropertyKey = "introscope.agent.transactiontracer.userid.key";

        /// <summary>
        /// Property that names the limit on the number of transaction traces sent per interval.
        /// </summary>
        public const String kAgentTransactionTracerReportingLimitConfigKey = "introscope.agent.transactiontracer.antifloodthreshold";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kAgentTransactionTracerClamp = "introscope.agent.ttClamp";

        /// <summary>
        /// Header names to checks for a match
        /// </summary>
        public const String kAgentTransactionTracerWatchedHttpRequestHeadersPropertyKey = "introscope.agent.transactiontracer.parameter.httprequest.headers";

        /// <summary>
        /// Parameter names to check for a match
        /// </summary>
        public const String kAgentTransactionTracerWatchedHttpRequestParametersPropertyKey = "introscope.agent.transactiontracer.parameter.httprequest.parameters";

        /// <summary>
        /// HttpRequest Attribute names to check for a match.
        /// </summary>
        public const String kAgentTransactionTracerWatchedHttpRequestAttributesPropertyKey = "introscope.agent.transactiontracer.parameter.httprequest.attributes";

        /// <summary>
        /// Http Session attribute names to check for a match
        /// </summary>
        public const String kAgentTransactionTracerWatchedHttpSessionAttributesPropertyKey = "introscope.agent.transactiontracer.parameter.httpsession.attributes";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kAgentTransactionTracerHttpSessionIdCapturePropertyKey = "introscope.agent.transactiontracer.parameter.capture.sessionid";

        /// <summary>
        /// sampling interval in seconds.  Smallest is 1 second.
        /// </summary>
        public const String kAgentTransactionTracerSamplingPeriodInSecondsConfigKey = "introscope.agent.transactiontracer.sampling.periodinseconds";
        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kAgentTransactionTracerRandomizedSamplingEnabledKey = "introscope.agent.transactiontracer.sampling.randomize";

        /// <summary>
        /// If true, transactions are traced selectively through the means of sampling.
        /// </summary>
        public const String kAgentTransactionTracerSamplingEnabledKey = "introscope.agent.transactiontracer.sampling.enabled";

        /// <summary>
        /// This is the number of traces that would be sampled per sampling interval.
        /// </summary>
        public const String kSamplingPerIntervalKey = "introscope.agent.transactiontracer.sampling.perinterval.count";

        /// <summary>
        /// Default for kSamplingPerIntervalKey: 1 trace per interval. With the 120-second default
        /// interval, that is at most 30 traces an hour.
        /// </summary>
        public const int kDefaultSamplingPerInterval = 1;

        /// <summary>
        /// Sampling interval in seconds.  Smallest is 1 second.
        /// </summary>
        public const String kSamplingIntervalDurationKey = "introscope.agent.transactiontracer.sampling.interval.seconds";

        /// <summary>
        /// This default is long (120L) while most numeric defaults here are Int32. A caller that
        /// stores it in an int needs an explicit cast.
        /// </summary>
        public const long kDefaultSamplingIntervalDuration = 120L;

        /// <summary>
        /// maximum number of components allowed in a single transaction before the TT has
        /// been abandoned.
        /// </summary>
        public const String kTransactionTraceComponentCountLimit = "introscope.agent.transactiontrace.componentCountClamp";

        /// <summary>
        /// The head filter limit (default 30) and the component count limit (default 5000) are
        /// separate keys with separate defaults.
        /// </summary>
        public const String kTransactionTraceHeadFilterLimit = "introscope.agent.transactiontrace.headFilterClamp";
        /// <summary>
        /// 5000 components per trace, per the summary of kTransactionTraceComponentCountLimit.
        /// </summary>
        public const int kTransactionTraceComponentCountDefaultLimit = 5000;
        public const int kTransactionTraceHeadFilterDefaultLimit = 30;
        /// <summary>
        /// A fixed count with no property key, so it cannot be overridden through configuration.
        /// </summary>
        public const int kTransactionTraceMaxHelpers = 16;

        /// <summary>
        /// Header names where the calling URL might need to be in
        /// </summary>
        public const String kAgentSyntheticTransactionTracerHeaderNamesPropertyKey = "introscope.agent.synthetic.header.names";

        /// <summary>
        /// User name given for synthetic
        /// </summary>
        public const String kAgentSyntheticTransactionTracerUserNamePropertyKey = "introscope.agent.synthetic.user.name";

        /// <summary>
        /// First class component for synthetic transactions
        /// </summary>
        public const String kAgentSyntheticTransactionTracerSyntheticNodeNamePropertyKey = "introscope.agent.synthetic.node.name";

        /// <summary>
        /// First class component name for nonsynthetic transactions
        /// </summary>
        public const String kAgentSyntheticTransactionTracerNonSyntheticNodeNamePropertyKey = "introscope.agent.non.synthetic.node.name";

        /// <summary>
        /// determines if debug mode is on or off
        /// </summary>
        public const String kAgentDebugModeActivationKey = "introscope.agent.debug.activate";

        /// <summary>
        /// Turns on the agent PMI code
        /// </summary>
        public const String kAgentPMIActivationKey = "introscope.agent.pmi.enable";

        /// <summary>
        /// Turns on the MBean server collecetion
        /// </summary>
        public const String kAgentJMXActivationKey = "introscope.agent.jmx.enable";

        /// <summary>
        /// Turns on name size checking.
        /// </summary>
        public const String kAgentJMXMaxPollDurationActivationKey = "introscope.agent.jmx.maxpollingduration.enable";

        /// <summary>
        /// Controls the high-level configuration of rate counter viewing
        /// </summary>
        public const String kAgentJMXRateCounterActivationKey = "introscope.agent.jmx.ratecounter.enable";

        /// <summary>
        /// If false, rate counters will be filtered from the agent profile.
        /// </summary>
        public const String kAgentJMXRateCounterResetActivationKey = "introscope.agent.jmx.ratecounter.reset.enable";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kAgentJMXCompositeDataActivationKey = "introscope.agent.jmx.compositedata.enable";

        /// <summary>
        /// Turns on the WebLogic Diagnostic Framework collection
        /// </summary>
        public const String kAgentWLDFActivationKey = "introscope.agent.wldf.enable";

        /// <summary>
        /// Turns on JRockit metrics collection
        /// </summary>
        public const String kAgentJRockitActivationKey = "introscope.agent.jrockit.enable";

        /// <summary>
        /// Turns off native memory sampling.  Normally, the jvm computes amount of native memory at
        /// gc events, which can cause latency problems with some apps.
        /// </summary>
        public const String kDisableAggregateCPUUtilization = "introscope.agent.disableAggregateCPUUtilization";

        /// <summary>
        /// Paired with kDisableAggregateCPUUtilization. The two are read from separate keys.
        /// </summary>
        public const String kDisableProcessCPUUtilization = "introscope.agent.disableProcessCPUUtilization";
        /// <summary>
        /// The default below is false, so this feature is off unless the property is set.
        /// </summary>
        public const String kAgentMetricExplosionTurnOn = "introscope.agent.metricAging.turnOn";
        public const Boolean kDefaultAgentMetricExplosionTurnOn = false;

        /// <summary>
        /// The key text must be matched character for character, including its spelling, in
        /// property files.
        /// </summary>
        public const String kAgentMetricExplosionOverride = "introscope.agent.metricAging.hidden.overrride.defaults";
        public const Boolean kDefaultAgentMetricExplosionOverride = false;

        /// <summary>
        /// number of milliseconds heartbeats last after last data report
        /// </summary>
        public const String kAgentMetricExplosionHeartbeatInteval = "introscope.agent.metricAging.heartbeatInterval";
        /// <summary>
        /// 24 * 60 * 60 = 86400, the number of seconds in a day. The low value below is 120, so the
        /// default is 720 times larger.
        /// </summary>
        public const Int32 kDefaultAgentMetricExplosionHeartbeatInterval = 24 * 60 * 60;                   //  second-minute-hours-day
        /// <summary>
        /// 120 is the lower alternative to the 86400 default above.
        /// </summary>
        public const Int32 kLowAgentMetricExplosionHeartbeatInterval = 120;                          //  2-minute heartbeats 


        /// <summary>
        /// Default is kDefaultAgentMetricExplosionDataChunk (500).
        /// </summary>
        public const String kAgentMetricExplosionDataChunk = "introscope.agent.metricAging.dataChunk";
        public const Int32 kDefaultAgentMetricExplosionDataChunk = 500;                                     // they don't ever come down.

        /// <summary>
        /// Despite the "Default" in its name, this holds a property key string, not a default
        /// value.
        /// </summary>
        public const String kDefaultAgentMetricExplosionExclusionList = "introscope.agent.metricAging.metricExclude.ignore";
        /// <summary>
        /// 180000 is the default for kAgentMetricExplosionTimeslices, declared just below.
        /// </summary>
        public const Int32 kDefaultAgentMetricExplosionTimeslices = 180000;
        /** the size of a heartbeat-free zone */
        public const String kAgentMetricExplosionTimeslices = "introscope.agent.metricAging.numberTimeslices";

        /// <summary>
        /// extension framework will check extensions for version compatiblity with the agent.  Set this
        /// to true to allow extensions to run for any agent version.
        /// </summary>
        public const String kAgentAllowExtensionsForAnyVersion = "introscope.agent.allowExtensionsForAnyVersion.enable";
        /// <summary>
        /// The default is true.
        /// </summary>
        public const Boolean kDefaultAllowExtensionsForAnyVersion = true;


        /// <summary>
        /// number of characters to keep in the sql statement.
        /// </summary>
        public const String kSQLAgentMaxNormalizedSQLLengthConfigKey= "introscope.agent.sqlagent.sql.maxlength";
        
        /// <summary>
        /// default maximum number of characters to report when normalizing the sql.
        /// </summary>
        public const Int32 kSQLAgentDefaultNormalizedMaxSQLLength = 990;

        /// <summary>
        /// Default is kSQLAgentDefaultParticipateInBlame (true).
        /// </summary>
        public const String kSQLAgentParticipateInBlameConfigKey= "introscope.agent.sqlagent.useblame";

        public const Boolean kSQLAgentDefaultParticipateInBlame = true;

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kSQLAgentNormalizerExtensionName = "introscope.agent.sqlagent.normalizer.extension";
        /// <summary>
        /// number of times to fail with a thrown exception in the normalizer before we turn it off.
        /// default is 5
        /// </summary>
        public const String kSQLAgentNormalizerExtensionErrorCount = "introscope.agent.sqlagent.normalizer.extension.errorCount";
        /// <summary>
        /// 5 thrown exceptions, per the summary of kSQLAgentNormalizerExtensionErrorCount.
        /// </summary>
        public const Int32 kSQLAgentDefaultNormalizerExtensionErrorCount = 5;

        /// <summary>
        /// In addition to using the SQL normalizer extension, also allow to run the predefined scheme.
        /// This property is only for the scheme written in properties file.. Custom written code will always run regardless of this setting
        /// Default is false, which means only the pre defined scheme should not be run, if SQL Normalizer extension is on.
        /// If SQL Normalizer is off, pre defined scheme will be run anyway
        /// </summary>
        public const String kSQLAgentNormalizerExtensionRunPredefinedScheme = "introscope.agent.sqlagent.normalizer.extension.runPredefinedScheme";
        /// <summary>
        /// false means the predefined scheme is skipped while the extension is on, per the summary
        /// above.
        /// </summary>
        public const Boolean kSQLAgentDefaultNormalizerExtRunPredefinedScheme = false;

        /// <summary>
        /// Request the database name be converted to lower-case.
        /// This will help work with applications that use different case in different places.
        /// The default is to not convert the case.
        /// </summary>
        public const String kSQLAgentToLowercaseDBName = "introscope.agent.sqlagent.toLowecaseDBName";
        /// <summary>
        /// false means the database name keeps its case by default.
        /// </summary>
        public const Boolean kSQLAgentDefaultToLowercaseDBName = false;

        /// <summary>
        /// Turn off all the metrics that come from the SQL Agent
        /// </summary>
        public const String kSQLAgentTurnOffMetricsKey = "introscope.agent.sqlagent.sql.turnoffmetrics";
        /// <summary>
        /// BooleanGlue is not a type that can be declared const, so these defaults are static
        /// readonly and are read at run time.
        /// </summary>
        public static readonly BooleanGlue kSQLAgentDefaultTurnOffMetrics = BooleanGlue.kFalse;

        /// <summary>
        /// Only report the ART metrics for SQL
        /// </summary>
        public const String kSQLAgentReportOnlyARTMetricKey = "introscope.agent.sqlagent.sql.artonly";
        public static readonly BooleanGlue kSQLAgentDefaultReportOnlyARTMetric = BooleanGlue.kFalse;

        /// <summary>
        /// Raw version of the SQL in the component name of the SQLAgent component
        /// </summary>
        public const String kSQLAgentRawSqlInTraceKey = "introscope.agent.sqlagent.sql.rawsql";
        /// <summary>
        /// The parameter keys that follow share the prefix "introscope.agent.sqlagent.sql.params".
        /// Each default sits next to its key.
        /// </summary>
        public const String kSQLAgentParamsInTraceKey = "introscope.agent.sqlagent.sql.params";
        public const String kSQLAgentParamsCountInTraceKey = "introscope.agent.sqlagent.sql.params.count";
        /// <summary>
        /// The default count for kSQLAgentParamsCountInTraceKey is 5. The name ends in "Key", but
        /// the value is an int, not a key.
        /// </summary>
        public const int kSQLAgentDefaultParamsCountInTraceKey = 5;
        public const String kSQLAgentParamsValueMaxLimitInTraceKey = "introscope.agent.sqlagent.sql.params.value.maxlimit";
        /// <summary>
        /// The default of 100 for kSQLAgentParamsValueMaxLimitInTraceKey is a number, despite the
        /// "Key" suffix.
        /// </summary>
        public const int kSQLAgentDefaultParamsValueMaxLimitInTraceKey= 100;
        public static readonly BooleanGlue kSQLAgentDefaultRawSqlInTrace = BooleanGlue.kFalse;
        public static readonly BooleanGlue kSQLAgentDefaultParamsInTrace = BooleanGlue.kFalse;

        /// <summary>
        /// Turn off recording of the SQL Agent from appearing in the trace
        /// </summary>
        public const String kSQLAgentTurnOffTraceKey = "introscope.agent.sqlagent.sql.turnofftrace";
        public static readonly BooleanGlue kSQLAgentDefaultTurnOffTrace = BooleanGlue.kFalse;

        /// <summary>
        /// Prefix for groups of properties and settings used to configure the SQL normalizer.
        /// <p> Default: "introscope.agent.sqlagent.normalizer.regex" </p>
        /// </summary>
        public const String kRegexGroupPrefix = "introscope.agent.sqlagent.normalizer.regex";

        /// <summary>
        /// Prefix for each set of properties defining a group of regular expressions.
        /// <p> Default: "introscope.agent.sqlagent.normalizer.regex.keys" </p>
        /// <p> Each group of regular expression properties will be given a name (key) for use when determining
        /// the order in which to execute the regular expressions it contains.
        /// </p>
        /// Example: <code>introscope.agent.sqlagent.normalizer.regex.keys=a,b,c,d,e </code>
        /// This will define 5 possible groups <code>introscope.agent.sqlagent.normalizer.regex.a,
        /// introscope.agent.sqlagent.normalizer.regex.b, introscope.agent.sqlagent.normalizer.regex.c,
        /// introscope.agent.sqlagent.normalizer.regex.d, introscope.agent.sqlagent.normalizer.regex.e</code>. The
        /// order of the list of keys determines the sequence of application of the regular expression groups,
        /// meaning that the regular expressions defined in group "a" would be applied before those defined in the
        /// group "b", and so on through group "e".
        /// </summary>
        public const String kRegexGroupKeys = "introscope.agent.sqlagent.normalizer.regex.keys";

        /// <summary>
        /// Property that directs the normalizer to stop matching on a regular expression if it encounters a failed match.
        /// <p> Default: "introscope.agent.sqlagent.normalizer.regex.matchFallThrough" </p>
        /// <p><code>introscope.agent.sqlagent.normalizer.regex="false"</code> directs the normalizer to stop matching
        /// and evaluate the next set of regular expressions.
        /// Setting the property value to <code>"true"</code> will make the normalizer continue to the end
        /// of its list of regular expressions, regardless of whether or not it hit an unsuccessful match.
        /// </p>
        /// </summary>
        public const String kRegexMatchFallThrough = "introscope.agent.sqlagent.normalizer.regex.matchFallThrough";

        /// <summary>
        /// These suffixes carry no leading dot. kPropSeparator is placed between parts. For
        /// example, kRegexGroupPrefix + "." + "a" + "." + "pattern" gives
        /// "introscope.agent.sqlagent.normalizer.regex.a.pattern".
        /// </summary>
        public const String kRegexCaseSensitiveSuffix = "caseSensitive";
        public const String kPatternMatchSuffix = "pattern";
        public const String kReplaceAllSuffix = "replaceAll";
        public const String kReplaceFormatSuffix = "replaceFormat";
        /// <summary>
        /// The single separator used to join the prefix, group key and suffix above.
        /// </summary>
        public const String kPropSeparator = ".";
        /// <summary>
        /// A plain integer code with no property key.
        /// </summary>
        public const int kSQLAgentComponent = 1;
        /// <summary>
        /// All three regex defaults are false: no fall-through, no replace-all, and
        /// case-insensitive matching.
        /// </summary>
        public static readonly BooleanGlue kSQLAgentDefaultRegexMatchFallThrough = BooleanGlue.kFalse;
        public static readonly BooleanGlue kSQLAgentDefaultRegexReplaceAll = BooleanGlue.kFalse;
        public static readonly BooleanGlue kSQLAgentDefaultRegexCaseSensitive = BooleanGlue.kFalse;


        // *********** Enterpise Manager configuration options **********
        /// <summary>
        /// when the PerfMon Monitor encounters and unrecoverable error, how much time
        /// to wait (ms) before checking again for availability.  Default is 10 minutes.
        /// </summary>
        public const String kServerDebugPingTimeDelayInMillisecondsKey = "introscope.enterprisemanager.debug.pingtime.delayInMilliseconds";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kServerDebugPerformBundlePermissionCheckPropertyKey = "introscope.enterprisemanager.managementModules.preflightCheck.enable";

        public const String kServerManagementModulesInvalidReferencesAsErrorsPropertyKey = "introscope.enterprisemanager.managementModules.invalid.references.as.errors";

        /// <summary>
        /// Invalid references are not treated as errors unless the property is set.
        /// </summary>
        public const Boolean kServerManagementModulesInvalidReferencesAsErrorsDefault = false;
        
        /// <summary>
        /// Tells the bundle keyed class loader whether it should allow bundle references to arrays to be modified beyond the effect of older, bug-prone versions of ArrayList and Vector. If set to true, the bundle class loader will take greater care in ensuring arrays are handled in bundle contents in a thread-safe manner.
        /// The default is "false," meaning prior behavior that handles array references in a way that is unsafe for multiple threads.
        /// </summary>
        public const String kBundleKeyedClassLoaderAllowarraymodify = "introscope.bundlekeyedclassloader.allowarraymodify";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kAppMetricBeanAllowCollectorAggregation = "introscope.AppMapMetrics.allowcollectorlevelaggregation";
        /// <summary>
        /// Default is kAppMapFeatureEnabledDefault (true), declared below.
        /// </summary>
        public const String kAppMapFeatureEnabledKey = "introscope.apm.feature.enabled";

        /// <summary>
        /// Default is kABAFeatureEnabledDefault (false).
        /// </summary>
        public const String kABAFeatureEnabledKey = "introscope.webview.analysisworkbench.enable";

        public const Boolean kABAFeatureEnabledDefault = false;

        public const Boolean kAppMapFeatureEnabledDefault = true;

        /// <summary>
        /// No default values are declared for the three pool size keys.
        /// </summary>
        public const String kAppMapEntityExecutorMaxpoolSizeProperty = "introscope.AppMapMetricsExecutorPool.maxsize";

        public const String kAppMapEntityExecutorMinpoolSizeProperty = "introscope.AppMapMetricsExecutorPool.minsize";

        public const String kAppMapEntityExecutorQueueSizeProperty = "introscope.AppMapMetricsExecutorPool.calculatorsize";

        /// <summary>
        /// Default is kTessFeatureEnabledDefault (true).
        /// </summary>
        public const String kTessFeatureEnabledKey = "introscope.enterprisemanager.tess.enabled";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kEnterpriseServerModeKey = "introscope.enterprisemanager.clustering.mode";

        public const Boolean kTessFeatureEnabledDefault = true;

        public const String kMaxMomsForCollectorProperty = "introscope.enterprisemanager.collector.mom.max";

        /// <summary>
        /// 1 is the default for kMaxMomsForCollectorProperty.
        /// </summary>
        public const Int32 kMaxMomsForCollectorDefault = 1;

        public const String kMaxCDVForCollectorProperty = "introscope.enterprisemanager.collector.cdv.max";

        /// <summary>
        /// 5 is the default for kMaxCDVForCollectorProperty.
        /// </summary>
        public const Int32 kMaxCDVForCollectorDefault = 5;

        /// <summary>
        /// the Locale language property for the Locale used with the database connection
        /// </summary>
        public const String kServerJDBCLocaleLanguagePropertyKey = "introscope.enterprisemanager.jdbc.locale.language";

        /// <summary>
        /// the Locale language property for the Locale used with the database connection
        /// </summary>
        public const String kServerJDBCLocaleRegionPropertyKey = "introscope.enterprisemanager.jdbc.locale.region";

        /// <summary>
        /// EM Queues messages and sends on an intervals bases, unless this is set to 'true', at which time, messages will be sent synchronously
        /// </summary>
        public const String kServerJDBCUseSynchronousPathway = "introscope.enterprisemanager.jdbc.synchronous";

        /// <summary>
        /// false keeps the queued path, per the summary of kServerJDBCUseSynchronousPathway.
        /// </summary>
        public const Boolean kServerJDBCUseSynchronousPathwayDefault = false;

        /// <summary>
        /// EM Queues messages and sends on an intervals bases, unless kServerJDBCUseSynchronousPathry is set true to
        /// then messages will be sent synchrounous.
        /// </summary>
        public const Int32 kDatabaseQueueControlDefaultUpperLimit = 153600;

        /// <summary>
        /// Indicates the %limit of the queue size setting
        /// </summary>
        public const String kDatabaseQueueSizeLimitValuePropertyKey = "introscope.enterprisemanager.database.recordingQueue.upperLimit.value";
   
        /// <summary>
        /// Name of the system record type properties file
        /// </summary>
        public const String kRecordTypeDefaultsFileName = "SystemDBRecordTypes.properties";

        /// <summary>
        /// Name of the custom record type properties file
        /// </summary>
        public const String kRecordTypeCustomFileName = "CustomDBRecordTypes.properties";

        /// <summary>
        /// Key of he property storing the agent regular expression
        /// </summary>
        public const String kProcessRegularExpressionsKey = "introscope.enterprisemanager.database.recordtypes.agentexpression";

        /// <summary>
        /// Key of he property storing the metric regular expression
        /// </summary>
        public const String kMetricRegularExpressionsKey = "introscope.enterprisemanager.database.recordtypes.metricexpression";

        /// <summary>
        /// Key of the property that stores the cast func for the table
        /// </summary>
        public const String kRecordTypesKey = "introscope.enterprisemanager.database.recordtypes.typestring";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kBaseliningEnabled = "introscope.enterprisemanager.application.overview.baselines";

        public const String kServerWorkstationApplicationOverviewEnabledProperty = "introscope.workstation.application.overview.enabled";

        /// <summary>
        /// default directory for flat files
        /// </summary>
        public const String kServerFlatFileDirectoryKey = "introscope.enterprisemanager.flatfile.homedir";

        /// <summary>
        /// file to use for output of collected data, this is also the default file name for the Historical Viewer
        /// </summary>
        public const String kServerFlatFileFilePrefixKey = "introscope.enterprisemanager.flatfile.collection";
        /// <summary>
        /// The "{0}" placeholder sits directly after the prefix, with no dot, and is meant for
        /// string.Format. For example, string.Format(key, "1") gives
        /// "introscope.enterprisemanager.flatfile.collection1.agentExpression". A literal "{" or
        /// "}" in a format argument is kept as written, but one added to the template itself would
        /// break Format.
        /// </summary>
        public static readonly String kServerFlatFileFileAgentExpressionPrefixKey = kServerFlatFileFilePrefixKey + "{0}" + ".agentExpression";
        public static readonly String kServerFlatFileFileMetricExpressionPrefixKey = kServerFlatFileFilePrefixKey + "{0}" + ".metricExpression";
        public static readonly String kServerFlatFileFileFrequencyInSecondsPrefixKey = kServerFlatFileFilePrefixKey + "{0}" + ".frequencyinseconds";

        /// <summary>
        /// 60 seconds, the flat-file frequency default.
        /// </summary>
        public const Int32 kServerFlatFileDefaultFrequencyInSeconds = 60;

        /// <summary>
        /// Joined with "{0}" and "." in the keys further down, so the suffixes here carry no dot of
        /// their own.
        /// </summary>
        public const String kServerDatabasePCPrefixKey = "introscope.enterprisemanager.database.collection";
        public const String kServerDatabasePCAgentExpressionSuffixKey = "agentExpression";
        public const String kServerDatabasePCMetricExpressionSuffixKey = "metricExpression";
        public const String kServerDatabasePCFrequencyInSecondsSuffixKey = "frequencyinseconds";
        /// <summary>
        /// 120 seconds, twice the flat-file default of 60.
        /// </summary>
        public const Int32 kDefaultServerDatabasePCFrequencyInSeconds = 120;

        /// <summary>
        /// Built from the prefix, "{0}", "." and a suffix. string.Format(key, "1") gives
        /// "introscope.enterprisemanager.database.collection1.agentExpression". Static readonly
        /// because the value is built by concatenation with a separately declared suffix.
        /// </summary>
        public static readonly String kServerDatabasePCAgentExpressionPrefixKey = kServerDatabasePCPrefixKey + "{0}" + "." + kServerDatabasePCAgentExpressionSuffixKey;
        public static readonly String kServerDatabasePCMetricExpressionPrefixKey = kServerDatabasePCPrefixKey + "{0}" + "." + kServerDatabasePCMetricExpressionSuffixKey;
        public static readonly String kServerDatabasePCFrequencyInSecondsPrefixKey = kServerDatabasePCPrefixKey + "{0}" + "." + kServerDatabasePCFrequencyInSecondsSuffixKey;


        /// <summary>
        /// maximum file length that the Enterprise Manager should write before trimming data
        /// backing older data up and creating new files
        /// </summary>
        public const String kServerFlatFileMaxLengthKey = "introscope.enterprisemanager.flatfile.maxFileLength";

        /// <summary>
        /// maximum file time that the Enterprise Manager should write before trimming data
        /// backing older data up and creating new files
        /// </summary>
        public const String kServerFlatFileMaxTimeKey = "introscope.enterprisemanager.flatfile.maxTimeInHours";

        /// <summary>
        /// Maximum number of subsequent error messages that will be logged to the server log file and to the
        /// <c>FlatFilePersistenceCollector</c> before the collector is shut down due to too many errors.
        /// </summary>
        public const String kServerFlatFileErrorLimitKey = "introscope.enterprisemanager.flatfile.logErrorLimit";

        /// <summary>
        /// Key to set the maximum number of prune data threads that will be active at any one time. These
        /// deal with project timeslice data on disk and pruning it back.
        /// </summary>
        public const String kServerFlatFileMaxArchiversKey = "introscope.enterprisemanager.flatfile.maxArchivers";

        /// <summary>
        /// Optional key to disable the GZip compression step when archiving flat-file data.
        /// <p> Use to debug issues with the archiving step.
        /// </p>
        /// Default: false
        /// </summary>
        public const String kServerFlatFileDisableCompressionKey = "introscope.enterprisemanager.flatfile.disableCompression";

        /// <summary>
        /// The default value for the maximum length of a data file, in megabytes.
        /// </summary>
        public const Int32 kServerFlatFileDefaultMaxLengthInMegabytes = 100;

        /// <summary>
        /// The default value for the maximum time in hours between archiving data files.
        ///
        /// If set to 0 (or minus values), this parameter is ignored.
        /// </summary>
        public const Int32 kServerFlatFileDefaultMaxTimeInHours = 0;

        /// <summary>
        /// defaults to 10 subsequent errors will be logged before we stop - always log the first error.
        /// </summary>
        public const Int32 kServerFlatFileDefaultLogErrorLimit = 10;

        /// <summary>
        /// The default number of threads used to prune data in the background.
        /// </summary>
        public const Int32 kServerFlatFileDefaultMaxArchivers = 5;

        /// <summary>
        /// Default is to not compress the files.
        /// </summary>
        public const Boolean kServerFlatFileDefaultDisableCompression = false;

        /// <summary>
        /// The default data directory for the flatfiles.
        /// </summary>
        public const String kServerFlatFileDefaultDir = "flatfiles";

        /// <summary>
        /// how often to poll in milliseconds for Hot Config. The default is 20 seconds.
        /// </summary>
        public const String kServerHotConfigPollingIntervalKey = "introscope.enterprisemanager.hotconfig.pollingInterval";

        /// <summary>
        /// "true" if Hot Config should be enabled. The default is "false".
        /// </summary>
        public const String kServerHotConfigEnabledKey = "introscope.enterprisemanager.hotconfig.enable";

        /// <summary>
        /// Enable Hot Failover. The default is "false".
        /// </summary>
        public const String kServerHotFailoverEnableKey = "introscope.enterprisemanager.failover.enable";

        /// <summary>
        /// Enterprise Manager should run in primary mode on startup. Otherwise, it will always start in
        /// secondary mode.
        /// </summary>
        public const String kServerHotFailoverPrimaryKey = "introscope.enterprisemanager.failover.primary";

        /// <summary>
        /// "true" if the secondary Enterprise Manager. The default is "false".
        /// </summary>
        public const String kServerHotFailoverSecondaryKey = "introscope.enterprisemanager.failover.secondary";


        /// <summary>
        /// Plain file names with no directory part. The directory they are resolved against is
        /// chosen by the caller.
        /// </summary>
        public const String kServerHotFailoverPrimaryLockFile = "primary_em.lck";
        public const String kServerHotFailoverSecondaryLockFile = "secondary_em.lck";

        /// <summary>
        /// number of seconds to wait for lock.
        /// </summary>
        public const String kServerHotFailoverIntervalKey = "introscope.enterprisemanager.failover.interval";
        /// <summary>
        /// Default for kServerHotFailoverIntervalKey: 120 seconds = 2 minutes.
        /// </summary>
        public const Int32 kServerDefaultHotFailoverInterval = 120;

        public const String kDefaultConsoleServerHostname = "localhost";
        /// <summary>
        /// A string, not an int. It has the same digits as kDefaultAgentServerTCPPort but is a
        /// separate literal.
        /// </summary>
        public const String kDefaultConsoleServerPortString = "5001";
        /// <summary>
        /// Used as a channel name. Appending it to kEnterpriseManagerServerSocketPortKeyPrefix
        /// gives "introscope.enterprisemanager.port.channel1".
        /// </summary>
        public const String kDefaultConsoleServerChannelString = "channel1";
        public const String kDefaultConsoleServerUserName = "Admin";
        /// <summary>
        /// kSecureConsoleServerChannelString and kDefaultConsoleServerChannelString must stay
        /// different if a channel's name is what tells secure from default.
        /// </summary>
        public const String kSecureConsoleServerChannelString = "channel2";



        /// <summary>
        /// The name begins with a capital K, unlike most members. Look it up by the exact name.
        /// </summary>
        public const String KAutoFillEnable = "introscope.enterprisemanager.workstation.rememberLogin"; // Checkbox for Auto-Fill username and ecnrypted password
        /// <summary>
        /// Held as the string "true", not as a Boolean.
        /// </summary>
        public const String KDefaultAutoFillEnable = "true";
        public const String kWorkstationLocalExtensionsKey = "introscope.workstation.local.extensions";
        public const String kGraphAntiAliasedKey = "introscope.workstation.graph.antialiased";
        public const String kWorkstationEnableMapMetricsKey = "introscope.workstation.enable.map.metrics";

        public const String kWorkstationEnableLocationMapMetricsKey = "introscope.workstation.enable.locationmap.metrics";

        public const String kWorkstationMapEnableAllPerspectivesKey = "introscope.enterprisemanager.appmap.perspectives.enabled";

        /// <summary>
        /// This property key is for enabling print feature in Application Map. The default value is true.
        /// </summary>
        public const String kWorkstationMapEnablePrintingKey = "introscope.workstation.map.printing.enabled";

        /// <summary>
        /// This property key is for enabling XML export feature in Application map. The default value is false.
        /// </summary>
        public const String kWorkstationMapEnableXMLExportKey = "introscope.workstation.map.xmlExport.enabled";

        /// <summary>
        /// This property key is for enabling QA automation support in Application map. The default value is false.
        /// </summary>
        public const String kWorkstationMapEnableQAAutomationSupportKey = "introscope.workstation.map.qaAutomation.enabled";

        // 60*20 is twenty minutes, five seconds is the time after adding an item to the clamp set
        // that a decision will be made.  This is to accomodate adding multiple items within a short
        // time frame.  The interval and clamp size are defined in the server profile.
        /// <summary>
        /// The set of nodes that are aware of instances that the workstation can control the clamp on.
        /// </summary>
        public const String kWorkstationLocationMapClamp = "introscope.workstation.locationmap.clamp";

        /// <summary>
        /// This is used as the initial Timeout Length to be used in Client-side, if a response for
        /// DeepDiagnosisFrame or ServletViewFrame does not arrive in specified time.
        /// </summary>
        public const String kWorkstationMapCatalystTimeoutInitial = "introscope.workstation.map.catalyst.timeout.initial";

        /// <summary>
        /// This is used as the normal Timeout Length to be used in Client-side, if a response for
        /// DeepDiagnosisFrame or ServletViewFrame does not arrive in specified time.
        /// </summary>
        public const String kWorkstationMapCatalystTimeout = "introscope.workstation.map.catalyst.timeout";

        /// <summary>
        /// This property key is for enabling export feature in Alert Thresholds. The default value is false.
        /// </summary>
        public const String kWorkstationAlertThresholdsEnableExportKey = "introscope.workstation.alertthresholds.export.enabled";

        /// <summary>
        /// IP address the EM should bind to, if not present, Enterprise Manager picks a default address.
        /// </summary>
        public const String kEnterpriseManagerBindAddress = "introscope.enterprisemanager.ipaddress";

        /// <summary>
        /// the fully qualified host name for the EM used to make WS Web connection for Case Explorer.
        /// </summary>
        public const String kEnterpriseManagerFullyQualifiedHostNameKey
            = "introscope.enterprisemanager.fullyQualifiedHostName";

        /// <summary>
        /// No default values are declared for the three channel keys.
        /// </summary>
        public const String kEnterpriseManagerEnabledChannelsKey = "introscope.enterprisemanager.enabled.channels";
        public const String kEnterpriseManagerDefaultChannelKey = "introscope.enterprisemanager.default.channel";
        public const String kEnterpriseManagerSecureChannelKey = "introscope.enterprisemanager.secure.channel";

        /// <summary>
        /// prefix on property to determine the socket factory for each channel
        /// </summary>
        public const String kEnterpriseManagerServerSocketFactoryKeyPrefix = "introscope.enterprisemanager.serversocketfactory.";

        /// <summary>
        /// prefix for property to determine the socket port for each channel
        /// </summary>
        public const String kEnterpriseManagerServerSocketPortKeyPrefix = "introscope.enterprisemanager.port.";

        /// <summary>
        /// Static readonly, unlike the const prefixes around it, so it is read at run time. All of
        /// these prefixes end in "." and take a channel name, for example
        /// "introscope.enterprisemanager.keystore." + "channel2".
        /// </summary>
        public static readonly String kEnterpriseManagerServerSocketIPAddressKeyPrefix = "introscope.enterprisemanager.ipaddress.";
        public const String kEnterpriseManagerServerSocketKeystorePrefix = "introscope.enterprisemanager.keystore.";
        public const String kEnterpriseManagerServerSocketKeyPasswordPrefix = "introscope.enterprisemanager.keypassword.";
        public const String kEnterpriseManagerServerSocketTruststorePrefix = "introscope.enterprisemanager.truststore.";
        public const String kEnterpriseManagerServerSocketTrustPasswordPrefix = "introscope.enterprisemanager.trustpassword.";
        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kEnterpriseManagerServerSocketNeedClientAuthPrefix = "introscope.enterprisemanager.needclientauth.";

        /// <summary>
        /// Prefix on property to disable cipher suites
        /// </summary>
        public const String kEnterpriseManagerServerSocketCipherSuitesPrefix = "introscope.enterprisemanager.ciphersuites.";


        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kDisableSwingAssertionsKey = "introscope.workstation.disableSwingAssertions";

        public const String kWorkstationHistoricalQueryHistoryLimitKey = "introscope.workstation.historical.query.history.limit";
        /// <summary>
        /// The limit default is held as the string "12", not a number, so a caller parses it.
        /// </summary>
        public const String kWorkstationDefaultHistoricalQueryHistoryLimitKey = "12";
        /// <summary>
        /// This prefix has no trailing dot, unlike the channel prefixes.
        /// kWorkstationDebugWindowEnabledKey begins with it plus ".window.enable".
        /// </summary>
        public const String kWorkstationDebugServicesKeyPrefix = "introscope.workstation.debug";
        public const String kWorkstationDebugWindowEnabledKey = "introscope.workstation.debug.window.enable";

        /// <summary>
        /// number of seconds to wait before timing out login for workstation 
        /// </summary>
        public const String kWorkstationLoginTimeoutKey = "introscope.workstation.login.timeout";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kWorkstationXMLEncoding = "introscope.workstation.xml.encoding";
        public const String kSystemLookAndFeel = "introscope.workstation.systemlookandfeel";

        /// <summary>
        /// Used as an HttpSession attribute name, not as a property key.
        /// </summary>
        public const String kSSOReleaseTokenOnLogoutSessionAttributeKey = "introscope.webview.sso.release.token.on.logout"; // this is the javax.servlet.http.HttpSession key
        /// <summary>
        /// Paired with the marker value "true" on the next line.
        /// </summary>
        public const String kSSOTriedRequestAttributeKey = "introscope.webview.tried.sso.marker";
        /// <summary>
        /// Stored as a string. A comparison against it is a string comparison.
        /// </summary>
        public const String kSSOTriedRequestAttribute = "true";
        /// <summary>
        /// Plain static fields, neither const nor readonly, so any code can reassign them at run
        /// time. Readers see the current value, not the one written here.
        /// </summary>
        public static String kCAMelsabexSSOCookieName = "CAMelsabex"; // a static default cookie name
        public static String kSiteMinderSSOCookieName = "SMSESSION"; // siteminder site via cookies
        public static String kSiteMinderSSOUserName = "SM_USER"; // the name of the header that contains the authenticated user
        public static String kCASaaSPlatformSSOUserHeader = "personid"; // the name of the header that contains the authenticated user
        /// <summary>
        /// Holds the same text as kSiteMinderSSOCookieName but is a separate field. Reassigning one
        /// leaves the other unchanged.
        /// </summary>
        public static String kCASaaSPlatformSSOSessionHeader = "SMSESSION";

        /// <summary>
        /// Also assignable at run time.
        /// </summary>
        public static String kCASAASSSOAuthenticationFlag = "SAASSSO_isAuthenticated";
        /// <summary>
        /// const, unlike the mutable SSO fields above, so it is fixed at compile time.
        /// </summary>
        public const String kCaApmCookieName = "CA-APM";
        public const String kMaintainSession = "CAAPM_MAINTAIN_SESSION";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kServerEnterpriseManagerName = "introscope.enterprisemanager.name";

        /// <summary>
        /// The key is split across two lines. The value is the concatenated literal.
        /// </summary>
        public const String kServerEnterpriseManagerAvailableProcessors =
            "introscope.enterprisemanager.availableprocessors";

        public const String kServerWorkstationTransactionViewerAllowMultipleSelection =
            "introscope.enterprisemanager.workstation.transactionviewer.allow.multiple.selection";

        /// <summary>
        /// Multiple selection is off unless the property is set.
        /// </summary>
        public const Boolean kServerWorkstationTransactionViewerAllowMultipleSelectionDefault = false;

        /// <summary>
        /// number of data points to cache in memory, the value can be based on length of time data is stored
        /// in memory multipled by the number of metrics
        /// </summary>
        public const String kServerAgentMetricCountLimitKey = "introscope.enterprisemanager.agent.metrics.limit";

        /// <summary>
        /// The default for kServerAgentMetricCountLimitKey.
        /// </summary>
        public const Int32 kServerDefaultAgentMetricCountLimit = 120000;

        public const String kServerLiveMetricCountLimitKey = "introscope.enterprisemanager.metrics.live.limit";
        /// <summary>
        /// 500000 live metrics, about 4.2 times the agent metric default of 120000.
        /// </summary>
        public const Int32 kServerDefaultLiveMetricCountLimit = 500000;

        /// <summary>
        /// Static readonly alias of kAgentMetricClamp, so its value is
        /// "introscope.agent.metricClamp". It follows that key when this assembly is rebuilt.
        /// </summary>
        public static readonly String kAgentMetricCountLimitKey = kAgentMetricClamp; // used by agent to set up its internal clamp workers.

        /// <summary>
        /// 16*60 elements of 10 metrics, up to 16 hours with a five second ritual resolution
        /// </summary>
        public const Int32 kDefaultAgentMetricCountLimit = 5000;
        /// <summary>
        /// This metric is now enforced by the EM to force coarser metrics intervals as the metrics get older and older.
        /// </summary>
        public const Int32 kMinAgentMetricCountLimit = 1000;

        /// <summary>
        /// number of internal, historical data samples
        /// </summary>
        public const String kServerHistoricalMetricCountLimitKey = "introscope.enterprisemanager.metrics.historical.limit";
        /// <summary>
        /// 1200000 is ten times kServerDefaultAgentMetricCountLimit (120000).
        /// </summary>
        public const Int32 kServerDefaultHistoricalMetricCountLimit = 1200000;

        /// <summary>
        /// upper limit on the number of historical data points to return from a historical query.
        /// The Workstation will truncate the data, which means that different Workstations will
        /// not all show the same data.  It will truncate the last data point, and only truncate one data stream (the last).
        /// Cannot be more than kServerDefaultHistoricalMetricCountLimit.
        /// the default no longer limits the number of data points.  Too many don't fit in memory anyway.
        /// </summary>
        public const String kServerQueryMetricCountLimitKey = "introscope.enterprisemanager.query.datapointlimit";
        /// <summary>
        /// 0 is the default. Per the summary above, the default no longer limits data points.
        /// </summary>
        public const Int32 kServerQueryMetricCountLimit = 0;

        /// <summary>
        /// upper limit on the number of historical data points to return from a historical query.
        /// The Workstation will truncate the data, which means that different Workstations will
        /// not all show the same data.  It will truncate the last data point, and only truncate one data stream (the last).
        /// Cannot be more than kServerDefaultHistoricalMetricCountLimit.
        /// the default no longer limits the number of data points.  Too many don't fit in memory anyway.
        /// </summary>
        public const String kServerQueryMetricCountLimitReturnedKey = "introscope.enterprisemanager.query.returneddatapointlimit";

        /// <summary>
        /// Also defaults to 0, like kServerQueryMetricCountLimit. The two keys are read separately.
        /// </summary>
        public const Int32 kServerQueryMetricCountLimitReturned = 0;

        public const String kServerHistoricalMetricBytesLimitKey = "introscope.enterprisemanager.query.maxtransferbytes";

        /// <summary>
        /// The default is 0.
        /// </summary>
        public const Int32 kServerHistoricalMetricBytesLimit = 0;

        public const String kServerHistoricalMetricBatchingBytesLimitKey = "introscope.enterprisemanager.query.max.batching.bytes.limit";

        /// <summary>
        /// The batching byte limit is 222000 bytes. The global limit of 2220000 below is exactly
        /// ten times that.
        /// </summary>
        public const Int32 kServerHistoricalMetricBatchingBytesLimit = 222000;
        public const String kServerHistoricalMetricBatchingCountLimitKey = "introscope.enterprisemanager.query.max.batching.count.limit";

        /// <summary>
        /// A default of 100 items per batch.
        /// </summary>
        public const Int32 kServerHistoricalMetricBatchingCountLimit = 100;
        public const String kServerHistoricalMetricBatchingGlobalBytesLimitKey = "introscope.enterprisemanager.query.max.batching.global.bytes.limit";

        /// <summary>
        /// 2220000 = 10 × kServerHistoricalMetricBatchingBytesLimit. If one is changed, the other
        /// is not adjusted with it.
        /// </summary>
        public const Int32 kServerHistoricalMetricBatchingGlobalBytesLimit = 2220000;
        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kServerWorkstationUseSimpleAlertLightsPropertyKey = "introscope.enterprisemanager.workstation.useSimpleAlertLights";

        /// <summary>
        /// limit the number of metrics a workstation can have on a report
        /// </summary>
        public const String kServerWorkstationViewerMetricLimitPropertyKey = "introscope.enterprisemanager.workstation.viewerMetricLimit";

        /// <summary>
        /// The metric limit is 100 and the event limit below is 500.
        /// </summary>
        public const Int32 kServerDefaultWorkstationViewerMetricLimit = 100;

        /// <summary>
        /// limit the number of events a workstation can have on a report
        /// </summary>
        public const String kServerWorkstationViewerEventLimitPropertyKey = "introscope.enterprisemanager.workstation.viewerEventLimit";

        public const Int32 kServerDefaultWorkstationViewerEventLimit = 500;

        /// <summary>
        /// A Boolean property that can be configured. When set to true no system.logs will be
        /// logged in EM log file. Clients can configure this property as per thier requirement in order to  prevent
        /// forcible thread shutdown if large amout of data is spewed on system.logs.
        /// </summary>
        /// <seealso cref="com.melsabex.introscope.server.enterprisemanager.agentmanager.AgentLogMessageManagerImpl#logSystemLog"/>
        public const String kServerAgentManagerDropSystemLogsKey = "introscope.enterprisemanager.dropSystemLogs";

        /// <summary>
        /// A Boolean property which if set to true tells how many metric imrements were done
        /// in each MAX metric Clamp interval and EM console is brought down.
        ///
        /// This is useful when we need to get details of certain metrics which are reported on Default map from many agents on EM.
        /// </summary>
        public const String kServerAgentManagerShowMetricCountKey = "introscope.enterprisemanager.showMetricCount";

        /// <summary>
        /// Default is kServerWorkstationDisableSecureConnectionDefaultValue (false).
        /// </summary>
        public const String kServerWorkstationDisableSecureConnectionPropertyKey = "introscope.enterprisemanager.workstation.disableSecureConnection";

        /// <summary>
        /// if secure connection is disabled in ini file, Workstation will distroy any attemp to
        /// connect to the channel that has secure socket factory.
        /// </summary>
        public const Boolean kServerWorkstationDisableSecureConnectionDefaultValue = false;

        /// <summary>
        /// if that optional property is enabled in ini file, Workstation login can accept a port
        /// string which consists - hosts and ports pairs - e.g: host1:5005,host2:5004
        ///
        /// this socket factory argument override the socket factory that is still defined in profile
        ///
        /// NOTE that the enterprise will still control which sockets are activated.  So, if  a port is meant
        /// for a secure factory,
        /// </summary>
        public const String kServerWorkstationListenerPortPropertyKey = "introscope.enterprisemanager.workstation.connection.port";

        /// <summary>
        /// if that optional property is enabled in ini file, Workstation login can accept a channel
        /// name for configuration.
        /// </summary>
        public const String kServerWorkstationListenerChannelPropertyKey = "introscope.enterprisemanager.workstation.connection.channel";
        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kServerAgentListenerTransportPropertyKey = "introscope.enterprisemanager.agentlistener.transport";

        /// <summary>
        /// Enterprise Manager writes heap sizes to the log (runtime.totalMemory and runtime.freeMemory).
        /// Set this property to "false" to lower noise in the log file.
        /// </summary>
        public const String kServerDisplayStartupHeapSizesPropertyKey = "introscope.enterprisemanager.displayStartupHeapSizes";

        /// <summary>
        /// Duration in Minutes for how long we wait to unmountly a related agent.
        /// </summary>
        public const String kServerAutoUnmountDelayInMinutesPropertyKey = "introscope.enterprisemanager.autoUnmountDelayInMinutes";

        /// <summary>
        /// Default is kEMAuthenticationTimeoutDefaultInSeconds (60), declared further down.
        /// </summary>
        public const String kEMAuthenticationTimeoutInSecondsPropertyKey = "introscope.enterprisemanager.AuthenticationTimeoutInSeconds";

        /// <summary>
        /// Time period in minutes for how long do we preserve the alert metricts in Workstation.
        /// </summary> 
        public const String kServerAutoAlertMetricPurgePeriodInMinutesPropertyKey = "introscope.enterprisemanager.alertMetricPurgePeriodInMinutes";

        /// <summary>
        /// 8 minutes = 480 seconds.
        /// </summary>
        public const Int32 kDefaultAlertMetricPurgePeriodInMinutes = 8;

        /// <summary>
        /// Enterprise manager purges away metrics based on world view path. This config decides
        /// the default behaviour.
        /// If the list is null, then default is FolderListPurge; else we make sure
        /// that mandatory metrics are re-invented and MetricListPurge logic is used.
        /// </summary>
        public const String kServerAutoAlertMetricPurgeAgentFoldersKey = "introscope.enterprisemanager.alertMetricPurgeAgentFolders";

        /// <summary>
        /// Default is to allow all the alerting agent folders to be purged.
        /// </summary>
        public const String kDefaultAlertMetricPurgeAgentFolders
            = "";

        /// <summary>
        /// For Alert Metric Purging, AppAndMachineHealth, z/OS Metrics|Alerts and
        /// quickalert metric paths are mandatory and will be appended to the
        /// system decision about what gets purged.
        /// </summary>
        public const String kMandatoryAlertMetricPurgeAgentFolders
            = "Cross-Enterprise,z/OS Metrics|Alerts,CICS Regions,MQ Queue Managers";

        /// <summary>
        /// Default is kDefaultTransactionMetricPurgePeriodInMinutes (15 minutes = 900 seconds).
        /// </summary>
        public const String kServerAutoTransactionMetricPurgePeriodInMinutesPropertyKey = "introscope.enterprisemanager.transactionMetricPurgePeriodInMinutes";

        public const Int32 kDefaultTransactionMetricPurgePeriodInMinutes = 15;

        /// <summary>
        /// Paired with the mandatory folder list below. Per the summaries in this block, the
        /// mandatory folders are added to whatever the property names.
        /// </summary>
        public const String kServerAutoTransactionMetricPurgeAgentFoldersKey = "introscope.enterprisemanager.transactionMetricPurgeAgentFolders";

        /// <summary>
        /// Default is to allow all the transaction trace root metric agents
        /// folders to be purged.
        /// </summary>
        public const String kDefaultTransactionMetricPurgeAgentFolders
            = "";

        /// <summary>
        /// For Alert Workstation, Degradation analysis metric paths
        /// wont be purged. This seems to be a regression from 8.2 onwards for
        /// Transaction Trace Metrics.
        /// </summary>
        public const String kMandatoryTransactionMetricPurgeAgentFolders
            = "Cross-Enterprise,z/OS Metrics|Degradation Delay Analysis";

        /// <summary>
        /// when memory cache retrieves metrics, if this is true, it will replace the last data point with data from the archiver
        /// </summary>
        public const String kServerAugmentMemoryCacheKey = "introscope.enterprisemanager.memoryCache.augment";
        /// <summary>
        /// Ends in ".". Used as a prefix to pick out "log4j." properties.
        /// </summary>
        public const String kServerLog4JPrefix = "log4j.";

        // clustering properties
        public const String ClusteringIdentifierKey="introscope.enterprisemanager.clustering.collector.identifier";
        /// <summary>
        /// The clustering keys that follow are written with no spaces around "=", but are ordinary
        /// consts like the rest.
        /// </summary>
        public const String ClusteringCollectorEnabledKey="introscope.enterprisemanager.clustering.collector.enable";
        public const String ClusteringManagerEnabledKey="introscope.enterprisemanager.clustering.manager.enable";
        /// <summary>
        /// Ends in "." while the suffixes below have no dot. A joiner places the login id, then a
        /// dot, then a suffix.
        /// </summary>
        public const String ClusteringLoginKeyPrefix="introscope.enterprisemanager.clustering.login.";
        public const String ClusteringHostSuffix="host";
        public const String ClusteringPortSuffix="port";
        public const String ClusteringPublicKeySuffix="publickey";
        public const String ClusteringWeightSuffix="weight";

        /// <summary>
        /// Begins with "_", unlike the dotted property keys, so it does not share their namespace.
        /// </summary>
        public const String APMExternalHost= "_APMExternalHost";
        public const String kAPMSaaSExternalHostPropertyKey = "introscope.enterprisemanager.clustering.external.host";


        /// <summary>
        /// Default is kServerDefaultMaxConcurrentActions (5).
        /// </summary>
        public const String kServerMaxConcurrentActionsPropertyKey = "introscope.enterprisemanager.maxConcurrentActions";
        public const Int32 kServerDefaultMaxConcurrentActions = 5;

        /// <summary>
        /// 20 minutes
        /// </summary>
        public const Int32 kServerAgentLIstenerDefaultTCPSocketReadTimeout = 1200000;

        /// <summary>
        /// 60 minutes = 1 hour. The default for kServerAutoUnmountDelayInMinutesPropertyKey.
        /// </summary>
        public const Int32 kServerAutoUnmountDefaultDelayInMinutes = 60;

        /// <summary>
        /// A fixed size with no property key.
        /// </summary>
        public const Int32 kIntroscopeSpeculativeCacheSize = 32;
        /**
         * Default for {@link #kEMAuthenticationTimeoutInSecondsPropertyKey}.
         */
        public const Int32 kEMAuthenticationTimeoutDefaultInSeconds = 60;

        /// <summary>
        /// if true, then there will be no prompt for UnMountAgent confirmation on Workstation
        /// </summary>
        public const String kServerDisableInteractiveMode = "introscope.enterprisemanager.disableInteractiveMode";

        /// <summary>
        /// define as true if you wish to disable shutting down the workstation
        /// </summary>
        public const String kDisableWorkstationShutdown = "introscope.enterprisemanager.disableWorkstationShutdown";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kServerForgePrepopulatedSpeculativeCache = "introscope.enterprisemanager.debug.speculativeCache.prepopulate";

        /// <summary>
        /// To Turn on SNMP functionality. Use the Return Code given by the Enterprise Manager if you do not
        /// have a value set on this property.
        /// </summary>
        public const String kServerSnmpEnable = "introscope.enterprisemanager.snmp.enable";

        /// <summary>
        /// Port to be used by EM SNMP agent to receive the SNMP messages.
        /// </summary>
        public const String kServerSnmpAgentPort = "introscope.enterprisemanager.snmp.agent.port";

        /// <summary>
        /// Property to Turn on/off the SNMP NotificationSources.
        /// </summary>
        public const String kServerSnmpNotificationEnable = "introscope.enterprisemanager.snmp.notification.enable";

        /// <summary>
        /// Port of the SNMP-trap manager.
        /// </summary>
        public const String kServerSnmpTargetPort = "introscope.agent.enterprisemanager.snmp.target.port";

        /// <summary>
        /// Host-Name/IP of remote host running the SNMP-trap manager.
        /// </summary>
        public const String kServerSnmpTargetHost = "introscope.agent.enterprisemanager.snmp.target.host";

        /// <summary>
        /// No default value is declared here.
        /// </summary>
        public const String kServerSnmpTargetCommunity = "introscope.agent.enterprisemanager.snmp.target.community";

        /// <summary>
        /// Property to enable load balancing in the Enterprise manager
        /// </summary>
        public const String kLoadBalancingEnabled = "introscope.enterprisemanager.loadbalancer.enable";

        /// <summary>
        /// Load balancing is on unless the property is set.
        /// </summary>
        public const Boolean kLoadBalancingEnabledDefault = true;
        /// <summary>
        /// A file name. The "0.1" in it is part of the literal name.
        /// </summary>
        public const String kLoadBalancingXsdFileName = "loadbalancing0.1.xsd";

        /// <summary>
        /// Load Balancing threshold
        /// </summary>
        public const String kServerLoadBalancingThreshold = "introscope.enterprisemanager.loadbalancing.threshold";

        /// <summary>
        /// The default for kServerLoadBalancingThreshold.
        /// </summary>
        public const Int32 kDefaultServerLoadBalancingThreshold = 20000;
        /// <summary>
        /// Load Balancing Interval
        /// </summary>
        public const String kServerLoadBalancingInterval = "introscope.enterprisemanager.loadbalancing.interval";

        /// <summary>
        /// The default is 600 seconds = 10 minutes. It sits above the minimum of 120 on the next
        /// declared value, and a configured value lower than that minimum is below the bound this
        /// class declares.
        /// </summary>
        public const Int32 kDefaultServerLoadBalancingInterval = 600;
        
        public const Int32 kMinServerLoadBalancingInterval = 120;
        
        /// <summary>
        /// StayWithHistoricalCollector
        /// </summary>
        public const String kStayWithHistoricalCollector = "introscope.enterprisemanager.loadbalancing.staywithhistoricalcollector";
        /// <summary>
        /// A const may refer to a const declared below it, so this is "notoverloaded" regardless of
        /// order.
        /// </summary>
        public const String kDefaultStayWithHistoricalCollector = kStayWithHistoricalCollector_notoverloaded;
        /// <summary>
        /// The three accepted words are lower-case strings. An ordinal comparison will not match
        /// other casings.
        /// </summary>
        public const String kStayWithHistoricalCollector_always = "always";
        public const String kStayWithHistoricalCollector_notoverloaded = "notoverloaded";
        public const String kStayWithHistoricalCollector_rarely = "rarely";

        /// <summary>
        /// StayWithHistoricalCollector Delay, in seconds
        /// </summary>
        public const String kServerLoadBalancingStartDelay = "introscope.enterprisemanager.loadbalancing.startdelay";

        /// <summary>
        /// 120 seconds is the general start delay. The "_always" variant is 300 seconds, 2.5 times
        /// longer.
        /// </summary>
        public const Int32 kDefaultServerLoadBalancingStartDelay = 120;
        public const Int32 kDefaultServerLoadBalancingStartDelay_always = 300;

        public const String kAgentAllowPolicy = "introscope.apm.agentcontrol.agent.allowed";

        /// <summary>
        /// The default for kAgentAllowPolicy.
        /// </summary>
        public const Boolean kDefaultAgentAllowPolicy = true;
        public const String kOverwriteXMLPolicy = "introscope.apm.agentcontrol.overwritexml";

        public const Boolean kDefaultOverwriteXMLPolicy =  true;

        public const String kEMListLookupPolicy = "introscope.apm.agentcontrol.agent.emlistlookup.enable";

        public const Boolean kDefaultEMListLookupPolicy =  true;
        public const String kMaximumDisallowedAgents = "introscope.enterprisemanager.agent.disallowed.connection.limit";
        /// <summary>
        /// The default for kMaximumDisallowedAgents is 0.
        /// </summary>
        public const Int32 kDefaultMaximumDisallowedAgents = 0;

        public const String kAgentReconnectWaitPolicy = "introscope.apm.agentcontrol.agent.reconnect.wait";
        /// <summary>
        /// 45 is the default for kAgentReconnectWaitPolicy. It is separate from
        /// kAgentReconnectDefaultDelayInSeconds (15).
        /// </summary>
        public const Int32 kDefaultAgentReconnectWaitTime = 45;

        public const String kAgentControlEnable = "introscope.apm.agentcontrol.enable";
        /// <summary>
        /// Agent control is on by default, but its CLW variant below is off by default.
        /// </summary>
        public const Boolean kDefaultAgentControlEnable = true;

        public const String kAgentControlCLWEnable = "introscope.apm.agentcontrol.clw.enable";
        public const Boolean kDefaultAgentControlCLWEnable = false;

        public const String kServerJavaScriptsDir = "introscope.enterprisemanager.javascript.dir";

        public const String kServerJavaScriptPollingInterval = "introscope.enterprisemanager.javascript.refresh";
        /// <summary>
        /// The default for kServerJavaScriptPollingInterval is 60.
        /// </summary>
        public const Int32 kServerDefaultJavaScriptsPollingInterval = 60;
        public const String kServerJavaScriptHotDeployCollectorsEnable= "introscope.enterprisemanager.javascript.hotdeploy.collectors.enable";
        /// <summary>
        /// The default for kServerJavaScriptHotDeployCollectorsEnable.
        /// </summary>
        public const Boolean kServerDefaultJavaScriptHotDeployEnable = true;
        public const String kServerJavaScriptInternalConfigFilename = "JavaScriptCalculatorsMOM.properties";

        public const String kNumberOfElementsInDataCache = "introscope.enterprisemanager.memoryCache.elements";
        /// <summary>
        /// 11520 = 16 × 720. It is the limit for kNumberOfElementsInDataCache.
        /// </summary>
        public const Int32 kMaximumNumberOfCachedElements = 11520; // this is because the ritual max size is 11520

        public const String kMetricShutoffConfigurationFilename= "MetricShutoffConfiguration.xml";




        /// <summary>
        /// This key uses the "com.melsabex.introscope." prefix rather than "introscope.".
        /// </summary>
        public const String kIntroscopeInstallationDirectoryKey = "com.melsabex.introscope.installPath";

        public const String kEMPropertiesPathKey = "com.melsabex.introscope.em.properties";

        /// <summary>
        /// default name of Enterprise Manager properties file, used by EM and Historical Viewer
        /// </summary>
        public const String kEMPropertiesFileName = "IntroscopeEnterpriseManager.properties";

        /// <summary>
        /// Set once, when the type is first initialised, from
        /// SystemGlue.getProperty("file.separator"). Unlike kDefaultStorageDbFile, which uses
        /// Path.DirectorySeparatorChar, this value depends on what that call returns.
        /// </summary>
        public static readonly String sFileSeparator = SystemGlue.getProperty("file.separator");

        public const String kProviders = "introscope.enterprisemanager.authentication.providers";

        public const String kPluginLabel = "introscope.enterprisemanager.authentication.extensionName";

        public const String kControlFlag = "introscope.enterprisemanager.authentication.controlFlag";

        public const String kConfigFile = "introscope.enterprisemanager.authentication.configFile";

        /// <summary>
        /// The four authentication defaults below pair with the keys kProviders, kPluginLabel,
        /// kControlFlag and kConfigFile, in that order.
        /// </summary>
        public const String kDefaultProvider = "local";

        public const String kDefaultPluginLabel = "Melsabex-Local";

        /// <summary>
        /// An upper-case word. A comparison made with an ordinal match needs the same case.
        /// </summary>
        public const String kDefaultControlFlag = "REQUIRED";

        public const String kDefaultConfigFile = "LocalAuthenticationPlugIn.properties";

        public const String kIntroscopeLoadBalancingFileName="loadbalancing.xml";

        /// <summary>
        /// A package name held as a string. Moving the package does not update it.
        /// </summary>
        public const String kLoadBalancingXMLBindingPackage = "com.melsabex.introscope.server.beans.loadbalancer.binding";
        public const String kIntroscopeRealmFileName = "realms.xml";

        public const String kIntroscopeLocalUsersFileName  = "users.xml";

        public const String kIntroscopeDomainsFileName  = "domains.xml";

       public const String kIntroscopeServerFileName  = "server.xml";

        public const String kIntroscopeServerWebViewUserNameDefault  = "MelsabexWebView";
        public const String kIntroscopeServerMOMUserName  = "MelsabexMOM";
        public const String kIntroscopeServerWebViewDisabledPropertyKey = "introscope.enterprisemanager.webview.disableLogin";
        /// <summary>
        /// Web view login stays enabled unless the property is set.
        /// </summary>
        public const Boolean kIntroscopeServerWebViewDisabledDefault = false;

        /// <summary>
        ///  the Default User login information for Web View.  Not supposed to be used for clients to write to $INTROSCOPE_HOME/config/users.xml in clear-text for WebView ($INTROSCOPE_HOME is often defined as "Introscope")
        /// </summary>
        public const String kIntroscopeServerWebViewPasswordDefault  = "<WEBVIEW_DEFAULT_PASSWORD>";

        public const String kIntroscopeServerBlankPassword  = "<BLANK_PASSWORD_PLACEHOLDER>";

        public const String kIntroscopeMOMPassword = "<MOM_PASSWORD>";

        /// <summary>
        /// A verbatim literal with no escapes, so the @ changes nothing here.
        /// </summary>
        public const String kMelsabexDirectoryName = @"melsabex";

        public const String kConfigDirectoryKey = "introscope.enterprisemanager.directory.config";

        /// <summary>
        /// Used as the fallback when kConfigDirectoryKey is not set.
        /// </summary>
        public const String kDefaultConfigDirectory = "config";

        /// <summary>
        /// The values are not contiguous: 7 and 23 are skipped. The values themselves are compiled
        /// into callers, so renumbering changes what callers compiled earlier pass in.
        /// </summary>
        public const Int32 kInstallRootDirectory = 0;
        public const Int32 kInstallBinaryDirectory = 1;
        public const Int32 kInstallLibraryDirectory = 2;
        public const Int32 kInstallHelpDirectory = 3;
        public const Int32 kInstallHelpCompilerDirectory = 4;
        public const Int32 kInstallHelpConsoleDirectory = 5;
        public const Int32 kInstallConfigurationDirectory = 6;
        public const Int32 kInstallConfigBundlesDirectory = 8;
        public const Int32 kInstallConfigBundlesBackupDirectory = 9;
        public const Int32 kInstallConfigInternalDirectory = 10;
        public const Int32 kInstallConfigInternalLogsDirectory = 11;
        public const Int32 kInstallConfigInternalConsoleDirectory = 12;
        public const Int32 kInstallConfigShutoffDirectory = 13;
        public const Int32 kInstallExamplesDirectory = 14;
        public const Int32 kInstallLicenseDirectory = 15;
        public const Int32 kInstallConfigSystemDirectivesDirectory = 16;
        public const Int32 kInstallConfigCustomDirectivesDirectory = 17;
        public const Int32 kInstallConfigInternalServerSnmpDirectory = 18;
        public const Int32 kInstallSnmpDirectory = 19;
        public const Int32 kInstallConfigInternalServerDirectory = 20;
        public const Int32 kInstallImagesDirectory = 21;
        public const Int32 kInstallExtensionDirectory = 22;
        public const Int32 kInstallReportsDirectory = 24;
        public const Int32 kInstallScriptsDirectory = 25;
        public const Int32 kInstallConfigInternalServerScriptsDirectory = 26;
        public const Int32 kInstallConfigInternalServerUsersDirectory = 27;

        /// <summary>
        /// The table limits are 6000 and the graph limits are 500. Each is its own literal.
        /// </summary>
        public const Int32 kDefaultReportingTableMetricSizeLimit = 6000;
        public const Int32 kDefaultReportingTableDataizeLimit = 6000;
        public const Int32 kDefaultReportingGraphMetricSizeLimit = 500;
        public const Int32 kDefaultReportingGraphDataSizeLimit = 500;

        /// <summary>
        /// the name of the database file
        /// </summary>
        public const String kStorageDbFilePropertyKey = "introscope.enterprisemanager.dbfile";

        /// <summary>
        /// Default value for the SmartStor param to set a location for a db file
        /// </summary>
        public static readonly String kDefaultStorageDbFile = "data" + Path.DirectorySeparatorChar + "baselines.db";

        /// <summary>
        /// tell the db plugin to open the sqlite db in read only mode.
        /// but, don't enable this mode for running smartstorage maintenance
        /// and utilities, which intend to modify the sqlite db.
        /// </summary>
        public static String kSmartStorReadOnly = "introscope.enterprisemanager.smartstor.readonly";

        /// <summary>
        /// directory containing Agent and Workstation documentation
        /// </summary>
        public const String kOnlineDocumentationDirectoryNameDefault = "docs";

        /// <summary>
        /// directory containing Workstation Help screens
        /// </summary>
        public const String kOnlineHelpDirectoryNameDefault = "help";

        /// <summary>
        /// Online document path from install.properties
        /// </summary>
        public const String kOnlineDocumentationDirPathKey = "com.melsabex.introscope.documentation.dir";

        /// <summary>
        /// Document context name defined in web.xml
        /// </summary>
        public const String kDocumentationContextName = "/docs";

        /// <summary>
        /// Help screens context name defined in web.xml
        /// </summary>
        public const String kHelpContextPath = "/help";

        /// <summary>
        /// Default Melsabex directory name in install
        /// </summary>
        public const String kMelsabexDefaultDirectoryFileName = "Melsabex";

        /// <summary>
        /// Default 'Introscope' directory name in install
        /// </summary>
        public const String kIntroscopeDefaultDirectoryFileName = "Introscope";

        /// <summary>
        /// directory containing the Workstation start-up scripts and tools
        /// </summary>
        public const String kWorkstationProductDirectoryNameDefault = "product/workstation";

        /// <summary>
        /// Workstation product directory
        /// </summary>
        public const String kWorkstationProductDirPathKey = "com.melsabex.introscope.workstation.product.dir";

       /// <summary>
        /// defines the metrics that we report in supportablilty packets
        /// </summary>
        public const String kSupportabilityDatabaseQueuedMetricDataPoints = "Database: Queued Metric Data Points";

        /// <summary>
        /// A metric display name, not a property key, so spaces and ":" are part of the value.
        /// </summary>
        public const String kSupportabilityDatabaseMetricDataPointsPerInterval = "Database: Metric Data Points Sent per Interval";

        /// <summary>
        /// Both supportability features are on by default.
        /// </summary>
        public const String kSupportabilityVolumeSpaceEnabledKey = "introscope.enterprisemanager.supportability.volumespace.enable";

        public const Boolean kSupportabilityVolumeSpaceEnabledDefault = true;

        public const String kSupportabilityThreadInfoEnabledKey = "introscope.enterprisemanager.supportability.threadinfo.enable";

        public const Boolean kSupportabilityThreadInfoEnabledDefault = true;

        /// <summary>
        /// The default for kMaxTTEventsErrorsnapshotsPerIntervalKey is 10.
        /// </summary>
        public const String kMaxTTEventsErrorsnapshotsPerIntervalKey = "introscope.enterprisemanager.agent.error.limit";

        public const Int32 kMaxTTEventsErrorsnapshotsPerInterval = 10;

        /// <summary>
        /// Starts with ":". It is a metric name fragment, not a property key.
        /// </summary>
        public const String kMaxTTEventsErrorsnapshotsPerIntervalExceededMetricKey = ":ErrorSnapshot Events Limit Exceeded";

        public const String kMaxTTEventsNormalPerIntervalKey = "introscope.enterprisemanager.agent.trace.limit";

        /// <summary>
        /// The defaults are 1000 normal events and 10 error snapshots per interval, out of an
        /// overall kMaxTTEventsPerInterval of 1250.
        /// </summary>
        public const Int32 kMaxTTEventsNormalPerInterval = 1000;

        public const String kMaxTTEventsExceededMetricKey = ":Transaction Tracing Events Limit Exceeded";

        public const String kMaxTTEventsPerIntervalKey = "introscope.enterprisemanager.events.limit";

        /// <summary>
        /// 1250 is above 1000 + 10 = 1010, the sum of the two per-type defaults above.
        /// </summary>
        public const Int32 kMaxTTEventsPerInterval = 1250;
        /// <summary>
        /// Used by the agent connection manager and the EM's connection handler.  If this value is not changed here and in
        /// the EM, then the EM will prohibit connections from agents.
        /// </summary>

        public const String kMaxTTEventsProcessedExceededPerIntervalMetricKey = "Connections:Number of Events Processed Limit Exceeded";

        /// <summary>
        /// permit this number of agents to talk to the EM in any supportablity interval.
        /// When exceeding this limit, disconnect agents and wait until Deadagent timeout (14 minutes)
        /// for those agents to reconnect.
        /// The net effect is dropped or lost agents until the next supportability interval.
        /// the failover scheme for this EM is effectively neutered during this load-shedding.
        /// </summary>
        public const String kMaxAgentConnectionsKey = "introscope.enterprisemanager.agent.connection.limit";
        /// <summary>
        /// The live connection limit and the dead-agent limit below are both 400, as separate
        /// literals.
        /// </summary>
        public const Int32 kMaxAgentConnections = 400;
        public const String kMaxAgentConnectionsSupportabilityMetricKey = "Connections:Max Number of Agent connection Limit Exceeded Per Interval";

        /// <summary>
        /// keeps the number of connections to the server per deadAgent timeout value.
        /// Disconnects (most recently mounted) dead agents when limit is reached.
        /// </summary>
        public const String kMaxDeadAgentConnectionsKey = "introscope.enterprisemanager.disconnected.historical.agent.limit";
        /// <summary>
        /// Same number as kMaxAgentConnections but independent of it.
        /// </summary>
        public const Int32 kMaxDeadAgentConnections = 400;
        public const String kMaxDeadAgentConnectionsSupportabilityMetricKey = "Connections:Max Number of Dead Agents Mounted Limit Exceeded Per Interval";


        public const String kAgentConnectionsAllowKey = "introscope.enterprisemanager.agentconnection.enable";
        /// <summary>
        /// Agent connections are allowed unless the property is set.
        /// </summary>
        public const Boolean kAgentConnectionsAllowDefault = true;

        /// <summary>
        /// anything above this number, and we're going to suggest that there might be a problem with agent naming.
        /// </summary>
        public const Int32 kMaxMetricsPerAgent = 50000;

        /// <summary>
        /// 40 workstation users and 40 CLW users, as separate literals.
        /// </summary>
        public const Int32 kWorkstationMaxUsers = 40;

        public const Int32 kCLWMaxUsers = 40;

        /*
         * Introscope 8.3 use binary archive as default so by setting this property to false,
         * we'll allow user to query from flat file if query cannot be fulfilled by binary
         * archive.
         */
        public const String KAllowExtendedLiveQuery = "introscope.enterprisemanager.workstation.extendedLiveQuery";
        
        /// <summary>
        /// Default domain, module and dashboard values follow each key.
        /// </summary>
        public const String kWorkstationDashboardHomeDomainKey = "introscope.workstation.dashboard.home.domain";
        public const String kWorkstationDashboardHomeDomainDefault = "";
        public const String kWorkstationDashboardHomeModuleKey = "introscope.workstation.dashboard.home.module"; 
        public const String kWorkstationDashboardHomeModuleDefault = "Sample";
        public const String kWorkstationDashboardHomeDashboardKey = "introscope.workstation.dashboard.home.dashboard";
        public const String kWorkstationDashboardHomeDashboardDefault = "An Intro to Introscope";
        
        /// <summary>
        /// Plain file names with no directory part.
        /// </summary>
        public const String kCatalystPropertiesFileName = "Catalyst.properties"; 
        public const String kCatalystPolicyFileName = "CatalystPolicy.xml";
        public const String kResourceMetricMapPropertiesFileName = "ResourceMetricMap.properties";

        /**
         * This property key is for setting switch to allow prominent breaking up of line in data Report PDF
         **/
        public const String kWorkstationReportingPDFForceLineBreakKey = "introscope.workstation.reporting.pdf.forcelinebreak";
        /// <summary>
        /// Line breaking is off unless the property is set.
        /// </summary>
        public const Boolean kWorkstationReportingPDFForceLineBreakDefault = false;

        /// <summary>
	     /// property keys for configuring SNMP notification for Resource Alerts
	     /// @since 9.0.0
	     /// </summary>
	    public const String kTriageMapSNMPDestIp="introscope.apm.catalyst.triagemapalert.snmp.destination.host.ip";//Destination IP
    	/// <summary>
    	/// No default values are declared for these SNMP keys.
    	/// </summary>
    	public const String kTriageMapSNMPTrapPort="introscope.apm.catalyst.triagemapalert.snmp.destination.trap.port";//Port Number where traps need to be received
    	public const String kTriageMapSNMPComm="introscope.apm.catalyst.triagemapalert.snmp.community";
    	public const String kTriageMapSNMPTrigger="introscope.apm.catalyst.triagemapalert.snmp.trigger";//SNMP notification trigger
         
	    /// <summary>
	     /// property keys for enabling/disabling ResourceAlerts functionality
	     /// @since 9.0.0
	     /// </summary>
        public const String kResourceAlertsEnabled="introscope.enterprisemanager.resourcealerts.enabled";

        /// <summary>
         /// property keys for AppMap MM upgrade config file
         /// @since 9.1.0.1
         /// </summary>
        public const String kAppMapAlertMMUpgradeConfig = "introscope.enterprisemanager.appmap.alert.mm.upgrade.config";//added newly for configurable AppMap

        /// <summary>
        /// Starts with ".", so it is appended directly to a key. For example, "a.b" +
        /// ".plaintextpassword" gives "a.b.plaintextpassword".
        /// </summary>
        public const String kPlainTextPasswordSuffix = ".plaintextpassword";

        /// <summary>
         /// property keys for Disable Logging on some routines that contains sensitive information e.g. database password
         /// @since 9.1.0.1
         /// </summary>
        public const String kDisableLoggingKeys = "introscope.enterprisemanager.db.password";//added newly Disable Logging on some routines that contains sensitive information e.g. database password

        /**
         * property keys for turning on regex legacy mode to work around an issue with rhino in .Net 2005/6/8 that
         * doesn't properly handle the semantics of predefined regular expression matchers (such as '\s')
         *
         */
        public const String kRegexUseLegacyMode = "introscope.regex.legacymode.enabled";
        /// <summary>
        /// Legacy mode is off unless the property is set.
        /// </summary>
        public const Boolean kRegexUseLegacyModeDefault = false;


        /// <summary>
         /// property controlling the force of the JNDI fallback
         /// @since 9.5.0.0
         /// </summary>
        public const String kSkipPbdLocation = "introscope.agent.skipjndierror.location";

        /// <summary>
        /// Default is kTailFilterPropagateDefault (true), declared a few lines below.
        /// </summary>
        public const String kTailFilterPropagate = "introscope.agent.transactiontracer.tailfilterPropagate.enable";

        public const String kAnalyticsPropertiesFileName = "Analytics.properties";

        /// <summary>
        /// The default value of the property
        /// </summary>
        public const Boolean kTailFilterPropagateDefault = true;

        /// <summary>
        /// In a regex, "." matches any character and ".*" matches any run. For example,
        /// "log4j.appender.x.MaxBackupIndex" matches.
        /// </summary>
        public const string kLog4jMaxBackupIndexRegex = "log4j.*MaxBackupIndex";

        // This is the regex that will help to validate the Log4j properties like MaxBackupIndex,MaxFileSize etc.
        public const string kLog4jMaxFileSizeRegex = "log4j.*MaxFileSize";

        // This is the regex that will help to validate the the values in log4j properties to not contain -ve values like '-1'
        public const string kLog4jNoNegativeValueRegex = "[^-].*";

        public const String kWSConnectionMethod = "introscope.workstation.connection.method";
        /// <summary>
        /// "all" is the default and is not one of the four specific methods listed below.
        /// </summary>
        public const String kWSConnectionMethodDefault = "all";
        public const String kWSConnectionMethodHttp = "http";
        public const String kWSConnectionMethodHttps = "https";
        public const String kWSConnectionMethodSsl = "ssl";
        public const String kWSConnectionMethodPlain = "plain";

        public const String kIntelligentInstrumentationTTMinComponentCount = "com.melsabex.introscope.agent.intelligentinstrumentation.min.componentcount";
        /// <summary>
        /// The default for kIntelligentInstrumentationTTMinComponentCount is 3.
        /// </summary>
        public const Int32 kIntelligentInstrumentationTTMinComponentCountDefault = 3;


        /// <summary>
         /// property controlling the enabling of automatic tracing
         /// @since 2.4.0.0
         /// </summary>
        public const String kEnableAutoTracingTriggerService = "introscope.agent.da.trace.enabled";
        public const String kMaxDATransactionsPerIntervalKey = "introscope.agent.da.trace.maxTransactionsAnalyzedPerInterval";
        /// <summary>
        /// At most 4 transactions per interval by default. The interval key follows, with a default
        /// of 15.
        /// </summary>
        public const Int32 kMaxDATransactionsPerIntervalDefault = 4;
        public const String kDATraceInterval = "introscope.agent.da.trace.analysisInterval";
        public const Int32 kDATraceIntervalDefault = 15;
    }
}
