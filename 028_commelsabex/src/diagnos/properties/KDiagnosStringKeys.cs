/*
 * Declares string constants for parsing errors, syntax help, class-file and instrumentation
 * failures, settings validation, directive list files, log files and probe-builder validation.
 * Each value is an underscore-joined identifier rather than readable text. Every member is const,
 * so each value is copied into calling assemblies at compile time, and a changed value takes
 * effect only after those assemblies are rebuilt. The using directive lets the declarations at the
 * end of the class write String instead of string.
 */
using System;

namespace com.melsabex.diagnos.properties
{
    /// <summary>
    /// Marked abstract so no instance can be created with new; every member is const and therefore
    /// implicitly static, reached through the type name.
    /// </summary>
    public abstract class KDiagnosStringKeys
    {
        /// <summary>
        /// Most values in the Diagnos_ blocks split the constant name at capital letters after
        /// dropping the leading k, e.g. kDiagnosVersionText gives Diagnos_Version_Text.
        /// </summary>
        public const string kDiagnosVersionText = "Diagnos_Version_Text";
        /// <summary>
        /// Parse-time failure keys begin with Diagnos_Exception_Parsing_, which keeps them apart
        /// from the Diagnos_Parsing_ help and syntax keys further down that also contain the word
        /// Parsing.
        /// </summary>
        public const string kExceptionParsingUnsupportedCharacterMessage = "Diagnos_Exception_Parsing_Unsupported_Character_Message";
        public const string kExceptionParsingMissingDirectiveMessage = "Diagnos_Exception_Parsing_Missing_Directive_Message";
        /// <summary>
        /// Singular and plural wording are separate constants with separate values; nothing in this
        /// class chooses between them.
        /// </summary>
        public const string kExceptionParsingWrongNumberOfArgumentsPlural = "Diagnos_Exception_Parsing_Wrong_Number_Of_Arguments_Plural";
        public const string kExceptionParsingWrongNumberOfArgumentsSingular = "Diagnos_Exception_Parsing_Wrong_Number_Of_Arguments_Singular";
        public const string kExceptionParsingInvalidInstrumentationPoint = "Diagnos_Exception_Parsing_Invalid_Instrumentation_Point";
        /// <summary>
        /// kExceptionParsingSubstituteMethodDescriptorsMustMatch, among the substitute keys, leaves
        /// out Result in both its name and its value.
        /// </summary>
        public const string kExceptionParsingSubstituteResultOneParameterOnly = "Diagnos_Exception_Parsing_Substitute_Result_One_Parameter_Only";
        public const string kExceptionParsingSubstituteResultParameterMustBeObjectReference = "Diagnos_Exception_Parsing_Substitute_Result_Parameter_Must_Be_Object_Reference";
        public const string kExceptionParsingSubstituteResultParameterAndReturnTypeMustMatch = "Diagnos_Exception_Parsing_Substitute_Result_Parameter_And_Return_Type_Must_Match";
        public const string kExceptionParsingSubstituteResultReturnTypesMustMatch = "Diagnos_Exception_Parsing_Substitute_Result_Return_Types_Must_Match";
        public const string kExceptionParsingSubstituteMethodDescriptorsMustMatch = "Diagnos_Exception_Parsing_Substitute_Method_Descriptors_Must_Match";
        public const string kExceptionParsingSubstituteResultReturnMustNotBeVoid = "Diagnos_Exception_Parsing_Substitute_Result_Return_Must_Not_Be_Void";
        public const string kExceptionParsingUnrecognizedDirective = "Diagnos_Exception_Parsing_Unrecognized_Directive";
        /// <summary>
        /// The three notification-method keys cover parameter count, parameter type and return type
        /// in turn.
        /// </summary>
        public const string kExceptionParsingNotificationMethodOneParameterOnly = "Diagnos_Exception_Parsing_Notification_Method_One_Parameter_Only";
        public const string kExceptionParsingNotificationMethodParameterMustBeJavaLangObject = "Diagnos_Exception_Parsing_Notification_Method_Parameter_Must_Be_Java_Lang_Object";
        public const string kExceptionParsingNotificationMethodReturnTypeMustBeVoid = "Diagnos_Exception_Parsing_Notification_Method_Return_Type_Must_Be_Void";
        public const string kExceptionParsingSyntaxErrorWrapper = "Diagnos_Exception_Parsing_Syntax_Error_Wrapper";
        public const string kExceptionParsingSyntaxErrorWithHelpWrapper = "Diagnos_Exception_Parsing_Syntax_Error_With_Help_Wrapper";
        public const string kExceptionParsingLocationSpecificWrapper = "Diagnos_Exception_Parsing_Location_Specific_Wrapper";
        /// <summary>
        /// Ends in _Key like the syntax keys below, although it sits with the
        /// Diagnos_Exception_Parsing_ keys.
        /// </summary>
        public const string kExceptionParsingAlreadyAggregateFlagKey = "Diagnos_Exception_Parsing_Already_Aggregate_Flag_Key";

