/*
 * Declares one abstract class made up entirely of public string constants, grouped by topic:
 * component names, mnemonics, singular and plural nouns, subsystem names, column and action names,
 * time-range menu labels, viewer messages, widget names, alert threshold text, sort and filter
 * dialog text, trace filter text and a few plain-text node names. The class holds no methods,
 * fields or state, and no constant depends on another. The constants are implicitly static, so
 * callers reach them through the type name and nothing is ever instantiated. Because each one is a
 * C# const, the compiler copies its value into every assembly that references it, so a changed
 * value reaches a caller only once that caller is rebuilt. What a caller passes or compares is the
 * value string, not the constant's name.
 */
namespace com.melsabex.introscope.properties {
    /// <summary>
    /// Marking the class abstract stops direct instantiation. It declares no abstract members, so a
    /// subclass would gain nothing beyond these constants, which are already reachable through this
    /// type. Every member below is a public const string.
    /// </summary>
    public abstract class KIntroscopeCommonStringsKeys {
        /// <summary>
        /// Values follow no single spelling rule. Some separate words with underscores, as here;
        /// others run the words together, such as FormattedCLRVersionString below. Copy each value
        /// exactly rather than deriving it from its constant's name.
        /// </summary>
        public const string kAgentProfileGenericName = "Agent_Profile_Generic_Name";
        
        public const string kLongCopyright = "Long_Copyright";
        
        /// <summary>
        /// The value writes PartsOneAndTwo as a single token after Short_Copyright_, mixing
        /// underscores and run-together words in one key.
        /// </summary>
        public const string kShortCopyrightPartsOneAndTwo = "Short_Copyright_PartsOneAndTwo";
        
        public const string kShortCopyrightPartThree = "Short_Copyright_PartThree";
        
        /// <summary>
        /// The constant and its value are the same token apart from the leading k. That holds for
        /// the formatted keys that follow, but not for most keys further down.
        /// </summary>
        public const string kIntroscopeProductWebsiteString = "IntroscopeProductWebsiteString";
        
        /// <summary>
        /// The Formatted prefix is part of the value itself, so these keys are distinct strings
        /// from the unprefixed product, release or version keys nearby.
        /// </summary>
        public const string kFormattedProductNameAndReleaseAndBuildString = "FormattedProductNameAndReleaseAndBuildString";
        
        public const string kFormattedIntroscopeReleaseAndBuildString = "FormattedIntroscopeReleaseAndBuildString";
        
        public const string kFormattedJavaVersionAndVendorString = "FormattedJavaVersionAndVendorString";
        
        public const string kFormattedCLRVersionString = "FormattedCLRVersionString";
        
        /// <summary>
        /// The version and the vendor each have their own unavailable key, separate from the
        /// combined FormattedJavaVersionAndVendorString key above.
        /// </summary>
        public const string kJavaVMVersionUnavailableString = "JavaVMVersionUnavailableString";
        
        public const string kJavaVMVendorUnavailableString = "JavaVMVendorUnavailableString";
        
        public const string kFormattedIntroscopeInstallationRootDirectoryString = "FormattedIntroscopeInstallationRootDirectoryString";
        
        /// <summary>
        /// The full product name has a plain key and a separate Graphical key. These are two
        /// independent strings, and changing one leaves the other unchanged.
        /// </summary>
        public const string kIntroscopeFullProductName = "Introscope_Full_Product_Name";
        
        public const string kIntroscopeIsARegisteredTrademark = "Introscope_Is_A_Registered_Trademark";
        
        public const string kIntroscopeFullProductNameGraphical = "Introscope_Full_Product_Name_Graphical";
        
        /// <summary>
        /// Most component names come in Long_Name and Short_Name pairs. The wizard also has a plain
        /// Name key. The AutoProbe entry further down has only a long form, so code that pairs long
        /// and short names cannot assume both exist for every component.
        /// </summary>
        public const string kIntroscopeProbeBuilderWizardName = "Introscope_Probe_Builder_Wizard_Name";
        
        public const string kIntroscopeProbeBuilderWizardLongName = "Introscope_Probe_Builder_Wizard_Long_Name";
        
        public const string kIntroscopeProbeBuilderWizardShortName = "Introscope_Probe_Builder_Wizard_Short_Name";
        
        public const string kIntroscopeProbeBuilderLongName = "Introscope_Probe_Builder_Long_Name";
        
        public const string kIntroscopeProbeBuilderShortName = "Introscope_Probe_Builder_Short_Name";
        
        public const string kIntroscopeEnterpriseManagerLongName = "Introscope_Enterprise_Manager_Long_Name";
        
        public const string kIntroscopeEnterpriseManagerShortName = "Introscope_Enterprise_Manager_Short_Name";
        
        public const string kIntroscopeWorkstationLongName = "Introscope_Workstation_Long_Name";
        
        public const string kIntroscopeWorkstationShortName = "Introscope_Workstation_Short_Name";
        
        public const string kIntroscopeWebViewLongName = "Introscope_WebView_Long_Name";
        
        public const string kIntroscopeWebViewShortName = "Introscope_WebView_Short_Name";
        
        public const string kIntroscopeAgentLongName = "Introscope_Agent_Long_Name";
        
        public const string kIntroscopeAgentShortName = "Introscope_Agent_Short_Name";
        
        public const string kIntroscopeTransactionTracerLongName = "Introscope_TransactionTracer_Long_Name";
        
        public const string kIntroscopeTransactionTracerShortName = "Introscope_TransactionTracer_Short_Name";
        
        public const string kIntroscopeLeakHunterLongName = "Introscope_LeakHunter_Long_Name";
        
        public const string kIntroscopeLeakHunterShortName = "Introscope_LeakHunter_Short_Name";
        
        public const string kIntroscopeSQLAgentLongName = "Introscope_SQLAgent_Long_Name";
        
        public const string kIntroscopeSQLAgentShortName = "Introscope_SQLAgent_Short_Name";
        
        /// <summary>
        /// The connector keys include Create in both the constant and the value, so
        /// Introscope_Create_AutoProbe_Connector is a different prefix from the AutoProbe long name
        /// below.
        /// </summary>
        public const string kIntroscopeCreateAutoProbeConnectorLongName = "Introscope_Create_AutoProbe_Connector_Long_Name";
        
        public const string kIntroscopeCreateAutoProbeConnectorShortName = "Introscope_Create_AutoProbe_Connector_Short_Name";
        
        public const string kIntroscopeWebAppSupportLongName = "Introscope_WebAppSupport_Long_Name";
        
        public const string kIntroscopeWebAppSupportShortName = "Introscope_WebAppSupport_Short_Name";
        
        public const string kIntroscopeAutoProbeLongName = "Introscope_AutoProbe_Long_Name";
        
        /// <summary>
        /// The last of the component-name keys. The mnemonic keys that follow use a separate
        /// _Mnemonic suffix.
        /// </summary>
        public const string kFormattedApplicationStartingString = "FormattedApplicationStartingString";
        
        /// <summary>
        /// Mnemonic values end in _Mnemonic. Words are joined with underscores in some
        /// (Alert_Downtime_Schedule) and run together in others (MetricGrouping,
        /// CollectionGenerator, ReportTemplate, SnmpCollection).
        /// </summary>
        public const string kMetricGroupingMnemonic = "MetricGrouping_Mnemonic";
        
