/*
 * Resolves directory paths inside an installation tree whose base directory is checked once, when
 * the object is built. The constructor checks the base path and keeps its absolute form, and later
 * paths are built by joining strings from that stored root and the separator read from the
 * "file.separator" property. getInstallationSubDirectoryPath turns an integer key into a path. Any
 * key it does not handle itself gets the config directory name appended and goes on to
 * getConfigSubDirectoryPath. The methods that return FileGlue only wrap those strings, and only
 * the help case checks whether a directory exists.
 */
using System;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang; 
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.version;

using System.Threading;
namespace com.melsabex.introscope.install {

	public class IntroscopeInstallation {
		/// <summary>
		/// Throws FileNotFoundException when the path is missing or names something other than a
		/// directory, so a constructed instance always starts from the absolute path of a directory
		/// that existed at construction time.
		/// </summary>
		public IntroscopeInstallation(string installBaseDirPath) {
			FileGlue installDir = new FileGlue(installBaseDirPath);
			if( installDir.exists() && installDir.isDirectory() ) {
				fFullyQualifiedBaseDir = installDir.getAbsolutePath();
			} else {
				throw new System.IO.FileNotFoundException("Introscope Install directory not found at: " + installBaseDirPath);
			}
		}
		/// <summary>
		/// Uses "." when the property is unset, so the root becomes the absolute form of the
		/// process working directory.
		/// </summary>
		public IntroscopeInstallation() : this(SystemGlue.getProperty("com.melsabex.introscope.installPath", ".")) {
		}

		/// <summary>
		/// The ROOT key leaves the stored root unchanged, so this wraps the same path that
		/// getInstallationRootDirectoryPath returns.
		/// </summary>
		public virtual FileGlue getInstallationRootDirectory() {
			return getInstallationSubDirectory(InstallationDirectoryConstants.ROOT);
		}

		public virtual String getInstallationRootDirectoryPath() {
			return fFullyQualifiedBaseDir;
		}

		/// <summary>
		/// Builds the path by appending at most one directory name to the root, except for help and
		/// config keys. For example, MODULES gives root, separator, CONFIG_SUBDIR_NAME, separator,
		/// MODULES_SUBDIR_NAME. A key that matches no case falls to the config branch, and
		/// getConfigSubDirectoryPath then throws ArgumentException for it.
		/// </summary>
		public virtual String getInstallationSubDirectoryPath(int whichDirectory) {
			
			String subdirPath = getRootInstallPath();
						
			switch(whichDirectory)
			{
				case InstallationDirectoryConstants.BIN:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.BIN_DIR_NAME;
					break;
				case InstallationDirectoryConstants.LIB:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.LIB_DIR_NAME;
					break;
				case InstallationDirectoryConstants.LICENSE:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.LICENSE_DIR_NAME;
					break;
				case InstallationDirectoryConstants.IMAGES:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.IMAGES_DIR_NAME;
					break;
				case InstallationDirectoryConstants.HELP:
				case InstallationDirectoryConstants.HELP_CIOManager:
				case InstallationDirectoryConstants.HELP_CIOTraceBuilder:
					// All three help keys resolve to the same directory; none of them selects a
					// different subdirectory.
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.HELP_SUBDIR_NAME;
					//help subdirs are locale sensitive
					System.Globalization.CultureInfo locale = CoreCompat.GetCurrentCulture(Thread.CurrentThread);
					String lang = locale.TwoLetterISOLanguageName;
					FileGlue localeSubDir = new FileGlue(subdirPath+sFileSeparator+lang);
					if(localeSubDir.isDirectory())
					{
						subdirPath = subdirPath +sFileSeparator +lang;
					}						        
					break;
				case InstallationDirectoryConstants.SNMP:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.SNMP_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.EXAMPLES:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.EXAMPLES_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.EXT:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.EXT_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.REPORTS:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.REPORTS_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.SCRIPTS:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.SCRIPTS_SUBDIR_NAME;
					break;
				// ROOT appends nothing and returns the stored base path as is.
				case InstallationDirectoryConstants.ROOT:
					break;
				case InstallationDirectoryConstants.CONFIG:
				case InstallationDirectoryConstants.MODULES:
				case InstallationDirectoryConstants.MODULESBACKUP:
				case InstallationDirectoryConstants.INTERNAL:
				case InstallationDirectoryConstants.CONSOLE:
				case InstallationDirectoryConstants.LOGS:
				case InstallationDirectoryConstants.SHUTOFF:
				case InstallationDirectoryConstants.INTROSCOPESYSTEMPBD:
				case InstallationDirectoryConstants.INTROSCOPECUSTOMPBD:
				case InstallationDirectoryConstants.INTEMAL_SERVER:
				case InstallationDirectoryConstants.INTROSCOPESERVER_SNMP:
				case InstallationDirectoryConstants.INTERNAL_SERVER_SCRIPTS:
				case InstallationDirectoryConstants.INTERNAL_SERVER_USER:
				// The config directory name is appended before delegating, so
				// getConfigSubDirectoryPath only appends the remainder below config.
				default:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.CONFIG_SUBDIR_NAME;
					subdirPath = getConfigSubDirectoryPath(subdirPath, whichDirectory);//do the rest a special sub path method
					break;
			}
			return subdirPath;
		}

