namespace com.melsabex.diagnos.cmp.batch
{
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using DirectivesFile = com.melsabex.diagnos.cmp.directives.DirectivesFile;
	using DirectivesListFile = com.melsabex.diagnos.cmp.directives.DirectivesListFile;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using SimpleLocalizableMessage = com.melsabex.util.text.SimpleLocalizableMessage;
	using IValidatable = com.melsabex.util.validate.IValidatable;
	using ValidationException = com.melsabex.util.validate.ValidationException;
	
	/// <summary>
	/// Settings are stored as string properties keyed by the kXxx constants below, so a key name
	/// change alters which saved settings files are read. The directives file objects are plain
	/// fields and are not part of the stored properties.
	/// </summary>
	public class CompilerEnvironment : IndexedProperties, IValidatable
	{
		
		private const long serialVersionUID = - 6276377230857023962L;
		
		public const System.String kSourceClassKey = "SourceClass";
		public const System.String kInstrumentedDestClassKey = "InstrumentedDestClass";
		public const System.String kSourceJarKey = "SourceJar";
		public const System.String kInstrumentedDestJarKey = "InstrumentedDestJar";
		public const System.String kSourceDirectoryKey = "SourceFolder";
		public const System.String kInstrumentedDestDirectoryKey = "InstrumentedDestFolder";
		public const System.String kSourceAssemblyKey = "SourceAssembly";
		public const System.String kInstrumentedDestAssemblyKey = "InstrumentedDestAssembly";
		
		public const System.String kLogLocationKey = "LogLocation";
		
		public const System.String kUserDirectivesFileKey = "UserDirectivesFile";
		
		public const System.String kCopyItemsKey = "CopyItems";
		public const System.String kFlushDirectoryKey = "FlushDirectory";
		public const System.String kVerboseModeKey = "Verbose";
		public const System.String kCommandLineUIModeKey = "CommandLineUI";
		public const System.String kCommandLineHelpKey = "CommandLineHelp";
		
		/// <summary>
		/// Boolean modes are stored as this value when on and removed when off, so the getters test
		/// only whether the key is present, never its text.
		/// </summary>
		private const System.String kTrue = "true";
		
		private DirectivesFile fRequiredDirectivesFile;
		
		private DirectivesListFile fDirectivesListFile;
		
		private DirectivesFile[] fCustomDirectivesFiles;
		
		private IStringLocalizer fStringLocalizer;
		
		public CompilerEnvironment(IStringLocalizer localizer)
		{
			fStringLocalizer = localizer;
			// Copy mode is on by default, so a new environment copies every item unless a caller
			// turns it off.
			setCopyItems(true);
			setVerboseMode(false);
			setHelpMode(false);
		}

		public virtual IStringLocalizer getStringLocalizer()
		{
			return fStringLocalizer;
		}
		
		/// <summary> Sets the required directives file.
		/// 
		/// </summary>
		/// <seealso cref="getRequiredDirectivesFile">
		/// </seealso>
		public virtual void  setRequiredDirectivesFile(DirectivesFile requiredDirectivesFile)
		{
			fRequiredDirectivesFile = requiredDirectivesFile;
		}
		
		/// <summary> Returns whether the required directives file has been set.
		/// 
		/// </summary>
		/// <returns> true if required directives file has been set; false otherwise.
		/// </returns>
		public virtual bool hasRequiredDirectivesFile()
		{
			return (fRequiredDirectivesFile != null);
		}
		
		/// <summary> Gets the required directives file.
		/// 
		/// </summary>
		/// <returns> the required directives file if it has been set;
		/// null otherwise.
		/// </returns>
		/// <seealso cref="setRequiredDirectivesFile">
		/// </seealso>
		public virtual DirectivesFile getRequiredDirectivesFile()
		{
			return fRequiredDirectivesFile;
		}
		
		/// <summary> Sets the directives list file.
		/// 
		/// </summary>
		/// <seealso cref="getDirectivesListFile">
		/// </seealso>
		public virtual void  setDirectivesListFile(DirectivesListFile directivesListFile)
		{
			fDirectivesListFile = directivesListFile;
		}
		
		/// <summary> Returns whether the directives list file has been set.
		/// 
		/// </summary>
		/// <returns> true if directives list file has been set; false otherwise.
		/// </returns>
		public virtual bool hasDirectivesListFile()
		{
			return (fDirectivesListFile != null);
		}
		
