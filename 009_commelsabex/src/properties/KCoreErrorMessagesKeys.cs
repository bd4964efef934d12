/*
 * Supplies string keys for error, validation, diagnostic and status messages as public string
 * constants on an abstract class that holds no state and no behavior. A caller passes one of these
 * values to a string lookup, so each constant only names a message; the message text and any
 * placeholders it takes are kept elsewhere, not here. Because the members are const, the C#
 * compiler copies each value into every assembly that uses it, so a changed value reaches those
 * assemblies only after they are rebuilt. Being abstract, the class cannot be created with new,
 * and its members are reached through the type name.
 */
using System;

namespace com.melsabex.properties
{
    /// <summary>
    /// Strings resource keys that are used by the core common project
    /// to lookup error messages and other strings in StringResource.
    /// </summary>
    /// <seealso cref= StringResource
    ///  </seealso>
    /// <seealso cref= StringResourceKeyMapped </seealso>
    public abstract class KCoreErrorMessagesKeys
    {
        /// <summary>
        /// the following are keys to look up message formats in StringResource.
        /// </summary>
        public const string kUnknownError = "Unknown_Error";

        /// <summary>
        /// Task handling error message when a task calls start() when their
        /// state is already started.
        /// </summary>
        public const string kTaskAlreadyStartedKey = "Task_Already_Started";

        /// <summary>
	    /// Hot Property error that the task has already starte
	    /// </summary>
	    public const string kTaskStillRunningKey = "Task_Still_Running";

        /// <summary>
        /// AsynchExecutionQueue messages
        /// </summary>
        public const string kAsynchExecutionQueueItemExecutionFailedKey = "Asynch_Execution_Queue_Item_Execution_Failed";
        /// <summary>
        /// Paired with the execution-failed key just above: one names the message for a queued item
        /// that failed to run, this one the message for a failed cancel.
        /// </summary>
        public const string kAsynchExecutionQueueCancelFailedKey = "Asynch_Execution_Queue_Cancel_Failed";

        /// <summary>
        /// Validation message keys.
        /// </summary>
        public const string kValidationDefaultUserMessagePrefixKey = "Validation_Default_User_Message_Prefix";
        /// <summary>
        /// The validation keys are split by role, as their names show: a prefix, object
        /// identifiers, conditions and a phrase each select a separate entry, and the Default
        /// variants sit beside more specific ones.
        /// </summary>
        public const string kValidationDefaultRequiredConditionKey = "Validation_Default_Required_Condition";
        public const string kValidationDefaultInvalidObjectIdentifierKey = "Validation_Default_Invalid_Object_Identifier";
        public const string kValidationDefaultInvalidObjectRequiredConditionKey = "Validation_Default_Invalid_Object_Required_Condition";
        /// <summary>
        /// Differs from the default identifier key above only by the missing Default word, so the
        /// two values select different entries.
        /// </summary>
        public const string kValidationInvalidObjectIdentifierKey = "Validation_Invalid_Object_Identifier";
        public const string kValidationRequiresContentsConditionKey = "Validation_Requires_Contents_Condition";
        public const string kValidationRequiresSelectionConditionKey = "Validation_Requires_Selection_Condition";
        public const string kValidationContentsDontExistConditionKey = "Validation_Contents_Dont_Exist_Condition";
        public const string kValidationInvalidContentFormatConditionKey = "Validation_Invalid_Content_Format_Condition";
        /// <summary>
        /// The bounded-long and the quantized bounded-long conditions have separate keys, so each
        /// of those two checks can report its own text.
        /// </summary>
        public const string kValidationInvalidBoundedLongConditionKey = "Validation_Invalid_Bounded_Long_Condition";
        public const string kValidationInvalidQuantizedBoundedLongConditionKey = "Validation_Invalid_Quantized_Bounded_Long_Condition";
        public const string kValidationDefaultApplyFailedPhrase = "Validation_Default_Apply_Failed_Phrase";
        /// <summary>
        /// Not the same entry as the requires-contents condition key above: this value has Msg in
        /// it and no Condition suffix.
        /// </summary>
        public const string kValidationMsgRequiresContents = "Validation_Msg_Requires_Contents";

