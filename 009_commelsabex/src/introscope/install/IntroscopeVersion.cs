/*
 * Supplies the product release and build strings and writes the version banner. The constructor
 * reads both strings once from the localizer, so later changes to that localizer do not alter
 * them. The release-and-build text and the banner use the localizer passed to each call, which can
 * differ from the one used in the constructor.
 */
namespace com.melsabex.introscope.install
{
    using com.melsabex.introscope.properties;
    using com.melsabex.util.version;
    using System;
    using com.melsabex.util.text;
    using com.melsabex.util.feedback;
    using com.melsabex.dotnetglue;

    /// <summary>
    /// Introscope product version class.
    /// </summary>
    public sealed class IntroscopeVersion : IVersion {

        /// <summary>
        /// Reads the release and build values through the key constants in
        /// KIntroscopeReleaseStringsKeys_Fields and stores the localized results as they are.
        /// </summary>
        public IntroscopeVersion(IStringLocalizer localizer) {
            fReleaseString = localizer.IStringLocalizer_getLocalizedString(KIntroscopeReleaseStringsKeys_Fields.kReleaseStringKey);
            fBuildNumberString = localizer.IStringLocalizer_getLocalizedString(KIntroscopeReleaseStringsKeys_Fields.kBuildNumberStringKey);
        }

        public String IVersion_getBuildNumberString() {
            return fBuildNumberString;
        }
    
        public String IVersion_getReleaseString() {
            return fReleaseString;
        }
    
        /// <summary>
        /// Fills FormattedIntroscopeReleaseAndBuildString with the release string first and the
        /// build number second.
        /// </summary>
        public String IVersion_getReleaseAndBuildString(IStringLocalizer localizer) {
            return localizer.IStringLocalizer_getFormattedLocalizedString("FormattedIntroscopeReleaseAndBuildString",
                                                         IVersion_getReleaseString(),
                                                         IVersion_getBuildNumberString());
        }
    
        /// <summary>
        /// Writes two info lines. The first nests the release-and-build text, which is formatted
        /// first, inside FormattedProductNameAndReleaseAndBuildString after the product name. The
        /// second reports the CLR version from CoreCompat.GetCLRVersion, turned into text with
        /// ToString.
        /// </summary>
        public void IVersion_writeProductVersionBanner(IStringLocalizer localizer, IModuleFeedbackChannel feedback, String productName) {
            feedback.info(localizer.IStringLocalizer_getFormattedLocalizedString("FormattedProductNameAndReleaseAndBuildString",
                                                         productName,
                                                         IVersion_getReleaseAndBuildString(localizer)));
            String clrVersion = CoreCompat.GetCLRVersion().ToString();
            feedback.info(localizer.IStringLocalizer_getFormattedLocalizedString("FormattedCLRVersionString",
                                                         clrVersion));

        }

        private String fReleaseString;
        private String fBuildNumberString;
        
        private IntroscopeVersion() {
            fReleaseString = null;
            fBuildNumberString = null;
        }
    }
}