        /// <summary>
        /// The constant is named for an alert action, but its value uses the word Alarm. Callers
        /// receive the value, so renaming the constant has no run-time effect, while editing the
        /// value changes what every rebuilt caller gets.
        /// </summary>
        public const string kAlertActionMnemonic = "Alarm_Mnemonic";
        
        /// <summary>
        /// Alert, simple alert and summary alert each have their own mnemonic. A lookup for one
        /// does not return another.
        /// </summary>
        public const string kAlertMnemonic = "Alert_Mnemonic";
        
        public const string kSimpleAlertMnemonic = "Simple_Alert_Mnemonic";
        
        public const string kSummaryAlertMnemonic = "Summary_Alert_Mnemonic";
        
        public const string kAlertDowntimeScheduleMnemonic = "Alert_Downtime_Schedule_Mnemonic";
        
        public const string kCalculatorMnemonic = "Calculator_Mnemonic";
        
        public const string kCollectionMnemonic = "Collection_Mnemonic";
        
        public const string kCollectionGeneratorMnemonic = "CollectionGenerator_Mnemonic";
        
        public const string kSnmpCollectionMnemonic = "SnmpCollection_Mnemonic";

        public const string kReportTemplateMnemonic = "ReportTemplate_Mnemonic";

        public const string kDashboardMnemonic = "Dashboard_Mnemonic";
        
        public const string kBundleMnemonic = "Bundle_Mnemonic";
        
        /// <summary>
        /// From here the nouns mostly come in singular and plural pairs: the singular value ends in
        /// _Noun and the plural in _Plural_Noun. Unknown has only a singular key.
        /// </summary>
        public const string kUnknownGenericName = "Unknown_Noun";
        
        public const string kFeatureGenericName = "Feature_Noun";
        
        /// <summary>
        /// This plural value puts the word itself in plural form (Features_Plural_Noun), while the
        /// host and process pairs below keep the singular word before _Plural_Noun
        /// (Host_Plural_Noun). Because the pattern varies, a plural key cannot be built from its
        /// singular one.
        /// </summary>
        public const string kFeaturesGenericName = "Features_Plural_Noun";
        
        public const string kHostGenericName = "Host_Noun";
        
        public const string kHostsGenericName = "Host_Plural_Noun";
        
        public const string kProcessGenericName = "Process_Noun";
        
        public const string kProcessesGenericName = "Process_Plural_Noun";
        
        public const string kAgentGenericName = "Agent_Noun";
        
        /// <summary>
        /// As with features, the agent plural value uses the plural word Agents, unlike the
        /// attribute, metric and path pairs that follow.
        /// </summary>
        public const string kAgentsGenericName = "Agents_Plural_Noun";
        
        public const string kAttributeGenericName = "Attribute_Noun";
        
        public const string kAttributesGenericName = "Attribute_Plural_Noun";
        
        public const string kMetricGenericName = "Metric_Noun";
        
        public const string kMetricsGenericName = "Metric_Plural_Noun";
        
        public const string kPathGenericName = "Path_Noun";
        
        public const string kPathsGenericName = "Path_Plural_Noun";
        
        /// <summary>
        /// ProcessID and AgentID are written as single run-together tokens in the value, with the
        /// plural again formed by appending _Plural_Noun to the singular word.
        /// </summary>
        public const string kProcessIDGenericName = "ProcessID_Noun";
        
        public const string kProcessIDsGenericName = "ProcessID_Plural_Noun";
        
        public const string kAgentIDGenericName = "AgentID_Noun";
        
        public const string kAgentIDsGenericName = "AgentID_Plural_Noun";
        
        /// <summary>
        /// Two separate grouping pairs exist, MetricGrouping and MapEntityMetricGrouping. The
        /// second adds a prefix, so the values never collide.
        /// </summary>
        public const string kMetricGroupingGenericName = "MetricGrouping_Noun";
        
        public const string kMetricGroupingsGenericName = "MetricGrouping_Plural_Noun";

        public const string kMapEntityMetricGroupingGenericName = "MapEntityMetricGrouping_Noun";

        public const string kMapEntityMetricGroupingsGenericName = "MapEntityMetricGrouping_Plural_Noun";

        /// <summary>
        /// Like the mnemonic above, the alert action nouns use Alarm in their values: Alarm_Noun
        /// and Alarm_Plural_Noun.
        /// </summary>
        public const string kAlertActionGenericName = "Alarm_Noun";
        
        public const string kAlertActionsGenericName = "Alarm_Plural_Noun";
        
        public const string kAlertGenericName = "Alert_Noun";
        
        public const string kAlertsGenericName = "Alert_Plural_Noun";
        
        /// <summary>
        /// Simple and summary alert nouns are their own pairs, distinct from the plain alert pair
        /// above, so plain alert text and simple alert text can be set independently.
        /// </summary>
        public const string kSimpleAlertGenericName = "Simple_Alert_Noun";

        public const string kSimpleAlertsGenericName = "Simple_Alert_Plural_Noun";

        public const string kSummaryAlertGenericName = "Summary_Alert_Noun";

        public const string kSummaryAlertsGenericName = "Summary_Alert_Plural_Noun";
        
        /// <summary>
        /// Alert_Downtime_Schedule uses underscores between every word in both the singular and
        /// plural values, the same spelling as its mnemonic.
        /// </summary>
        public const string kAlertDowntimeScheduleGenericName = "Alert_Downtime_Schedule_Noun";

        public const string kAlertDowntimeSchedulesGenericName = "Alert_Downtime_Schedule_Plural_Noun";

        public const string kCalculatorGenericName = "Calculator_Noun";
        
        public const string kCalculatorsGenericName = "Calculator_Plural_Noun";

        public const string kDashboardGenericName = "Dashboard_Noun";

        public const string kDashboardsGenericName = "Dashboard_Plural_Noun";

        public const string kBundleGenericName = "Bundle_Noun";

        public const string kBundlesGenericName = "Bundle_Plural_Noun";

        /// <summary>
        /// Type and Item are generic nouns with singular and plural forms that follow the usual
        /// _Noun and _Plural_Noun pattern.
        /// </summary>
        public const string kTypeGenericName = "Type_Noun";
        
        public const string kTypesGenericName = "Type_Plural_Noun";
        
        public const string kItemGenericName = "Item_Noun";
        
        public const string kItemsGenericName = "Item_Plural_Noun";
        
        /// <summary>
        /// Collection and CollectionGenerator pairs use run-together words in their values,
        /// matching their mnemonics.
        /// </summary>
        public const string kCollectionGenericName = "Collection_Noun";
        
        public const string kCollectionsGenericName = "Collection_Plural_Noun";
        
        public const string kCollectionGeneratorGenericName = "CollectionGenerator_Noun";
        
        public const string kCollectionGeneratorsGenericName = "CollectionGenerator_Plural_Noun";

        /// <summary>
        /// The report template nouns put an underscore between Report and Template, whereas the
        /// mnemonic above writes ReportTemplate as one word. The two spellings are different
        /// strings.
        /// </summary>
        public const string kReportTemplateGenericName = "Report_Template_Noun";

        public const string kReportTemplatesGenericName = "Report_Template_Plural_Noun";

        public const string kSnmpCollectionGenericName = "SnmpCollection_Noun";
        
        public const string kSnmpCollectionsGenericName = "SnmpCollection_Plural_Noun";
        
        /// <summary>
        /// The DataStash plural value keeps the singular word (DataStash_Plural_Noun) even though
        /// the constant name is DataStashes.
        /// </summary>
        public const string kDataStashGenericName = "DataStash_Noun";
        