        /// <summary>
        /// ClassFile validation messages.
        /// </summary>
        public const string kClassFileParsingInvalidDescriptorKey = "Class_File_Parsing_Invalid_Descriptor";
        /// <summary>
        /// Each class-file key names one way that a descriptor or identifier can fail the parsing
        /// rules, one key for each case.
        /// </summary>
        public const string kClassFileParsingNoMoreParametersKey = "Class_File_Parsing_No_More_Parameters";
        public const string kClassFileInvalidClassNameKey = "Class_File_Invalid_Class_Name";
        public const string kClassFileInvalidPackageNameKey = "Class_File_Invalid_Package_Name";
        public const string kClassFileInvalidMethodNameKey = "Class_File_Invalid_Method_Name";
        public const string kClassFileInvalidFieldNameKey = "Class_File_Invalid_Field_Name";
        public const string kClassFileEmptyIdentifierKey = "Class_File_Empty_Identifier";
        public const string kClassFileInvalidIdentifierStartKey = "Class_File_Invalid_Identifier_Start";
        public const string kClassFileInvalidIdentifierPartKey = "Class_File_Invalid_Identifier_Part";
        /// <summary>
        /// The null-literal, boolean-literal and keyword cases below have one key each, so a
        /// message can say which reserved word an identifier matched.
        /// </summary>
        public const string kClassFileIdentifierIsNullLiteralKey = "Class_File_Identifier_Is_Null_Literal";
        public const string kClassFileIdentifierIsBooleanLiteralKey = "Class_File_Identifier_Is_Boolean_Literal";
        /// <summary>
        /// The value spells out Java_Language_Keyword in full, so any resource entry for it has to
        /// use the same long form.
        /// </summary>
        public const string kClassFileIdentifierIsJavaLanguageKeywordKey = "Class_File_Identifier_Is_Java_Language_Keyword";
        public const string kClassFileMethodDescriptorEmptyKey = "Class_File_Method_Descriptor_Empty";
        public const string kClassFileMethodDescriptorMissingStartParameterListKey = "Class_File_Method_Descriptor_Missing_Start_Parameter_List";
        public const string kClassFileMethodDescriptorInvalidParameterKey = "Class_File_Method_Descriptor_Invalid_Parameter";
        public const string kClassFileMethodDescriptorMissingReturnTypeKey = "Class_File_Method_Descriptor_Missing_Return_Type";
        public const string kClassFileMethodDescriptorInvalidReturnTypeKey = "Class_File_Method_Descriptor_Invalid_Return_Type";
        /// <summary>
        /// The dimension-limit key is separate from the incomplete-descriptor and invalid-character
        /// keys, so exceeding the array limit gets its own message.
        /// </summary>
        public const string kClassFileFieldDescriptorMaximumArrayDimensionsExceededKey = "Class_File_Field_Descriptor_Maximum_Array_Dimensions_Exceeded";
        public const string kClassFileFieldDescriptorInvalidReferenceTypePrefixKey = "Class_File_Field_Descriptor_Invalid_Reference_Type_Prefix";
        public const string kClassFileFieldDescriptorInvalidReferenceTypeSuffixKey = "Class_File_Field_Descriptor_Invalid_Reference_Type_Suffix";
        public const string kClassFileFieldDescriptorIncompleteKey = "Class_File_Field_Descriptor_Incomplete";
        public const string kClassFileFieldDescriptorMissingReferenceTypeClassNameKey = "Class_File_Field_Descriptor_Missing_Reference_Type_Class_Name";
        /// <summary>
        /// The void-parameter and void-array cases below have separate keys, so each one is
        /// reported on its own.
        /// </summary>
        public const string kClassFileFieldDescriptorInvalidVoidParameterKey = "Class_File_Field_Descriptor_Invalid_Void_Parameter";
        public const string kClassFileFieldDescriptorInvalidVoidArrayKey = "Class_File_Field_Descriptor_Invalid_Void_Array";
        public const string kClassFileFieldDescriptorInvalidCharacterKey = "Class_File_Field_Descriptor_Invalid_Character";

        /// <summary>
        /// Threshold constant strings
        /// </summary>
        public const string kThresholdInvalidValueKey = "Threshold_Invalid_Value";
        /// <summary>
        /// Companion to the invalid-value key above: one covers a bad threshold value, this one a
        /// threshold with no value set.
        /// </summary>
        public const string kThresholdNoValueSetKey = "Threshold_No_Value_Set";

        /// <summary>
        /// Error message describing what units are valid when a user
        /// inputs a duration string in a duration panel.
        /// </summary>
        public const string kMelsabexDurationPanelInvalidContentFormatErrorMessage = "MelsabexDurationPanelInvalidContentFormatErrorMessage";

        /// <summary>
        /// Invalid system resource key read was expected
        /// </summary>
        public const string kInvalidSystemResourceNameKey = "Invalid_System_Resource_Name_Key";