        /// <summary>
        /// These two end in _Message, like kExceptionParsingUnsupportedCharacterMessage, instead of
        /// the _Syntax_Key ending used by the argument keys that follow.
        /// </summary>
        public const string kParsingExpectedSyntaxHelpMessage = "Diagnos_Parsing_Expected_Syntax_Help_Message";
        public const string kParsingInternalSyntaxHelpMessage = "Diagnos_Parsing_Internal_Syntax_Help_Message";

        /// <summary>
        /// Values write compound words as one token, so kParsingPackagePrefixArgumentSyntaxKey maps
        /// to Diagnos_Parsing_PackagePrefix_Argument_Syntax_Key rather than Package_Prefix.
        /// </summary>
        public const string kParsingClassArgumentSyntaxKey = "Diagnos_Parsing_Class_Argument_Syntax_Key";
        public const string kParsingFlagArgumentSyntaxKey = "Diagnos_Parsing_Flag_Argument_Syntax_Key";
        public const string kParsingPackageArgumentSyntaxKey = "Diagnos_Parsing_Package_Argument_Syntax_Key";
        public const string kParsingPackagePrefixArgumentSyntaxKey = "Diagnos_Parsing_PackagePrefix_Argument_Syntax_Key";
        public const string kParsingNamespaceArgumentSyntaxKey = "Diagnos_Parsing_Namespace_Argument_Syntax_Key";
        public const string kParsingNamespacePrefixArgumentSyntaxKey = "Diagnos_Parsing_NamespacePrefix_Argument_Syntax_Key";
        public const string kParsingInstrumentPointArgumentSyntaxKey = "Diagnos_Parsing_InstrumentPoint_Argument_Syntax_Key";

        /// <summary>
        /// kParsing2FlagsFlagArgumentsSyntaxKey keeps the digit in its value, giving
        /// Diagnos_Parsing_2Flags_Flag_Arguments_Syntax_Key.
        /// </summary>
        public const string kParsingClassFlagArgumentsSyntaxKey = "Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key";
        public const string kParsingAnnotationFlagArgumentsSyntaxKey = "Diagnos_Parsing_Annotation_Flag_Arguments_Syntax_Key";
        public const string kParsingAttributeFlagArgumentsSyntaxKey = "Diagnos_Parsing_Attribute_Flag_Arguments_Syntax_Key";
        public const string kParsingFlagFlagArgumentsSyntaxKey = "Diagnos_Parsing_Flag_Flag_Arguments_Syntax_Key";
        public const string kParsing2FlagsFlagArgumentsSyntaxKey = "Diagnos_Parsing_2Flags_Flag_Arguments_Syntax_Key";

        /// <summary>
        /// Each tracer-name key lists, left to right, the parts that come before Tracer_Name, e.g.
        /// kParsingClassMethodTracerNameArgumentsSyntaxKey carries Class and then Method.
        /// </summary>
        public const string kParsingTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingClassTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Class_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingFlagTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingMethodTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Method_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingClassMethodTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingClassMethodLabelFlagTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Class_Method_Label_Flag_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingClassMethodLabelFlagTracerNameCondArgumentsSyntaxKey = "Diagnos_Parsing_Class_Method_Label_Flag_Tracer_Name_Cond_Arguments_Syntax_Key";
        public const string kParsingFlagMethodTracerNameArgumentsSyntaxKey = "Diagnos_Parsing_Flag_Method_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingFlagMethodArgumentsSyntaxKey = "Diagnos_Parsing_Flag_Method_Arguments_Syntax_Key";