        public const string kDataStashesGenericName = "DataStash_Plural_Noun";
        
        public const string kImageGenericName = "Image_Noun";
        
        public const string kImagesGenericName = "Image_Plural_Noun";
        
        /// <summary>
        /// Domain and server plurals follow the Features pattern, with the plural word in the value
        /// (Domains_Plural_Noun, Servers_Plural_Noun).
        /// </summary>
        public const string kDomainGenericName = "Domain_Noun";
        
        public const string kDomainsGenericName = "Domains_Plural_Noun";
        
        public const string kServerGenericName = "Server_Noun";
        
        public const string kServersGenericName = "Servers_Plural_Noun";
        
        /// <summary>
        /// Three keys for the host, process and agent names under which calculated metrics appear.
        /// They are names only and come with no plural partners.
        /// </summary>
        public const string kCalculatedMetricVirtualHostName = "Calculated_Metric_Virtual_Host_Name";
        
        public const string kCalculatedMetricVirtualProcessName = "Calculated_Metric_Virtual_Process_Name";
        
        public const string kCalculatedMetricVirtualAgentName = "Calculated_Metric_Virtual_Agent_Name";
        
        /// <summary>
        /// The constant is named for an agent process, but its value reads
        /// CloudMonitor_Metric_Process_Name. Go by the value when matching.
        /// </summary>
        public const string kCloudMonitorAgentProcessName = "CloudMonitor_Metric_Process_Name";
        
        /// <summary>
        /// The constant writes Rum in mixed case, while its value uses RUM in capitals.
        /// </summary>
        public const string kRumAgentProcessName = "RUM_Process_Name";
        
        public const string kBusinessApplicationMetricVirtualAgentName = "Business_Application_Metric_Virtual_Agent_Name";
        
        /// <summary>
        /// The constant ends in IgnoringDomainRegEx, while the value is the shorter
        /// Business_Application_Metric_Agent_Name_Regex. This class holds only the key for that
        /// regular expression text, not the pattern itself.
        /// </summary>
        public const string kBusinessApplicationMetricVirtualAgentNameIgnoringDomainRegEx = "Business_Application_Metric_Agent_Name_Regex";

        /// <summary>
        /// Investigator tab keys come as two labels followed by two tooltips, one of each for the
        /// agents tab and the applications tab.
        /// </summary>
        public const string kInvestigatorAgentsTab = "Investigator_Agents_Tab";

        public const string kInvestigatorApplicationsTab = "Investigator_Applications_Tab";

        public const string kInvestigatorAgentsTabTooltip = "Investigator_Agents_Tab_Tooltip";

        public const string kInvestigatorApplicationsTabTooltip = "Investigator_Applications_Tab_Tooltip";

        /// <summary>
        /// Business and application nouns follow the _Noun and _Plural_Noun pattern, with
        /// underscores between words such as Business_Metric and Application_Path.
        /// </summary>
        public const string kBusinessMetricGenericName = "Business_Metric_Noun";

        public const string kBusinessMetricsGenericName = "Business_Metric_Plural_Noun";
        
        public const string kBusinessPathGenericName = "Business_Path_Noun";
        
        public const string kBusinessPathsGenericName = "Business_Path_Plural_Noun";

        public const string kApplicationMetricGenericName = "Application_Metric_Noun";

        public const string kApplicationMetricsGenericName = "Application_Metric_Plural_Noun";

        public const string kApplicationPathGenericName = "Application_Path_Noun";

        public const string kApplicationPathsGenericName = "Application_Path_Plural_Noun";       

        public const string kApplicationGenericName = "Application_Noun";

        public const string kApplicationsGenericName = "Application_Plural_Noun";

        public const string kBusinessSegmentGenericName = "Business_Segment_Noun";
        
        public const string kBusinessSegmentsGenericName = "Business_Segment_Plural_Noun";
        
        public const string kBusinessProcessGenericName = "Business_Process_Noun";
        
        public const string kBusinessProcessesGenericName = "Business_Process_Plural_Noun";

        public const string kBusinessServiceGenericName = "Business_Service_Noun";

        public const string kBusinessServicesGenericName = "Business_Service_Plural_Noun";
        
        /// <summary>
        /// Txn is used as written in both the constant names and their values.
        /// </summary>
        public const string kBusinessTxnGenericName = "Business_Txn_Noun";
        
        public const string kBusinessTxnsGenericName = "Business_Txn_Plural_Noun";
        
        public const string kBusinessTxnComponentGenericName = "Business_Txn_Component_Noun";
        
        public const string kBusinessTxnComponentsGenericName = "Business_Txn_Component_Plural_Noun";
        
        /// <summary>
        /// The three Internal keys are single nouns with no plural partner, unlike the pairs just
        /// above.
        /// </summary>
        public const string kBusinessProcessInternalName = "Business_Process_Internal_Noun";
        
        public const string kBusinessTxnInternalName = "Business_Txn_Internal_Noun";
        
        public const string kBusinessTxnComponentInternalName = "Business_Txn_Component_Internal_Noun";
        
        /// <summary>
        /// This value has no _Noun suffix, and the constant ends in NodeName. The root node key
        /// below follows the same naming, so neither fits the noun pairs.
        /// </summary>
        public const string kBusinessTxnDependenciesNodeName = "Business_Txn_Dependencies";
        
        public const string kBusinessRootNodeName = "Business_Root_Node_Name";
        
        /// <summary>
        /// The metric transaction component key is a singular noun with no plural form.
        /// </summary>
        public const string kBusinessMetricTxnComponentName = "Business_Metric_Txn_Component_Noun";
        
        /// <summary>
        /// These two constant names end in Key, but their values end in _Type_Name without Key.
        /// </summary>
        public const string kProcessSpecifierTypeNameKey = "Process_Specifier_Type_Name";
        
        public const string kAttributeSpecifierTypeNameKey = "Attribute_Specifier_Type_Name";
        
        /// <summary>
        /// Subsystem keys take two value forms. This group ends in _Subsystem, while the group that
        /// starts with the clock key ends in _Subsystem_Name. A subsystem's key therefore cannot be
        /// formed by adding one fixed suffix to its name.
        /// </summary>
        public const string kLoginSubsystem = "Login_Subsystem";
        
        public const string kPreferencesSubsystem = "Preferences_Subsystem";
        
        public const string kServerSubsystem = "Server_Subsystem";
        
        public const string kEnterpriseManagerSubsystem = "Enterprise_Manager_Subsystem";
        
        public const string kEventPumpSubsystem = "Event_Pump_Subsystem";
        
        public const string kClusterSubsystem = "Cluster_Subsystem";
        
        public const string kExtensionSubsystem = "Extension_Subsystem";
        
        public const string kNotifySubsystem = "Notify_Subsystem";
        
        public const string kWorkstationSubsystem = "Workstation_Subsystem";
        
        public const string kDatabaseSubsystem = "Database_Subsystem";
        
        public const string kFSDBSubsystem = "FSDB_Subsystem";
        
        public const string kDatastashSubsystem = "Datastash_Subsystem";
        
        public const string kEnvironmentSubsystem = "Environment_Subsystem";
        
        public const string kInteractionSubsystem = "Interaction_Subsystem";
        
        public const string kAuthenticationSubsystem = "Authentication_Subsystem";
        