        /// <summary>
        /// Invalid element in one of the system resource maps
        /// </summary>
        public const string kInvalidSystemResourceElementKey = "Invalid_System_Resource_Element_Key";

        /// <summary>
        /// task handling state machine exception message
        /// strings.
        /// </summary>
        public const string kStateMachineEmptyStateListKey = "State_Machine_Empty_State_List_Key";
        /// <summary>
        /// Unlike most keys in this class, the state-machine values end in _Key, so that suffix is
        /// part of the string and has to be kept in any resource entry.
        /// </summary>
        public const string kStateMachineMissingStateKey = "State_Machine_Missing_State_Key";
        public const string kStateMachineDuplicateStateKey = "State_Machine_Duplicate_State_Key";
        public const string kStateMachineMissingStartStateKey = "State_Machine_Missing_Start_State_Key";
        public const string kStateMachineInvalidStartStateKey = "State_Machine_Invalid_Start_State_Key";
        public const string kStateMachineInvalidStateKey = "State_Machine_Invalid_State_Key";
        public const string kStateMachineMissingFollowStateKey = "State_Machine_Missing_Follow_State_Key";
        public const string kStateMachineInvalidFollowStateKey = "State_Machine_Invalid_Follow_State_Key";
        /// <summary>
        /// This one names the message for a machine that is found in a state other than the one
        /// expected.
        /// </summary>
        public const string kStateMachineNotInExpectedStateKey = "State_Machine_Not_In_Expected_State_Key";

        /// <summary>
        /// Exception messages that can be thrown by indexed properties
        /// class.
        /// </summary>
        public const string kIndexedPropertiesIntegerWasntKey = "Indexed_Properties_Integer_Wasnt_Key";
        /// <summary>
        /// The indexed-property keys each name one kind of value that was expected and not found:
        /// an integer, a non-negative integer, a positive integer, a boolean, or a value at least
        /// the default.
        /// </summary>
        public const string kIndexedPropertiesNonNegativeIntegerWasntKey = "Indexed_Properties_Non_Negative_Integer_Wasnt_Key";
        public const string kIndexedPropertiesPositiveIntegerWasntKey = "Indexed_Properties_Positive_Integer_Wasnt_Key";
        public const string kIndexedPropertiesBooleanWasntKey = "Indexed_Properties_Boolean_Wasnt_Key";
        /// <summary>
        /// The identifier says EqualTo while the value says Equals, so a text search by one
        /// spelling will not find the other.
        /// </summary>
        public const string kIndexedPropertiesGreaterThanEqualToDefaultWasntKey = "Indexed_Properties_Greater_Than_Equals_Default_Wasnt_Key";

        /// <summary>
        /// Message for when an SAX parse exception is caught
        /// when parsing an XML file.
        /// </summary>
        public const string kXMLSAXParseExceptionKey = "XML_SAXParseException_Key";

        /// <summary>
        /// Exception messages for timestamp and event markers.
        /// </summary>
        public const string kDifferentEventMarkerGeneratorExceptionKey = "DifferentEventMarkerGeneratorExceptionKey";
        /// <summary>
        /// These two values are the identifiers without the leading k and with no underscores,
        /// unlike the underscored style used by most keys here.
        /// </summary>
        public const string kEventMarkerTimedOutExceptionKey = "EventMarkerTimedOutExceptionKey";

        /// <summary>
        /// Resource finder key strings
        /// </summary>
        public const string kResourceFinderWorkingDirectoryAttemptMessage = "Resource_Finder_Working_Directory_Attempt_Message";
        /// <summary>
        /// The resource-finder keys split into one attempt message per source, then the shared
        /// succeeded, not-found and failed outcomes.
        /// </summary>
        public const string kResourceFinderLoaderAttemptMessage = "Resource_Finder_Loader_Attempt_Message";
        public const string kResourceFinderSystemPropertyAttemptMessage = "Resource_Finder_System_Property_Attempt_Message";
        public const string kResourceFinderLoaderSystemPropertyAttemptMessage = "Resource_Finder_Loader_System_Property_Attempt_Message";
        public const string kResourceFinderSucceededMessage = "Resource_Finder_Succeeded_Message";
        public const string kResourceFinderResourceNotFoundMessage = "Resource_Finder_Resource_Not_Found_Message";
        public const string kResourceFinderFailedMessage = "Resource_Finder_Failed_Message";
        /// <summary>
        /// Differs from the failed message above by the word Resource in the value; the two are
        /// separate entries.
        /// </summary>
        public const string kResourceFinderResourceFailedMessage = "Resource_Finder_Resource_Failed_Message";

