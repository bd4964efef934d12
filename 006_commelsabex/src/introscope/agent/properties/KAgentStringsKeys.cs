/*
 * Defines a fixed set of string constants that name agent messages, settings and templates,
 * grouped by topic such as startup, metric aging, limits, server connection, agent naming,
 * plugins, transaction traces, extensions, SQL backends, sockets and sustainability. The type
 * holds no state and runs no code. Every member is a public const String, so the C# compiler
 * copies each literal into every place that names it. As a result, code in another assembly keeps
 * the old text after a value here is edited, until that code is rebuilt.
 */
using System;

namespace com.melsabex.introscope.agent.properties
{
	/// <summary>
	/// Every member is a const and so implicitly static, reached as KAgentStringsKeys.kName.
	/// Because the values are compile-time constants, they can also serve as switch case labels,
	/// attribute arguments or parts of other const expressions. Renaming a field changes no runtime
	/// text, while editing a value changes what every referencing site passes once it is
	/// recompiled.
	/// </summary>
	public sealed class KAgentStringsKeys
	{
		/// <summary>
		/// The value is the field name with the leading k removed and its words joined by
		/// underscores. Most members follow this mapping, so a string seen at runtime usually leads
		/// straight back to its field. The exceptions noted below are where searching by value
		/// matters.
		/// </summary>
		public const String kAgentStartupCompleteMessage = "Agent_Startup_Complete_Message";
		/// <summary>
		/// This key and the next differ only in Enabled versus Disabled, in both field and value.
		/// Each is a separate literal, so renaming one leaves the other unchanged.
		/// </summary>
		public const String kAgentClassRedefinitionEnabledMessage = "Agent_Class_Redefinition_Enabled_Message";
		public const String kAgentClassRedefinitionDisabledMessage = "Agent_Class_Redefinition_Disabled_Message";

		/// <summary>
		/// Three failure keys share the Remove_Metric_Data stem. The Create pair splits on
		/// Heartbeat versus Watcher, and the third uses Start with Heartbeat only. No Start key
		/// exists for the watcher, so a new one would need its own constant.
		/// </summary>
		public const String kCreateRemoveMetricDataHeartbeatFailed = "Create_Remove_Metric_Data_Heartbeat_Failed";
		public const String kCreateRemoveMetricDataWatcherFailed = "Create_Remove_Metric_Data_Watcher_Failed";
		public const String kStartRemoveMetricDataHeartbeatFailed = "Start_Remove_Metric_Data_Heartbeat_Failed";

		/// <summary>
		/// The value keeps the Failed suffix but, unlike the keys above it, has no Agent prefix.
		/// </summary>
		public const String kStartConfigurationHeartbeatFailed = "Start_Configuration_Heartbeat_Failed";
		/// <summary>
		/// Thread_Priority is a leading substring of neither value in this group, but it does occur
		/// inside Invalid_Thread_Priority. A search or contains-check on this value would therefore
		/// also hit the next key; compare whole strings instead.
		/// </summary>
		public const String kThreadPriority = "Thread_Priority";
		public const String kInvalidThreadPriority = "Invalid_Thread_Priority";

		/// <summary>
		/// Agent_Metric_Aging is itself the exact prefix of the four values that follow. Any
		/// comparison made with StartsWith on this value rather than full equality would match all
		/// five. C# string equality with == is ordinal and whole-string, which keeps them apart.
		/// </summary>
		public const String kAgentMetricAging = "Agent_Metric_Aging";
		public const String kAgentMetricAgingInterval = "Agent_Metric_Aging_Interval";
		public const String kAgentMetricAgingDataChunk = "Agent_Metric_Aging_DataChunk";
		public const String kAgentMetricAgingExclusionList = "Agent_Metric_Aging_Exclusion_List";
		public const String kAgentMetricAgingTimesliceIntervals = "Agent_Metric_Aging_Timeslice_Intervals";

		/// <summary>
		/// The field ends in Description, but the value does not carry that word: it is
		/// Agent_HostName_As_FQDN. The same holds for the BizRecording key below.
		/// </summary>
		public const String kHostNameAsFqdnDescription = "Agent_HostName_As_FQDN";
		/// <summary>
		/// Three keys describe the subnetworks file: one for not found, one for a read error, and
		/// one for a malformed line. All three share the Agent_SubNetworks_ prefix in their values.
		/// </summary>
		public const String kSubNetworksFileNotFound = "Agent_SubNetworks_File_Not_Found";
		public const String kSubNetworksFileReadError = "Agent_SubNetworks_File_Read_Error";
		public const String kSubNetworksLineFormatError = "Agent_SubNetworks_Line_Format_Error";
		public const String kBizRecordingEnabledDescription = "Agent_BizRecording_Enabled";

		/// <summary>
		/// The two values here start with TT_ and carry no Agent prefix, whereas the TT limit key a
		/// few lines down is Agent_TT_Limit. A prefix search for Agent_TT therefore finds only that
		/// one.
		/// </summary>
		public const String kTTComponentCountLimit = "TT_Component_Count_Limit";
		public const String kTTHeadFilterLimit = "TT_Head_Filter_Limit";
		public const String kAgentMetricLimit = "Agent_Metric_Limit";
		/// <summary>
		/// Invalid and Missing clamp keys form a pair for the metric limit above. Their values
		/// follow the field names exactly.
		/// </summary>
		public const String kInvalidAgentMetricClamp = "Invalid_Agent_Metric_Clamp";
		public const String kMissingAgentMetricClamp = "Missing_Agent_Metric_Clamp";
		public const String kAgentTTLimit = "Agent_TT_Limit";
		/// <summary>
		/// The wait-time value spells WaitTime as one word after an underscore: Agent_DNS_WaitTime.
		/// A search for Wait_Time will not find it.
		/// </summary>
		public const String kAgentDnsType = "Agent_DNS_Type";
		public const String kAgentDnsWaitTime = "Agent_DNS_WaitTime";

