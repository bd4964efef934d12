/*
 * Builds on the base application startup by adding an Introscope installation, chosen from a base
 * directory or a default, before any banner is printed. Every constructor ends in the
 * seven-argument one. That constructor tells the base class not to finish startup, sets the
 * installation, and then runs finishStartup itself. This order is needed because finishStartup
 * calls the overridden doWriteAppSpecificBanner, which reads the installation field. If the base
 * class ran finishStartup first, that field would still be null.
 */
namespace com.melsabex.introscope.etc
{
    using com.melsabex.util.feedback;
    using com.melsabex.util.text;
    using System;
    using com.melsabex.introscope.install;
    using com.melsabex.util.version;

    /// <summary>
    /// An abstract Introscope installed application
    /// </summary>
    public abstract class AIntroscopeInstalledApplication : AIntroscopeApplication {
        /// <summary>
        /// Set once by initInstallDir during construction and never replaced afterwards;
        /// doWriteAppSpecificBanner and getInstallation both rely on it being non-null after the
        /// constructor returns.
        /// </summary>
        private IntroscopeInstallation fIntroscopeInstallation;

        /// <summary>
        /// Create an AIntroscopeInstalledApplication.
        /// </summary>
        /// <param name="feedback">provides application feedback</param>
        /// <param name="localizer">reference to the appropriate localizer</param>
        /// <param name="version">references the version of this release</param>
        /// <param name="localizedFullName">string encapsulation of the full name of this app, already appropriately localized</param>
        /// <param name="localizedShortName">string encapsulation of the short name of this app, already appropriately localized.</param>
        protected internal AIntroscopeInstalledApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName)
            : this(feedback, localizer, version, localizedFullName, localizedShortName, null, true) {
        }
    
        /// <summary>
        /// Uses the given installation base directory and shows the starting message.
        /// </summary>
        protected internal AIntroscopeInstalledApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName, String installationBaseDir)
            : this(feedback, localizer, version, localizedFullName, localizedShortName, installationBaseDir, true) {
        }
    
        /// <summary>
        /// Uses the default installation location (null base directory) and lets the caller choose
        /// whether the starting message is shown.
        /// </summary>
        protected internal AIntroscopeInstalledApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName, bool showStartingMessage)
            : this(feedback, localizer, version, localizedFullName, localizedShortName, null, showStartingMessage) {
        }
    
        /// <summary>
        /// Passes false for callFinish, so the base class only stores its fields. It does not use
        /// showStartingMessage. Startup is finished here, once, after the installation exists.
        /// </summary>
        protected internal AIntroscopeInstalledApplication(ApplicationFeedback feedback, IStringLocalizer localizer, IVersion version, String localizedFullName, String localizedShortName, String installationBaseDir, bool showStartingMessage)
            : base(feedback, localizer, version, localizedFullName, localizedShortName, showStartingMessage, false) {
            initInstallDir(installationBaseDir);
            finishStartup(showStartingMessage);
        }
    
        private void initInstallDir(String installationBaseDir) {
            // A null directory selects the parameterless IntroscopeInstallation constructor. Any
            // other value, even an empty string, goes to the directory-taking constructor.
            if (installationBaseDir == null) {
                fIntroscopeInstallation = new IntroscopeInstallation();
            } else {
                fIntroscopeInstallation = new IntroscopeInstallation(installationBaseDir);
            }
        }
    
        public virtual IntroscopeInstallation getInstallation() {
            return fIntroscopeInstallation;
        }
    
        /// <summary>
        /// Runs between the version banner and the legalese banner, in the order set by
        /// finishStartup. It passes the application's localizer, feedback channel, full name and
        /// version to the installation.
        /// </summary>
        protected internal override void doWriteAppSpecificBanner() {
            fIntroscopeInstallation.writeInstallationBanner(getStringLocalizer(), getModuleFeedback(), getFullName(), getVersion());
        }
    }
}