        /// <summary>
        /// The four threshold keys pair with the Class, Flag, Class_Method and Flag_Method
        /// tracer-name keys above, each inserting _Threshold before _Arguments.
        /// </summary>
        public const string kParsingClassTracerNameThresholdArgumentsSyntaxKey = "Diagnos_Parsing_Class_Tracer_Name_Threshold_Arguments_Syntax_Key";
        public const string kParsingFlagTracerNameThresholdArgumentsSyntaxKey = "Diagnos_Parsing_Flag_Tracer_Name_Threshold_Arguments_Syntax_Key";
        public const string kParsingClassMethodTracerNameThresholdArgumentsSyntaxKey = "Diagnos_Parsing_Class_Method_Tracer_Name_Threshold_Arguments_Syntax_Key";
        public const string kParsingFlagMethodTracerNameThresholdArgumentsSyntaxKey = "Diagnos_Parsing_Flag_Method_Tracer_Name_Threshold_Arguments_Syntax_Key";

        /// <summary>
        /// These flag keys match the single-argument Package, PackagePrefix, Namespace and
        /// NamespacePrefix keys declared earlier, with Flag added and Arguments in the plural.
        /// </summary>
        public const string kParsingPackageFlagArgumentsSyntaxKey = "Diagnos_Parsing_Package_Flag_Arguments_Syntax_Key";

        public const string kParsingPackagePrefixFlagArgumentsSyntaxKey = "Diagnos_Parsing_PackagePrefix_Flag_Arguments_Syntax_Key";

        public const string kParsingNamespaceFlagArgumentsSyntaxKey = "Diagnos_Parsing_Namespace_Flag_Arguments_Syntax_Key";

        public const string kParsingNamespacePrefixFlagArgumentsSyntaxKey = "Diagnos_Parsing_NamespacePrefix_Flag_Arguments_Syntax_Key";

        public const string kParsingGlobFlagArgumentsSyntaxKey = "Diagnos_Parsing_Glob_Flag_Arguments_Syntax_Key";

        /// <summary>
        /// Assembly keys follow the package and namespace pattern: a plain form and a Prefix form
        /// for the single argument, then the same two with Flag.
        /// </summary>
        public const string kParsingAssemblyArgumentSyntaxKey = "Diagnos_Parsing_Assembly_Argument_Syntax_Key";
        public const string kParsingAssemblyPrefixArgumentSyntaxKey = "Diagnos_Parsing_AssemblyPrefix_Argument_Syntax_Key";

        public const string kParsingAssemblyFlagArgumentsSyntaxKey = "Diagnos_Parsing_Assembly_Flag_Arguments_Syntax_Key";
        public const string kParsingAssemblyPrefixFlagArgumentsSyntaxKey = "Diagnos_Parsing_AssemblyPrefix_Flag_Arguments_Syntax_Key";

        /// <summary>
        /// The value is Diagnos_Parsing_Flag_Class_Tracer_Name_Arguments_Syntax_Key, with the
        /// plural Arguments, and stays distinct from kParsingFlagTracerNameArgumentsSyntaxKey's
        /// value, which has no Class.
        /// </summary>
        public const string kParsingFlagClassTracerNameArgumentSyntaxKey = "Diagnos_Parsing_Flag_Class_Tracer_Name_Arguments_Syntax_Key";
        public const string kParsingClassBooleanArgumentSyntaxKey = "Diagnos_Parsing_Class_Boolean_Argument_Syntax_Key";
        /// <summary>
        /// The value is Diagnos_Parsing_Class_Method_Syntax_Key, without the Argument part in the
        /// constant name; callers receive that value as written.
        /// </summary>
        public const string kParsingClassMethodArgumentSyntaxKey = "Diagnos_Parsing_Class_Method_Syntax_Key";

