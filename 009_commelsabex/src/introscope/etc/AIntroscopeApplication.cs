namespace com.melsabex.introscope.etc
{
    using com.melsabex.util.feedback;
    using com.melsabex.util.text;
    using System;
    using com.melsabex.util;
    using com.melsabex.util.version;
    using com.melsabex.util.clock;

    /// <summary>
    /// The abstract Introscope application.
    /// </summary>
    public abstract class AIntroscopeApplication: ALifeCycle {


        private String fFullName;
        private String fShortName;
        private ApplicationFeedback fFeedback = null;
        private IStringLocalizer fStringLocalizer = null;
        private IVersion fVersion;
        private BannerPrinter fBannerPrinter = null;
        private long fLaunchTime;

        /// <summary>
        /// Creates an AIntroscopeApplication with a default showStartingMessage (true), and callFinish (true).
        /// </summary>
        /// <param name="feedback">provides application feedback</param>
        /// <param name="localizer">reference to the appropriate localizer</param>
        /// <param name="version">references the version of this release</param>
        /// <param name="localizedFullName">string encapsulation of the full name of this app, already appropriately localized</param>
        /// <param name="localizedShortName">string encapsulation of the short name of this app, already appropriately localized.</param>
        protected internal AIntroscopeApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName)
            : this(feedback, localizer, version, localizedFullName, localizedShortName, true, true) {
        }


        /// <summary>
        /// Creates an AIntroscopeApplication with a default value (true) for callFinish.
        /// </summary>
        /// <param name="feedback">provides application feedback</param>
        /// <param name="localizer">reference to the appropriate localizer</param>
        /// <param name="version">references the version of this release</param>
        /// <param name="localizedFullName">string encapsulation of the full name of this app, already appropriately localized</param>
        /// <param name="localizedShortName">string encapsulation of the short name of this app, already appropriately localized.</param>
        protected internal AIntroscopeApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName, bool showStartingMessage)
            : this(feedback, localizer, version, localizedFullName, localizedShortName, showStartingMessage, true) {
        }

        /// <summary>
        /// Creates an AIntroscopeApplication.
        /// </summary>
        /// <param name="feedback">provides application feedback</param>
        /// <param name="localizer">reference to the appropriate localizer</param>
        /// <param name="version">references the version of this release</param>
        /// <param name="localizedFullName">string encapsulation of the full name of this app, already appropriately localized</param>
        /// <param name="localizedShortName">string encapsulation of the short name of this app, already appropriately localized.</param>
        protected internal AIntroscopeApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName, bool showStartingMessage, bool callFinish) {
            // The launch time is taken first, so it includes banner printing and any startup done
            // in the constructor.
            fLaunchTime = MasterClock.currentTimeMillis();
            fFullName = localizedFullName;
            fShortName = localizedShortName;
            fStringLocalizer = localizer;
            fVersion = version;
            fBannerPrinter = new BannerPrinter(feedback, localizer);
            fFeedback = feedback;
            // The feedback channel uses the short name, not the full name, as the application
            // name.
            fFeedback.setApplicationName(localizedShortName);

            // A subclass that must set itself up before the banners passes false here and calls
            // finishStartup itself afterwards. Otherwise the banner hooks run before the subclass
            // fields are set.
            if (callFinish) {
                finishStartup(showStartingMessage);
            }
        }
    
        public ApplicationFeedback getApplicationFeedback() {
            return fFeedback;
        }
    
        /// <summary>
        /// The application feedback object also serves as the module feedback channel.
        /// </summary>
        public IModuleFeedbackChannel getModuleFeedback() {
            return getApplicationFeedback();
        }
    
        public virtual IStringLocalizer getStringLocalizer() {
            return fStringLocalizer;
        }
    
        /// <summary>
        /// Replacing the localizer does not update the BannerPrinter, which keeps the localizer
        /// given to the constructor.
        /// </summary>
        public virtual void setStringLocalizer(IStringLocalizer localizer) {
            fStringLocalizer = localizer;
        }
    
        public virtual IVersion getVersion() {
            return fVersion;
        }
    
        public virtual String getFullName() {
            return fFullName;
        }
    
        public virtual String getShortName() {
            return fShortName;
        }
    
        public virtual long getLaunchTime() {
            return fLaunchTime;
        }
    
        private BannerPrinter getBannerPrinter()
        {
            return fBannerPrinter;
        }
    
        /// <summary>
        /// Subclasses add their own banner through doWriteAppSpecificBanner. The base version
        /// writes nothing.
        /// </summary>
        private void writeAppSpecificBanner() {
            doWriteAppSpecificBanner();
        }
    
        protected internal virtual void doWriteAppSpecificBanner() {}
    
        /// <summary>
        /// The order of output is: version banner, application-specific banner, legal banner, and
        /// then the optional starting message.
        /// </summary>
        protected internal virtual void finishStartup(bool showStartingMessage) {
            getBannerPrinter().printVersionBanner(getVersion(), getFullName());
            writeAppSpecificBanner();
            getBannerPrinter().printLegaleseBanner();
            if (showStartingMessage) {
                getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
                    "FormattedApplicationStartingString",
                    getFullName()));
            }
        }
    
        /// <summary>
        /// Both overloads pass straight to ApplicationHelper.
        /// </summary>
        public static void handleLaunchFailure(String message) {
            ApplicationHelper.handleLaunchFailure(message);
        }
    
        public static void handleLaunchFailure(String[] messages) {
            ApplicationHelper.handleLaunchFailure(messages);
        }
    }
}
