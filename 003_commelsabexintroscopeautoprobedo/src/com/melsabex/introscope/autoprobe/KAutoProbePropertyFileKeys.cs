/*
 * Collects, as public string constants, the configuration key names that AutoProbe reads from its
 * property file; the class serves only as a holder for them.
 */
namespace com.melsabex.introscope.autoprobe {
    public sealed class KAutoProbePropertyFileKeys {
        /// <summary>
        /// The private constructor keeps the holder from being instantiated. Because the keys are
        /// const, their values are copied into calling code at compile time, so changing one means
        /// rebuilding the callers.
        /// </summary>
        private KAutoProbePropertyFileKeys () {}
        public const string kAutoProbeKey_Enable = "introscope.autoprobe.enable";
        public const string kAutoProbeKey_LogFile = "introscope.autoprobe.logfile";
        public const string kAutoProbeKey_DirectivesFile = "introscope.autoprobe.directivesFile";
        public const string kAutoProbeKey_ProcessUnnamedClasses = "introscope.autoprobe.processUnnamedClasses";
        public const string kAutoProbeKey_MetaDataCacheType = "introscope.autoprobe.metaDataCacheType";
        public const string kAutoProbeKey_MetaDataCacheLimit = "introscope.autoprobe.metaDataCacheLimit";
        public const string kAutoProbeKey_DeepInheritance = "introscope.autoprobe.deepinheritance.enable";
        public const string kAutoProbeKey_ConstructorPolicy = "introscope.autoprobe.constructor.policy";
    }
}
