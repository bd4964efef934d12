/*
 * Holds message keys as public string constants on one abstract class. Their values are
 * underscore-separated identifiers, not readable text. Because they are const, each value is
 * copied into any assembly that uses it at compile time, so a changed value takes effect there
 * only after that assembly is rebuilt. Most values end in _Error, but some end in Message, Warning
 * or _Caught, or have no suffix. Several also differ in wording from their constant names, as
 * noted below.
 */
namespace com.melsabex.introscope.properties
{
    // Generated from com.melsabex.introscope.properties.KIntroscopeErrorMessagesKeys
    public abstract class KIntroscopeErrorMessagesKeys {
        /// <summary>
        /// These five values start with Permissions_. Their endings, such as For_Single_Domain,
        /// For_Activity, For_User and Permission_Resource, are longer than the constant names
        /// suggest.
        /// </summary>
        public const string kPermissionsInvalidPermissions = @"Permissions_Invalid_Permissions_For_Single_Domain";
        
        public const string kPermissionsInvalidActivity = @"Permissions_Invalid_Permissions_For_Activity";
        
        public const string kPermissionsInvalidDomain = @"Permissions_Invalid_Domain_For_User";
        
        public const string kPermissionsInvalidPermissionType = @"Permissions_Invalid_Permission_Type";
        
        public const string kPermissionsInvalidResource = @"Permissions_Invalid_Permission_Resource";
        
        /// <summary>
        /// Unknown_Error and Unexpected_Error_Occurred are separate values, so code that matches
        /// one will not match the other.
        /// </summary>
        public const string kUnknownError = @"Unknown_Error";
        
        public const string kUnexpectedErrorOccurred = @"Unexpected_Error_Occurred";
        
        /// <summary>
        /// Two separate logging keys, one for a configuration that is not found and one for a
        /// failure while loading it.
        /// </summary>
        public const string kNoLoggingConfigurationFoundError = @"No_Logging_Configuration_Found_Error";
        
        public const string kLoadingLoggingConfigurationError = @"Loading_Logging_Configuration_Error";
        
        public const string kConstructNotModifiableError = @"Construct_Not_Modifiable_Error";
        
        public const string kDuplicateNameError = @"Duplicate_Name_Error";
        
        public const string kDescriptorError = @"Descriptor_Error";
        
        public const string kIllegalDescriptorChangeError = @"Illegal_Descriptor_Change_Error";
        
        public const string kIllegalIndexedPropertiesChangeError = @"Illegal_Indexed_Properties_Change_Error";
        
        public const string kDuplicateIndexedPropertyError = @"Duplicate_Indexed_Property_Error";
        
        public const string kIllegalConstructInModuleError = @"Illegal_Construct_In_Module_Error";
        
        public const string kConstructInUseByOtherConstructError = @"Construct_In_Use_By_Other_Construct_Error";
        
        public const string kServerNotAvailableError = @"Server_Not_Available_Error";
        
        public const string kModuleMissingXMLFileNameError = @"Module_Missing_XML_File_Name_Error";
        
        public const string kConstructMustHaveOwningModuleError = @"Construct_Must_Have_Owning_Module_Error";
        
        public const string kCurrentOwningModuleNotModifiableError = @"Current_Owning_Module_Not_Modifiable_Error";
        
        public const string kTargetOwningModuleNotModifiableError = @"Target_Owning_Module_Not_Modifiable_Error";
        
        public const string kModuleCreationFailedWithXMLSaveError = @"Module_Creation_Failed_With_XML_Save_Error";
        
        public const string kModuleCreationFailedXMLAlreadyExistsError = @"Module_Creation_Failed_XML_Already_Exists_Error";
        
        public const string kModuleChangeFailedXMLAlreadyExistsError = @"Module_Change_Failed_XML_Already_Exists_Error";
        
        public const string kModuleChangeFailedWithXMLSaveError = @"Module_Change_Failed_With_XML_Save_Error";
        
        public const string kModuleInvalidJarFileNameError = @"Module_Invalid_Jar_File_Name_Error";
        
        public const string kIllegalRegularExpressionError = @"Illegal_Regular_Expression_Error";
        
        public const string kIllegalReplacementPatternError = @"Illegal_Replacement_Pattern_Error";
        
