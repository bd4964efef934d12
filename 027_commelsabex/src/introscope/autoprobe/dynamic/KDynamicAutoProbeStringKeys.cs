/*
 * Localizer keys used by dynamic AutoProbe. Several of them, such as Processing_All_Classes and
 * Throttling_Redefine, match the literals InstrumentationManager passes to
 * IStringLocalizer_getFormattedLocalizedString. Extending KDynamicInstrumentationString makes its
 * redefinition keys available here as well.
 */
using System;

using KDynamicInstrumentationString = com.melsabex.introscope.api.instrument.@dynamic.KDynamicInstrumentationString;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	
	public abstract class KDynamicAutoProbeStringKeys:KDynamicInstrumentationString
	{
		public const System.String kDynamicInstrumentationDisabled = "Dynamic_Instrumentation_Disabled";
		public const System.String kDynamicInstrumentationEnabled = "Dynamic_Instrumentation_Enabled";
		public const System.String kDetectedChangedDirectives = "Detected_Changed_Directives";

        public const System.String kDetectedChangedFilter = "Detected_Changed_Filter";
        public const System.String kNothingRedefined = "Nothing_Redefined";
        public const System.String kCannotUseAllWithOtherFilters = "Cannot_Use_All_With_Other_Filters";
        public const System.String kProcessingAllClasses = "Processing_All_Classes";
        public const System.String kFinishedProcessingAllClasses = "Finished_Processing_All_Classes";
        /// <summary>
        /// InstrumentationManager formats this message with the number of classes redefined in the
        /// throttled pass as its argument.
        /// </summary>
        public const System.String kThrottlingRedefine = "Throttling_Redefine";
        public const System.String kInitializedDynamicInstrumentation = "Dynamic_Instrumentation_Bean_deployed";
    }
}
