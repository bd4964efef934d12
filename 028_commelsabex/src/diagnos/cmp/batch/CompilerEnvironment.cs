using System;
using System.IO;

using com.melsabex.diagnos.cmp.directives;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.io;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.validate;

namespace com.melsabex.diagnos.cmp.batch
{
	/// <summary>
	/// The CompilerEnvironment class holds the compiler's settings as
	/// properties and validates the user input they represent.
	/// </summary>
	public class CompilerEnvironment : IndexedProperties, IValidatable
	{
		/// <summary>
		/// Serialization identifier kept from the property store this class extends; changing it
		/// makes previously serialized environments incompatible.
		/// </summary>
		private const long serialVersionUID = -6276377230857023962L;
		
		/// <summary> Key for the source class </summary>
		public const System.String kSourceClassKey = "SourceClass";
		/// <summary> Key for the instrumented destination class </summary>
		public const System.String kInstrumentedDestClassKey = "InstrumentedDestClass";
		/// <summary> Key for the source jar </summary>
		public const System.String kSourceJarKey = "SourceJar";
		/// <summary> Key for the instrumented destination jar </summary>
		public const System.String kInstrumentedDestJarKey = "InstrumentedDestJar";
		/// <summary> Key for the source directory </summary>
		public const System.String kSourceDirectoryKey = "SourceFolder";
		/// <summary> Key for the instrumented destination directory </summary>
		public const System.String kInstrumentedDestDirectoryKey = "InstrumentedDestFolder";
		/// <summary> Key for the source assembly </summary>
		public const System.String kSourceAssemblyKey = "SourceAssembly";
		/// <summary> Key for the instrumented destination assembly </summary>
		public const System.String kInstrumentedDestAssemblyKey = "InstrumentedDestAssembly";
		/// <summary> Key for the logging path </summary>
		public const System.String kLogLocationKey = "LogLocation";
		/// <summary> Key for the user directives file </summary>
		public const System.String kUserDirectivesFileKey = "UserDirectivesFile";
		/// <summary> Key for the copy all files rather than copy/instrument mode </summary>
		public const System.String kCopyItemsKey = "CopyItems";
		/// <summary> Key for flushing the instrumented directory </summary>
		public const System.String kFlushDirectoryKey = "FlushDirectory";
		/// <summary> Key for telling the compiler to be verbose </summary>
		public const System.String kVerboseModeKey = "Verbose";
		/// <summary> Key for invoking the Command Line UI </summary>
		public const System.String kCommandLineUIModeKey = "CommandLineUI";
		/// <summary> Key for asking for command line help </summary>
		public const System.String kCommandLineHelpKey = "CommandLineHelp";

		/// <summary> Constant for the string "true" </summary>
		private const System.String kTrue = "true";
		
		/// <summary> Instance variable to store the required directives file </summary>
		private DirectivesFile fRequiredDirectivesFile;
		
		/// <summary> Instance variable to store the list file </summary>
		private DirectivesListFile fDirectivesListFile;
		
		/// <summary> Instance variable to store the custom directives file </summary>
		private DirectivesFile[] fCustomDirectivesFiles;
		
		/// <summary> the localizer to use </summary>
		private IStringLocalizer fStringLocalizer;
		
		/// <summary> Constructor for CompilerEnvironment class </summary>
		public CompilerEnvironment(IStringLocalizer localizer)
		{
			fStringLocalizer = localizer;
			
			// Copy mode is on by default, while verbose and help start off; flag settings exist
			// only as key presence, so these calls fix the defaults explicitly.
			setCopyItems(true);
			setVerboseMode(false);
			setHelpMode(false);
		}
		
		/// <summary> Get the string localizer used by this environment </summary>
		public virtual IStringLocalizer getStringLocalizer()
		{
			return fStringLocalizer;
		}
		
		/// <summary> Accessor for the required directives settings file </summary>
		public virtual void  setRequiredDirectivesFile(DirectivesFile requiredDirectivesFile)
		{
			fRequiredDirectivesFile = requiredDirectivesFile;
		}
		/// <summary> returns true if a required file is set </summary>
		public virtual bool hasRequiredDirectivesFile()
		{
			return fRequiredDirectivesFile != null;
		}
		/// <summary> Accesses the required directives files for the agent </summary>
		public virtual DirectivesFile getRequiredDirectivesFile()
		{
			return fRequiredDirectivesFile;
		}