		/// <summary>
		/// A long run of keys follows with no blank-line breaks. Most values end in _Message, but a
		/// handful do not, as noted where they occur. Declaration order has no effect, since each
		/// const is resolved independently.
		/// </summary>
		public const String kAgentProfileErrorLoadingContentsMessage = "Agent_Profile_Error_Loading_Contents_Message";
		/// <summary>
		/// The value contains an extra word, Search, that the field name lacks:
		/// Agent_Profile_Search_Falling_Back_On_Defaults_Message.
		/// </summary>
		public const String kAgentProfileFallingBackOnDefaultsMessage = "Agent_Profile_Search_Falling_Back_On_Defaults_Message";
		public const String kAgentEnterpriseManagerInitiatingConnectionAttemptsMessage = "Agent_Enterprise_Manager_Initiating_Connection_Attempts_Message";
		public const String kAgentEnterpriseManagerConnectionErrorMessage = "Agent_Enterprise_Manager_Connection_Error_Message";
		public const String kAgentEnterpriseManagerConnectionParametersMessage = "Agent_Enterprise_Manager_Connection_Parameters_Message";
		/// <summary>
		/// This field and its value differ from the previous key only by a trailing 2. The failover
		/// parameter keys below repeat the same pattern. Each numbered key is its own constant, so
		/// changing one leaves its partner untouched.
		/// </summary>
		public const String kAgentEnterpriseManagerConnectionParametersMessage2 = "Agent_Enterprise_Manager_Connection_Parameters_Message2";
		public const String kAgentEnterpriseManagerConnectionAttemptMessage = "Agent_Enterprise_Manager_Connection_Attempt_Message";
		public const String kAgentEnterpriseManagerConnectionWaitMessage = "Agent_Enterprise_Manager_Connection_Wait_Message";
		public const String kAgentEnterpriseManagerDisconnectMessage = "Agent_Enterprise_Manager_Disconnect_Message";
		public const String kAgentEnterpriseManagerConnectionFailoverParametersMessage = "Agent_Enterprise_Manager_Connection_Failover_Parameters_Message";
		public const String kAgentEnterpriseManagerConnectionFailoverParametersMessage2 = "Agent_Enterprise_Manager_Connection_Failover_Parameters_Message2";
		public const String kAgentEnterpriseManagerBufferCountsMessage = "Agent_Enterprise_Manager_Buffer_Counts_Message";
		/// <summary>
		/// Five keys cover invalid connection settings. They split into host and port, host only,
		/// port only, local host and port, and local port only. Each has its own literal, so a
		/// check for one combination does not match another.
		/// </summary>
		public const String kAgentEnterpriseManagerConnectionInvalidHostPortMessage = "Agent_Enterprise_Manager_Connection_Invalid_Host_Port_Message";
		public const String kAgentEnterpriseManagerConnectionInvalidLocalHostPortMessage = "Agent_Enterprise_Manager_Connection_Invalid_Local_Host_Port_Message";
		public const String kAgentEnterpriseManagerConnectionInvalidHostMessage = "Agent_Enterprise_Manager_Connection_Invalid_Host_Message";
		public const String kAgentEnterpriseManagerConnectionInvalidPortMessage = "Agent_Enterprise_Manager_Connection_Invalid_Port_Message";
		public const String kAgentEnterpriseManagerConnectionInvalidLocalPortMessage = "Agent_Enterprise_Manager_Connection_Invalid_Local_Port_Message";
		/// <summary>
		/// The two connection-order keys separate a missing order (No_Connection_Order) from an
		/// invalid one. Their values match the field names exactly.
		/// </summary>
		public const String kAgentEnterpriseManagerConnectionNoConnectionOrderMessage = "Agent_Enterprise_Manager_Connection_No_Connection_Order_Message";
		public const String kAgentEnterpriseManagerConnectionInvalidConnectionOrderMessage = "Agent_Enterprise_Manager_Connection_Invalid_Connection_Order_Message";
		public const String kAgentEnterpriseManagerConnectionRedirectedMessage = "Agent_Enterprise_Manager_Connection_Redirected_Message";
		/// <summary>
		/// Seven failback keys run in sequence, covering an interval error, disabled, enabled,
		/// attempt begin, connection established, clean disconnect and success. All seven values
		/// share the Agent_Enterprise_Manager_Failback_ prefix.
		/// </summary>
		public const String kAgentEnterpriseManagerFailbackIntervalErrorMessage = "Agent_Enterprise_Manager_Failback_Interval_Error_Message";
		public const String kAgentEnterpriseManagerFailbackDisabledMessage = "Agent_Enterprise_Manager_Failback_Disabled_Message";
		public const String kAgentEnterpriseManagerFailbackEnabledMessage = "Agent_Enterprise_Manager_Failback_Enabled_Message";
		public const String kAgentEnterpriseManagerFailbackAttemptBeginMessage = "Agent_Enterprise_Manager_Failback_Attempt_Begin_Message";
		public const String kAgentEnterpriseManagerFailbackConnectionEstablishedMessage = "Agent_Enterprise_Manager_Failback_Connection_Established_Message";
		public const String kAgentEnterpriseManagerFailbackCleanlyDisconnectedMessage = "Agent_Enterprise_Manager_Failback_Cleanly_Disconnected_Message";
		public const String kAgentEnterpriseManagerFailbackSuccessfulMessage = "Agent_Enterprise_Manager_Failback_Successful_Message";
		public const String kAgentEnterpriseManagerEMConfigErrorMessage = "Agent_Enterprise_Manager_Enterprise_Manager_Config_Error_Message";
		public const String kAgentJIPClientIllegalStateMessage = "Agent_JIP_Client_Illegal_State_Message";
		public const String kAgentUnexpectedThreadTerminationErrorMessage = "Agent_Unexpected_Thread_Termination_Error_Message";
		public const String kAgentServicePluginRegisteredMessage = "Agent_Service_Plugin_Registered_Message";
		public const String kAgentServiceVersionMismatchErrorMessage = "Agent_Service_Version_Mismatch_Error_Message";
		public const String kAgentServiceInitializationErrorMessage = "Agent_Service_Initialization_Error_Message";
		/// <summary>
		/// From here the keys carry JIP_Protocol in both field and value, through the reassignment,
		/// queue, timeout and refresh keys. The prefix Agent_JIP_Protocol_ selects this whole
		/// family.
		/// </summary>
		public const String kAgentJIPProtocolVersionMessage = "Agent_JIP_Protocol_Version_Message";
		public const String kAgentJIPProtocolBadOpcodeErrorMessage = "Agent_JIP_Protocol_Bad_Opcode_Error_Message";
		public const String kAgentJIPProtocolConnectionSuccessfulMessage = "Agent_JIP_Protocol_Connection_Successful_Message";
		public const String kAgentJIPProtocolAdvancedConnectionSuccessfulMessage = "Agent_JIP_Protocol_Advanced_Connection_Successful_Message";
		public const String kAgentJIPProtocolConnectionLostMessage = "Agent_JIP_Protocol_Connection_Lost_Message";
		public const String kAgentJIPProtocolListenerExceptionMessage = "Agent_JIP_Protocol_Listener_Exception_Message";
		public const String kAgentJIPProtocolReporterExceptionMessage = "Agent_JIP_Protocol_Reporter_Exception_Message";
		public const String kAgentJIPProtocolReconnectFailedMessage = "Agent_JIP_Protocol_Reconnect_Failed_Message";
		public const String kAgentJIPProtocolNoCollectorAvailableMessage = "Agent_JIP_Protocol_No_Collector_Available_Message";
		/// <summary>
		/// This value extends the previous one with _Disallow before _Message. The two are distinct
		/// literals, and neither is a prefix of the other, because each ends in _Message.
		/// </summary>
		public const String kAgentJIPProtocolNoCollectorAvailableDisallowMessage = "Agent_JIP_Protocol_No_Collector_Available_Disallow_Message";
		public const String kAgentJIPProtocolConnectFailedMessage = "Agent_JIP_Protocol_Connect_Failed_Message";
		public const String kAgentJIPProtocolReconnectLoggingStoppedMessage = "Agent_JIP_Protocol_Reconnect_Logging_Stopped_Message";
		public const String kAgentJIPProtocolConnectLoggingStoppedMessage = "Agent_JIP_Protocol_Connect_Logging_Stopped_Message";
		public const String kAgentJIPProtocolReassignedAgentNameMessage = "Agent_JIP_Protocol_Reassigned_Agent_Name_Message";
		public const String kAgentJIPProtocolUnsupportedProtocolMessage = "Agent_JIP_Protocol_Unsupported_Protocol_Message";
		/// <summary>
		/// Unlike its neighbours, this key has no Message suffix in either field or value. Lookups
		/// must use the exact literal Agent_JIP_Protocol_Unknown_Transaction_Trace_Filter_Type.
		/// </summary>
		public const String kAgentJIPProtocolUnknownTransactionTraceFilterType = "Agent_JIP_Protocol_Unknown_Transaction_Trace_Filter_Type";
		public const String kAgentJIPProtocolReportingQueueLimitExceededMessage = "Agent_JIP_Protocol_Reporting_Queue_Limit_Exceeded_Message";
		public const String kAgentJIPProtocolReportingQueueStarvationMessage = "Agent_JIP_Protocol_Reporting_Queue_Starvation_Message";
		public const String kAgentJIPProtocolWaitingForRefreshRequestAckMessage = "Agent_JIP_Protocol_Waiting_For_Refresh_Request_Ack_Message";
		/// <summary>
		/// Three TCP socket read timeout keys split into Invalid, Disabled and Enabled. They share
		/// every word of their values except that one.
		/// </summary>
		public const String kAgentJIPProtocolTCPSocketReadTimeoutInvalidMessage = "Agent_JIP_Protocol_TCP_Socket_Read_Timeout_Invalid_Message";
		public const String kAgentJIPProtocolTCPSocketReadTimeoutDisabledMessage = "Agent_JIP_Protocol_TCP_Socket_Read_Timeout_Disabled_Message";
		public const String kAgentJIPProtocolTCPSocketReadTimeoutEnabledMessage = "Agent_JIP_Protocol_TCP_Socket_Read_Timeout_Enabled_Message";
		public const String kAgentJIPProtocolRequestAgentNameChangeMessage = "Agent_JIP_Protocol_Request_Agent_Name_Change_Message";
		public const String kAgentJIPProtocolActualAgentNameChangeMessage = "Agent_JIP_Protocol_Actual_Agent_Name_Change_Message";
		public const String kAgentJIPProtocolRefreshingConnectionMessage = "Agent_JIP_Protocol_Refreshing_Connection_Message";
		public const String kAgentJIPProtocolRefreshConnectionTimedOutMessage = "Agent_JIP_Protocol_Refresh_Connection_Timed_Out_Message";
		public const String kAgentJIPProtocolInterruptedWaitForThreadsToNoticeDisconnectMessage = "Agent_JIP_Protocol_Interrupted_Wait_For_Threads_To_Notice_Disconnect_Message";
		public const String kAgentIsengardProtocolHandshakeExceptionMessage = "Agent_Isengard_Protocol_Handshake_Exception_Message";
		public const String kAgentIllegalProcessNameMessage = "Agent_Illegal_Process_Name_Message";
		public const String kAgentMissingOrBlankProcessMessage = "Agent_Missing_Or_Blank_Process_Message";
		/// <summary>
		/// The agent-naming keys begin here. They cover beginning the naming algorithm, trimming,
		/// the first-letter rule, illegal characters and an empty name, followed by system property
		/// and appserver naming outcomes.
		/// </summary>
		public const String kAgentNamingAlgorithmBeginningMessage = "Agent_Naming_Algorithm_Beginning_Message";
		public const String kAgentTrimmingAgentNameMessage = "Agent_Trimming_Agent_Name_Message";
		public const String kAgentAgentNameMustBeginWithLetterMessage = "Agent_Agent_Name_Must_Begin_With_Letter_Message";
		public const String kAgentIllegalCharactersInAgentNameMessage = "Agent_Illegal_Characters_In_Agent_Name_Message";
		public const String kAgentEmptyAgentNameMessage = "Agent_Empty_Agent_Name_Message";
		public const String kAgentSecurityExceptionGettingAgentNameFromSystemPropertyMessage = "Agent_Security_Exception_Getting_Agent_Name_From_System_Property_Message";
		public const String kAgentGotAgentNameFromDefaultSystemPropertyMessage = "Agent_Got_Agent_Name_From_Default_System_Property_Message";
		public const String kAgentMissingOrBlankDefaultAgentNameSystemPropertyMessage = "Agent_Missing_Or_Blank_Default_Default_Agent_Name_System_Property_Message";
		public const String kAgentMissingOrBlankCustomAgentNameSystemPropertyKeyMessage = "Agent_Missing_Or_Blank_Custom_Agent_Name_System_Property_Key_Message";
		public const String kAgentGotAgentNameFromCustomSystemPropertyMessage = "Agent_Got_Agent_Name_From_Custom_System_Property_Message";
		public const String kAgentMissingOrBlankCustomAgentNameSystemPropertyMessage = "Agent_Missing_Or_Blank_Default_Custom_Agent_Name_System_Property_Message";
		public const String kAgentAgentAutoNamingEnabledMessage = "Agent_Agent_Auto_Naming_Enabled_Message";
		public const String kAgentAgentAutoNamingDisabledMessage = "Agent_Agent_Auto_Naming_Disabled_Message";
		/// <summary>
		/// The value does not mirror the field name. It reads
		/// Agent_Agent_Auto_Naming_Delaying_Connection_Message, so trace it by searching for the
		/// value rather than for NamingAlgorithm.
		/// </summary>
		public const String kAgentNamingAlgorithmDelayingConnectionMessage = "Agent_Agent_Auto_Naming_Delaying_Connection_Message";
		public const String kAgentEmptyAppserverGeneratedAgentNameMessage = "Agent_Empty_Appserver_Generated_Agent_Name_Message";
		public const String kAgentGotAgentNameFromAppserverMessage = "Agent_Got_Agent_Name_From_Appserver_Message";
		public const String kAgentAppserverAgentNamingCallbackNotSetMessage = "Agent_Appserver_Agent_Naming_Callback_Not_Set_Message";
		/// <summary>
		/// This key ends in Prefix instead of Message, in both field and value.
		/// </summary>
		public const String kAgentAppserverAgentNamingTemporarilyFailedPrefix = "Agent_Appserver_Agent_Naming_Temporarily_Failed_Prefix";
		public const String kAgentAppserverAgentNamingPermanentlyFailedMessage = "Agent_Appserver_Agent_Naming_Permanently_Failed_Message";
		public const String kAgentCouldNotGetAgentNameFromAppserverBeforeTimeoutMessage = "Agent_Could_Not_Get_Agent_Name_From_Appserver_Before_Timeout_Message";
		/// <summary>
		/// These WebLogic and MBean keys report a missing system property, null home MBean or
		/// runtime server, and method lookups that were not found. One key reports an invalid
		/// return type. The values follow the field names without an Agent prefix.
		/// </summary>
		public const String kWebLogicServerSystemPropertyMissingOrEmptyMessage = "WebLogic_Server_System_Property_Missing_Or_Empty_Message";
		public const String kNullWebLogicHomeMBeanMessage = "Null_WebLogic_Home_MBean_Message";
		public const String kNullWebLogicRuntimeMBeanServerMessage = "Null_WebLogic_Runtime_MBean_Server_Message";
		public const String kNullWebLogicHomeMBeanAndRuntimeMBeanServerMessage = "Null_WebLogic_Home_MBean_And_Runtime_MBean_Server_Message";
		public const String kClusterConfigMBeanGetServersMethodNotFoundMessage = "Cluster_Config_MBean_Get_Servers_Method_Not_Found_Message";
		public const String kClusterConfigMBeanGetNameMethodNotFoundMessage = "Cluster_Config_MBean_Get_Name_Method_Not_Found_Message";
		public const String kServerMBeanGetNameMethodNotFoundMessage = "Server_MBean_Get_Name_Method_Not_Found_Message";
		public const String kMBeanHomeGetActiveDomainMethodNotFoundMessage = "MBean_Home_Get_Active_Domain_Method_Not_Found_Message";
		public const String kMBeanHomeGetMBeansByTypeMethodNotFoundMessage = "MBean_Home_Get_MBeans_By_Type_Method_Not_Found_Message";
		public const String kMBeanHomeGetMBeansByTypeMethodInvalidReturnTypeMessage = "MBean_Home_Get_MBeans_By_Type_Method_Invalid_Return_Type_Message";
		/// <summary>
		/// The admin service keys mirror the MBean ones above: a class not found, a null service,
		/// and two method-not-found cases.
		/// </summary>
		public const String kAdminServiceFactoryClassNotFoundMessage = "Admin_Service_Factory_Class_Not_Found_Message";
		public const String kNullWebSphereAdminServiceMessage = "Null_WebSphere_Admin_Service_Message";
		public const String kAdminServiceFactoryGetAdminServiceMethodNotFoundMessage = "Admin_Service_Factory_Get_Admin_Service_Method_Not_Found_Message";
		public const String kAdminServiceGetInfoMethodNotFoundMessage = "Admin_Service_Get_Info_Method_Not_Found_Message";
		public const String kAgentGotAgentNameFromWilyPropertyMessage = "Agent_Got_Agent_Name_From_Wily_Property_Message";
		public const String kAgentMissingOrBlankAgentNameWilyPropertyMessage = "Agent_Missing_Or_Blank_Agent_Name_Wily_Property_Message";
		public const String kAgentUsingDefaultAgentName = "Agent_Using_Default_Agent_Name";
		public const String kAgentUsingUnnamedAgentName = "Agent_Using_Unnamed_Agent_Name";
		public const String kAgentRenamingAgentMessage = "Agent_Renaming_Agent_Message";
		public const String kAgentAutoRenameAttemptFailedMessage = "Agent_Auto_Rename_Attempt_Failed_Message";
		public const String kAgentAutoRenamingDisabledMessage = "Agent_Auto_Renaming_Disabled_Message";
		public const String kAgentAutoRenamingEnabledMessage = "Agent_Auto_Renaming_Enabled_Message";
		public const String kAgentLogFileRenamedMessage = "Agent_Log_File_Renamed_Message";
		public const String kAgentLogFileRenamingFailedMessage = "Agent_Log_File_Renaming_Failed_Message";
		public const String kAgentLogFileRenamingTruncatedMessage = "Agent_Log_File_Renaming_Truncated_Message";
		/// <summary>
		/// This value has no _Message ending, matching its field name.
		/// </summary>
		public const String kAgentReconnectDelayDefaultChanged = "Agent_Reconnect_Delay_Default_Changed";
		public const String kAgentAccumulatorFactoryBadMetricNameErrorMessage = "Agent_Accumulator_Factory_Bad_Metric_Name_Error_Message";
		public const String kAgentAccumulatorFactoryConflictingTypesForMetricErrorMessage = "Agent_Accumulator_Factory_Conflicting_Types_For_Metric_Error_Message";
		public const String kAgentAccumulatorFactoryConstantValueChangeErrorMessage = "Agent_Accumulator_Factory_Constant_Value_Change_Error_Message";
		public const String kAgentAccumulatorAlreadyExistsMessage = "Agent_Accumulator_Already_Exists_Message";
		public const String kAgentMetricConstantValueCannotChangeMessage = "Agent_Metric_Constant_Value_Cannot_Change_Message";
		public const String kAgentTTComponentCountClampValueMessage = "Agent_TT_Component_Count_Clamp_Value_Message";
		public const String kAgentTTHeadFilterClampValueMessage = "Agent_TT_Head_Filter_Clamp_Value_Message";
		/// <summary>
		/// These two field names end in Message, but their values drop it:
		/// Agent_Bad_Metric_Clamp_Value and Agent_Metric_Clamp_Value_Set.
		/// </summary>
		public const String kAgentBadMetricClampValueMessage = "Agent_Bad_Metric_Clamp_Value";
		public const String kAgentMetricClampValueSetMessage = "Agent_Metric_Clamp_Value_Set";
		/// <summary>
		/// Three parallel sets follow, keyed by PMI (five keys), JMX (ten) and WLDF (six). Each set
		/// starts with Activating, Activated and Failed_To_Activate values built the same way.
		/// </summary>
		public const String kAgentPMIActivatingPMIMessage = "Agent_PMI_Activating_PMI_Message";
		public const String kAgentPMIPMIActivatedMessage = "Agent_PMI_PMI_Activated_Message";
		public const String kAgentPMIFailedToActivatePMIMessage = "Agent_PMI_Failed_To_Activate_PMI_Message";
		public const String kAgentPMIPMIIsDisabledMessage = "Agent_PMI_PMI_Is_Disabled_Message";
		public const String kAgentPMIPMIIsNotPresentMessage = "Agent_PMI_PMI_Is_Not_Present_Message";
		public const String kAgentJMXActivatingJMXMessage = "Agent_JMX_Activating_JMX_Message";
		public const String kAgentJMXJMXActivatedMessage = "Agent_JMX_JMX_Activated_Message";
		public const String kAgentJMXFailedToActivateJMXMessage = "Agent_JMX_Failed_To_Activate_JMX_Message";
		public const String kAgentJMXCouldNotRetrieveMBeanInfoMessage = "Agent_JMX_Could_Not_Retrieve_MBean_Info_Message";
		public const String kAgentJMXCouldNotCreateViewMessage = "Agent_JMX_Could_Not_Create_View_Message";
		public const String kAgentJMXFilterInfoMessage = "Agent_JMX_Filter_Info_Message";
		public const String kAgentJMXPrimaryKeysInfoMessage = "Agent_JMX_Primary_Keys_Info_Message";
		public const String kAgentJMXErrorHandlingNotificationMessage = "Agent_JMX_Error_Handling_Notification_Message";
		public const String kAgentJMXCustomizerClassNameMessage = "Agent_JMX_Customizer_Class_Name_Message";
		public const String kAgentJMXCustomizerClassNameErrorMessage = "Agent_JMX_Customizer_Class_Name_Error_Message";
		public const String kAgentWLDFActivatingWLDFMessage = "Agent_WLDF_Activating_WLDF_Message";
		public const String kAgentWLDFWLDFActivatedMessage = "Agent_WLDF_WLDF_Activated_Message";
		public const String kAgentWLDFFailedToActivateWLDFMessage = "Agent_WLDF_Failed_To_Activate_WLDF_Message";
		public const String kAgentWLDFCouldNotRetrieveMBeanInfoMessage = "Agent_WLDF_Could_Not_Retrieve_MBean_Info_Message";
		public const String kAgentWLDFCouldNotCreateViewMessage = "Agent_WLDF_Could_Not_Create_View_Message";
		public const String kAgentWLDFErrorHandlingNotificationMessage = "Agent_WLDF_Error_Handling_Notification_Message";
		/// <summary>
		/// Tracer factory and tracer plugin keys. Each plugin kind below has a Registered,
		/// Duplicate and Invalid triple, and the name formatter plugin repeats that triple under a
		/// longer prefix.
		/// </summary>
		public const String kAgentTracerFactoryCreationErrorMessage = "Agent_Tracer_Factory_Creation_Error_Message";
		public const String kAgentTracerFactoryFormattingNameErrorMessage = "Agent_Tracer_Factory_Formatting_Name_Error_Message";
		public const String kAgentTracerFactoryTracerRequiresParametersErrorMessage = "Agent_Tracer_Factory_Tracer_Requires_Parameters_Error_Message";
		public const String kAgentTracerPluginRegisteredMessage = "Agent_Tracer_Plugin_Registered_Message";
		public const String kAgentTracerPluginDuplicateMessage = "Agent_Tracer_Plugin_Duplicate_Message";
		public const String kAgentTracerPluginInvalidMessage = "Agent_Tracer_Plugin_Invalid_Message";
		public const String kAgentTracerFactoryNameFormatterPluginRegisteredMessage = "Agent_Tracer_Factory_Name_Formatter_Plugin_Registered_Message";
		public const String kAgentTracerFactoryNameFormatterPluginDuplicateMessage = "Agent_Tracer_Factory_Name_Formatter_Plugin_Duplicate_Message";
		public const String kAgentTracerFactoryNameFormatterPluginInvalidMessage = "Agent_Tracer_Factory_Name_Formatter_Plugin_Invalid_Message";
		public const String kAgentTracerFactoryTracerExpectedIntegerParameterErrorMessage = "Agent_Tracer_Factory_Tracer_Expected_Integer_Parameter_Error_Message";
		public const String kAgentTracerCPUTimerSupportNotAvailableMessage = "Agent_Tracer_CPU_Timer_Support_Not_Available_Message";
		public const String kAgentTracerCPUTimerSupportErrorMessage = "Agent_Tracer_CPU_Timer_Support_Error_Message";
		/// <summary>
		/// Event noticer keys cover wrong type, invalid constructor, instance creation, duplicate
		/// registration, class creation and running errors. They are followed by the same
		/// Registered, Duplicate and Invalid plugin triple used for tracers.
		/// </summary>
		public const String kAgentEventNoticerWrongTypeErrorMessage = "Agent_Event_Noticer_Wrong_Type_Error_Message";
		public const String kAgentEventNoticerInvalidConstructorErrorMessage = "Agent_Event_Noticer_Invalid_Constructor_Error_Message";
		public const String kAgentEventNoticerInstanceCreationErrorMessage = "Agent_Event_Noticer_Instance_Creation_Error_Message";
		public const String kAgentEventNoticerDuplicateRegistrationErrorMessage = "Agent_Event_Noticer_Duplicate_Registration_Error_Message";
		public const String kAgentEventNoticerClassCreationErrorMessage = "Agent_Event_Noticer_Class_Creation_Error_Message";
		public const String kAgentEventNoticerRunningErrorMessage = "Agent_Event_Noticer_Running_Error_Message";
		public const String kAgentEventNoticerPluginRegisteredMessage = "Agent_Event_Noticer_Plugin_Registered_Message";
		public const String kAgentEventNoticerPluginDuplicateMessage = "Agent_Event_Noticer_Plugin_Duplicate_Message";
		public const String kAgentEventNoticerPluginInvalidMessage = "Agent_Event_Noticer_Plugin_Invalid_Message";
		public const String kAgentSocketFactoryClassLoadedMessage = "Agent_SocketFactory_Class_Loaded_Message";
		public const String kAgentTransformerPluginRegisteredMessage = "Agent_Transformer_Plugin_Registered_Message";
		public const String kAgentTransformerTransformErrorMessage = "Agent_Transformer_Transform_Error_Message";
		public const String kAgentMethodTransformerTransformErrorMessage = "Agent_Method_Transformer_Transform_Error_Message";
		public const String kAgentTransformerNoTransformersConfiguredMessage = "Agent_Transformer_No_Transformers_Configured_Message";
		public const String kAgentTransformerNoDynamicInstrumentationMessage = "Agent_Transformer_No_Dynamic_Instrumentation_Message";
		/// <summary>
		/// The field names start with kTransactionTrace, but every value in this run starts with
		/// Agent_Transaction_Trace_. The first eight values also drop _Message, while the sampling
		/// keys keep it. The clamp key's value reads Transaction_Clamp_Limit_Reached, with an extra
		/// word.
		/// </summary>
		public const String kTransactionTraceReportingLimitConfiguredMessage = "Agent_Transaction_Trace_Reporting_Limit_Configured";
		public const String kTransactionTraceReportingLimitReachedMessage = "Agent_Transaction_Trace_Reporting_Limit_Reached";
		public const String kTransactionTraceErrorAccessingParametersMessage = "Agent_Transaction_Trace_Error_Accessing_Parameters";
		public const String kTransactionTraceErrorAccessingParameterMessage = "Agent_Transaction_Trace_Error_Accessing_Parameter";
		public const String kTransactionTraceServletClassErrorMessage = "Agent_Transaction_Trace_Servlet_Class_Error";
		public const String kTransactionTraceUserIDNotConfiguredMessage = "Agent_Transaction_Trace_UserID_Not_Configured";
		public const String kTransactionTraceUserIDMissingKeyMessage = "Agent_Transaction_Trace_UserID_Missing_Key";
		public const String kTransactionTraceUserIDUnknownMethodMessage = "Agent_Transaction_Trace_UserID_Unknown_Method";
		public const String kTransactionTraceSamplingIntervalSetMessage = "Agent_Transaction_Trace_Sampling_Interval_Set_Message";
		public const String kTransactionTraceSamplesPerIntervalSetMessage = "Agent_Transaction_Trace_Samples_Per_Interval_Set_Message";
		public const String kTransactionTraceBadConfigValueMessage = "Agent_Transaction_Trace_Bad_Config_Value_Message";
		public const String kTransactionTraceSamplingIntervalNegativeValueMessage = "Agent_Transaction_Trace_Sampling_Interval_Negative_Value_Message";
		public const String kTransactionTraceSamplesPerIntervalNegativeValueMessage = "Agent_Transaction_Trace_Samples_Per_Interval_Negative_Value_Message";
		public const String kTransactionTraceTransactionClampReached = "Agent_Transaction_Trace_Transaction_Clamp_Limit_Reached";
		/// <summary>
		/// The value begins with HttpServletTracer, written as one word, and has no Agent prefix.
		/// </summary>
		public const String kHttpServletTracerExceptionGettingAppName = "HttpServletTracer_Exception_Getting_AppName";
		/// <summary>
		/// The extension values drop the Message suffix that the field names carry. For example,
		/// this field's value is Agent_Extension_Looking_For_Directory_Key.
		/// </summary>
		public const String kAgentExtensionLookingForDirectoryKeyMessage = "Agent_Extension_Looking_For_Directory_Key";
		public const String kAgentExtensionPropertyNotConfiguredMessage = "Agent_Extension_Property_Not_Configured";
		public const String kAgentExtensionCannotUseRelativePathForSystemResourceMessage = "Agent_Extension_Cannot_Use_Relative_Path_For_System_Resource";
		public const String kAgentExtensionDirectoryNotFoundMessage = "Agent_Extension_Directory_Not_Found";
		public const String kAgentExtensionDirectoryNotADirectoryMessage = "Agent_Extension_Directory_Not_A_Directory";
		public const String kAgentExtensionDirectoryFoundMessage = "Agent_Extension_Directory_Found";
		public const String kAgentExtensionDynamicClassWrongTypeErrorMessage = "Agent_Extension_Dynamic_Class_Wrong_Type_Error";
		public const String kAgentExtensionDynamicClassInvalidConstructorErrorMessage = "Agent_Extension_Dynamic_Class_Invalid_Constructor_Error";
		public const String kAgentExtensionDynamicClassDuplicateRegistrationErrorMessage = "Agent_Extension_Dynamic_Class_Duplicate_Registration_Error";
		public const String kAgentExtensionDynamicClassInstanceCreationErrorMessage = "Agent_Extension_Dynamic_Class_Instance_Creation_Error";
		public const String kAgentExtensionDynamicClassCreationErrorMessage = "Agent_Extension_Dynamic_Class_Creation_Error";
		public const String kAgentExtensionReleaseAndBuildMessage = "Agent_Extension_Release_And_Build";