        /// <summary>
        /// ServerSocketFactory is a single run-together token in the value, unlike the underscored
        /// Event_Pump and Enterprise_Manager values above.
        /// </summary>
        public const string kServerSocketFactorySubsystem = "ServerSocketFactory_Subsystem";
        
        public const string kBootstrapSubsystem = "Bootstrap_Subsystem";

        /// <summary>
        /// Report_Template again uses an underscore here, unlike the ReportTemplate mnemonic.
        /// </summary>
        public const string kReportTemplateSubsystem = "Report_Template_Subsystem";

        public const string kSnmpCollectionSubsystem = "SnmpCollection_Subsystem";

        public const string kTransactionTraceSubsystem = "TrasactionTrace_Subsystem";

        public const string kDynamicInstrumentationSubsystem = "DynamicInstrumentation_Subsystem";

        /// <summary>
        /// The constant writes SubSystem with a capital S, while the value uses Subsystem.
        /// </summary>
        public const string kFeedbackUISubSystem = "FeedbackUI_Subsystem";

        public const string kImageSubsystem = "Image_Subsystem";
        
        /// <summary>
        /// The constant shortens to MM, while its value spells out ManagementModuleHotDeploy. A
        /// separate ManagementModule key, with a different value, appears in the _Subsystem_Name
        /// group below.
        /// </summary>
        public const string kMMHotDeploySubsystem = "ManagementModuleHotDeploy_Subsystem";

        public const string kAlertStateMetricSubsystem = "AlertStateMetric_Subsystem";

        public const string kJavascriptEngineSubsystem = "JavascriptEngine_Subsystem";

        public const string kWebServerSubsystem = "WebServer_Subsystem";

        public const string kApplicationSubsystem = "Application_Subsystem";
    
        /// <summary>
        /// The application map alert value has an underscore after AppMap, unlike the run-together
        /// values around it.
        /// </summary>
        public const string kAppMapAlertSubsystem = "AppMap_Alert_Subsystem";

        /// <summary>
        /// From here subsystem values end in _Subsystem_Name. Several subsystems, such as Flatfile,
        /// Datastash and Alert, therefore have two different subsystem keys across the two groups.
        /// </summary>
        public const string kClockSubsystem = "Clock_Subsystem_Name";
        
        public const string kFlatFileSubsystem = "Flatfile_Subsystem_Name";
        
        public const string kManagementModuleSubsystem = "ManagementModule_Subsystem_Name";

        public const string kAgentSubsystem = "Agent_Subsystem_Name";
        
        public const string kFeatureSubsystem = "Feature_Subsystem_Name";
        
        public const string kAlertActionSubsystem = "AlertAction_Subsystem_Name";
        
        public const string kAlertSubsystem = "Alert_Subsystem_Name";
        
        public const string kAlertDowntimeScheduleSubsystem = "AlertDowntimeSchedule_Subsystem_Name";
        
        public const string kCalculatorSubsystem = "Calculator_Subsystem_Name";
        
        public const string kMetricGroupingSubsystem = "MetricGrouping_Subsystem_Name";
        
        public const string kDashboardSubsystem = "Dashboard_Subsystem_Name";
        
        public const string kCollectionSubsystem = "Collection_Subsystem_Name";
        
        public const string kCollectionGeneratorSubsystem = "CollectionGenerator_Subsystem_Name";
        
        public const string kDataStashSubsystem = "DataStash_Subsystem_Name";
        
        public const string kDomainSubsystem = "Domain_Subsystem_Name";
        
        public const string kTriageMapDataSourceSubsystem = "TriageMapDataSource_Subsystem_Name";
        
        public const string kEntityAlertSubsystem = "EntityAlert_Subsystem_Name";
        
        public const string kMapEntitySubsystem = "MapEntity_Subsystem_Name";
        
        public const string kTriageMapAlertSubsystem = "TriageMapAlert_Subsystem_Name";
        
        /// <summary>
        /// The constant includes Group, but the value does not, and it ends in _Subsystem_name with
        /// a lower-case n, so it differs from the other values in this group in two ways.
        /// </summary>
        public const string kUnmonitoredComponentGroupSubsystem = "UnmonitoredComponent_Subsystem_name";
        
        /// <summary>
        /// Stash user name keys share the _Stash_User_Name ending.
        /// </summary>
        public const string kDatabaseStashUserName = "Database_Stash_User_Name";
        
        public const string kFlatFileStashUserName = "Flatfile_Stash_User_Name";
        
        public const string kWorkstationStashUserName = "Workstation_Stash_User_Name";
        
        public const string kAlertStashUserName = "Alert_Stash_User_Name";
        
        /// <summary>
        /// The constant is named CalculatorComputerUserName without Stash, but its value includes
        /// Stash_User_Name, matching the four keys above.
        /// </summary>
        public const string kCalculatorComputerUserName = "CalculatorComputer_Stash_User_Name";
        
        /// <summary>
        /// The exception log has four column-name keys with underscored values. The three
        /// historical string column keys that follow use run-together values instead.
        /// </summary>
        public const string kExceptionLogMetricColumnName = "Exception_Log_Metric_Column_Name";
        
        public const string kExceptionLogTimestampColumnName = "Exception_Log_Timestamp_Column_Name";
        
        public const string kExceptionLogExceptionClassColumnName = "Exception_Log_Exception_Class_Column_Name";
        
        public const string kExceptionLogMessageColumnName = "Exception_Log_Message_Column_Name";
        
        public const string kHistoricalStringMetricColumnName = "HistoricalStringMetricColumnName";
        
        public const string kHistoricalStringTimestampColumnName = "HistoricalStringTimestampColumnName";
        
        public const string kHistoricalStringValueColumnName = "HistoricalStringValueColumnName";
        
        /// <summary>
        /// Four action-name keys for the historical metric controller: refresh, change range, match
        /// historical and match live.
        /// </summary>
        public const string kHistoricalMetricControllerRefreshDatabaseActionName = "HistoricalMetricControllerRefreshDatabaseActionName";
        
        public const string kHistoricalMetricControllerChangeDateRangeActionName = "HistoricalMetricControllerChangeDateRangeActionName";
        
        public const string kHistoricalMetricControllerMatchHistoricalMetricsActionName = "HistoricalMetricControllerMatchHistoricalMetricsActionName";
        
        public const string kHistoricalMetricControllerMatchLiveMetricsActionName = "HistoricalMetricControllerMatchLiveMetricsActionName";
        
        /// <summary>
        /// The Last menu keys cover 8 and 20 minutes, one, 2, 6, 12 and 24 hours, 2 days, 60 hours,
        /// 7 days and 30 days, plus two custom-range entries. Each is a separate key rather than
        /// one computed from a number, so adding a range needs a new constant.
        /// </summary>
        public const string kHistoricalMetricControllerLast8MinutesMenuItemName = "HistoricalMetricControllerLast8MinutesMenuItemName";
        
        public const string kHistoricalMetricControllerLast20MinutesMenuItemName = "HistoricalMetricControllerLast20MinutesMenuItemName";
        
        public const string kHistoricalMetricControllerLastHourMenuItemName = "HistoricalMetricControllerLastHourMenuItemName";
        
        public const string kHistoricalMetricControllerLast2HoursMenuItemName = "HistoricalMetricControllerLast2HoursMenuItemName";
        
        public const string kHistoricalMetricControllerLast6HoursMenuItemName = "HistoricalMetricControllerLast6HoursMenuItemName";
        