		/// <summary> Accessor for the required directives list settings file </summary>
		public virtual void  setDirectivesListFile(DirectivesListFile directivesListFile)
		{
			fDirectivesListFile = directivesListFile;
		}
		/// <summary> returns true if a directives list file is set </summary>
		public virtual bool hasDirectivesListFile()
		{
			return fDirectivesListFile != null;
		}
		/// <summary> Accesses the required directives list files for the agent </summary>
		public virtual DirectivesListFile getDirectivesListFile()
		{
			return fDirectivesListFile;
		}

		/// <summary> Accessor for the user directives settings file </summary>
		public virtual void  setCustomDirectivesFiles(DirectivesFile[] customDirectivesFiles)
		{
			fCustomDirectivesFiles = customDirectivesFiles;
		}
		/// <summary> returns true if user files are set </summary>
		public virtual bool hasCustomDirectivesFiles()
		{
			return fCustomDirectivesFiles != null;
		}
		/// <summary> Accesses the user directives files for the agent </summary>
		public virtual DirectivesFile[] getCustomDirectivesFiles()
		{
			return fCustomDirectivesFiles;
		}
		
		/// <summary> Accessor for the user directives file names, stored as indexed properties </summary>
		public virtual void  setUserDirectivesFiles(System.String[] directivesFileNameList)
		{
			putIndexedProperties(kUserDirectivesFileKey, directivesFileNameList);
		}
		/// <summary> Accesses the user directives files for the agent </summary>
		public virtual System.String[] getUserDirectivesFiles()
		{
			return getIndexedProperties(kUserDirectivesFileKey);
		}
		/// <summary> Returns true if there are any user directives files set </summary>
		public virtual bool hasUserDirectivesFiles()
		{
			// Assumes getIndexedProperties returns an empty array rather than null when no names
			// were stored; the empty case is what lets validateDirectives fall back to the list
			// file.
			return (getUserDirectivesFiles().Length != 0);
		}
		
		/// <summary> Accessor for the source class name </summary>
		public virtual void  setSourceClass(System.String sourceClassName)
		{
			put(kSourceClassKey, sourceClassName);
		}
		/// <summary> Accesses the source class for the compiler </summary>
		public virtual System.String getSourceClass()
		{
			// Values are read back trimmed, so every has... check below is only as strict as
			// getTrimmedProperty's handling of blank values.
			return getTrimmedProperty(kSourceClassKey);
		}
		/// <summary> Removes the settable property of source class from this environment </summary>
		public virtual void removeSourceClass()
		{
			this.remove(kSourceClassKey);
		}
		/// <summary> Returns true if the source class is set </summary>
		public virtual bool hasSourceClass()
		{
			return getSourceClass() != null;
		}
		
		/// <summary> Accessor for the instrumented destination class name </summary>
		public virtual void  setInstrumentedDestinationClass(System.String instrumentedDestClassName)
		{
			put(kInstrumentedDestClassKey, instrumentedDestClassName);
		}
		/// <summary> Accesses the instrumented destination class for the compiler </summary>
		public virtual System.String getInstrumentedDestinationClass()
		{
			return getTrimmedProperty(kInstrumentedDestClassKey);
		}
		/// <summary> Removes the settable property of instrumented destination 
		/// class from this environment 
		/// </summary>
		public virtual void removeInstrumentedDestinationClass()
		{
			this.remove(kInstrumentedDestClassKey);
		}
		/// <summary> Returns true if the instrumented destination class is set </summary>
		public virtual bool hasInstrumentedDestinationClass()
		{
			return getInstrumentedDestinationClass() != null;
		}

		/// <summary> Accessor for the source jar name </summary>
		public virtual void  setSourceJar(System.String sourceJarName)
		{
			put(kSourceJarKey, sourceJarName);
		}
		/// <summary> Accesses the source jar for the compiler </summary>
		public virtual System.String getSourceJar()
		{
			return getTrimmedProperty(kSourceJarKey);
		}
		/// <summary> Removes the settable property of source jar from this environment </summary>
		public virtual void removeSourceJar()
		{
			this.remove(kSourceJarKey);
		}
		/// <summary> Returns true if the source jar is set </summary>
		public virtual bool hasSourceJar()
		{
			return getSourceJar() != null;
		}
		
