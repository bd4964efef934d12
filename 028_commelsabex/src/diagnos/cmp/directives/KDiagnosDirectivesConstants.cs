/*
 * Holds the fixed strings and integer codes that directive handling compares against: three
 * placeholder tokens with matching type codes, two dotted property keys, and a long list of
 * directive keywords. Neither type has behaviour or instance state, and every value is static, so
 * callers read them through the type name. The placeholders are static readonly fields in a
 * struct, while the keywords are const fields in an abstract class. That split decides whether a
 * changed value reaches a caller at run time or only after the caller is rebuilt.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// The fields are static readonly rather than const. Their values are fixed when the type is
	/// first used, so they cannot serve as switch case labels. A change here is still seen by
	/// callers in other assemblies without rebuilding them. The struct has no instance fields, so
	/// an instance of it carries nothing.
	/// </summary>
	public struct IPlaceHolderResolver_Fields
	{
		public static readonly string KJVM_COMPATIBILTY_PLACEHOLDER = "${JVMCOMPATIBILITY}";
		public static readonly string KJVM_VERSION_PLACEHOLDER = "${JVMVERSION}";
		public static readonly string KAPPSERVER_TYPE_PLACEHOLDER = "${APPSERVERTYPE}";
		/// <summary>
		/// Each of the three placeholders above begins with this two-character opening, so finding
		/// it in a text shows where a placeholder may start. The name and closing brace are not
		/// part of it.
		/// </summary>
		public static readonly string KPLACEHOLDER_PATTERN_STRING = "${";
		/// <summary>
		/// The codes 1, 2 and 3 are distinct and line up with the three placeholder strings only by
		/// name. Nothing here links a code to its string, so the pairs must be kept in step by
		/// hand.
		/// </summary>
		public static readonly int KJVM_COMPATIBILTY_PLACEHOLDER_TYPE = 1;
		public static readonly int KJVM_VERSION_PLACEHOLDER_TYPE = 2;
		public static readonly int KAPPSERVER_TYPE_PLACEHOLDER_TYPE = 3;
	}
	/// <summary>
	/// The class is abstract with a protected constructor and only groups const values. Each const
	/// is copied into any assembly that uses it when that assembly compiles, so changing a string
	/// here reaches a caller only after the caller is rebuilt.
	/// </summary>
	public abstract class KDiagnosDirectivesConstants
	{
		/// <summary>
		/// These are dotted property keys, not directive keywords, and unlike the kToken_ values
		/// they end with no colon.
		/// </summary>
		public const string kEncodingSystemProperty = "com.melsabex.introscope.default.encoding";
		public const string kAutoprobe_Size = "com.melsabex.autoprobe.logSizeInKB";
		/// <summary>
		/// Every kToken_ value ends in a colon that is part of the string, so text compared against
		/// it must carry the colon too. "InstrumentPoint" without the colon does not equal
		/// kToken_InstrumentPoint.
		/// </summary>
		public const string kToken_InstrumentPoint = "InstrumentPoint:";
		public const string kToken_SubstituteClass = "SubstituteClass:";
		public const string kToken_SubstituteStaticField = "SubstituteStaticField:";
		public const string kToken_SubstituteStaticMethod = "SubstituteStaticMethod:";
		public const string kToken_IdentifyMatchingClasses = "IdentifyMatchingClassesAs:";
		public const string kToken_InstrumentTraceClass = "InstrumentTraceClass:";
		public const string kToken_SkipClass = "SkipClass:";
		public const string kToken_SkipMethodForClass = "SkipMethodForClass:";
		public const string kToken_DoNotSkipMethodForClass = "DoNotSkipMethodForClass:";
		public const string kToken_SkipMethodForFlag = "SkipMethodForFlag:";
		public const string kToken_SkipStaticMethodsForFlag = "SkipStaticMethodsForFlag:";
		public const string kToken_SkipPackage = "SkipPackage:";
		/// <summary>
		/// The colon keeps near-identical keywords apart under a starts-with test. A line beginning
		/// "SkipPackagePrefix:" does not begin with "SkipPackage:", because after SkipPackage one
		/// string has P and the other a colon. The same holds for SkipClass: against
		/// SkipClassForFlag:.
		/// </summary>
		public const string kToken_SkipPackagePrefix = "SkipPackagePrefix:";
		public const string kToken_SetFlag = "SetFlag:";
		public const string kToken_TurnOnFlag = "TurnOn:";
		public const string kToken_TurnOffFlag = "TurnOff:";
		public const string kToken_MarkFlagNotToggled = "MarkNotToggled:";
		public const string kToken_IdentifyExactClass = "IdentifyClassAs:";
		public const string kToken_IdentifyInheritedClass = "IdentifyInheritedAs:";
		public const string kToken_IdentifyDeepInheritedClass = "IdentifyDeepInheritedAs:";
		public const string kToken_IdentifyAnnotatedClass = "IdentifyAnnotatedClassAs:";
		public const string kToken_IdentifyInheritedAnnotatedClass = "IdentifyInheritedAnnotatedClassAs:";
		public const string kToken_IdentifyDeepInheritedAnnotatedClass = "IdentifyDeepInheritedAnnotatedClassAs:";
		public const string kToken_IdentifyCorbaClass = "IdentifyCorbaAs:";
		public const string kToken_IdentifyFlag = "IdentifyFlagAs:";
		public const string kToken_IdentifyAllClasses = "IdentifyAllClassesAs:";
		public const string kToken_IdentifyTwoFlagUnionAsAggregateFlag = "IdentifyTwoFlagUnionAsAggregateFlag:";
		public const string kToken_IdentifyTwoFlagIntersectionAsAggregateFlag = "IdentifyTwoFlagIntersectionAsAggregateFlag:";
		public const string kToken_SubstituteClassIfFlagged = "SubstituteClassIfFlagged:";
		public const string kToken_SkipAnnotatedForFlag = "SkipAnnotatedForFlag:";
		public const string kToken_SkipClassForFlag = "SkipClassForFlag:";
		public const string kToken_SkipIfInheritedForFlag = "SkipIfInheritedForFlag:";
		public const string kToken_SkipPackageForFlag = "SkipPackageForFlag:";
		public const string kToken_SkipPackagePrefixForFlag = "SkipPackagePrefixForFlag:";
		public const string kToken_SubstituteStaticFieldIfFlagged = "SubstituteStaticFieldIfFlagged:";
		public const string kToken_SubstituteStaticMethodIfFlagged = "SubstituteStaticMethodIfFlagged:";
		public const string kToken_SetTracerClassMapping = "SetTracerClassMapping:";
		public const string kToken_SetTracerParameter = "SetTracerParameter:";
		public const string kToken_SetTracerOrdering = "SetTracerOrdering:";
		public const string kToken_SubstituteResultIfFlagged = "SubstituteResultIfFlagged:";
		public const string kToken_SubstituteResultByNamedProxyIfFlagged = "SubstituteResultByNamedProxyIfFlagged:";
		public const string kToken_NoticeConstructorCompletionIfFlagged = "NoticeConstructorCompletionIfFlagged:";
		public const string kToken_NoticeObjectCreationIfFlagged = "NoticeObjectCreationIfFlagged:";
		public const string kToken_NoticeFieldAssignmentIfFlagged = "NoticeFieldAssignmentIfFlagged:";
		public const string kToken_NoticeScopedObjectCreationIfFlagged = "NoticeScopedObjectCreationIfFlagged:";
		public const string kToken_NoticeScopedFieldAssignmentIfFlagged = "NoticeScopedFieldAssignmentIfFlagged:";
		public const string kToken_InstrumentBootstrapClass = "InstrumentBootstrapClass:";
		/// <summary>
		/// The kStartToken_ values carry no colon, and several are exact prefixes of longer ones.
		/// For example, "TraceAllMethods" opens both "TraceAllMethodsWithThreshold" and
		/// "TraceAllMethodsWithParameters". Under a starts-with test the short form would also
		/// accept the long ones, so a check order or a whole-word comparison is needed to tell them
		/// apart.
		/// </summary>
		public const string kStartToken_TraceAllMethods = "TraceAllMethods";
		public const string kStartToken_TraceAllComplexMethods = "TraceAllComplexMethods";
		public const string kStartToken_TraceAllComplexMethodsWithThreshold = "TraceAllComplexMethodsWithThreshold";
		public const string kStartToken_TraceComplexMethods = "TraceComplexMethods";
		public const string kStartToken_TraceComplexMethodsWithParameters = "TraceComplexMethodsWithParameters";
		public const string kStartToken_TraceComplexMethodsWithThreshold = "TraceComplexMethodsWithThreshold";
		public const string kStartToken_TraceAllMethodsWithThreshold = "TraceAllMethodsWithThreshold";
		public const string kStartToken_TraceAllMethodsWithParameters = "TraceAllMethodsWithParameters";
		public const string kStartToken_TraceRemoteMethods = "TraceRemoteMethods";
		/// <summary>
		/// TraceOneMethod opens three of the four keywords after it (the WithLabel, WithThreshold
		/// and WithParameters forms). ConditionallyTraceOneMethodWithLabel holds it mid-string and
		/// does not start with it.
		/// </summary>
		public const string kStartToken_TraceOneMethod = "TraceOneMethod";
		public const string kStartToken_TraceOneMethodWithLabel = "TraceOneMethodWithLabel";
		public const string kStartToken_ConditionallyTraceOneMethodWithLabel = "ConditionallyTraceOneMethodWithLabel";
		public const string kStartToken_TraceOneMethodWithThreshold = "TraceOneMethodWithThreshold";
		public const string kStartToken_TraceOneMethodWithParameters = "TraceOneMethodWithParameters";
		/// <summary>
		/// Like the kToken_ values, these end in a colon. Nothing in this class ties any of them to
		/// a particular start keyword.
		/// </summary>
		public const string kEndToken_ExactClass = "OfClass:";
		public const string kEndToken_IfInherits = "IfInherits:";
		public const string kEndToken_IfCorba = "IfCorba:";
		public const string kEndToken_IfFlagged = "IfFlagged:";
		public const string kStartToken_TraceAnnotatedMethods = "TraceAnnotatedMethods";
		public const string kStartToken_TraceAnnotatedMethodsWithParameters = "TraceAnnotatedMethodsWithParameters";
		public const string kStartToken_TraceMatchingMethodsWithParameters = "TraceMatchingMethodsWithParameters";
		public const string kInstrumentPointToken_InsThrowException = "ThrowException";
		public const string kInstrumentPointToken_InsCatchException = "CatchException";
		public const string kInstrumentPointToken_InsAgentInitialization = "AgentInitialization";
		public const string kListFileTitleDirective = "Title:";
		public const string kListFileDescriptionDirective = "Description:";
		/// <summary>
		/// The Namespace and then Assembly keywords mirror the Package ones one for one, in plain,
		/// Prefix, ForFlag and PrefixForFlag forms.
		/// </summary>
		public const string kToken_SkipNamespace = "SkipNamespace:";
		public const string kToken_SkipNamespacePrefix = "SkipNamespacePrefix:";
		public const string kToken_SkipNamespaceForFlag = "SkipNamespaceForFlag:";
		public const string kToken_SkipNamespacePrefixForFlag = "SkipNamespacePrefixForFlag:";
		public const string kToken_SkipAssembly = "SkipAssembly:";
		public const string kToken_SkipAssemblyPrefix = "SkipAssemblyPrefix:";
		public const string kToken_SkipAssemblyForFlag = "SkipAssemblyForFlag:";
		public const string kToken_SkipAssemblyPrefixForFlag = "SkipAssemblyPrefixForFlag:";
		public const string kToken_IdentifyAttributeMarkedClass = "IdentifyAttributeMarkedClassAs:";
		public const string kToken_IdentifyInheritedAttributeMarkedClass = "IdentifyInheritedAttributeMarkedClassAs:";
		public const string kToken_IdentifyDeepInheritedAttributeMarkedClass = "IdentifyDeepInheritedAttributeMarkedClassAs:";
		public const string kStartToken_TraceAttributeMarkedMethods = "TraceAttributeMarkedMethods";
		public const string kStartToken_TraceAttributeMarkedMethodsWithParameters = "TraceAttributeMarkedMethodsWithParameters";
		/// <summary>
		/// The SkipDynamicInstrumentation keywords cover namespace, package and assembly in plain
		/// and Prefix forms, plus a Class form, with no ForFlag variants.
		/// </summary>
		public const string kToken_SkipDynamicInstrumentationNamespace = "SkipDynamicInstrumentationNamespace:";
		public const string kToken_SkipDynamicInstrumentationNamespacePrefix = "SkipDynamicInstrumentationNamespacePrefix:";
		public const string kToken_SkipDynamicInstrumentationPackage = "SkipDynamicInstrumentationPackage:";
		public const string kToken_SkipDynamicInstrumentationPackagePrefix = "SkipDynamicInstrumentationPackagePrefix:";
		public const string kToken_SkipDynamicInstrumentationAssembly = "SkipDynamicInstrumentationAssembly:";
		public const string kToken_SkipDynamicInstrumentationAssemblyPrefix = "SkipDynamicInstrumentationAssemblyPrefix:";
		public const string kToken_SkipDynamicInstrumentationClass = "SkipDynamicInstrumentationClass:";
		public const string kToken_SkipIntelligentInstrumentationPackagePrefix = "SkipIntelligentInstrumentationPackagePrefix:";
		public const string kToken_SkipIntelligentInstrumentationNamespacePrefix = "SkipIntelligentInstrumentationNamespacePrefix:";
		public const string kToken_IncludeIntelligentInstrumentationPackagePrefix = "IncludeIntelligentInstrumentationPackagePrefix:";
		public const string kToken_IncludeIntelligentInstrumentationNamespacePrefix = "IncludeIntelligentInstrumentationNamespacePrefix:";
		/// <summary>
		/// Only a derived class can call this constructor, so no instance of this class alone can
		/// be created.
		/// </summary>
		protected KDiagnosDirectivesConstants()
		{
		}
	}
}