		/// <summary>
		/// This key stands alone between blank lines. Its value matches its field name exactly.
		/// </summary>
		public const String kAgentCallbackAlreadySetExceptionMessage = "Agent_Callback_Already_Set_Exception_Message";

		/// <summary>
		/// The SQL backend values generally drop the word Format that several field names contain.
		/// For example, this one is Agent_SQL_Backend_Oracle_Template. The SQL Server variants
		/// instead add With_ and longer wording, such as With_Full_Info_Name_Template. Search these
		/// by value.
		/// </summary>
		public const String kAgentSQLBackendOracleFormatTemplate = "Agent_SQL_Backend_Oracle_Template";
		public const String kAgentSQLBackendOracleFormatNoSIDTemplate = "Agent_SQL_Backend_Oracle_Template_No_SID";
		public const String kAgentSQLBackendDB2FormatTemplate = "Agent_SQL_Backend_DB2_Template";
		public const String kAgentSQLBackendDB2MinimalTemplate = "Agent_SQL_Backend_DB2_Minimal_Template";
		public const String kAgentSQLBackendDB2HostTemplate = "Agent_SQL_Backend_DB2_Host_Template";
		public const String kAgentSQLBackendDB2FullTemplate = "Agent_SQL_Backend_DB2_Full_Template";
		public const String kAgentSQLBackendSQLServerMinimalTemplate = "Agent_SQL_Backend_SQLServer_Minimal_Template";
		public const String kAgentSQLBackendSQLServerDBNameTemplate = "Agent_SQL_Backend_SQLServer_With_DBName_Template";
		public const String kAgentSQLBackendSQLServerFullTemplate = "Agent_SQL_Backend_SQLServer_With_Full_Info_Name_Template";
		public const String kAgentSQLBackendSQLServerInstanceTemplate = "Agent_SQL_Backend_SQLServer_With_Instance_Name_Template";
		public const String kAgentSQLBackendPointbaseTemplate = "Agent_SQL_Backend_Pointbase_Template";
		public const String kAgentSQLBackendMaxDBFormatTemplate = "Agent_SQL_Backend_MaxDB_Template";
		public const String kAgentSQLBackendInformixFormatTemplate = "Agent_SQL_Backend_Informix_Template";
		public const String kAgentSQLBackendInformixHostFormatTemplate = "Agent_SQL_Backend_Informix_Host_Template";
		public const String kAgentSQLBackendDerbyFormatTemplate = "Agent_SQL_Backend_Derby_Template";
		public const String kAgentSQLBackendDerbyDefaultFormatTemplate = "Agent_SQL_Backend_Derby_Default_Template";
		public const String kAgentSQLBackendSybaseFormatTemplate = "Agent_SQL_Backend_Sybase_Template";
		public const String kAgentSQLBackendSybaseFormatDefaultTemplate = "Agent_SQL_Backend_Sybase_Default_Template";
		public const String kAgentSQLBackendSybaseFormatNoSIDTemplate = "Agent_SQL_Backend_Sybase_No_SID_Template";
		public const String kAgentSQLBackendNeonDB2FormatTemplate = "Agent_SQL_Backend_NeonDB2_Template";
		public const String kAgentSQLBackendDotnetDefaultTemplate = "Agent_SQL_Backend_Dotnet_Default_Template";
		public const String kAgentSQLBackendTibcoFullTemplate = "Agent_SQL_Backend_Tibco_Full_Template";
		/// <summary>
		/// This value and the WebMethods counterpart end in NoDatabasename as one word, matching
		/// the field names rather than the underscore style used elsewhere.
		/// </summary>
		public const String kAgentSQLBackendTibcoTemplateNoDatabasename = "Agent_SQL_Backend_Tibco_Template_NoDatabasename";
		public const String kAgentSQLBackendWebMethodsFullTemplate = "Agent_SQL_Backend_WebMethods_Full_Template";
		public const String kAgentSQLBackendWebMethodsTemplateNoDatabasename = "Agent_SQL_Backend_WebMethods_Template_NoDatabasename";
		public const String kAgentSQLBackendPostgresFormatTemplate = "Agent_SQL_Backend_Postgres_Template";

