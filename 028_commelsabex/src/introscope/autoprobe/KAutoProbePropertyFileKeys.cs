/*
 * Holds the property-file key names for the auto-probe settings as string constants, so readers
 * and writers of those settings share one spelling.
 */
namespace com.melsabex.introscope.autoprobe
{
	public sealed class KAutoProbePropertyFileKeys
	{
		public const string kAutoProbeKey_Enable = "introscope.autoprobe.enable";
		public const string kAutoProbeKey_LogFile = "introscope.autoprobe.logfile";
		public const string kAutoProbeKey_DirectivesFile = "introscope.autoprobe.directivesFile";
		public const string kAutoProbeKey_ProcessUnnamedClasses = "introscope.autoprobe.processUnnamedClasses";
		public const string kAutoProbeKey_MetaDataCacheType = "introscope.autoprobe.metaDataCacheType";
		public const string kAutoProbeKey_MetaDataCacheLimit = "introscope.autoprobe.metaDataCacheLimit";
		public const string kAutoProbeKey_DeepInheritance = "introscope.autoprobe.deepinheritance.enable";
		public const string kAutoProbeKey_ConstructorPolicy = "introscope.autoprobe.constructor.policy";

		 /// <summary>
		 /// The private constructor blocks instances; members are reached only as constants.
		 /// </summary>
		 private KAutoProbePropertyFileKeys()
		 {
		 }
	}
}