        /// <summary>
        /// Each Internal key differs from its counterpart above only by the _Internal suffix, so
        /// the pairs are easy to swap by mistake.
        /// </summary>
        public const string kIllegalRegularExpressionErrorInternal = @"Illegal_Regular_Expression_Error_Internal";
        
        public const string kIllegalReplacementPatternErrorInternal = @"Illegal_Replacement_Pattern_Error_Internal";
        
        public const string kConstructCreationHasNoNameError = @"Construct_Creation_Has_No_Name_Error";
        
        public const string kCalculatorHasIllegalOperationCookieError = @"Calculator_Has_Illegal_Operation_Cookie_Error";
        
        public const string kCalculatorHasNoFrequencyError = @"Calculator_Has_No_Frequency_Error";
        
        public const string kCalculatorHasNoTargetMetricError = @"Calculator_Has_No_Target_Metric_Error";
        
        public const string kCalculatorHasNoInputMetricGroupingError = @"Calculator_Has_No_Input_Metric_Grouping_Error";
        
        public const string kCalculatorHasDuplicateTargetMetricError = @"Calculator_Has_Duplicate_Target_Metric_Error";
        
        public const string kAlertHasBadPeriodNumbersError = @"Alert_Has_Bad_Period_Numbers_Error";
        
        public const string kAlertHasNoInputMetricGroupingError = @"Alert_Has_No_Input_Metric_Grouping_Error";
        
        public const string kAlertHasNoFrequencyError = @"Alert_Has_No_Frequency_Error";
        
        public const string kAlertHasIllegalCombinationOperatorCookieError = @"Alert_Has_Illegal_Combination_Operator_Cookie_Error";
        
        public const string kAlertHasIllegalComparisonOperatorCookieError = @"Alert_Has_Illegal_Comparison_Operator_Cookie_Error";
        
        public const string kAlertHasNoDangerTargetLevelError = @"Alert_Has_No_Danger_Target_Level_Error";
        
        public const string kAlertHasIllegalTriggerModeError = @"Alert_Has_Illegal_Trigger_Mode_Error";
        
        public const string kAlertHasNegativeCautionDelayError = @"Alert_Has_Negative_Caution_Delay_Error";
        
        public const string kAlertHasNegativeDangerDelayError = @"Alert_Has_Negative_Danger_Delay_Error";
        
        public const string kCollectionHasNoInputMetricError = @"Collection_Has_No_Input_Metric_Error";
        
        public const string kCollectionHasNoInputTimesliceError = @"Collection_Has_No_Input_Timeslice_Error";
        
        public const string kCollectionHasNoConsumerError = @"Collection_Has_No_Consumer_Error";
        
        /// <summary>
        /// From here on, several values join compound words with no underscore between them, such
        /// as CollectionGenerator, SnmpCollection, ShellCommandAction and ReportTemplate. Elsewhere
        /// each word is split by an underscore.
        /// </summary>
        public const string kCollectionGeneratorHasNoInputMetricGroupingError = @"CollectionGenerator_Has_No_Input_Metric_Grouping_Error";
        
        public const string kCollectionGeneratorHasNoInputTimesliceError = @"CollectionGenerator_Has_No_Input_Timeslice_Error";
        
        public const string kCollectionGeneratorHasNoConsumerError = @"CollectionGenerator_Has_No_Consumer_Error";
        
        public const string kSnmpCollectionHasNoInputMetricGroupingError = @"SnmpCollection_Has_No_Input_Metric_Grouping_Error";
        
        public const string kUnknownActionError = @"Unknown_Action_Error";
        
        public const string kInvalidActionError = @"Invalid_Action_Error";
        
        public const string kShellCommandActionHasNoInputShellCommandError = @"ShellCommandAction_Has_No_Input_ShellCommand_Error";
        
        /// <summary>
        /// The three SMTP constants have Action in their names, but their values begin with
        /// SMTPMailCommand_ and leave it out.
        /// </summary>
        public const string kSMTPMailCommandActionHasNoSenderError = @"SMTPMailCommand_Has_No_Sender_Error";
        
        public const string kSMTPMailCommandActionHasNoRecipientError = @"SMTPMailCommand_Has_No_Recipient_Error";
        