        /// <summary>
        /// The three IO_ and six NIO_ keys end in Key in the field name only; the values stop at
        /// Hosts or Ports. Because IO_Socket_Client_Hosts is a substring of
        /// NIO_Socket_Client_Hosts, a contains-check would confuse them, so compare whole strings.
        /// </summary>
        public const String kIOSocketClientHostsKey = "IO_Socket_Client_Hosts";
        public const String kIOSocketClientPortsKey = "IO_Socket_Client_Ports";
        public const String kIOSocketServerPortsKey = "IO_Socket_Server_Ports";
        public const String kNIODatagramClientHostsKey = "NIO_Datagram_Client_Hosts";
        public const String kNIOSocketClientHostsKey = "NIO_Socket_Client_Hosts";
        public const String kNIODatagramClientPortsKey = "NIO_Datagram_Client_Ports";
        public const String kNIODatagramServerPortsKey = "NIO_Datagram_Server_Ports";
        public const String kNIOSocketClientPortsKey = "NIO_Socket_Client_Ports";
        public const String kNIOSocketServerPortsKey = "NIO_Socket_Server_Ports";

		public const String kAgentUsingSeeder = "Agent_Using_Seeder";
		/// <summary>
		/// The value mixes lowercase words, to and properties, into the underscore style. C# string
		/// equality is case-sensitive, so the exact casing must be used.
		/// </summary>
		public const String kAgentUnableToGetAgentProperties = "Agent_Unable_to_get_Agent_properties";
		public const String kAgentOldConfiguration = "Agent_Old_Configuration";
		public const String kAgentCanonicalKeyThreadLocal = "Agent_Canonical_Key_Thread_Local";