        /// <summary>
        /// Like the previous constant, these three values end in _Syntax_Key with no Argument
        /// segment.
        /// </summary>
        public const string kParsingTracerNameClassValidatorArgumentSyntaxKey = "Diagnos_Parsing_Tracer_Name_Class_Validator_Syntax_Key";
        public const string kParsingTracerNameParamValueArgumentSyntaxKey = "Diagnos_Parsing_Tracer_Name_Param_Value_Syntax_Key";
        public const string kParsingTracerNamePriorityArgumentSyntaxKey = "Diagnos_Parsing_Tracer_Name_Priority_Syntax_Key";

        /// <summary>
        /// These two values have no _Syntax_Key ending and stop at SubstMethod and SubstProxy.
        /// </summary>
        public const string kParsingFlagMethodSubstMethodSyntaxKey = "Diagnos_Parsing_Flag_Method_SubstMethod";
        public const string kParsingFlagMethodSubstProxySyntaxKey = "Diagnos_Parsing_Flag_Method_SubstProxy";

        /// <summary>
        /// kParsingNonNegativeIntegerValueExpectedKey, below, is a separate entry from
        /// kParsingIntegerValueExpectedKey rather than a variant built from it.
        /// </summary>
        public const string kParsingInvalidMethodDescriptorKey = "Diagnos_Parsing_Invalid_Method_Descriptor_Key";

        public const string kParsingNoMoreParametersKey = "Diagnos_Parsing_No_More_Parameters_Key";

        public const string kParsingIntegerValueExpectedKey = "Diagnos_Parsing_Integer_Value_Expected_Key";

        public const string kParsingNonNegativeIntegerValueExpectedKey = "Diagnos_Parsing_Non_Negative_Integer_Value_Expected_Key";

        /// <summary>
        /// The tracer-name, flag-name and reserved-parameter keys end in _Key in both the constant
        /// name and the value.
        /// </summary>
        public const string kParsingInvalidTracerNameKey = "Diagnos_Parsing_Invalid_Tracer_Name_Key";

        public const string kParsingInvalidFlagNameKey = "Diagnos_Parsing_Invalid_Flag_Name_Key";

        public const string kParsingInvalidReservedTracerParameterKey = "Diagnos_Parsing_Invalid_Reserved_Tracer_Parameter_Key";

        /// <summary>
        /// The class-file keys for the constant pool, magic number, truncation, UTF data and
        /// version share the Diagnos_Exception_ prefix without Parsing.
        /// </summary>
        public const string kExceptionUnknownConstantType = "Diagnos_Exception_Unknown_Constant_Type";
        public const string kExceptionInvalidConstantPoolIndex = "Diagnos_Exception_Invalid_Constant_Pool_Index";
        public const string kExceptionInvalidConstantPoolType = "Diagnos_Exception_Invalid_Constant_Pool_Type";
        public const string kExceptionSkippedClass = "Diagnos_Exception_Skipped_Class";
        public const string kExceptionInvalidMagicNumber = "Diagnos_Exception_Invalid_Magic_Number";
        public const string kExceptionIncompleteClassFile = "Diagnos_Exception_Incomplete_Class_File";
        public const string kExceptionInvalidUTFData = "Diagnos_Exception_Invalid_UTF_Data";
        public const string kExceptionUTFDataTooLong = "Diagnos_Exception_UTF_Data_Too_Long";
        public const string kExceptionInvalidVersion = "Diagnos_Exception_Invalid_Version";
        /// <summary>
        /// One base compilation-failure key, then three option keys and an unknown-option key, each
        /// extending the base value with an _Option ending.
        /// </summary>
        public const string kExceptionCompilationFailed = "Diagnos_Exception_Compilation_Failed";
        public const string kExceptionCompilationFailedCopyOption = "Diagnos_Exception_Compilation_Failed_Copy_Option";
        public const string kExceptionCompilationFailedSkipOption = "Diagnos_Exception_Compilation_Failed_Skip_Option";
        public const string kExceptionCompilationFailedStopOption = "Diagnos_Exception_Compilation_Failed_Stop_Option";
        public const string kExceptionCompilationFailedUnknownOption = "Diagnos_Exception_Compilation_Failed_Unknown_Option";