        /// <summary>
        /// Resource suite keys
        /// </summary>
        public const string kResourceUnableToWriteToSystemResourceMessage = "Resource_Unable_To_Write_To_System_Resource_Message";

        /// <summary>
        /// Extension message keys
        /// </summary>
        public const string kExtensionMissingRequiredManifestAttributeMessage = "Extension_Missing_Required_Manifest_Attribute_Message";
        /// <summary>
        /// The extension keys below come in pairs for extensions and plugins: a missing manifest
        /// attribute, an invalid version and an unexpected version.
        /// </summary>
        public const string kExtensionInvalidExtensionVersionMessage = "Extension_Invalid_Extension_Version_Message";
        public const string kExtensionUnexpectedExtensionVersionMessage = "Extension_Unexpected_Extension_Version_Message";
        public const string kExtensionMissingPluginManifestAttributeMessage = "Extension_Missing_Plugin_Manifest_Attribute_Message";
        public const string kExtensionInvalidPluginVersionMessage = "Extension_Invalid_Plugin_Version_Message";
        public const string kExtensionUnexpectedPluginVersionMessage = "Extension_Unexpected_Plugin_Version_Message";
        /// <summary>
        /// Loading the entry-point class, creating an instance and checking its type each have
        /// their own key, so a message shows which step failed.
        /// </summary>
        public const string kExtensionLoadingEntryPointClassFailedMessage = "Extension_Loading_Entry_Point_Class_Failed_Message";
        public const string kExtensionCreateNewInstanceFailedMessage = "Extension_Create_New_Instance_Failed_Message";
        public const string kExtensionClassIsNotExpectedTypeMessage = "Extension_Class_Is_Not_Expected_Type_Message";
        public const string kExtensionLoadingClassFailedMessage = "Extension_Loading_Class_Failed_Message";
        /// <summary>
        /// Covers an archive that cannot be used as an extension, kept apart from the class-loading
        /// failures above.
        /// </summary>
        public const string kExtensionInvalidJarFileMessage = "Extension_Invalid_Jar_File_Message";
        public const string kExtensionInvalidDependencyMessage = "Extension_Invalid_Dependency_Message";
        /// <summary>
        /// Circular and duplicate extensions each get their own key, apart from the general
        /// invalid-dependency key.
        /// </summary>
        public const string kExtensionCircularDependencyMessage = "Extension_Circular_Dependency_Message";
        public const string kExtensionDuplicateMessage = "Extension_Duplicate_Message";

        /// <summary>
        /// Profile search messages
        /// </summary>
        public const string kProfileSearchWorkingDirectoryAttemptMessage = "Profile_Search_Working_Directory_Attempt_Message";
        /// <summary>
        /// The profile-search keys are grouped by source: working directory, system property and
        /// resource loader, each with its own attempt, success and failure messages.
        /// </summary>
        public const string kProfileSearchWorkingDirectorySucceededMessage = "Profile_Search_Working_Directory_Succeeded_Message";
        public const string kProfileSearchWorkingDirectoryFailedMessage = "Profile_Search_Working_Directory_Failed_Message";
        public const string kProfileSearchSystemPropertyAttemptMessage = "Profile_Search_System_Property_Attempt_Message";
        /// <summary>
        /// A second attempt message that, as its name says, also carries the property value, next
        /// to the plain attempt message above.
        /// </summary>
        public const string kProfileSearchSystemPropertyAttemptWithValueMessage = "Profile_Search_System_Property_Attempt_With_Value_Message";
        public const string kProfileSearchSystemPropertySucceededMessage = "Profile_Search_System_Property_Succeeded_Message";
        public const string kProfileSearchSystemPropertyNotFoundMessage = "Profile_Search_System_Property_Not_Found_Message";
        public const string kProfileSearchSystemPropertyFailedMessage = "Profile_Search_System_Property_Failed_Message";
        public const string kProfileSearchResourceLoaderAttemptMessage = "Profile_Search_Resource_Loader_Attempt_Message";
        public const string kProfileSearchResourceLoaderSucceededMessage = "Profile_Search_Resource_Loader_Succeeded_Message";
        /// <summary>
        /// The identifier ends in Foundessage while the value ends in Found_Message; search by the
        /// value to find its resource entry.
        /// </summary>
        public const string kProfileSearchResourceLoaderResourceNotFoundessage = "Profile_Search_Resource_Loader_Resource_Not_Found_Message";
        /// <summary>
        /// The with-name and no-name failure variants below let a caller choose a message by
        /// whether a resource name is available.
        /// </summary>
        public const string kProfileSearchResourceLoaderFailedWithNameMessage = "Profile_Search_Resource_Loader_Failed_With_Name_Message";
        public const string kProfileSearchResourceLoaderFailedNoNameMessage = "Profile_Search_Resource_Loader_Failed_No_Name_Message";