		/// <summary> Gets the directives list file.
		/// 
		/// </summary>
		/// <returns> the directives list file if it has been set;
		/// null otherwise.
		/// </returns>
		/// <seealso cref="setDirectivesListFile">
		/// </seealso>
		public virtual DirectivesListFile getDirectivesListFile()
		{
			return fDirectivesListFile;
		}
		
		
		/// <summary> Sets the custom directives files.
		/// </summary>
		/// <seealso cref="getCustomDirectivesFiles">
		/// </seealso>
		public virtual void  setCustomDirectivesFiles(DirectivesFile[] customDirectivesFiles)
		{
			fCustomDirectivesFiles = customDirectivesFiles;
		}
		
		/// <summary> Returns whether any custom directives files have been set.
		/// 
		/// </summary>
		/// <returns> true if custom directives files have been set; false otherwise.
		/// </returns>
		public virtual bool hasCustomDirectivesFiles()
		{
			return (fCustomDirectivesFiles != null);
		}
		
		/// <summary> Gets the custom directives files.
		/// 
		/// </summary>
		/// <returns> the custom directives files if they have been set; null otherwise.
		/// </returns>
		/// <seealso cref="setCustomDirectivesFiles">
		/// </seealso>
		public virtual DirectivesFile[] getCustomDirectivesFiles()
		{
			return fCustomDirectivesFiles;
		}
		
		/// <summary> Sets the user directives file names.
		/// 
		/// </summary>
		/// <seealso cref="getUserDirectivesFiles">
		/// </seealso>
		public virtual void  setUserDirectivesFiles(System.String[] directivesFileNameList)
		{
			putIndexedProperties(kUserDirectivesFileKey, directivesFileNameList);
		}
		
		/// <summary> Gets the user directives files.
		/// 
		/// </summary>
		/// <returns> the user directives file names.
		/// </returns>
		/// <seealso cref="setUserDirectivesFiles">
		/// </seealso>
		public virtual System.String[] getUserDirectivesFiles()
		{
			return getIndexedProperties(kUserDirectivesFileKey);
		}
		
		public virtual bool hasUserDirectivesFiles()
		{
			// This assumes getIndexedProperties returns an empty array, not null, when no user
			// directives files are set; a null result would throw here.
			return getUserDirectivesFiles().Length != 0;
		}
		
		public virtual void  setSourceClass(System.String sourceClassName)
		{
			put(kSourceClassKey, sourceClassName);
		}
		
		public virtual System.String getSourceClass()
		{
			// The getters trim the stored value, and every hasXxx check relies on the getter
			// returning null when the key is unset.
			return getTrimmedProperty(kSourceClassKey);
		}
		
		public virtual void  removeSourceClass()
		{
			remove(kSourceClassKey);
		}
		
		public virtual bool hasSourceClass()
		{
			return (getSourceClass() != null);
		}
		
		public virtual void  setInstrumentedDestinationClass(System.String instrumentedDestClassName)
		{
			put(kInstrumentedDestClassKey, instrumentedDestClassName);
		}
		
		public virtual System.String getInstrumentedDestinationClass()
		{
			return getTrimmedProperty(kInstrumentedDestClassKey);
		}
		
		public virtual void  removeInstrumentedDestinationClass()
		{
			remove(kInstrumentedDestClassKey);
		}
		
		public virtual bool hasInstrumentedDestinationClass()
		{
			return (getInstrumentedDestinationClass() != null);
		}
		
		public virtual void  setSourceJar(System.String sourceJarName)
		{
			put(kSourceJarKey, sourceJarName);
		}
		
		public virtual System.String getSourceJar()
		{
			return getTrimmedProperty(kSourceJarKey);
		}
		
		public virtual void  removeSourceJar()
		{
			remove(kSourceJarKey);
		}
		
		public virtual bool hasSourceJar()
		{
			return (getSourceJar() != null);
		}
		
		public virtual void  setInstrumentedDestinationJar(System.String instrumentedDestJarName)
		{
			put(kInstrumentedDestJarKey, instrumentedDestJarName);
		}
		
		public virtual System.String getInstrumentedDestinationJar()
		{
			return getTrimmedProperty(kInstrumentedDestJarKey);
		}
		
		public virtual void  removeInstrumentedDestinationJar()
		{
			remove(kInstrumentedDestJarKey);
		}
		
		public virtual bool hasInstrumentedDestinationJar()
		{
			return (getInstrumentedDestinationJar() != null);
		}
		