		/// <summary>
		/// Appends names to whatever configPath the caller passes, which need not be this
		/// installation's config directory. CONFIG returns configPath unchanged. Every key outside
		/// the config group, including BIN or ROOT, throws ArgumentException here.
		/// </summary>
		public virtual String getConfigSubDirectoryPath(String configPath, int whichDirectory) {
			
			String subdirPath = configPath;
			
			switch(whichDirectory)
			{
				case InstallationDirectoryConstants.CONFIG:
					break;
				case InstallationDirectoryConstants.MODULES:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.MODULES_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.MODULESBACKUP:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.MODULESBACKUP_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.INTERNAL:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME;
					break;
				// CONSOLE and LOGS are nested one level deeper, under the internal directory,
				// rather than directly under config.
				case InstallationDirectoryConstants.CONSOLE:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME + sFileSeparator + InstallationDirectoryConstants.CONSOLE_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.LOGS:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME + sFileSeparator + InstallationDirectoryConstants.LOGS_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.SHUTOFF:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.SHUTOFF_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.INTROSCOPESYSTEMPBD:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTROSCOPESYSTEM_PBD_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.INTROSCOPECUSTOMPBD:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTROSCOPECUSTOM_PBD_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.INTEMAL_SERVER:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_SUBDIR_NAME;									
					break;
				// Three names are appended below config: internal, then the internal server
				// directory, then the SNMP directory.
				case InstallationDirectoryConstants.INTROSCOPESERVER_SNMP:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME +
						sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_SUBDIR_NAME +
						sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_SNMP_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.INTERNAL_SERVER_SCRIPTS:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME +
						sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_SUBDIR_NAME +
						sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_SCRIPTS_SUBDIR_NAME;
					break;
				case InstallationDirectoryConstants.INTERNAL_SERVER_USER:
					subdirPath = subdirPath + sFileSeparator + InstallationDirectoryConstants.INTERNAL_SUBDIR_NAME +
						sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_SUBDIR_NAME +
						sFileSeparator + InstallationDirectoryConstants.INTERNAL_SERVER_USER_SUBDIR_NAME;
					break;
				default:
					throw new System.ArgumentException("Unexpected key "+whichDirectory);
			}
			return subdirPath;
		}
		/// <summary>
		/// Only wraps the string from getConfigSubDirectoryPath, so it is relative to the caller's
		/// configPath and throws for the same keys.
		/// </summary>
		public virtual FileGlue getConfigSubDirectory(String configPath, int whichDirectory) {
			return new FileGlue(getConfigSubDirectoryPath(configPath, whichDirectory));
		}

		public virtual FileGlue getInstallationSubDirectory(int whichDirectory) {
			return new FileGlue(getInstallationSubDirectoryPath(whichDirectory));
		}

		/// <summary>
		/// Resolves through the default branch to config, then the system directives directory
		/// name, and does not check that the directory exists.
		/// </summary>
		public virtual FileGlue getWizardSystemDirectivesDirectory() {
			return new FileGlue(getInstallationSubDirectoryPath(InstallationDirectoryConstants.INTROSCOPESYSTEMPBD));
		}

		/// <summary>
		/// Same route as the system directives directory, with the custom directives directory name
		/// as the last part.
		/// </summary>
		public virtual FileGlue getWizardCustomDirectivesDirectory() {
			return new FileGlue(getInstallationSubDirectoryPath(InstallationDirectoryConstants.INTROSCOPECUSTOMPBD));
		}

		/// <summary>
		/// Private alias for the stored root; the path builders start from it.
		/// </summary>
		private String getRootInstallPath() {
			return fFullyQualifiedBaseDir;
		}

		/// <summary>
		/// Emits a single info message: the localizer formats the root-directory resource key with
		/// the installation root path as its argument.
		/// </summary>
		public virtual void writeInstallationBanner(IStringLocalizer localizer, IModuleFeedbackChannel feedback, String productName, IVersion version) {
			feedback.info(localizer.IStringLocalizer_getFormattedLocalizedString("FormattedIntroscopeInstallationRootDirectoryString", getInstallationRootDirectoryPath()));
		}

		/// <summary>
		/// Read once when the class is initialized and shared by every instance, so every built
		/// path uses the same separator.
		/// </summary>
		private static readonly String sFileSeparator = SystemGlue.getProperty("file.separator");
		/// <summary>
		/// Assigned only in the constructor, after the directory check succeeds.
		/// </summary>
		private String fFullyQualifiedBaseDir;
	}
}