        /// <summary>
        /// Hot properties user messages
        /// </summary>
        public const string kHotPropUnrecognizedValue = "Hot_Property_Unrecognized_Value";
        /// <summary>
        /// The negative-value key is separate from the unrecognized-value key, so a value that
        /// parses but is below zero gets its own message.
        /// </summary>
        public const string kHotPropNegativeValue = "Hot_Property_Negative_Value";
        public const string kHotPropConfigProperty = "Hot_Property_Configuration_Property";
        public const string kHotPropValueUnits = "Hot_Property_Value_Units";
        /// <summary>
        /// The value is the four-character text null used as a key, not a null reference, and
        /// unlike its neighbors it has no Hot_Property prefix.
        /// </summary>
        public const string kNull = "null";
        public const string kHotPropSetMessage = "Hot_Property_Set_Message";
        /// <summary>
        /// Set-to-default and default-reset are two separate entries; their values differ only in
        /// word order and the Reset word.
        /// </summary>
        public const string kHotPropSetToDefaultMessage = "Hot_Property_Set_To_Default_Message";
        public const string kHotPropDefaultResetMessage = "Hot_Property_Default_Reset_Message";
        public const string kHotPropFixedSetMessage = "Hot_Property_Fixed_Set_Message";
        public const string kHotPropInvalidMessage = "Hot_Property_Invalid_Message";
        public const string kHotPropInvalidFixedMessage = "Hot_Property_Invalid_Fixed_Message";
        /// <summary>
        /// Initial-default and new-default failures have separate keys, so the message can tell a
        /// bad starting default from a bad replacement.
        /// </summary>
        public const string kHotPropInvalidInitialDefaultMessage = "Hot_Property_Invalid_Initial_Default_Message";
        public const string kHotPropInvalidNewDefaultMessage = "Hot_Property_Invalid_New_Default_Message";
        /// <summary>
        /// Fixed-property change attempts and changes to a property that is not hot have separate
        /// keys, so each refusal gets its own text.
        /// </summary>
        public const string kHotPropFixedChangeAttemptMessage = "Hot_Property_Fixed_Change_Attempt_Message";
        public const string kNotHotPropChangeAttemptMessage = "Not_Hot_Property_Change_Attempt_Message";
        public const string kHotPropInvalidIndexedPropertyNameMessage = "Hot_Property_Invalid_Indexed_Property_Name_Message";
        /// <summary>
        /// The no-detail and with-detail keys below let a caller pick a message by whether a reason
        /// is available.
        /// </summary>
        public const string kHotPropSetValidateFailedNoDetailMessage = "Hot_Property_Set_Validate_Failed_No_Detail_Message";
        public const string kHotPropSetValidateFailedWithDetailMessage = "Hot_Property_Set_Validate_Failed_With_Detail_Message";
        /// <summary>
        /// The value ends in Reject_Others with no _Message suffix, though the identifier ends in
        /// Message.
        /// </summary>
        public const string kHotPropPropFailedRejectOthersMessage = "Hot_Property_Prop_Failed_Reject_Others";
        /// <summary>
        /// The identifier is spelled Ivalid while the value is spelled Invalid; match resource
        /// entries by the value.
        /// </summary>
        public const string kHotPropNullIsIvalid = "Hot_Property_Null_Is_Invalid";

        /// <summary>
        /// Property value messages
        /// </summary>
        public const string kPropertySingular = "Hot_Property_Singular";
        /// <summary>
        /// The singular and plural values carry the Hot_Property prefix even though the identifiers
        /// do not.
        /// </summary>
        public const string kPropertyPlural = "Hot_Property_Plural";
        public const string kUnitsSeconds = "Hot_Property_Units_Seconds";
        /// <summary>
        /// The value starts with Hot_Property_ though the identifier starts with kProp, so search
        /// by value to find the entry.
        /// </summary>
        public const string kPropNotExistMessage = "Hot_Property_Not_Exist";

        /// <summary>
        /// Property change messages.
        /// </summary>
        public const string kPropertyChangeSuccessful = "Property_Change_Event_Successful";
        /// <summary>
        /// The value has a lowercase event, while the successful key above uses Event; if the
        /// lookup compares case by case, that casing must match the resource entry exactly.
        /// </summary>
        public const string kPropertyChangeEventFailed = "Property_Change_event_Failed";
    }
}