		public virtual void  setSourceDirectory(System.String sourceDirectoryName)
		{
			put(kSourceDirectoryKey, sourceDirectoryName);
		}
		
		public virtual System.String getSourceDirectory()
		{
			return getTrimmedProperty(kSourceDirectoryKey);
		}
		
		public virtual bool hasSourceDirectory()
		{
			return (getSourceDirectory() != null);
		}
		
		public virtual void  removeSourceDirectory()
		{
			remove(kSourceDirectoryKey);
		}
		
		public virtual void  setInstrumentedDestinationDirectory(System.String instrumentedDestDirectoryName)
		{
			put(kInstrumentedDestDirectoryKey, instrumentedDestDirectoryName);
		}
		
		public virtual System.String getInstrumentedDestinationDirectory()
		{
			return getTrimmedProperty(kInstrumentedDestDirectoryKey);
		}
		
		public virtual void  removeInstrumentedDestinationDirectory()
		{
			remove(kInstrumentedDestDirectoryKey);
		}
		
		public virtual bool hasInstrumentedDestinationDirectory()
		{
			return (getInstrumentedDestinationDirectory() != null);
		}

		/// <summary>
		/// The parameter name says jar, but the value is stored under the assembly key.
		/// </summary>
		public virtual void setInstrumentedDestinationAssembly(System.String instrumentedDestJarName)
		{
			put(kInstrumentedDestAssemblyKey, instrumentedDestJarName);
		}

		public virtual System.String getInstrumentedDestinationAssembly()
		{
			return getTrimmedProperty(kInstrumentedDestAssemblyKey);
		}

		public virtual void removeInstrumentedDestinationAssembly()
		{
			remove(kInstrumentedDestAssemblyKey);
		}

		public virtual bool hasInstrumentedDestinationAssembly()
		{
			return (getInstrumentedDestinationAssembly() != null);
		}

		public virtual void setSourceAssembly(System.String sourceJarName)
		{
			put(kSourceAssemblyKey, sourceJarName);
		}

		public virtual System.String getSourceAssembly()
		{
			return getTrimmedProperty(kSourceAssemblyKey);
		}

		public virtual void removeSourceAssembly()
		{
			remove(kSourceAssemblyKey);
		}

		public virtual bool hasSourceAssembly()
		{
			return (getSourceAssembly() != null);
		}
		
		/// <summary> Sets the copy items mode.  If this mode is set, non-class and non-jar
		/// files (ie resources, html text, configuration files, etc) that are 
		/// copied from the source directory (or jar) to the instrumented destination
		/// directory (or jar) are actually copied.  Because directories
		/// can grow to be very large (40MB + in Jetty and over 100MB in WebLogic),
		/// one may not wish to have all of the files copied when jar file
		/// extension must occur.  This mode allows the setting/unsetting
		/// of copy mode.
		/// 
		/// This method controls some of the behavior of the jar extension
		/// process, which is built by calling methods on the ProbeJarFileBuilder
		/// instance.
		/// 
		/// </summary>
		/// <param name="newMode">Use 'true' to force copying of all items.  Otherwise,
		/// only class and jar files are copied.
		/// </param>
		/// <seealso cref="ProbeJarFileBuilder">
		/// </seealso>
		public virtual void  setCopyItems(bool newMode)
		{
			if (newMode)
			{
				put(kCopyItemsKey, kTrue);
			}
			else
			{
				remove(kCopyItemsKey);
			}
		}
		
		/// <summary> Gets the copy items mode
		/// 
		/// </summary>
		/// <returns> 'true' if all files should be copied; false otherwise
		/// </returns>
		/// <seealso cref="setCopyItems">
		/// </seealso>
		public virtual bool getCopyItems()
		{
			// Any stored value counts as on, even "false", because only the key's presence is
			// tested.
			return (getProperty(kCopyItemsKey) != null);
		}
		
		/// <summary> Sets the flush directory mode.  If this mode is set, the
		/// destination directory will first be deleted before files are
		/// copied there.
		/// 
		/// </summary>
		/// <param name="newMode">Use 'true' to force deletion of the directory
		/// </param>
		/// <seealso cref="getFlushDirectory">
		/// </seealso>
		public virtual void  setFlushDirectory(bool newMode)
		{
			if (newMode)
			{
				put(kFlushDirectoryKey, kTrue);
			}
			else
			{
				remove(kFlushDirectoryKey);
			}
		}
		