		/// <summary> Accessor for the instrumented destination jar name </summary>
		public virtual void  setInstrumentedDestinationJar(System.String instrumentedDestJarName)
		{
			put(kInstrumentedDestJarKey, instrumentedDestJarName);
		}
		/// <summary> Accesses the instrumented destination jar for the compiler </summary>
		public virtual System.String getInstrumentedDestinationJar()
		{
			return getTrimmedProperty(kInstrumentedDestJarKey);
		}
		/// <summary> Removes the settable property of instrumented destination jar from this environment </summary>
		public virtual void removeInstrumentedDestinationJar()
		{
			this.remove(kInstrumentedDestJarKey);
		}
		/// <summary> Returns true if the instrumented destination jar is set </summary>
		public virtual bool hasInstrumentedDestinationJar()
		{
			return getInstrumentedDestinationJar() != null;
		}
		
		/// <summary> Accessor for the source directory name </summary>
		public virtual void  setSourceDirectory(System.String sourceDirectoryName)
		{
			put(kSourceDirectoryKey, sourceDirectoryName);
		}
		/// <summary> Accesses the source directory for the compiler </summary>
		public virtual System.String getSourceDirectory()
		{
			return getTrimmedProperty(kSourceDirectoryKey);
		}
		/// <summary> returns true if source directory is set </summary>
		public virtual bool hasSourceDirectory()
		{
			return getSourceDirectory() != null;
		}
		public virtual void removeSourceDirectory()
		{
			this.remove(kSourceDirectoryKey);
		}

		/// <summary> Accessor for the instrumented destination directory name </summary>
		public virtual void  setInstrumentedDestinationDirectory(System.String instrumentedDestDirectoryName)
		{
			put(kInstrumentedDestDirectoryKey, instrumentedDestDirectoryName);
		}
		/// <summary> Accesses the instrumented destination directory for the compiler </summary>
		public virtual System.String getInstrumentedDestinationDirectory()
		{
			return getTrimmedProperty(kInstrumentedDestDirectoryKey);
		}
		/// <summary> Removes the settable property of instrumented destination directory from this environment </summary>
		public virtual void removeInstrumentedDestinationDirectory()
		{
			this.remove(kInstrumentedDestDirectoryKey);
		}
		/// <summary> Returns true if the instrumented destination directory is set </summary>
		public virtual bool hasInstrumentedDestinationDirectory()
		{
			return getInstrumentedDestinationDirectory() != null;
		}
		
		/// <summary> Accessor for the instrumented destination assembly name </summary>
		public virtual void  setInstrumentedDestinationAssembly(System.String instrumentedDestJarName)
		{
			put(kInstrumentedDestAssemblyKey, instrumentedDestJarName);
		}
		/// <summary> Accesses the instrumented destination assembly for the compiler </summary>
		public virtual System.String getInstrumentedDestinationAssembly()
		{
			return getTrimmedProperty(kInstrumentedDestAssemblyKey);
		}
		/// <summary> Removes the settable property of instrumented destination assembly from this environment </summary>
		public virtual void removeInstrumentedDestinationAssembly()
		{
			this.remove(kInstrumentedDestAssemblyKey);
		}
		/// <summary> Returns true if the instrumented destination assembly is set </summary>
		public virtual bool hasInstrumentedDestinationAssembly()
		{
			return getInstrumentedDestinationAssembly() != null;
		}
		
		/// <summary> Accessor for the source assembly name </summary>
		public virtual void  setSourceAssembly(System.String sourceJarName)
		{
			put(kSourceAssemblyKey, sourceJarName);
		}
		/// <summary> Accesses the source assembly for the compiler </summary>
		public virtual System.String getSourceAssembly()
		{
			return getTrimmedProperty(kSourceAssemblyKey);
		}
		/// <summary> Removes the settable property of source assembly from this environment </summary>
		public virtual void removeSourceAssembly()
		{
			this.remove(kSourceAssemblyKey);
		}
		/// <summary> Returns true if the source assembly is set </summary>
		public virtual bool hasSourceAssembly()
		{
			return getSourceAssembly() != null;
		}
		
		/// <summary>
		/// Boolean flags are stored as "true" when set and removed when cleared; the getter tests
		/// only for presence, so any value under this key reads as true.
		/// </summary>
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
		/// <summary>
		/// Presence of the key means true regardless of its text, so a loaded value of "false"
		/// still returns true.
		/// </summary>
		public virtual bool getCopyItems()
		{
			return getProperty(kCopyItemsKey) != null;
		}
		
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
		public virtual bool getFlushDirectory()
		{
			return getProperty(kFlushDirectoryKey) != null;
		}
		