        /// <summary>
        /// Settings-validation keys share Diagnos_Exception_Invalid_Settings_; tracer mappings,
        /// validation classes, orderings and parameters each have a Conflicting key, and orderings
        /// and parameters also have a Without_Mapping key.
        /// </summary>
        public const string kExceptionInvalidSettingsMissingTraceClass = "Diagnos_Exception_Invalid_Settings_Missing_Trace_Class";
        public const string kExceptionInvalidSettingsMissingTracerLoadingClass = "Diagnos_Exception_Invalid_Settings_Missing_Tracer_Loading_Class";
        public const string kExceptionInvalidSettingsUndeclaredFlag = "Diagnos_Exception_Invalid_Settings_Undeclared_Flag";
        public const string kExceptionInvalidSettingsCircularDependencies = "Diagnos_Exception_Invalid_Settings_Circular_Dependencies";
        public const string kExceptionInvalidSettingsConflictingTracerMappings = "Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Mappings";
        public const string kExceptionInvalidSettingsUnknownTracerClass = "Diagnos_Exception_Invalid_Settings_Unknown_Tracer_Class";
        public const string kExceptionInvalidSettingsConflictingTracerValidationClasses = "Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Validation_Classes";
        public const string kExceptionInvalidSettingsConflictingTracerOrderings = "Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Orderings";
        public const string kExceptionInvalidSettingsTracerOrderingWithoutMapping = "Diagnos_Exception_Invalid_Settings_Tracer_Ordering_Without_Mapping";
        public const string kExceptionInvalidSettingsConflictingTracerParameters = "Diagnos_Exception_Invalid_Settings_Conflicting_Tracer_Parameters";
        public const string kExceptionInvalidSettingsTracerParameterWithoutMapping = "Diagnos_Exception_Invalid_Settings_Tracer_Parameter_Without_Mapping";
        /// <summary>
        /// Three separate keys cover a validation class that cannot be loaded, one that is invalid,
        /// and one that cannot be instantiated.
        /// </summary>
        public const string kExceptionInvalidSettingsCannotLoadValidationClass = "Diagnos_Exception_Invalid_Settings_Cannot_Load_Validation_Class";
        public const string kExceptionInvalidSettingsInvalidValidationClass = "Diagnos_Exception_Invalid_Settings_Invalid_Validation_Class";
        public const string kExceptionInvalidSettingsCannotInstantiateValidationClass = "Diagnos_Exception_Invalid_Settings_Cannot_Instantiate_Validation_Class";
        public const string kExceptionInvalidSettingsFlagUsesNameMatchingOnly = "Diagnos_Exception_Invalid_Settings_Flag_Uses_Name_Matching_Only";

        /// <summary>
        /// The max-stack, max-locals, method-length and constant-pool-count keys are distinct, one
        /// per limit.
        /// </summary>
        public const string kExceptionInvalidAttributeVersion = "Diagnos_Exception_Invalid_Attribute_Version";
        public const string kExceptionAlreadyInstrumented = "Diagnos_Exception_Already_Instrumented";
        public const string kExceptionMaxStackTooLarge = "Diagnos_Exception_Max_Stack_Too_Large";
        public const string kExceptionMaxLocalsTooLarge = "Diagnos_Exception_Max_Locals_Too_Large";
        public const string kExceptionMethodTooLong = "Diagnos_Exception_Method_Too_Long";
        public const string kExceptionTooManyConstantPoolEntries = "Diagnos_Exception_Too_Many_Constant_Pool_Entries";
        /// <summary>
        /// One general jump-widening failure key, then three not-supported cases: during
        /// instrumentation, with a stack map, and for constant index widening.
        /// </summary>
        public const string kExceptionExceptionOccurredWhileWideningJumps = "Diagnos_Exception_Exception_Occurred_While_Widening_Jumps";
        public const string kExceptionJumpWideningWhileInstrumentingNotSupported = "Diagnos_Exception_Jump_Widening_While_Instrumenting_Not_Supported";
        public const string kExceptionJumpWideningWithStackMapNotSupported = "Diagnos_Exception_Jump_Widening_With_StackMap_Not_Supported";
        public const string kExceptionConstantIndexWideningNotSupported = "Diagnos_Exception_Constant_Index_Widening_Not_Supported";
        public const string kExceptionConditionalOpcodeExpected = "Diagnos_Exception_Conditional_Opcode_Expected";
        public const string kExceptionZeroJumpOffsetFound = "Diagnos_Exception_Zero_Jump_Offset_Found";
        public const string kExceptionMethodSkipped = "Diagnos_Exception_Method_Skipped";
        /// <summary>
        /// The four widen-jump-offset threshold keys cover a security failure while reading the
        /// threshold, a non-positive value, the accepted specified value and a non-number value;
        /// the last three values have no Exception segment.
        /// </summary>
        public const string kSecurityExceptionGettingWidenJumpOffsetThreshold = "Diagnos_Security_Exception_Getting_Widen_Jump_Offset_Threshold";
        /// <summary>
        /// The value spells Nonpositive as one token, although the constant name capitalises
        /// Positive.
        /// </summary>
        public const string kNonPositiveWidenJumpOffsetThreshold = "Diagnos_Nonpositive_Widen_Jump_Offset_Threshold";
        public const string kUsingSpecifiedWidenJumpOffsetThreshold = "Diagnos_Using_Specified_Widen_Jump_Offset_Threshold";
        public const string kNonNumberWidenJumpOffsetThreshold = "Diagnos_Non_Number_Widen_Jump_Offset_Threshold";