        public const string kHistoricalMetricControllerLast12HoursMenuItemName = "HistoricalMetricControllerLast12HoursMenuItemName";
        
        public const string kHistoricalMetricControllerLast24HoursMenuItemName = "HistoricalMetricControllerLast24HoursMenuItemName";
        
        public const string kHistoricalMetricControllerLast2DaysMenuItemName = "HistoricalMetricControllerLast2DaysMenuItemName";
        
        /// <summary>
        /// Sixty hours comes after two days here even though it is the longer span. These are
        /// independent constants, so their order carries no meaning.
        /// </summary>
        public const string kHistoricalMetricControllerLast60HoursMenuItemName = "HistoricalMetricControllerLast60HoursMenuItemName";
        
        /// <summary>
        /// In this set only the seven-day key includes Data. In the set below, both the two-day and
        /// seven-day keys do, so these names cannot be built from a duration alone.
        /// </summary>
        public const string kHistoricalMetricControllerLast7DaysDataMenuItemName = "HistoricalMetricControllerLast7DaysDataMenuItemName";
        
        public const string kHistoricalMetricControllerLast30DaysMenuItemName = "HistoricalMetricControllerLast30DaysMenuItemName";
        
        public const string kHistoricalMetricControllerCustomRangeMenuItemName = "HistoricalMetricControllerCustomRangeMenuItemName";
        
        /// <summary>
        /// Custom range has two keys, one with and one without NoDots in the name and value, so the
        /// two variants can hold different text.
        /// </summary>
        public const string kHistoricalMetricControllerCustomRangeNoDotsMenuItemName = "HistoricalMetricControllerCustomRangeNoDotsMenuItemName";
        
        /// <summary>
        /// Status keys for a query that has never run, one that is running, and the default range.
        /// </summary>
        public const string kHistoricalMetricControllerNeverQueriedString = "HistoricalMetricControllerNeverQueriedString";
        
        public const string kHistoricalMetricControllerRunningQueryString = "HistoricalMetricControllerRunningQueryString";
        
        public const string kHistoricalMetricControllerDefaultRangeString = "HistoricalMetricControllerDefaultRangeString";
        
        /// <summary>
        /// A second set of range keys without the word Last. It starts with a live entry and runs
        /// from 8 minutes to 7 days.
        /// </summary>
        public const string kHistoricalMetricControllerLiveMenuItemName = "HistoricalMetricControllerLiveMenuItemName";
        
        public const string kHistoricalMetricController8MinutesMenuItemName = "HistoricalMetricController8MinutesMenuItemName";
        
        public const string kHistoricalMetricController20MinutesMenuItemName = "HistoricalMetricController20MinutesMenuItemName";
        
        public const string kHistoricalMetricControllerHourMenuItemName = "HistoricalMetricControllerHourMenuItemName";
        
        public const string kHistoricalMetricController2HoursMenuItemName = "HistoricalMetricController2HoursMenuItemName";
        
        public const string kHistoricalMetricController6HoursMenuItemName = "HistoricalMetricController6HoursMenuItemName";
        
        public const string kHistoricalMetricController12HoursMenuItemName = "HistoricalMetricController12HoursMenuItemName";
        
        public const string kHistoricalMetricController24HoursMenuItemName = "HistoricalMetricController24HoursMenuItemName";
        
        public const string kHistoricalMetricController60HoursMenuItemName = "HistoricalMetricController60HoursMenuItemName";
        
        public const string kHistoricalMetricController2DaysDataMenuItemName = "HistoricalMetricController2DaysDataMenuItemName";
        
        public const string kHistoricalMetricController7DaysDataMenuItemName = "HistoricalMetricController7DaysDataMenuItemName";
        
        /// <summary>
        /// Label keys for duration, resolution, step and jump in both directions, reset, and
        /// resolution lock.
        /// </summary>
        public const string kHistoricalMetricControllerTimeDurationLabel = "HistoricalMetricControllerTimeDurationLabel";
        
        public const string kHistoricalMetricControllerTimeResolutionLabel = "HistoricalMetricControllerTimeResolutionLabel";
        
        public const string kHistoricalMetricControllerStepForwardLabel = "HistoricalMetricControllerStepForwardLabel";
        
        public const string kHistoricalMetricControllerStepBackwardLabel = "HistoricalMetricControllerStepBackwardLabel";
        
        public const string kHistoricalMetricControllerJumpForwardLabel = "HistoricalMetricControllerJumpForwardLabel";
        
        public const string kHistoricalMetricControllerJumpBackwardLabel = "HistoricalMetricControllerJumpBackwardLabel";
        
        public const string kHistoricalMetricControllerResetLabel = "HistoricalMetricControllerResetLabel";
        
        public const string kHistoricalMetricControllerLockResolutionLabel = "HistoricalMetricControllerLockResolutionLabel";
        
        /// <summary>
        /// Frequency labels come in singular and plural pairs for four units (second, minute, hour
        /// and day), which makes eight keys.
        /// </summary>
        public const string kHistoricalMetricControllerFrequencySecondLabel = "HistoricalMetricControllerFrequencySecondLabel";
        
        public const string kHistoricalMetricControllerFrequencySecondsLabel = "HistoricalMetricControllerFrequencySecondsLabel";
        
        public const string kHistoricalMetricControllerFrequencyMinuteLabel = "HistoricalMetricControllerFrequencyMinuteLabel";
        
        public const string kHistoricalMetricControllerFrequencyMinutesLabel = "HistoricalMetricControllerFrequencyMinutesLabel";
        
        public const string kHistoricalMetricControllerFrequencyHourLabel = "HistoricalMetricControllerFrequencyHourLabel";
        
        public const string kHistoricalMetricControllerFrequencyHoursLabel = "HistoricalMetricControllerFrequencyHoursLabel";
        
        public const string kHistoricalMetricControllerFrequencyDayLabel = "HistoricalMetricControllerFrequencyDayLabel";
        
        public const string kHistoricalMetricControllerFrequencyDaysLabel = "HistoricalMetricControllerFrequencyDaysLabel";
        
        /// <summary>
        /// Range, starting and ending labels complete the historical controller keys.
        /// </summary>
        public const string kHistoricalMetricControllerTimeRangeLabel = "HistoricalMetricControllerTimeRangeLabel";
        
        public const string kHistoricalMetricControllerStartingLabel = "HistoricalMetricControllerStartingLabel";
        
        public const string kHistoricalMetricControllerEndingLabel = "HistoricalMetricControllerEndingLabel";
        
        /// <summary>
        /// Viewer message values share the Viewer_Message_ prefix, including the two below whose
        /// constant names end in Key instead.
        /// </summary>
        public const string kViewerMessageNoDatabase = "Viewer_Message_No_Database";
        
        public const string kViewerMessageNoDataProvider = "Viewer_Message_No_Data_Provider";
        
        public const string kViewerMessageNoLiveData = "Viewer_Message_No_Live_Data";
        
        public const string kViewerMessageNoMatches = "Viewer_Message_No_Matches";
        
        public const string kViewerMessageEffectivelyShutoff = "Viewer_Message_Effectively_Shutoff";
        
        public const string kViewerMessageQueryHadNoData = "Viewer_Message_Query_Had_No_Data";
        
        public const string kViewerMessageQueryHadError = "Viewer_Message_Query_Had_Error";
        
        public const string kViewerMessageQueryMetricList = "Viewer_Message_Query_Metric_List";
        
        public const string kViewerNotRefreshedKey = "Viewer_Message_Not_Refreshed";
        
