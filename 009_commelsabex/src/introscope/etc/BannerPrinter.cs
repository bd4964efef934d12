/*
 * Writes the two startup banners of an application to a feedback channel, using the localizer it
 * was built with. printVersionBanner hands the work to the given IVersion. printLegaleseBanner
 * writes three localized info lines in a fixed order. AIntroscopeApplication.finishStartup calls
 * the version banner first and the legalese banner last, with the app-specific banner between
 * them.
 */
namespace com.melsabex.introscope.etc
{
    using com.melsabex.util.feedback;
    using com.melsabex.util.text;
    using System;
    using com.melsabex.util.version;

    public sealed class BannerPrinter {
    
        private IModuleFeedbackChannel fFeedback;
        private IStringLocalizer fLocalizer;
    
        public BannerPrinter(IModuleFeedbackChannel feedback, IStringLocalizer localizer) {
            fFeedback = feedback;
            fLocalizer = localizer;
        }
    
        private IModuleFeedbackChannel getFeedback() {
            return fFeedback;
        }
    
        private IStringLocalizer getLocalizer() {
            return fLocalizer;
        }
    
        public void printVersionBanner(IVersion version, String fullName) {
            version.IVersion_writeProductVersionBanner(getLocalizer(), getFeedback(), fullName);
        }
    
        public void printLegaleseBanner() {
            // Each line is a separate info message. The three keys are looked up one at a time
            // through the stored localizer.
            getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Introscope_Full_Product_Name"));
            getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Long_Copyright"));
            getFeedback().info(getLocalizer().IStringLocalizer_getLocalizedString("Introscope_Is_A_Registered_Trademark"));
        }
    }
}