		/// <summary> Gets the flush directory mode
		/// 
		/// </summary>
		/// <returns> 'true' if directory should be flushed/deleted
		/// 
		/// </returns>
		/// <seealso cref="setFlushDirectory">
		/// </seealso>
		public virtual bool getFlushDirectory()
		{
			return (getProperty(kFlushDirectoryKey) != null);
		}
		
		public virtual void  setVerboseMode(bool newMode)
		{
			if (newMode)
			{
				put(kVerboseModeKey, kTrue);
			}
			else
			{
				remove(kVerboseModeKey);
			}
		}
		
		public virtual bool getVerboseMode()
		{
			return (getProperty(kVerboseModeKey) != null);
		}
		
		public virtual bool isVerbose()
		{
			return getVerboseMode();
		}
		
		public virtual void  setCommandLineUIMode(bool newMode)
		{
			if (newMode)
			{
				put(kCommandLineUIModeKey, kTrue);
			}
			else
			{
				remove(kCommandLineUIModeKey);
			}
		}
		
		public virtual bool hasLogLocation()
		{
			// The log location is read raw through getValue, without the trimming the other path
			// getters apply.
			return (getValue(kLogLocationKey) != null);
		}
		
		public virtual void  setLogLocation(System.String location)
		{
			put(kLogLocationKey, location);
		}
		
		public virtual System.String getLogLocation()
		{
			// The value is cast to string, so a non-string stored under this key throws an invalid
			// cast exception.
			return (System.String) getValue(kLogLocationKey);
		}
		