        public const string kViewerRefreshingKey = "Viewer_Message_Refreshing";
        
        /// <summary>
        /// This value is written entirely in lower case, unlike its neighbours, and must be matched
        /// as written.
        /// </summary>
        public const string kDataPointsKey = "data_points";
        
        /// <summary>
        /// Each widget key's value is the constant's name without the leading k. For example,
        /// kGraphWidgetNameKey holds GraphWidgetNameKey. There are ten such widget keys.
        /// </summary>
        public const string kGraphWidgetNameKey = "GraphWidgetNameKey";
        
        public const string kEqualizerWidgetNameKey = "EqualizerWidgetNameKey";
        
        public const string kDialMeterWidgetNameKey = "DialMeterWidgetNameKey";
        
        public const string kTrafficLightWidgetNameKey = "TrafficLightWidgetNameKey";
        
        public const string kSingleLightWidgetNameKey = "SingleLightWidgetNameKey";
        
        public const string kMultipleLightWidgetNameKey = "MultipleLightWidgetNameKey";
        
        public const string kBarChartWidgetNameKey = "BarChartWidgetNameKey";
        
        public const string kTextViewerWidgetNameKey = "TextViewerWidgetNameKey";

        public const string kTriageMapWidgetNameKey = "TriageMapWidgetNameKey";
        
        public const string kStringViewerWidgetNameKey = "StringViewerWidgetNameKey";
        
        /// <summary>
        /// Chart menu keys for labels, live and historical views, and the zoom submenu with its
        /// reset, fit-to-data, in and out entries.
        /// </summary>
        public const string kShowLabelsKey = "Show_Labels";
        
        public const string kViewHistoricalDataKey = "View_Historical_Data";
        
        public const string kViewLiveDataKey = "View_Live_Data";
        
        public const string kZoomSubMenuKey = "Zoom_Submenu";
        
        public const string kResetChartScaleKey = "Reset_Scale";
        
        public const string kZoomToDataKey = "Zoom_To_Data";
        
        public const string kZoomInKey = "Zoom_In";
        
        public const string kZoomOutKey = "Zoom_Out";
        
        public const string kHistoricalDataTitleKey = "Historical_Data_Title";
        
        /// <summary>
        /// Tooltip keys for the zoom actions. Their values end in _Tool_ followed by a word.
        /// </summary>
        public const string kZoomInToolTipKey = "Zoom_In_Tool_Tip";
        
        public const string kZoomOutToolTipKey = "Zoom_Out_Tool_Tip";
        
        public const string kZoomAllTheWayOutToolTipKey = "Zoom_All_The_Way_Out_Tool_Top";
        
        public const string kZoomToDataToolTipKey = "Zoom_To_Data_Tool_Tip";
        
        /// <summary>
        /// Bring-to-front and send-to-back use short underscored values with no Key suffix.
        /// </summary>
        public const string kBringToFrontKey = "Bring_To_Front";
        
        public const string kSendToBackKey = "Send_To_Back";
        
        /// <summary>
        /// Metric string keys for never queried and loading states, plus a details key.
        /// </summary>
        public const string kNeverQueriedMetricStringKey = "Never_Queried_Metric_String";
        
        public const string kLoadingMetricStringKey = "Loading_Metric_String";
        
        public const string kDetailsStringKey = "Details_String";
        
        /// <summary>
        /// Seven threshold outcome keys: fell below, exceeded, opened, closed, OK, caution and
        /// danger.
        /// </summary>
        public const string kActualBrokenThresholdFellBelowString = "ActualBrokenThresholdFellBelowString";
        
        public const string kActualBrokenThresholdExceededString = "ActualBrokenThresholdExceededString";
        
        public const string kActualBrokenThresholdOpenedString = "ActualBrokenThresholdOpenedString";
        
        public const string kActualBrokenThresholdClosedString = "ActualBrokenThresholdClosedString";
        
        public const string kActualBrokenThresholdOKString = "ActualBrokenThresholdOKString";
        
        public const string kActualBrokenThresholdCautionString = "ActualBrokenThresholdCautionString";
        
        public const string kActualBrokenThresholdDangerString = "ActualBrokenThresholdDangerString";
        
        /// <summary>
        /// Keys for a long source string, a long header, several header parts, an entry part, and
        /// test messages in short and long form.
        /// </summary>
        public const string kFormattedBrokenThresholdLongSourceString = "FormattedBrokenThresholdLongSourceString";
        
        public const string kFormattedBrokenThresholdLongHeader = "FormattedBrokenThresholdLongHeader";
        
        public const string kActualBrokenThresholdHeaderPart = "ActualBrokenThresholdHeaderPart";
        
        public const string kActualPeriodBrokenThresholdHeaderPart = "ActualPeriodBrokenThresholdHeaderPart";
        
        public const string kActualBrokenThresholdResolutionHeaderPart = "ActualBrokenThresholdResolutionHeaderPart";
        
        public const string kActualBrokenThresholdEntryPart = "ActualBrokenThresholdEntryPart";
        
        public const string kFormattedTestBrokenThresholdShortUserMessage = "FormattedTestBrokenThresholdShortUserMessage";
        
        public const string kFormattedTestBrokenThresholdLongUserMessage = "FormattedTestBrokenThresholdLongUserMessage";
        
        public const string kMetricLimitExceededMessage = "MetricLimitExceededMessage";
        
        /// <summary>
        /// Summary alert keys add a SummaryAlert prefix to resolution and header parts, followed by
        /// three included-alert state strings.
        /// </summary>
        public const string kSummaryAlertActualBrokenThresholdResolutionHeaderPart = "SummaryAlertActualBrokenThresholdResolutionHeaderPart";
        
        public const string kSummaryAlertActualBrokenThresholdHeaderPart = "SummaryAlertActualBrokenThresholdHeaderPart";
        
        public const string kSummaryAlertIncludedAlertMessagePart = "SummaryAlertIncludedAlertMessagePart";
        
        public const string kSummaryAlertIncludedAlertInCautionString = "SummaryAlertIncludedAlertInCautionString";
        
        public const string kSummaryAlertIncludedAlertInDangerString = "SummaryAlertIncludedAlertInDangerString";
        
        public const string kSummaryAlertIncludedAlertNotReportinString = "SummaryAlertIncludedAlertNotReportinString";
        
        /// <summary>
        /// The email title key uses the SMTP abbreviation as written in both the constant and its
        /// value.
        /// </summary>
        public const string kSMTPActionEmailTitle = "SMTPActionEmailTitle";
        
        /// <summary>
        /// The attribute separator and no-value keys share the FullAttributeNameValue prefix.
        /// </summary>
        public const string kFullAttributeNameValueSeparator = "FullAttributeNameValueSeparator";
        
        public const string kFullAttributeNameValueNoValueString = "FullAttributeNameValueNoValueString";

        /// <summary>
        /// Generic server and database error keys, with a key between them for termination by the
        /// enterprise manager.
        /// </summary>
        public const string kGenericServerErrorMessage = "Generic_Server_Error_Message";
        
        public const string kEMTerminatedUsMessage = "EM_Terminated_Us_Message";
        
        public const string kGenericDatabaseErrorMessage = "Generic_Database_Error_Message";
        
        public const string kChangeFrequencyActionName = "ChangeFrequencyActionName";
        