        public const string kSMTPMailCommandActionHasNoSMTPHostError = @"SMTPMailCommand_Has_No_SMTPHost_Error";
        
        public const string kReportTemplateHasNoTitleError = @"ReportTemplate_Has_No_Title_Error";
        
        public const string kReportTemplateHasNoDurationError = @"ReportTemplate_Has_No_Duration_Error";
        
        public const string kReportTemplateHasNonPositiveDurationError = @"ReportTemplate_Has_Non_Positive_Duration_Error";
        
        public const string kReportTemplateHasNoDurationUnitsError = @"ReportTemplate_Has_No_Duration_Units_Error";
        
        public const string kReportTemplateGraphHasNoTitleError = @"ReportTemplate_Graph_Has_No_Title_Error";
        
        public const string kReportTemplateGraphHasNoPersistentCollectionError = @"ReportTemplate_Graph_Has_No_Persistent_Collection_Error";
        
        public const string kReportDurationHasInvalidNumberError = @"ReportDuration_Has_Invalid_Number_Error";
        
        public const string kReportDurationHasInvalidUnitsError = @"ReportDuration_Has_Invalid_Units_Error";
        
        public const string kUnknownConstructReferenceError = @"Unknown_Construct_Reference_Error";
        
        public const string kInvalidCrossDomainReferenceUnknownTargetError = @"Invalid_Cross_Domain_Reference_Unknown_Target_Error";
        
        public const string kInvalidCrossDomainReferenceError = @"Invalid_Cross_Domain_Reference_Error";
        
        /// <summary>
        /// Of the metric name keys, only this value ends in _Error. Metric_Name_Is_Badly_Formed,
        /// Metric_Name_Has_Trailing_Spaces and Metric_Name_Is_Too_Long have no suffix, and neither
        /// do the agent name, type mismatch and unknown type keys that follow.
        /// </summary>
        public const string kMetricNameMustBeNonEmptyError = @"Metric_Name_Must_Be_Non_Empty_Error";
        
        public const string kMetricNameIsBadlyFormed = @"Metric_Name_Is_Badly_Formed";
        
        public const string kMetricNameHasTrailingSpaces = @"Metric_Name_Has_Trailing_Spaces";
        
        public const string kMetricNameIsTooLong = @"Metric_Name_Is_Too_Long";
        
        public const string kAgentNameIsBadlyFormed = @"Agent_Name_Is_Badly_Formed";
        
        public const string kMetricTypeMismatch = @"Metric_Type_Mismatch";
        
        public const string kUnknownTypeIdentifier = @"Unknown_Type_Identifier";
        
        /// <summary>
        /// These four danger-versus-caution keys differ only in the comparison words Greater_Than,
        /// Less_Than, Equal_To and Not_Equal_To, so choosing the wrong one is easy to miss.
        /// </summary>
        public const string kDangerValueMustBeGreaterThanCautionValue = @"Danger_Value_Must_Be_Greater_Than_Caution_Value";
        
        public const string kDangerValueMustBeLessThanCautionValue = @"Danger_Value_Must_Be_Less_Than_Caution_Value";
        
        public const string kDangerValueMustBeEqualToCautionValue = @"Danger_Value_Must_Be_Equal_To_Caution_Value";
        
        public const string kDangerValueMustBeNotEqualToCautionValue = @"Danger_Value_Must_Be_Not_Equal_To_Caution_Value";
        
        public const string kSustainAtLeastMustBeGreaterThanOfLastValue = @"Sustain_At_Least_Must_Be_Greater_Than_Of_Last_Value";
        
        /// <summary>
        /// Two XML keys: one for a required sub-element that is absent and one for more than the
        /// single sub-element allowed.
        /// </summary>
        public const string kXMLElementMissingRequiredSubElement = @"XML_Element_Missing_Required_Sub_Element";
        
        public const string kXMLElementOnlyAllowsOneSubElement = @"XML_Element_Only_Allows_One_Sub_Element";
        
        public const string kConstructInflationError = @"Construct_Inflation_Error";
        
        public const string kManagementModuleBootstrapError = @"Management_Module_Bootstrap_Error";
        
        /// <summary>
        /// Here the name and the value differ: the value is Server_Communication_Error. It is a
        /// separate value from Server_Not_Available_Error, held by kServerNotAvailableError.
        /// </summary>
        public const string kServerError = @"Server_Communication_Error";
        