		/// <summary> Gets the default log file path based on whether we are compiling an
		/// archive (jar file) or a directory.
		/// 
		/// If we are compiling an archive, set the filename to the plane file name
		/// along with the .probebuilder.log extension.  Keep the archive extension
		/// as well, that way different types may have the same base directory name.
		/// </summary>
		/// <returns> the default log file name based on compilation target.
		/// </returns>
		public virtual FileGlue getLogFilePath()
		{
			// Order of precedence: an explicit log location wins, then a single-file mode (jar,
			// assembly or class), and otherwise directory mode.
			FileGlue defaultFile = null;
			
			if (hasLogLocation())
			{
				defaultFile = new FileGlue(getLogLocation());
			}
			else if (processingJarFile() || processingClassFile() || processingAssembly())
			{
				FileGlue srcFile = null;
				FileGlue destFile = null;
				// The jar test comes before the assembly test, so if both are set the jar paths
				// are used. validateDirectories rejects that mix, but this method does not check
				// it.
				if (processingJarFile())
				{
					srcFile = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getSourceJar());
					destFile = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getInstrumentedDestinationJar());
				}
				else if (processingAssembly())
				{
					srcFile = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getSourceAssembly());
					destFile = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getInstrumentedDestinationAssembly());
				}
				else
				{
					srcFile = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getSourceClass());
					destFile = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getInstrumentedDestinationClass());
				}
				System.String name = srcFile.getName();

				System.String logName = name + ".probebuilder.log";
				System.String logDir = destFile.getParent();
				defaultFile = new FileGlue(logDir, logName);
			}
			else
			{
				
				// In directory mode the log goes inside the destination folder. Example: source
				// src/classes with destination out gives out/classes.probebuilder.log. This
				// assumes both directory settings are present.
				FileGlue srcDir = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getSourceDirectory());
				System.String dirname = srcDir.getName();
				
				System.String logName = dirname + ".probebuilder.log";
				FileGlue logDir = com.melsabex.util.io.ExtendedFile.getCanonicalFile(getInstrumentedDestinationDirectory());
				
				defaultFile = new FileGlue(logDir, logName);
			}
			
			return defaultFile;
		}
		
		public virtual bool getCommandLineUIMode()
		{
			return (getProperty(kCommandLineUIModeKey) != null);
		}
		
		public virtual bool useCommandLineUI()
		{
			return getCommandLineUIMode();
		}
		
		public virtual void  setHelpMode(bool newMode)
		{
			if (newMode)
			{
				put(kCommandLineHelpKey, kTrue);
			}
			else
			{
				remove(kCommandLineHelpKey);
			}
		}
		
		public virtual bool getHelpMode()
		{
			return (getProperty(kCommandLineHelpKey) != null);
		}
		
		public virtual bool shouldGiveHelp()
		{
			return getHelpMode();
		}
		
		public virtual bool processingJarFile()
		{
			// A mode counts as active when either its source or its destination is set, so a lone
			// destination still selects the mode and is then reported as a missing source.
			return (hasSourceJar() || hasInstrumentedDestinationJar());
		}

        public virtual bool processingAssembly()
		{
			return (hasSourceAssembly() || hasInstrumentedDestinationAssembly());
		}

        public virtual bool processingDirectory()
		{
			return ((hasSourceDirectory() || hasInstrumentedDestinationDirectory()));
		}
		
		public virtual bool processingClassFile()
		{
			return (hasSourceClass() || hasInstrumentedDestinationClass());
		}
		
		public virtual System.String getTargetName()
		{
			// When several modes are set, directory wins here, while validateDirectories checks
			// assembly before class; the two orders differ.
			if (processingDirectory())
			{
				return getSourceDirectory();
			}
			else if (processingJarFile())
			{
				return getSourceJar();
			}
			else if (processingClassFile())
			{
				return getSourceClass();
			}
			else if (processingAssembly())
			{
				return getSourceAssembly();
			}
			return null;
		}
		
		/// <summary> Performs validation on the directives fields from the properties file.</summary>
		/// <throws>  ValidationException if there was a problem	while validating the directives</throws>
		public virtual void  validateDirectives()
		{
			// At least one of the user directives file names or a directives list file must be
			// present. The required and custom directives files are not considered here.
			if (!hasUserDirectivesFiles() && !hasDirectivesListFile())
			{
				throwValidationError("Probe_Builder_Validation_Exception_No_User_Directives_Specified_Error");
			}
		}
		
		/// <summary> Performs validation on the fields from the properties file related
		/// to the directories for instrumentation.
		/// 
		/// </summary>
		/// <throws>  ValidationException if there was a problem while validating the directories</throws>
		public virtual void  validateDirectories()
		{
			// Exactly one input mode must be active; a count of zero and a count above one each
			// raise their own error.
			int modeCount = 0;
			if (processingDirectory())
			{
				modeCount++;
			}
			if (processingJarFile())
			{
				modeCount++;
			}
			if (processingClassFile())
			{
				modeCount++;
			}
			if (processingAssembly())
			{
				modeCount++;
			}
			
			if (modeCount == 0)
			{
				throwValidationError("Probe_Builder_Validation_Exception_No_Options_Specified_Error");
			}
			// Cannot decide what kind of compilation should
			// be performed if multiple input types are specified.
			if (modeCount > 1)
			{
				throwValidationError("Probe_Builder_Validation_Exception_Mixed_Directives_Error");
			}
			
			// Because the count has already been forced to exactly one, the final else branch
			// below cannot be reached in normal use.
			if (processingDirectory())
			{
				validateDirectoryArgs();
			}
			else if (processingJarFile())
			{
				validateJarArgs();
			}
			else if (processingAssembly())
			{
				validateAssemblyArgs();
			}
			else if (processingClassFile())
			{
				validateClassArgs();
			}
			else
			{
				throwValidationError("Probe_Builder_Validation_Exception_Unknown_Validation_Error");
			}
		}
		
		/// <summary> Validates the instrumented and source arguments based on the
		/// diectories mode of compilation
		/// </summary>
		private void  validateDirectoryArgs()
		{
			if (!hasSourceDirectory())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Dir_Error");
			}
			
			if (!hasInstrumentedDestinationDirectory())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Dir_Error");
			}
			FileGlue sourceDir = new FileGlue(getSourceDirectory());
			FileGlue destDir = new FileGlue(getInstrumentedDestinationDirectory());
			
			if (!sourceDir.exists())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Source_Dir_Does_Not_Exist_Error");
			}
			
			// The destination directory is not required to exist; only the source is checked.
			if (!sourceDir.isDirectory())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Source_Dir_Not_A_Directory_Error");
			}
			
			confirmUnique(sourceDir, destDir, "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Dir_Error");
		}
		
		private void  validateJarArgs()
		{
			if (!hasSourceJar())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Jar_Error");
			}
			
			if (!hasInstrumentedDestinationJar())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Jar_Error");
			}
			
			FileGlue sourceJar = new FileGlue(getSourceJar());
			FileGlue destJar = new FileGlue(getInstrumentedDestinationJar());
			
			if (!sourceJar.exists())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Source_Jar_Does_Not_Exist_Error");
			}
			
			confirmUnique(sourceJar, destJar, "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Jar_Error");
			
			// The source and destination must have the same extension, compared without regard to
			// case; for example, .jar to .zip is rejected while .JAR to .jar passes.
			if (!StringGlue.equalsIgnoreCase(com.melsabex.util.io.ExtendedFile.getExtension(sourceJar), com.melsabex.util.io.ExtendedFile.getExtension(destJar)))
			{
				throwValidationError("Probe_Builder_Validation_Exception_Incompatible_Archive_Types_Error");
			}

		}

        private void validateAssemblyArgs()
        {
			if (!hasSourceAssembly())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Assembly_Error");
			}
			
			if (!hasInstrumentedDestinationAssembly())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Assembly_Error");
			}
						
			FileGlue sourceAssembly = new FileGlue(getSourceAssembly());
			FileGlue destAssembly = new FileGlue(getInstrumentedDestinationAssembly());
			
			if (!sourceAssembly.exists())
			{
				// The missing source assembly reports the jar message key.
				throwValidationError("Probe_Builder_Validation_Exception_Source_Jar_Does_Not_Exist_Error");
			}
			
			confirmUnique(sourceAssembly, destAssembly, "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Assembly_Error");
			
			if (!StringGlue.equalsIgnoreCase(com.melsabex.util.io.ExtendedFile.getExtension(sourceAssembly), com.melsabex.util.io.ExtendedFile.getExtension(destAssembly)))
			{
				throwValidationError("Probe_Builder_Validation_Exception_Incompatible_Archive_Types_Error");
			}
        }

		private void  validateClassArgs()
		{
			if (!hasSourceClass())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Class_Error");
			}
			
			if (!hasInstrumentedDestinationClass())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Class_Error");
			}

			FileGlue sourceClass = new FileGlue(getSourceClass());
			FileGlue destClass = new FileGlue(getInstrumentedDestinationClass());
			
			if (!sourceClass.exists())
			{
				throwValidationError("Probe_Builder_Validation_Exception_Source_Class_Does_Not_Exist_Error");
			}
			
			confirmUnique(sourceClass, destClass, "Probe_Builder_Validation_Exception_Same_Source_And_Dest_Class_Error");
		}
		
		private void  throwValidationError(System.String messageKey)
		{
			// ValidationException is thrown as soon as the first failing check runs, so only the
			// first problem is reported.
			throw new ValidationException(new SimpleLocalizableMessage(messageKey));
		}
		
		public virtual void  IValidatable_validate(int validationConstraintFlags)
		{
			// The constraint flags are ignored, and validation always runs in full.
			IValidatable_validate();
		}

		/// <summary> Validates this object
		/// </summary>
		public virtual void  IValidatable_validate()
		{
			// Directives are checked before the input and output paths, so a missing directives
			// setting is reported first even when the paths are also wrong.
			validateDirectives();
			validateDirectories();
		}
		
		/// <summary> Compares the two given files to confirm that they are unique
		/// as defined by their canonical path
		/// 
		/// </summary>
		/// <param name="source">source file
		/// </param>
		/// <param name="dest">destination file
		/// </param>
		private void  confirmUnique(FileGlue source, FileGlue dest, System.String errorMessage)
		{
			try
			{
				// Canonical paths are compared, so relative paths or different spellings that
				// resolve to the same file are still caught. Any IOException raised while
				// resolving becomes the generic unknown error, not the specific one.
				System.String sourceName = source.getCanonicalPath();
				System.String destName = dest.getCanonicalPath();
				if (sourceName.Equals(destName))
				{
					throwValidationError(errorMessage);
				}
			}
			catch (System.IO.IOException)
			{
				throwValidationError("Probe_Builder_Validation_Exception_Unknown_Validation_Error");
			}
		}
		
		/// <param name="stream">Stream in which to write the log information
		/// </param>
		public virtual void  debugLog(System.IO.StreamWriter stream)
		{
			// Only the jar, directory, verbose and help settings are written; the class, assembly
			// and log settings are not included.
			stream.WriteLine("ProbeBuilderEnvironment debugLog:");
			stream.WriteLine("processingJarFile: " + processingJarFile());
			stream.WriteLine("source jar file: " + getSourceJar());
			stream.WriteLine("instrumented destination jar file: " + getInstrumentedDestinationJar());
			stream.WriteLine("processingDirectory: " + processingDirectory());
			stream.WriteLine("source directory: " + getSourceDirectory());
			stream.WriteLine("instrumented destination directory: " + getInstrumentedDestinationDirectory());
			stream.WriteLine("verbose: " + isVerbose());
			stream.WriteLine("give help: " + shouldGiveHelp());
		}
	}
}