        public const string kExceptionDeletionFailed = "Diagnos_Exception_Deletion_Failed";

        /// <summary>
        /// Directive list file values begin with Diagnos_Directives_List_File_; all but the
        /// In_Resource variant of the unknown IO error end in _Error.
        /// </summary>
        public const string kDirectivesListFileMultipleTitleDirectivesError = "Diagnos_Directives_List_File_Multiple_Title_Directives_Error";
        public const string kDirectivesListFileMultipleDescriptionDirectivesError = "Diagnos_Directives_List_File_Multiple_Description_Directives_Error";
        public const string kDirectivesListFileInvalidFileLocationError = "Diagnos_Directives_List_File_Invalid_File_Location_Error";
        public const string kDirectivesListFileMissingTitleError = "Diagnos_Directives_List_File_Missing_Title_Error";
        public const string kDirectivesListFileMissingDescriptionError = "Diagnos_Directives_List_File_Missing_Description_Error";
        public const string kDirectivesListFileInvalidEntryError = "Diagnos_Directives_List_File_Invalid_Entry_Error";
        public const string kDirectivesListFileUnknownIOError = "Diagnos_Directives_List_File_Unknown_IO_Error";
        public const string kDirectivesListFileUnknownIOErrorInResource = "Diagnos_Directives_List_File_Unknown_IO_Error_In_Resource";
        public const string kDirectivesListFileEmptyListError = "Diagnos_Directives_List_File_Empty_List_Error";
        public const string kDirectivesListFileInvalidEntryContentsError = "Diagnos_Directives_List_File_Invalid_Entry_Contents_Error";
        public const string kDirectivesListFileInvalidListContentsError = "Diagnos_Directives_List_File_Invalid_List_Contents_Error";
        /// <summary>
        /// Directory keys drop List_File: one for a path that does not exist, one for a path that
        /// exists but is not a directory.
        /// </summary>
        public const string kDirectivesDirectoryDoesNotExistError = "Diagnos_Directives_Directory_Does_Not_Exist_Error";
        public const string kDirectivesDirectoryNotADirectoryError = "Diagnos_Directives_Directory_Not_A_Directory_Error";

        /// <summary>
        /// The package-prefix value here spells Package_Prefix with an underscore, unlike the
        /// PackagePrefix token in the parsing keys above.
        /// </summary>
        public const string kDirectivesUnsupportedSubstituteClassInstrumentationChangeInfo = "Diagnos_Directives_Unsupported_SubstituteClass_Instrumentation_Change_Info";
        public const string kDirectivesUnsupportedClassSkipInstrumentationChangeInfo = "Diagnos_Directives_Unsupported_Class_Skip_Instrumentation_Change_Info";
        public const string kDirectivesUnsupportedPackageSkipInstrumentationChangeInfo = "Diagnos_Directives_Unsupported_Package_Skip_Instrumentation_Change_Info";
        public const string kDirectivesUnsupportedPackagePrefixSkipInstrumentationChangeInfo = "Diagnos_Directives_Unsupported_Package_Prefix_Skip_Instrumentation_Change_Info";
        public const string kDirectivesUnsupportedMethodSkipInstrumentationChangeInfo = "Diagnos_Directives_Unsupported_Method_Skip_Instrumentation_Change_Info";

