/*
 * Gathers the property file keys that configure auto-probe. They cover enabling it, its log file,
 * its directives file, handling of unnamed classes, the metadata cache type and limit, deep
 * inheritance and constructor policy. Each value is a dotted key under "introscope.autoprobe.".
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
		/// The private constructor keeps this key holder from being instantiated.
		/// </summary>
		private KAutoProbePropertyFileKeys()
		{
		}
	}
}