		/// <summary>
		/// The four sustainability values share the prefix Agent_Sustainability_ and the suffix
		/// Property_Name. The first is the bare prefix form, so a StartsWith check on it would also
		/// match the other three.
		/// </summary>
		public const String kAgentSustainbilityPropertyName = "Agent_Sustainability_Property_Name";
		public const String kAgentSustainbilityMetricEnabledPropertyName = "Agent_Sustainability_Metric_Enabled_Property_Name";
		public const String kAgentSustainbilityReportEnabledPropertyName = "Agent_Sustainability_Report_Enabled_Property_Name";
		public const String kAgentSustainbilityReportFrequencyPropertyName = "Agent_Sustainability_Report_Frequency_Property_Name";
		/// <summary>
		/// The field name carries IntelligentInstrumentation, but the value is only
		/// TT_Min_Component_Count. It shares the TT_ prefix with the two TT limit keys near the
		/// top.
		/// </summary>
		public const String kIntelligentInstrumentationTTMinComponentCount = "TT_Min_Component_Count";

		/// <summary>
		/// The field ends in KeyName, while the value ends in Key:
		/// Agent_Attribute_Decoration_Load_Key.
		/// </summary>
		public const String kAttributeDecorationLoadKeyName = "Agent_Attribute_Decoration_Load_Key";

		/// <summary>
		/// The private constructor stops the compiler from adding a public parameterless one.
		/// Without it, new KAgentStringsKeys() would compile and produce an object with no instance
		/// members. Together with sealed, this leaves the constants as the only way to use the
		/// type.
		/// </summary>
		private KAgentStringsKeys()
		{
		}
	}
}