		/// <summary> Settings for the program </summary>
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
		/// <summary>
		/// Same presence rule as the other flags: an existing Verbose key, whatever its value,
		/// turns verbose mode on.
		/// </summary>
		public virtual bool getVerboseMode()
		{
			return getProperty(kVerboseModeKey) != null;
		}
		public virtual bool isVerbose()
		{
			return getVerboseMode();
		}

		public virtual void setCommandLineUIMode(bool newMode)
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
		/// <summary> Settings for the logging </summary>
		
		public virtual bool hasLogLocation()
		{
			// Uses the raw value rather than the trimmed property, so an empty or blank location
			// still counts as set and is used as the log path.
			return getValue(kLogLocationKey) != null;
		}
		public virtual void setLogLocation(System.String location)
		{
			put(kLogLocationKey, location);
		}
		public virtual System.String getLogLocation()
		{
			return (System.String)getValue(kLogLocationKey);
		}
        /// <summary>
        /// An explicit log location wins. Otherwise the log sits beside the destination and is
        /// named after the source, for example source "lib/app.jar" with destination "out/app.jar"
        /// gives "out/app.jar.probebuilder.log".
        /// </summary>
        public virtual FileGlue getLogFilePath()
        {
            FileGlue logFilePath = null;

            if (hasLogLocation())
            {
                logFilePath = new FileGlue(getLogLocation());
            }
            else if (processingJarFile() || processingClassFile() || processingAssembly())
            {
                FileGlue sourceJarFile = null;
                FileGlue instrumentedJarFile = null;
                if (processingJarFile())
                {
                    sourceJarFile = ExtendedFile.getCanonicalFile(getSourceJar());
                    instrumentedJarFile = ExtendedFile.getCanonicalFile(getInstrumentedDestinationJar());
                }
                else if (processingAssembly())
                {
                    sourceJarFile = ExtendedFile.getCanonicalFile(getSourceAssembly());
                    instrumentedJarFile = ExtendedFile.getCanonicalFile(getInstrumentedDestinationAssembly());
                }
                else
                {
                    // Only Classfile
                    sourceJarFile = ExtendedFile.getCanonicalFile(getSourceClass());
                    instrumentedJarFile = ExtendedFile.getCanonicalFile(getInstrumentedDestinationClass());
                }

                String archiveName = sourceJarFile.getName();
                String logFileName = archiveName + ".probebuilder.log";
                // For a single file the log goes into the destination's parent folder, not into
                // the destination itself.
                String pathName = instrumentedJarFile.getParent();
                logFilePath = new FileGlue(pathName, logFileName);
            }
            else
            {
                // The fallback assumes directory mode; if no target kind is set,
                // getSourceDirectory returns null and the canonical lookup receives null.
                FileGlue sourceDirectoryFile = ExtendedFile.getCanonicalFile(getSourceDirectory());
                String dirName = sourceDirectoryFile.getName();

                String logFileName = dirName + ".probebuilder.log";
                
                FileGlue instrumentedDirectoryFile = ExtendedFile.getCanonicalFile(getInstrumentedDestinationDirectory());
                // In directory mode the log goes inside the destination folder, for example source
                // "classes" gives "<dest>/classes.probebuilder.log".
                logFilePath = new FileGlue(instrumentedDirectoryFile, logFileName);
            }
            return logFilePath;
        }

		/// <summary> Accesses the setting to see if the UI should be used from the command line </summary>
		public virtual bool getCommandLineUIMode()
		{
			return getProperty(kCommandLineUIModeKey) != null;
		}
		/// <summary> Accesses the setting to see if the UI should be used from the command line </summary>
		public virtual bool useCommandLineUI()
		{
			return getCommandLineUIMode();
		}
		
		/// <summary> Settings for the help message </summary>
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
		/// <summary> Settings for the help message </summary>
		public virtual bool getHelpMode()
		{
			return getProperty(kCommandLineHelpKey) != null;
		}
		/// <summary> Settings for the help message </summary>
		public virtual bool shouldGiveHelp()
		{
			return getHelpMode();
		}
		