        /// <summary>
        /// The four Construct_Not_Found keys differ by Generic, With_Name and With_Name_In_Bundle.
        /// The image variant a few lines below is a separate value again.
        /// </summary>
        public const string kConstructNotFoundError = @"Construct_Not_Found_Error";
        
        public const string kConstructNotFoundGenericError = @"Construct_Not_Found_Generic_Error";
        
        public const string kConstructNotFoundWithNameError = @"Construct_Not_Found_With_Name_Error";
        
        public const string kConstructNotFoundWithNameInBundleError = @"Construct_Not_Found_With_Name_In_Bundle_Error";
        
        public const string kImageConstructNotFoundWithNameError = @"Image_Construct_Not_Found_With_Name_Error";
        
        public const string kImageConstructNotClonedError = @"Image_Construct_Not_Cloned_Error";
        
        public const string kConstructHasBeenDeletedError = @"Construct_Has_Been_Deleted_Error";
        
        /// <summary>
        /// The constant name has no Error suffix, but its value Dashboard_Not_Modifiable_Error
        /// does.
        /// </summary>
        public const string kDashboardNotModifiable = @"Dashboard_Not_Modifiable_Error";
        
        public const string kDatabaseNotAvailableError = @"Database_Not_Available_Error";
        
        public const string kSnmpServicesNotAvailableError = @"Snmp_Services_Not_Available_Error";
        
        public const string kSnmpNoCollectionsExistError = @"Snmp_No_Collections_Exist_Error";
        
        /// <summary>
        /// The agent keys differ by Still_Connected versus Not_Connected, and the With_Name form is
        /// a separate value.
        /// </summary>
        public const string kAgentStillConnectedError = @"Agent_Still_Connected_Error";
        
        public const string kAgentNotConnectedError = @"Agent_Not_Connected_Error";
        
        public const string kAgentNotConnectedWithNameError = @"Agent_Not_Connected_With_Name_Error";
        
        /// <summary>
        /// The purge keys share the prefix Metric_Cannot_Be_Purged and differ only in the With_
        /// part that follows. kMetricHasHistoricalData further down is a separate value from the
        /// historical-data purge key.
        /// </summary>
        public const string kMetricCannotBePurgedError = @"Metric_Cannot_Be_Purged_Error";
        
        public const string kMetricCannotBePurgedWithMetricKnownError = @"Metric_Cannot_Be_Purged_With_Metric_Known_Error";
        
        public const string kMetricCannotBePurgedWithHistoricalDataError = @"Metric_Cannot_Be_Purged_With_Historical_Data_Error";
        
        public const string kMetricCannotBePurgedWithMetricNotFoundError = @"Metric_Cannot_Be_Purged_With_Metric_Not_Found_Error";
        
        public const string kMetricAlreadyGoingAwayError = @"Metric_Already_Going_Away_Error";
        
        public const string kMetricAlreadyGoingAwayWithReasonError = @"Metric_Already_Going_Away_With_Reason_Error";
        
        public const string kMetricNotFoundError = @"Metric_Not_Found_Error";
        
        public const string kMetricHasHistoricalData = @"Metric_Has_Historical_Data";
        
        public const string kDuplicateFavoriteError = @"Duplicate_Favorite_Error";
        
        public const string kDuplicateFavoriteInEditorError = @"Duplicate_Favorite_In_Editor_Error";
        
        public const string kImageNotFoundWithNameError = @"Image_Not_Found_With_Name_Error";
        
        /// <summary>
        /// Unlike its neighbours, this value has no underscores and equals the constant name
        /// without the leading k. The two InternalViewer keys further down have the same form.
        /// </summary>
        public const string kNoViewerForAttributesMessage = @"NoViewerForAttributesMessage";
        
        public const string kSortFilterDialogPositiveFilterSizeRequiredError = @"Sort_Filter_Dialog_Positive_Filter_Size_Required_Error";
        
        public const string kSortFilterDialogNumericFilterSizeRequiredError = @"Sort_Filter_Dialog_Numeric_Filter_Size_Required_Error";
        
