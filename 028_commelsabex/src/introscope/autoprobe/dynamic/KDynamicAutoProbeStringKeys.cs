/*
 * Localization keys passed to IStringLocalizer_getFormattedLocalizedString for dynamic
 * instrumentation log messages; each value is the lookup key, not the displayed text.
 */
using com.melsabex.introscope.api.instrument.dynamic;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	/// <summary>
	/// Abstract and holding only constants, it is used just for its keys, including those inherited
	/// from KDynamicInstrumentationString.
	/// </summary>
	public abstract class KDynamicAutoProbeStringKeys : KDynamicInstrumentationString
	{
		public const string kDynamicInstrumentationDisabled = "Dynamic_Instrumentation_Disabled";
		public const string kDynamicInstrumentationEnabled = "Dynamic_Instrumentation_Enabled";
		public const string kDetectedChangedDirectives = "Detected_Changed_Directives";
		public const string kDetectedChangedFilter = "Detected_Changed_Filter";
		public const string kNothingRedefined = "Nothing_Redefined";
		public const string kCannotUseAllWithOtherFilters = "Cannot_Use_All_With_Other_Filters";
		public const string kProcessingAllClasses = "Processing_All_Classes";
		public const string kFinishedProcessingAllClasses = "Finished_Processing_All_Classes";
		/// <summary>
		/// Formatted with the number of types selected in the throttled pass.
		/// </summary>
		public const string kThrottlingRedefine = "Throttling_Redefine";
		public const string kInitializedDynamicInstrumentation = "Dynamic_Instrumentation_Bean_deployed";

	}
}