		/// <summary> Accesses whether the compiler is processing a jar file </summary>
		public virtual bool processingJarFile()
		{
			// A kind counts as chosen when either its source or its destination is set, so a
			// half-specified pair is still detected and reported as missing the other side.
			return (hasSourceJar() || hasInstrumentedDestinationJar());
		}
		
		/// <summary> Accesses whether the compiler is processing an assembly </summary>
		public virtual bool processingAssembly()
		{
			return (hasSourceAssembly() || hasInstrumentedDestinationAssembly());
		}
		
		/// <summary> Accesses whether the compiler is processing a directory </summary>
		public virtual bool processingDirectory()
		{
			return (hasSourceDirectory() || hasInstrumentedDestinationDirectory());
		}
		
		/// <summary> Accesses whether the compiler is processing a class file </summary>
		public virtual bool processingClassFile()
		{
			return (hasSourceClass() || hasInstrumentedDestinationClass());
		}
		/// <summary> Accesses the compiler's target name from any of the options set </summary>
		public virtual System.String getTargetName()
		{
			// The order differs from getLogFilePath (directory first, assembly last); it only
			// matters when more than one kind is set, which validation rejects.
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
			else
			{
				return null;
			}
		}
		
		/// <summary> Checks the user directives, throwing a validation exception on error </summary>
		public virtual void  validateDirectives()
		{
			// At least one directive source is required, either user directive names or a list
			// file; the required directives file is not considered here.
			if (!hasUserDirectivesFiles() && !hasDirectivesListFile())
			{
				throwValidationError(
					"Probe_Builder_Validation_Exception_No_User_Directives_Specified_Error");
			}
		}
		
		/// <summary> Checks the user input directories, throwing a validation
		/// exception on error
		/// </summary>
		public virtual void  validateDirectories()
		{
			// Counts how many target kinds are in play; exactly one is allowed, so zero and mixed
			// selections are rejected before any per-kind checks.
			int i = 0;
			if (processingDirectory())
			{
				++i;
			}
			if (processingJarFile())
			{
				++i;
			}
			if (processingClassFile())
			{
				++i;
			}
			if (processingAssembly())
			{
				++i;
			}
			
			if (i == 0)
			{
				throwValidationError("Probe_Builder_Validation_Exception_No_Options_Specified_Error");
			}
			
			if (i > 1)
			{
				throwValidationError("Probe_Builder_Validation_Exception_Mixed_Directives_Error");
			}
			
			if (processingDirectory())
			{
				if (!hasSourceDirectory())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Dir_Error");
				}
				
				if (!hasInstrumentedDestinationDirectory())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Dir_Error");
				}
				
				// make sure source exists and differs from destination
				FileGlue sourceFile = new FileGlue(getSourceDirectory());
				FileGlue destinationFile = new FileGlue(getInstrumentedDestinationDirectory());
				