        /// <summary>
        /// Log-file keys cover a completed rename, a failed rename and a log file that could not be
        /// opened.
        /// </summary>
        public const string kDiagnosLogFileRenamed = "Diagnos_Log_File_Renamed";
        public const string kDiagnosLogFileRenamingFailed = "Diagnos_Log_File_Renaming_Failed";
        public const string kDiagnosLogFileUnableToOpenLogFile = "Diagnos_Log_File_Unable_To_Open_Log_File";

        /// <summary>
        /// These progress keys have no Exception or Error segment in their values.
        /// </summary>
        public const string kDiagnosCollectingFileInfo = "Diagnos_Collecting_File_Info";
        public const string kDiagnosFlushingTargetDirectory = "Diagnos_Flushing_Target_Directory";

        /// <summary>
        /// From here to the end the values use the Probe_Builder_Validation_Exception_ prefix
        /// instead of Diagnos_, and String resolves to System.String through the using directive,
        /// the same type as string.
        /// </summary>
        public const String kNoUserDirectivesSpecifiedError = "Probe_Builder_Validation_Exception_No_User_Directives_Specified_Error";
        public const String kMixedDirectivesError = "Probe_Builder_Validation_Exception_Mixed_Directives_Error";
        /// <summary>
        /// Directories, jars and classes have missing-source, missing-destination and
        /// does-not-exist keys, and directories also a not-a-directory key; assemblies have only
        /// missing-source and missing-destination keys.
        /// </summary>
        public const String kMissingSourceDirError = "Probe_Builder_Validation_Exception_Missing_Source_Dir_Error";
        public const String kSourceDirDoesNotExistError = "Probe_Builder_Validation_Exception_Source_Dir_Does_Not_Exist_Error";
        public const String kSourceDirNotADirectoryError = "Probe_Builder_Validation_Exception_Source_Dir_Not_A_Directory_Error";
        public const String kMissingDestDirError = "Probe_Builder_Validation_Exception_Missing_Dest_Dir_Error";
        public const String kMissingSourceJarError = "Probe_Builder_Validation_Exception_Missing_Source_Jar_Error";
        public const String kMissingSourceAssemblyError = "Probe_Builder_Validation_Exception_Missing_Source_Assembly_Error";
        public const String kSourceJarDoesNotExistError = "Probe_Builder_Validation_Exception_Source_Jar_Does_Not_Exist_Error";
        public const String kMissingDestJarError = "Probe_Builder_Validation_Exception_Missing_Dest_Jar_Error";
        public const String kMissingDestAssemblyError = "Probe_Builder_Validation_Exception_Missing_Dest_Assembly_Error";
        public const String kMissingSourceClassError = "Probe_Builder_Validation_Exception_Missing_Source_Class_Error";
        public const String kSourceClassDoesNotExistError = "Probe_Builder_Validation_Exception_Source_Class_Does_Not_Exist_Error";
        public const String kMissingDestClassError = "Probe_Builder_Validation_Exception_Missing_Dest_Class_Error";
        public const String kNoOptionsSpecifiedError = "Probe_Builder_Validation_Exception_No_Options_Specified_Error";
        /// <summary>
        /// Same-source-and-destination keys come one per kind: directory, jar, assembly and class.
        /// </summary>
        public const String kSameSourceAndDestDirError = "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Dir_Error";
        public const String kSameSourceAndDestJarError = "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Jar_Error";
        public const String kSameSourceAndDestAssemblyError = "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Assembly_Error";
        public const String kSameSourceAndDestClassError = "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Class_Error";
        /// <summary>
        /// An archive-type mismatch key and a catch-all unknown-validation key close the set.
        /// </summary>
        public const String kIncompatibleArchiveTypesError = "Probe_Builder_Validation_Exception_Incompatible_Archive_Types_Error";
        public const String kUnknownValidationError = "Probe_Builder_Validation_Exception_Unknown_Validation_Error";
    }
}