        /// <summary>
        /// Sort and filter keys cover the menu, the customise and enable items, dialog titles,
        /// simple-filter options and text around them, include and exclude titles, advanced add,
        /// remove and clear buttons, and a summary message.
        /// </summary>
        public const string kSortFilterMenuKey = "Sort_Filter_Menu";
        
        public const string kSortFilterCustomizeKey = "Sort_Filter_Customize";
        
        public const string kSortFilterEnableKey = "Sort_Filter_Enable";
        
        public const string kSortFilterDialogTitleKey = "Sort_Filter_Dialog_Title";
        
        public const string kSortFilterDialogEnableFilterKey = "Sort_Filter_Dialog_Enable_Filter";
        
        /// <summary>
        /// The constant names the error and warning titles as Sort_Filter_Error_Dialog and
        /// Warning_Dialog, but the values put Dialog before Error and Warning.
        /// </summary>
        public const string kSortFilterErrorDialogTitleKey = "Sort_Filter_Dialog_Error_Title";
        
        public const string kSortFilterWarningDialogTitleKey = "Sort_Filter_Dialog_Warning_Title";
        
        public const string kSortFilterDialogSimpleFilterTopOptionKey = "Sort_Filter_Dialog_Simple_Filter_Top_Option";
        
        public const string kSortFilterDialogSimpleFilterBottomOptionKey = "Sort_Filter_Dialog_Simple_Filter_Bottom_Option";
        
        public const string kSortFilterDialogSimpleFilterPrefixKey = "Sort_Filter_Dialog_Simple_Filter_Prefix";
        
        public const string kSortFilterDialogSimpleFilterSuffixKey = "Sort_Filter_Dialog_Simple_Filter_Suffix";
        
        public const string kSortFilterDialogIncludeTitleKey = "Sort_Filter_Dialog_Include_Title";
        
        public const string kSortFilterDialogExcludeTitleKey = "Sort_Filter_Dialog_Exclude_Title";
        
        public const string kSortFilterDialogAdvancedAddButtonKey = "Sort_Filter_Dialog_Advanced_Add_Button";
        
        public const string kSortFilterDialogAdvancedRemoveButtonKey = "Sort_Filter_Dialog_Advanced_Remove_Button";
        
        public const string kSortFilterDialogAdvancedClearButtonKey = "Sort_Filter_Dialog_Advanced_Clear_Button";
        
        public const string kSortFilterSummaryMessageKey = "Sort_Filter_Summary_Message";
        
        /// <summary>
        /// The metric limit message for viewers is separate from MetricLimitExceededMessage above.
        /// </summary>
        public const string kViewerOverMetricLimitMessage = "Viewer_Over_Metric_Limit_Message";

        /// <summary>
        /// Type viewer keys hold one lens message and three error messages, and each value matches
        /// its constant name minus the leading k.
        /// </summary>
        public const string kTypeViewerFigureLensMessageKey = "TypeViewerFigureLensMessageKey";
        
        public const string kTypeViewerFigureCreationErrorMessageKey = "TypeViewerFigureCreationErrorMessageKey";
        
        public const string kTypeViewerFigureItemErrorMessageKey = "TypeViewerFigureItemErrorMessageKey";
        
        public const string kTypeViewerFigureItemTypeErrorMessageKey = "TypeViewerFigureItemTypeErrorMessageKey";
        
        /// <summary>
        /// Choose-metrics dialog keys: a title, an empty-list message and a selection prompt.
        /// </summary>
        public const string kChooseMetricsDialogTitleKey = "Choose_Metrics_Dialog_Title";
        
        public const string kChooseMetricsDialogEmptyListMessageKey = "Choose_Metrics_Dialog_Empty_List_Message";
        
        public const string kChooseMetricsDialogSelectMetricsMessageKey = "Choose_Metrics_Dialog_Select_Metrics_Message";
        
        public const string kInvalidFrequencyPrefix = "InvalidFrequencyPrefix";
        
        /// <summary>
        /// Subsystem lifecycle messages in the order starting up, initialized, shutting down and
        /// shut down complete.
        /// </summary>
        public const string kSubsystemStartingUpMessage = "Subsystem_Starting_Up_Message";
        
        public const string kSubsystemInitializedMessage = "Subsystem_Initialized_Message";
        
        public const string kSubsystemShuttingDownMessage = "Subsystem_Shutting_Down_Message";
        
        public const string kSubsystemShutDownCompleteMessage = "Subsystem_Shut_Down_Complete_Message";
        
        public const string kFailedToStartBadLicenseMessage = "Failed_To_Start_Bad_License_Message";
        
        /// <summary>
        /// Transaction trace keys split into filter description messages and status bar messages,
        /// followed by clamping text.
        /// </summary>
        public const string kTransactionTraceThresholdFilterDescriptionMessage = "Transaction_Trace_Threshold_Filter_Description_Message";
        
        public const string kTransactionTraceGenericFilterDescriptionMessage = "Transaction_Trace_Generic_Filter_Description_Message";
        
        public const string kTransactionTraceNotFilterDescriptionMessage = "Transaction_Trace_Not_Filter_Description_Message";
        
        public const string kTransactionTraceTraceTypesFilterDescriptionMessage = "Transaction_Trace_Trace_Types_Filter_Description_Message";
        
        public const string kTransactionTraceTraceTypesFilterStatusBarTextMessage = "Transaction_Trace_Trace_Types_Filter_Status_Bar_Text_Message";
        
        public const string kTransactionTraceStatusBarMessage = "Transaction_Trace_Status_Bar_Message";
        
        public const string kTransactionTraceThresholdStatusBarTextMillisMessage = "Transaction_Trace_Threshold_Status_Bar_Text_Millis_Message";
        
        public const string kTransactionTraceNotStatusBarMessage = "Transaction_Trace_Not_Status_Bar_Message";
        
        public const string kTransactionTraceStatusBarParameterFilterMessage = "Transaction_Trace_Status_Bar_Parameter_Filter_Message";
        
        public const string kTransactionTraceStatusBarClampingMessage = "Transaction_Trace_Status_Bar_Clamping_Message";
        
        /// <summary>
        /// Six parameter label keys: request attribute, request parameter, request header, session
        /// attribute, user ID and session ID.
        /// </summary>
        public const string kTransactionTraceRequestAttributeParameterLabel = "Transaction_Trace_Request_Attribute_Parameter_Label";
        
        public const string kTransactionTraceRequestParameterParameterLabel = "Transaction_Trace_Request_Parameter_Parameter_Label";
        
        public const string kTransactionTraceRequestHeaderParameterLabel = "Transaction_Trace_Request_Header_Parameter_Label";
        
        public const string kTransactionTraceSessionAttributeParameterLabel = "Transaction_Trace_Session_Attribute_Parameter_Label";
        
        public const string kTransactionTraceUserIDParameterLabel = "Transaction_Trace_User_ID_Parameter_Label";
        
        public const string kTransactionTraceSessionIDParameterLabel = "Transaction_Trace_Session_ID_Parameter_Label";
        
        /// <summary>
        /// Eight operator labels: three pairs of positive and negated tests for exists, equals and
        /// contains, plus starts with and ends with, which have no negated form here.
        /// </summary>
        public const string kTransactionTraceParameterOperatorExistsText = "Transaction_Trace_Parameter_Operator_Exists_Text";
        
        public const string kTransactionTraceParameterOperatorDoesNotExistText = "Transaction_Trace_Parameter_Operator_Does_Not_Exist_Text";
        