        /// <summary>
        /// This key ends in Warning rather than Error, although it sits with the two filter size
        /// errors before it.
        /// </summary>
        public const string kSortFilterDialogMoreIncludedMetricsThanFilterSizeWarning = @"Sort_Filter_Dialog_More_Included_Metrics_Than_Filter_Size_Warning";
        
        public const string kDashboardContainsInvalidDataProviderError = @"Dashboard_Contains_Invalid_DataProvider_Error";
        
        public const string kReportTemplateContainsInvalidLogoImageError = @"ReportTemplate_Contains_Invalid_Logo_Image_Error";
        
        public const string kReportTemplateContainsInvalidPersistentCollectionError = @"ReportTemplate_Contains_Invalid_PersistentCollection_Error";
        
        public const string kDuplicateDomainError = @"Duplicate_Domain_Error";
        
        /// <summary>
        /// Neither removal value contains the word Domain. This one is Cant_Remove_Parent_Error,
        /// and kSuperdomainRemovalError holds Cant_Remove_Root_Error.
        /// </summary>
        public const string kParentDomainRemovalError = @"Cant_Remove_Parent_Error";
        
        public const string kSuperdomainRemovalError = @"Cant_Remove_Root_Error";
        
        public const string kDuplicateRootDomainError = @"Duplicate_Root_Domain_Error";
        
        public const string kMissingDomainError = @"Missing_Domain_Error";
        
        public const string kInternalViewerErrorLogMessage = @"InternalViewerErrorLogMessage";
        
        public const string kInternalViewerErrorUserMessage = @"InternalViewerErrorUserMessage";
        
        /// <summary>
        /// From here several values end in Message rather than Error. Code that assumes an _Error
        /// suffix will not find them.
        /// </summary>
        public const string kDataModelBehindUserMessage = @"Data_Model_Behind_User_Message";
        
        public const string kInvalidPermissionTypeMessage = @"Invalid_Permission_Type_Message";
        
        public const string kOldPermissionsWillBeLoadedMessage = @"Old_Permissions_Will_Be_Loaded_Message";
        
        public const string kInvalidPermissionContextMessage = @"Invalid_Permission_Context_Message";
        
        /// <summary>
        /// The undo and redo constants end in Exception in their names but _Caught in their values.
        /// </summary>
        public const string kCannotUndoException = @"CannotUndoException_Caught";
        
        public const string kCannotRedoException = @"CannotRedoException_Caught";
        
        public const string kHistoricalTransactionTraceNotFound = @"Historical_Transaction_Trace_Not_Found";
        
        /// <summary>
        /// The five login keys share the prefix Login_Error_ and differ only in the last word.
        /// </summary>
        public const string kLoginErrorUserPassword = @"Login_Error_User_Password";
        
        public const string kLoginErrorUserInRealm = @"Login_Error_User_In_Realm";
        
        public const string kLoginErrorCredentials = @"Login_Error_Credentials";
        
        public const string kLoginErrorNoRealms = @"Login_Error_No_Realms";
        
        public const string kLoginErrorArtifact = @"Login_Error_Artifact";
        
        /// <summary>
        /// The value orders its words differently from the name: Agent_CDV_Connect_Error, with no
        /// To.
        /// </summary>
        public const string kAgentConnectToCDVError = @"Agent_CDV_Connect_Error";
        
        /// <summary>
        /// The four subscription keys split into Triage_Map and Triage_Map_Contrib subscriptions
        /// and Map_Entity subscribe and unsubscribe. The last one uses Unsubscribe, not
        /// Subscription.
        /// </summary>
        public const string kTriageMapSubscriptionError = @"Triage_Map_Subscription_Error";
        
        public const string kTriageMapContribSubscriptionError = @"Triage_Map_Contrib_Subscription_Error";
        
        public const string kMapEntitySubscriptionError = @"Map_Entity_Subscription_Error";
        
        public const string kMapEntityUnsubscribeError = @"Map_Entity_Unsubscribe_Error";
        
        /// <summary>
        /// The constructor is protected on an abstract class, so the class cannot be instantiated
        /// directly. Callers read the constants through the type name, for example
        /// KIntroscopeErrorMessagesKeys.kUnknownError, which yields Unknown_Error.
        /// </summary>
        protected KIntroscopeErrorMessagesKeys() {
        }
        
    }
}