				if (!sourceFile.exists())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Source_Dir_Does_Not_Exist_Error");
				}
				if (!sourceFile.isDirectory())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Source_Dir_Not_A_Directory_Error");
				}
				
				// The comparison uses canonical paths, so different spellings of the same folder
				// are still caught before the destination is written over the source.
				confirmUnique(sourceFile, destinationFile, 
					"Probe_Builder_Validation_Exception_Same_Source_And_Dest_Dir_Error");
			}
			else if (processingJarFile())
			{
				if (!hasSourceJar())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Jar_Error");
				}
				
				if (!hasInstrumentedDestinationJar())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Jar_Error");
				}
				
				// make sure that the source jar exists and the jar files don't match
				FileGlue sourceFile = new FileGlue(getSourceJar());
				FileGlue destinationFile = new FileGlue(getInstrumentedDestinationJar());
				
				if (!sourceFile.exists())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Source_Jar_Does_Not_Exist_Error", sourceFile.getPath());
				}
				
				confirmUnique(sourceFile, destinationFile, 
					"Probe_Builder_Validation_Exception_Same_Source_And_Dest_Jar_Error");
				
				// make sure they're the same file type
				if (!StringGlue.equalsIgnoreCase(ExtendedFile.getExtension(sourceFile), ExtendedFile.getExtension(destinationFile)))
				{
					throwValidationError("Probe_Builder_Validation_Exception_Incompatible_Archive_Types_Error");
				}
			}
			else if (processingAssembly())
			{
				if (!hasSourceAssembly())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Assembly_Error");
				}
				
				if (!hasInstrumentedDestinationAssembly())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Assembly_Error");
				}
				
				// make sure that the source assembly exists and the assembly files don't match
				FileGlue sourceFile = new FileGlue(getSourceAssembly());
				FileGlue destinationFile = new FileGlue(getInstrumentedDestinationAssembly());
				
				if (!sourceFile.exists())
				{
					// The assembly branch reports a missing source using the jar message key.
					throwValidationError("Probe_Builder_Validation_Exception_Source_Jar_Does_Not_Exist_Error", sourceFile.getPath());
				}
				
				confirmUnique(sourceFile, destinationFile, 
					"Probe_Builder_Validation_Exception_Same_Source_And_Dest_Assembly_Error");
				
				// make sure they're the same file type
				if (!StringGlue.equalsIgnoreCase(ExtendedFile.getExtension(sourceFile), ExtendedFile.getExtension(destinationFile)))
				{
					throwValidationError("Probe_Builder_Validation_Exception_Incompatible_Archive_Types_Error");
				}
			}
			else if (processingClassFile())
			{
				if (!hasSourceClass())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Source_Class_Error");
				}
				
				if (!hasInstrumentedDestinationClass())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Missing_Dest_Class_Error");
				}
				
				// make sure that the source class file exists and the class files don't match
				FileGlue sourceFile = new FileGlue(getSourceClass());
				FileGlue destinationFile = new FileGlue(getInstrumentedDestinationClass());
				
				if (!sourceFile.exists())
				{
					throwValidationError("Probe_Builder_Validation_Exception_Source_Class_Does_Not_Exist_Error");
				}
				
				confirmUnique(sourceFile, destinationFile, 
					"Probe_Builder_Validation_Exception_Same_Source_And_Dest_Class_Error");
			}
			else
			{
				// Reached only if the count check above passed with no kind set, which the i == 0
				// check already prevents.
				throwValidationError("Probe_Builder_Validation_Exception_Unknown_Validation_Error");
			}
		}
		
		private void  throwValidationError(System.String messageKey)
		{
			throw new ValidationException(new SimpleLocalizableMessage(messageKey));
		}

		/// <summary>The message names the file it is about.</summary>
		private void  throwValidationError(System.String messageKey, System.String fileName)
		{
			throw new ValidationException(new FormattedLocalizableMessage(messageKey, fileName));
		}
		
		/// <summary>
		/// The constraint flags are ignored; every call runs the full validation.
		/// </summary>
		public virtual void IValidatable_validate(int validationConstraintFlags)
		{
			IValidatable_validate();
		}

        public virtual void IValidatable_validate()
        {
            // Directives are checked before targets, so when both are wrong the directive error is
            // the one reported.
            validateDirectives();
            validateDirectories();
        }

        /// <summary>
        /// Throws the given error when both paths resolve to the same canonical file; if either
        /// path cannot be resolved, a generic validation error is thrown instead of the
        /// IOException.
        /// </summary>
        private void confirmUnique(FileGlue source, FileGlue dest, System.String errorMessage)
        {
            try
            {
                System.String sourcePath = source.getCanonicalPath();
                System.String destPath = dest.getCanonicalPath();

                if (sourcePath.Equals(destPath))
                {
                    throwValidationError(errorMessage);
                }
            }
            catch (IOException)
            {
                throwValidationError("Probe_Builder_Validation_Exception_Unknown_Validation_Error");
            }
        }
        
        /// <summary>
        /// Writes only the jar, directory, verbose and help settings; class, assembly, log location
        /// and flag settings are not included.
        /// </summary>
        public virtual void debugLog(System.IO.StreamWriter stream)
        {
            stream.WriteLine("ProbeBuilderEnvironment debugLog:");
            stream.WriteLine("processingJarFile: " + this.processingJarFile());
            stream.WriteLine("source jar file: " + this.getSourceJar());
            stream.WriteLine("instrumented destination jar file: " + this.getInstrumentedDestinationJar());
            stream.WriteLine("processingDirectory: " + this.processingDirectory());
            stream.WriteLine("source directory: " + this.getSourceDirectory());
            stream.WriteLine("instrumented destination directory: " + this.getInstrumentedDestinationDirectory());
            stream.WriteLine("verbose: " + this.isVerbose());
            stream.WriteLine("give help: " + this.shouldGiveHelp());
        }
	}
}