        public const string kTransactionTraceParameterOperatorEqualsText = "Transaction_Trace_Parameter_Operator_Equals_Text";
        
        public const string kTransactionTraceParameterOperatorDoesNotEqualText = "Transaction_Trace_Parameter_Operator_Does_Not_Equal_Text";
        
        public const string kTransactionTraceParameterOperatorContainsText = "Transaction_Trace_Parameter_Operator_Contains_Text";
        
        public const string kTransactionTraceParameterOperatorDoesNotContainText = "Transaction_Trace_Parameter_Operator_Does_Not_Contain_Text";
        
        public const string kTransactionTraceParameterOperatorStartsWithText = "Transaction_Trace_Parameter_Operator_Starts_With_Text";
        
        public const string kTransactionTraceParameterOperatorEndsWithText = "Transaction_Trace_Parameter_Operator_Ends_With_Text";
        
        public const string kTransactionTraceComponentClampReachedTooltip = "Transaction_Trace_Component_Clamp_Reached_Tooltip";
        
        /// <summary>
        /// The constants shorten to EM, while the values spell out Enterprise_Manager.
        /// </summary>
        public const string kEMErrorQuerying = "Enterprise_Manager_Error_Querying";
        
        public const string kEMErrorSendConfigFile = "Enterprise_Manager_Error_Send_Config_File";
        
        public const string kEMWarningIncompleteResults = "Enterprise_Manager_Warning_Incomplete_Results";
        
        public const string kEMWarningIncompleteHistoricalResults = "Enterprise_Manager_Warning_Incomplete_Historical_Results";
        
        /// <summary>
        /// These values are the single words And and Or.
        /// </summary>
        public const string kAnd = "And";
        
        public const string kOr = "Or";
        
        public const string kSuperDomainNameFormat = "Super_Domain_Name_Format";
        
        /// <summary>
        /// Four attribute keys for value, min, max and count.
        /// </summary>
        public const string kValueAttribute = "Value_Attribute";
        
        public const string kMinAttribute = "Min_Attribute";
        
        public const string kMaxAttribute = "Max_Attribute";
        
        public const string kCountAttribute = "Count_Attribute";
        
        public const string kHistoricalEventViewerQueryHistoryLimit = "HistoricalEventViewerQueryHistoryLimit";
        
        public const string kHistoricalMetricControllerExtendedRangeString = "HistoricalMetricControllerExtendedRangeString";
        
        /// <summary>
        /// These two constants use upper-case names with a capital K, unlike the lower-k names
        /// elsewhere, though their values still follow the underscore form. Both are named for the
        /// live button, one in the live view and one in the historical view.
        /// </summary>
        public const string KLIVE_VIEW_TOOLTIP_TEXT_LIVE_BUTTON = "Live_View_Tooltip_Text_Live_Button";
        
        public const string KHISTORICAL_VIEW_TOOLTIP_TEXT_LIVE_BUTTON = "Historical_View_Tooltip_Text_Live_Button";

        /// <summary>
        /// Entity, frontend, socket and map entity nouns continue the _Noun and _Plural_Noun pairs.
        /// </summary>
        public const string kEntityGenericName = "Entity_Noun";
    
        public const string kEntitiesGenericName = "Entity_Plural_Noun";

        public const string kEntityAlertGenericName = "Entity_Alert_Noun";

        public const string kEntityAlertsGenericName = "Entity_Alert_Plural_Noun";

        public const string kFrontendGenericName = "Frontend_Noun";

        public const string kFrontendsGenericName = "Frontend_Plural_Noun";

        public const string kFrontendHealthGenericName = "Frontend_Health_Noun";

        public const string kFrontendsHealthGenericName = "Frontend_Health_Plural_Noun";

        public const string kBackendCallByFEGenericName = "Frontend_Health_Noun";

        public const string kBackendCallByFEsGenericName = "Frontend_Health_Plural_Noun";

        public const string kSocketCallByFEGenericName = "Socket_Noun";

        public const string kSocketCallByFEsGenericName = "Socket_Plural_Noun";

        public const string kSocketGroupByFEGenericName = "Socket_Group_Noun";

        public const string kSocketGroupByFEsGenericName = "Socket_Group_Plural_Noun";

        public const string kBackendCallGroupByFEGenericName = "Frontend_Health_Noun";

        public const string kBackendCallGroupByFEsGenericName = "Frontend_Health_Plural_Noun";

        public const string kMapEntitySimpleAlertGenericName = "MapEntity_Simple_Alert_Noun";

        public const string kMapEntitySimpleAlertsGenericName = "MapEntity_Simple_Alert_Plural_Noun";
        
        public const string kCustomerExperienceGenericName= "Customer_Experience_Noun";

        public const string kCustomerExperiencesGenericName = "Customer_Experience_Plural_Noun";

        /// <summary>
        /// In the triage map and unmonitored component pairs, the plural value ends in plain _Noun
        /// with the word made plural, e.g. Triage_Map_Alerts_Noun, not _Plural_Noun as in most
        /// pairs above.
        /// </summary>
        public const string kTriageMapContributingAlertGenericName = "Triage_Map_Contributing_Alert_Noun";

        public const string kTriageMapContributingAlertsGenericName = "Triage_Map_Contributing_Alerts_Noun";

        public const string kTriageMapAlertGenericName = "Triage_Map_Alert_Noun";

        public const string kTriageMapAlertsGenericName = "Triage_Map_Alerts_Noun";

        public const string kTriageMapSummaryAlertGenericName = "Triage_Map_Summary_Alert_Noun";

        public const string kTriageMapSummaryAlertsGenericName = "Triage_Map_Summary_Alerts_Noun";

        public const string kUnmonitoredComponentGroupGenericName = "Unmonitored_Component_Group_Noun";

        public const string kUnmonitoredComponentGroupsGenericName = "Unmonitored_Component_Groups_Noun";
    
        public const string kCustomerExperience = "kmuerxnjasdfgdfhjwerhgiusadfoiuoherg";
        
        /// <summary>
        /// From here the values are ordinary text with spaces or short capitalised words, such as
        /// Customer Experience and By Business Service, rather than underscore keys. They must be
        /// kept exactly as written.
        /// </summary>
        public const string kCustomerExperienceDisplayName = "Customer Experience";
        
        public const string kBusinessMetricsGroupPrefix = "By Business Service";
        
        public const string kBusinessServiceMetricNode = "Business Service";
        
        public const string kCEM = "CEM";
        
        public const string kBRTMNode = "Browser";
        
        /// <summary>
        /// The six evidence metric keys share the ActivityWks_EvidenceMetric_ prefix. Their
        /// suffixes keep their own casing, such as Callsto and from, and the last is named as a
        /// tooltip format.
        /// </summary>
        public const string kActivityWksEvidenceMetricCallsto = "ActivityWks_EvidenceMetric_Callsto";
        
        public const string kActivityWksEvidenceMetricfrom = "ActivityWks_EvidenceMetric_from";
        
        public const string kActivityWksEvidenceMetricLocation = "ActivityWks_EvidenceMetric_Location";
        
        public const string kActivityWksEvidenceMetricAgent = "ActivityWks_EvidenceMetric_Agent";
        
        public const string kActivityWksEvidenceMetricServerResources = "ActivityWks_EvidenceMetric_ServerResources";
        
        public const string kActivityWksEvidenceMetricComponentToolTipFormat = "ActivityWks_EvidenceMetric_ComponentToolTipFormat";
    }
}
