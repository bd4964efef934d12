/*
 * Writes a plain-text report of an instrumentation run to a stream, one line per event, and keeps
 * running totals in a DGSummaryInfo that are printed when the log is closed. Output goes through
 * ICompilerLog_logMessage, logBorder or the logOperation overloads, all of which write to the
 * shared PrintWriterGlue fLog while holding fLoggingLock. Exception traces and class dumps are
 * written to fLog directly. Operation lines carry an indent and a fixed-width description (method
 * name and line) before the message. A class is counted when ICompilerLog_setCurrentClass starts
 * it, and counted as modified at most once, by the first change logged before the next
 * setCurrentClass. ICompilerLog_close writes the summary and footer and closes the writer, while
 * INameChangeListener_nameChanged can swap the writer to a renamed file mid-run.
 */
using System;
using System.IO;
using System.Text;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.tracer;

namespace com.melsabex.diagnos.cmp.log
{
	/// <summary> DGCompilerLog: Logging class for Instrumentation/Dynamic Instrumentation files.</summary>
	public class DGCompilerLog:ICompilerLog, INameChangeListener
	{
		/// <summary>
		/// Creates the monitor object first, because initialize and every writer lock on it, so
		/// each constructor calls InitBlock before anything else.
		/// </summary>
		private void  InitBlock()
		{
			fLoggingLock = new Lock();
		}
		
		
		/// <summary>
		/// Line prefixes for event messages; class, method or file names are appended directly
		/// after them.
		/// </summary>
		private const System.String kProcessingClassPrefix = "Processing class ";
		private const System.String kSkippingClassPrefix = "Skipping class ";
		private const System.String kSkippingBootstrapClassPrefix = "Skipping bootstrap class ";
		/// <summary>
		/// Public, unlike the other prefixes, so the same text is reachable from outside this
		/// class.
		/// </summary>
		public const System.String kSkippingClassForFlagPrefix = "Skipping class for Tracer group ";
		private const System.String kProcessingMethodPrefix = "Processing method ";
		private const System.String kProcessingMethodClassSeparator = "::";
		private const System.String kSkippingMethodPrefix = "Skipping method ";
		private const System.String kSkippingMethodClassSeparator = "::";
		private const System.String kCopyingFilePrefix = "Copying file ";
		private const System.String kSkippingFilePrefix = "Skipping file ";
		private const System.String kStartingDirectory = "Starting directory ";
		private const System.String kFinishedDirectory = "Finished directory ";
		private const System.String kStartingArchive = "Starting archive ";
		private const System.String kFinishedArchive = "Finished archive ";
		private const System.String kClassAlreadyInstrumentedMessage = "The class file has already been instrumented.  No additional changes will be attempted.";
		private const System.String kAbortedMessage = "Processing aborted for ";
		private const System.String kErrorMessage = "Processing stopped because of error for ";
		private const System.String kFileSettingsHeader = "Instrumentation File Settings";
		private const System.String kFileSettingsCopyItemsMessage = "Copy non-bytecode files and archive entries";
		private const System.String kFileSettingsSkipItemsMessage = "Skip non-bytecode files and archive entries";
		private const System.String kStartingFileDumpPrefix = "Starting file dump for ";
		/// <summary>
		/// Prepended to every line of a dumped file so its contents stand apart from ordinary log
		/// messages.
		/// </summary>
		private const System.String kFileDumpIndent = "> ";
		private const System.String kEndingFileDumpPrefix = "Finished file dump for ";
		private const System.String kInvalidSettingsPrefix = "Unable to instrument.  Invalid settings provided: ";
		private const System.String kExceptionWithoutContextPrefix = "A problem occurred";
		private const System.String kExceptionWithContextPrefix = "A problem occurred while processing ";
		private const System.String kMessageSeparator = ": ";
		private const System.String kSummaryHeader = "Results Summary:";
		/// <summary>
		/// Each summary prefix starts with a tab and is padded with spaces to the same length, so
		/// the appended counts line up in one column.
		/// </summary>
		private const System.String kSummaryNumClassesPrefix = "\tTotal Classes Encountered:     ";
		private const System.String kSummaryNumModifiedClassesPrefix = "\tTotal Classes Modified:        ";
		private const System.String kSummaryNumSkippedClassesPrefix = "\tTotal Classes Skipped:         ";
		private const System.String kSummaryNumArchivesPrefix = "\tTotal Number Of Archives:      ";
		private const System.String kSummaryNumCopiedFilesPrefix = "\tTotal Number Of Files Copied:  ";
		private const System.String kSummaryNumSkippedFilesPrefix = "\tTotal Number Of Files Skipped: ";
		private const System.String kSummaryNumErrorsPrefix = "\tTotal Number Of Errors:        ";
		
		/// <summary>
		/// Border characters: '=' frames titles and '*' frames errors, repeated once per character
		/// of the framed message.
		/// </summary>
		private const char kTitleCharacter = '=';
		private const char kErrorCharacter = '*';

		/// <summary>
		/// Monitor guarding fLog; it is held for each write and while the writer is replaced or
		/// closed.
		/// </summary>
		private Lock fLoggingLock;

		/// <summary>
		/// Charset name read once in initialize and reused whenever a writer is recreated after a
		/// rename.
		/// </summary>
		private System.String fEncoding;
		
		/// <summary>
		/// Current destination for all output; replaced by INameChangeListener_nameChanged and
		/// closed by ICompilerLog_close.
		/// </summary>
		private PrintWriterGlue fLog;
		/// <summary>
		/// Path reported by ICompilerLog_getPath; safeMakeFile sets it to the canonical absolute
		/// path of the created file.
		/// </summary>
		private System.String fPath;

		private const int kLogSizeCheckFrequency = 100;
		private FileGlue file; // for autoprobe only
		private static int count; // for autoprobe only
		
		/// <summary>
		/// Both are used only by INameChangeListener_nameChanged to report how a rename went.
		/// </summary>
		private IStringLocalizer fStringLocalizer;
		private IModuleFeedbackChannel fModuleFeedback;
		
		/// <summary>
		/// Appears in the header's first line and in the rename messages.
		/// </summary>
		private System.String fApplicationName;
		/// <summary>
		/// Path of the log currently written; the header prints it and a successful rename replaces
		/// it.
		/// </summary>
		private System.String fFullName;
		/// <summary>
		/// Name from which a new file name is derived when the agent name changes.
		/// </summary>
		private System.String fBaseName;
		
		/// <summary>
		/// Running totals, updated alongside the messages and printed by logSummary.
		/// </summary>
		private DGSummaryInfo fSummary;
		
		/// <summary>
		/// Reset by ICompilerLog_setCurrentClass and set by the first change logged for that class,
		/// so a class adds at most one to the modified count.
		/// </summary>
		private bool fCurrentClassModified;
		
		/// <summary>
		/// Directories created for the log file, deepest first; stays null when the parent
		/// directory already existed.
		/// </summary>
		private FileGlue[] fCreatedDirs;
		/// <summary>
		/// Width of the description column on operation lines; see staticPadPostfix.
		/// </summary>
		private const int kIndentation = 35;
		private bool fUseTabSeparator;
		/// <summary>
		/// Class stored by ICompilerLog_saveLastMutatedClass and dumped by
		/// ICompilerLog_logLastMutatedClass.
		/// </summary>
		private IModeledClass fLastMutatedClass;

        private int fAutoProbeLogLimit = -1;
		
		/// <summary>
		/// Opens the named file, creating or truncating it and creating missing parent directories;
		/// full and base names are both the file's string form.
		/// </summary>
		public DGCompilerLog(FileGlue file, System.String applicationName, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
			InitBlock();
			initialize(file.ToString(), file.ToString(), safeMakeOutputStream(file.ToString()), applicationName, localizer, feedback);
		}
		
		/// <summary>
		/// Writes to a caller-supplied stream; fullName labels the header and is the file renamed
		/// later, while baseName is what new names are derived from.
		/// </summary>
		public DGCompilerLog(System.String fullName, System.String baseName, Stream out_Renamed, System.String applicationName, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
			InitBlock();
			initialize(fullName, baseName, out_Renamed, applicationName, localizer, feedback);
		}
		
		/// <summary> A new interface was added that supports both autoprobe and normal.  This constructor
		/// is to deal with the autoprobe only interface
		/// </summary>
		public DGCompilerLog(System.String fullName, System.String baseName, Stream out_Renamed, System.String path, System.String applicationName, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
			// fPath is assigned after initialize, so the given path replaces whatever initialize
			// left there.
			InitBlock();
			initialize(fullName, baseName, out_Renamed, applicationName, localizer, feedback);
			fPath = path;
		}
		
		/// <summary>
		/// Uses fullName as both the current name and the base name.
		/// </summary>
		public DGCompilerLog(System.String fullName, Stream out_Renamed, System.String applicationName, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
			InitBlock();
			initialize(fullName, fullName, out_Renamed, applicationName, localizer, feedback);
		}

		/// <summary>
		/// Records the collaborators, builds the writer for the configured encoding and starts a
		/// fresh DGSummaryInfo with no class marked as modified.
		/// </summary>
		private void initialize(System.String fullName, System.String baseName, Stream out_Renamed, System.String applicationName, IStringLocalizer localizer, IModuleFeedbackChannel feedback)
		{
			fApplicationName = applicationName;
			fStringLocalizer = localizer;
			fModuleFeedback = feedback;
			fLastMutatedClass = null;

			fEncoding = SystemGlue.getProperty("com.melsabex.introscope.default.encoding");
			// A missing or empty product-specific encoding property falls back to the
			// file.encoding property; if that is also empty, the writer keeps its default
			// encoding.
			if (fEncoding == null || "".Equals((Object) fEncoding))
				fEncoding = SystemGlue.getProperty("file.encoding");
			PrintWriterGlue log = createPrintWriterForEncoding(fEncoding, out_Renamed);
			
			// The writer is assigned under the same monitor that every writer takes before using
			// fLog.
			lock (getLoggingLock())
			{
				fLog = log;
			}
			fFullName = fullName;

			fBaseName = baseName;
			
			fSummary = new DGSummaryInfo();
			fCurrentClassModified = false;
			if (fPath == null && file != null)
			{
				fPath = file.getAbsolutePath();
			}
		}

		/// <summary>
		/// Builds the writer the same way as createPrintWriterForEncoding with the current
		/// fEncoding.
		/// </summary>
		private PrintWriterGlue createPrintWriterWithFile(System.String fullName, Stream out_Renamed)
		{
			PrintWriterGlue result = null;
			result = createPrintWriterForEncoding(fEncoding, out_Renamed);
			return result;
		}
		
		
		/// <summary>
		/// An empty or null encoding name uses the writer's default. A NotSupportedException or an
		/// ArgumentException also falls back to the default writer after printing the trace to
		/// standard error, so logging can still start.
		/// </summary>
		private PrintWriterGlue createPrintWriterForEncoding(System.String fEncoding, Stream out_Renamed)
		{
			try
			{
				if (fEncoding == null || "".Equals(fEncoding))
				{
					return new PrintWriterGlue(out_Renamed, true);
				}
				else
				{
					return new PrintWriterGlue(new StreamWriter(out_Renamed, System.Text.Encoding.GetEncoding(fEncoding)), true);
				}
			}
			catch (System.NotSupportedException e)
			{
                SupportClass.WriteStackTrace(e, Console.Error);
				return new PrintWriterGlue(out_Renamed, true);
			}
			catch (System.ArgumentException e)
			{
                SupportClass.WriteStackTrace(e, Console.Error);
				return new PrintWriterGlue(out_Renamed, true);
			}
		}
		
		private Lock getLoggingLock()
		{
			return fLoggingLock;
		}

		//*********************** file support methods ***********************
		
		protected internal virtual Stream safeMakeOutputStream(System.String fileName)
		{
			// FileMode.Create truncates an existing file, so the log starts empty; safeMakeFile
			// also creates missing parent directories and sets fPath.
			FileGlue file = safeMakeFile(fileName);
			BufferedStream bout = new BufferedStream(new FileStream(file.getAbsolutePath(), FileMode.Create));
			return bout;
		}
		
		/// <summary>
		/// Canonicalizes the name, creates any missing parent directories and records them in
		/// fCreatedDirs, then stores the absolute path in fPath.
		/// </summary>
		protected internal virtual FileGlue safeMakeFile(System.String fileName)
		{
			FileGlue file = ExtendedFile.getCanonicalFile(fileName);
			System.String parent = file.getParent();
			if (parent != null)
			{
				ExtendedFile parentDir = new ExtendedFile(parent);
				if (!parentDir.exists())
				{
					// The missing directories are listed before makeDirectories runs, because
					// afterwards they would all exist and the list would be empty.
					fCreatedDirs = missingDirs(parentDir.getFile());
					parentDir.makeDirectories();
				}
			}
			fPath = file.getAbsolutePath();
			return file;
		}
		
		/// <summary>
		/// Walks upward from path and collects each directory that does not exist yet, deepest
		/// first, until an existing ancestor is reached. Example: for /a/b/c with only /a present,
		/// the result is [/a/b/c, /a/b].
		/// </summary>
		private FileGlue[] missingDirs(FileGlue path)
		{
			VectorGlue dirs = new VectorGlue();
			while (path != null && !path.exists())
			{
				dirs.add(path);
				System.String parent = path.getParent();
                path = new FileGlue(parent);
			}
			FileGlue[] dirArray = new FileGlue[dirs.size()];
			dirs.copyInto(dirArray);
			return dirArray;
		}

		/// <summary>
		/// Returns null when safeMakeFile found the parent directory already present or was never
		/// called.
		/// </summary>
		public virtual FileGlue[] getCreatedDirectories()
		{
			return fCreatedDirs;
		}

		//*********************** ICompilerLog ***********************

		public virtual System.String ICompilerLog_getPath()
		{
			return fPath;
		}

		public virtual ISummaryInfo ICompilerLog_getSummaryInfo()
		{
			return fSummary;
		}

		public virtual void  ICompilerLog_logHeader(System.String copyrightString, System.String releaseAndBuildVersion, System.String dgVersion)
		{
			ICompilerLog_logMessage(fApplicationName + " Log: " + fFullName);
			ICompilerLog_logMessage(releaseAndBuildVersion + "(" + dgVersion + ")");
			// The "r" format gives the RFC 1123 date pattern.
			ICompilerLog_logMessage("Log opened at " + DateTime.Now.ToString ("r"));
			ICompilerLog_logMessage(copyrightString);
			ICompilerLog_logMessage("==================================================================");
		}

		/// <summary>
		/// Counts the class both as encountered and as skipped, and writes a processing line
		/// followed by a skipping line.
		/// </summary>
		public virtual void  ICompilerLog_logSkippedBootstrapClass(System.String className)
		{
			ICompilerLog_logMessage(kProcessingClassPrefix + className);
			fSummary.ISummaryInfo_addClass();
			
			ICompilerLog_logMessage(kSkippingBootstrapClassPrefix + className);
			fSummary.ISummaryInfo_addSkippedClass();
		}

		public virtual void  ICompilerLog_logSkippedClass(System.String className)
		{
			ICompilerLog_logMessage(kProcessingClassPrefix + className);
			fSummary.ISummaryInfo_addClass();
			
			ICompilerLog_logMessage(kSkippingClassPrefix + className);
			fSummary.ISummaryInfo_addSkippedClass();
		}

		/// <summary>
		/// Writes an operation line with "&lt; n/a &gt;" as its description and changes no counter.
		/// </summary>
		public virtual void  ICompilerLog_logSkippedClassForFlag(System.String flagName)
		{
			logOperation(kSkippingClassForFlagPrefix + flagName);
		}

		public virtual void  ICompilerLog_logSkippedMethod(com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName)
		{
			ICompilerLog_logMessage(kSkippingMethodPrefix + className.getContainerAndPackageAndNameString() + kSkippingMethodClassSeparator + methodName.getNameAndSignatureString());
		}

		/// <summary>
		/// Starts a new class: counts it as encountered and clears the modified flag so the next
		/// logged change counts it as modified.
		/// </summary>
		public virtual void  ICompilerLog_setCurrentClass(com.melsabex.util.classfile.IClassName className)
		{
			ICompilerLog_logMessage(kProcessingClassPrefix + className.getContainerAndPackageAndNameString());
			fSummary.ISummaryInfo_addClass();
			fCurrentClassModified = false;
		}

		public virtual void  ICompilerLog_setCurrentMethod(com.melsabex.util.classfile.IClassName className, com.melsabex.util.classfile.IMethodName methodName)
		{
			ICompilerLog_logMessage(kProcessingMethodPrefix + className.getContainerAndPackageAndNameString() + kProcessingMethodClassSeparator + methodName.getNameAndSignatureString());
		}

		/// <summary>
		/// Adds only to the skipped count, not the encountered count, unlike
		/// ICompilerLog_logSkippedClass.
		/// </summary>
		public virtual void  ICompilerLog_setSkippedClass(com.melsabex.util.classfile.IClassName className)
		{
			ICompilerLog_logMessage(kSkippingClassPrefix + className.getContainerAndPackageAndNameString());
			fSummary.ISummaryInfo_addSkippedClass();
		}

		public virtual void  ICompilerLog_setCopiedFile(System.String filename)
		{
			ICompilerLog_logMessage(kCopyingFilePrefix + filename);
			fSummary.ISummaryInfo_addCopiedFile();
		}

		public virtual void  ICompilerLog_setSkippedFile(System.String filename)
		{
			ICompilerLog_logMessage(kSkippingFilePrefix + filename);
			fSummary.ISummaryInfo_addSkippedFile();
		}

		/// <summary> Used for nested JAR files</summary>
		public virtual void  ICompilerLog_startArchive(System.String archive)
		{
			// Starts with a blank line to separate the block; archives are counted in the summary,
			// directories are not.
			ICompilerLog_logMessage("");
			ICompilerLog_logTitleMessage(kStartingArchive + archive);
			fSummary.ISummaryInfo_addArchive();
		}

		/// <summary> Used for nested JAR files</summary>
		public virtual void  ICompilerLog_finishArchive(System.String archive)
		{
			ICompilerLog_logTitleMessage(kFinishedArchive + archive);
			ICompilerLog_logMessage("");
		}
		
		public virtual void  ICompilerLog_startDirectory(System.String directory)
		{
			ICompilerLog_logMessage("");
			ICompilerLog_logTitleMessage(kStartingDirectory + directory);
		}
		
		public virtual void  ICompilerLog_finishDirectory(System.String directory)
		{
			ICompilerLog_logTitleMessage(kFinishedDirectory + directory);
			ICompilerLog_logMessage("");
		}

		/// <summary> The processing was "intentionally" stopped.</summary>
		/// <param name="element">The element (a file or bundle) that was being processed</param>
		public virtual void  ICompilerLog_finishAborted(System.String element)
		{
			// Framed in '*' borders but not added to the error count.
			ICompilerLog_logErrorMessage(kAbortedMessage + element);
		}

		/// <summary> The processing was "unintentinally" stopped.</summary>
		/// <param name="element">The element (a file or bundle) that was being processed</param>
		public virtual void  ICompilerLog_finishException(System.String element)
		{
			// Same framing as an abort, followed by a blank line; the error count is left
			// unchanged here.
			ICompilerLog_logErrorMessage(kErrorMessage + element);
			ICompilerLog_logMessage("");
		}

		/// <deprecated> Since 3.1</deprecated>
		public virtual void  ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass)
		{
			// Each change-logging method repeats this guard: the first change after
			// ICompilerLog_setCurrentClass raises the modified count and later ones in the same
			// class do not. Example: three instrumentation points in one class add 1.
			logOperation("Inheritance Change: Superclass changed from " + originalSuperClass.getContainerAndPackageAndNameString() + " to " + newSuperClass.getContainerAndPackageAndNameString());
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logMemberReferenceChange(System.String originalMember, System.String newMember)
		{
			logOperation("Member reference change: references changed from " + originalMember + " to " + newMember);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName)
		{
			logOperation(method, lineNumber, "Inserted startup call to " + traceClassName.getContainerAndPackageAndNameString() + ".ProbeBuilderEntryPoint_initializeAgentShim()");
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, System.String originalClassName, System.String substituteClassName)
		{
			logOperation(method, lineNumber, "Substitute Class Allocation: " + originalClassName + " replaced by " + substituteClassName);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, System.String fullyQualifiedMethodName)
		{
			logOperation(method, lineNumber, "Instrumentation Point: call to static method " + fullyQualifiedMethodName);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, MethodTracer tracer)
		{
			System.String tracerClassName = tracer.getTracerClass().getContainerAndPackageAndNameString();
			logOperation(method, lineNumber, "inserted method tracer object allocation: " + tracerClassName);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logSubstituteResult(IModeledMethod method, System.String substituteMethod)
		{
			// Passing 0 meets the lineNumber >= 0 test, so the description reads "name:0".
			logOperation(method, 0, "substituted result with result of: " + substituteMethod);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, System.String notificationMethod)
		{
			logOperation(method, 0, "noticed constructor completion with: " + notificationMethod);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logNoticeObjectCreation(IModeledMethod method, System.String createdType, IClassName notificationClass)
		{
			logOperation(method, 0, "noticed creation of type " + createdType + " with class " + notificationClass.getContainerAndPackageAndNameString());
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, System.String fieldClass, System.String fieldName, IClassName notificationClass)
		{
			logOperation(method, 0, "noticed assignment of field " + fieldClass + "." + fieldName + " with class " + notificationClass.getContainerAndPackageAndNameString());
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logClassAlreadyInstrumented()
		{
			ICompilerLog_logMessage(kClassAlreadyInstrumentedMessage);
		}
		
		public virtual void  ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, System.String msg)
		{
			// Counts an error but does not mark the class as modified.
			logOperation(method, lineNumber, "Error: " + msg);
			fSummary.ISummaryInfo_addError();
		}
		
		/// <summary>
		/// Uses the fixed description "&lt; n/a &gt;" for operations that have no method.
		/// </summary>
		private void  logOperation(System.String message)
		{
			logOperation("< n/a >", message);
		}
		
		private void  logOperation(IModeledMethod method, int lineNumber, System.String message)
		{
			System.String methodName = "<Unknown>";
			if (method != null)
			{
				methodName = method.getMethodName().getNameString();
			}
			System.String lineNumberString = null;
			if (lineNumber >= 0)
			{
				lineNumberString = IntegerGlue.toString(lineNumber);
			}
			System.String desc = lineNumberString == null?methodName:methodName + ":" + lineNumberString;
			logOperation(desc, message);
		}

		/// <summary>
		/// A null desc prints the bare message, the same form ICompilerLog_logMessage uses.
		/// </summary>
		private void  doPrint(System.String desc, System.String message)
		{
			lock (getLoggingLock())
			{
				if (desc != null)
				{
					fLog.WriteLine(buildIndentation() + padPostfix(desc, kIndentation) + message);
				}
				else
				{
					fLog.WriteLine(message);
				}
			}
		}
		
		private void  doLogBorder(int length, char borderChar)
		{
			lock (getLoggingLock())
			{
				for (int ii = 0; ii < length; ii++)
				{
					fLog.Write(borderChar);
				}
				fLog.WriteLine();
			}
		}

		private void  logOperationWithAutoprobeSizeSet(int length, char borderChar)
		{
			count++;
			if (count >= kLogSizeCheckFrequency)
			{
				// only checking file for commit and roll, not bad to be off a little
				long size = file.length() / 1000;
				if (size >= fAutoProbeLogLimit)
				{
					lock(getLoggingLock())
					{
						fLog.Close();
					}
				}
				else
				{
					doLogBorder(length, borderChar);
					count = 0;
				}
			}
			else
			{
				doLogBorder(length, borderChar);
			}
		}
		
		private void  logOperationWithAutoprobeSizeSet(System.String desc, System.String message)
		{
			count++;
			if (count >= kLogSizeCheckFrequency)
			{
				// only checking file for commit and roll, not bad to be off a little
				long size = file.length() / 1000;
				if (size >= fAutoProbeLogLimit)
				{
					lock (getLoggingLock())
					{
						fLog.Close();
					}
				}
				else
				{
					doPrint(desc, message);
					count = 0;
				}
			}
			else
			{
				doPrint(desc, message);
			}
		}
		
		private void  logOperationWithAutoprobeSizeSet(System.String message)
		{
			logOperationWithAutoprobeSizeSet(null, message);
		}
		
		/// <summary>
		/// An operation line is the indentation, then desc fitted to kIndentation columns, then the
		/// message. Example: "run:12" has 6 characters and gets 29 spaces, so the message starts
		/// after 8 + 35 characters.
		/// </summary>
		private void  logOperation(System.String desc, System.String message)
		{
			if (fAutoProbeLogLimit > 0)
			{
				logOperationWithAutoprobeSizeSet(desc, message);
			}
			else
			{
				lock(getLoggingLock())
				{
					fLog.WriteLine(buildIndentation() + padPostfix(desc, kIndentation) + message);
				}
			}
		}

		//*********************** file processing settings ***********************
		public virtual void  ICompilerLog_logFileSettings(DGFileSettings fileSettings)
		{
			// Writes a '=' framed title, then one line saying whether non-bytecode items are
			// copied or skipped.
			ICompilerLog_logTitleMessage(kFileSettingsHeader);
			if (fileSettings.shouldCopyItems())
			{
				ICompilerLog_logMessage(kFileSettingsCopyItemsMessage);
			}
			else
			{
				ICompilerLog_logMessage(kFileSettingsSkipItemsMessage);
			}
		}

		//*********************** debug dump ***********************
		public virtual void  ICompilerLog_dumpFile(System.String context, System.String filename, ListGlue contents)
		{
			// Frames the dump with context, start and end lines and blank lines around it; each
			// entry is cast to a string and prefixed with "> ".
			ICompilerLog_logMessage("");
			ICompilerLog_logMessage(context);
			ICompilerLog_logMessage(kStartingFileDumpPrefix + filename);
			// A null list still writes the start and end lines with nothing between them.
			if (contents != null)
			{
				for (int ii = 0; ii < contents.size(); ii++)
				{
					ICompilerLog_logMessage(kFileDumpIndent + (System.String) contents.getValue(ii));
				}
			}
			ICompilerLog_logMessage(kEndingFileDumpPrefix + filename);
			ICompilerLog_logMessage("");
		}

		public virtual void  ICompilerLog_logInvalidSettings(System.String specifics)
		{
			ICompilerLog_logErrorMessage(kInvalidSettingsPrefix + specifics);
		}

		//*********************** other messages ***********************
		public virtual void  ICompilerLog_logTitleMessage(System.String message)
		{
			// Borders match the message length. Example: "Starting archive x.jar" has 22
			// characters, so 22 '=' characters go above and below it.
			logBorder(message.Length, kTitleCharacter);
			ICompilerLog_logMessage(message);
			logBorder(message.Length, kTitleCharacter);
		}
		
		public virtual void  ICompilerLog_logErrorMessage(System.String error)
		{
			logBorder(error.Length, kErrorCharacter);
			ICompilerLog_logMessage(error);
			logBorder(error.Length, kErrorCharacter);
		}
		
		private void  logBorder(int length, char borderChar)
		{
			if (fAutoProbeLogLimit > 0)
			{
				logOperationWithAutoprobeSizeSet(length, borderChar);
			}
			else
			{
				lock(getLoggingLock())
				{
					for (int ii = 0; ii < length; ii++)
					{
						fLog.Write(borderChar);
					}
					fLog.WriteLine();
				}
			}
		}

		public virtual void  ICompilerLog_logMessage(System.String message)
		{
			// Messages are written as they are, with no indentation or description column, unlike
			// operation lines.
			if (fAutoProbeLogLimit > 0)
			{
				logOperationWithAutoprobeSizeSet(message);
			}
			else
			{
				lock (getLoggingLock())
				{
					fLog.WriteLine(message);
				}
			}
		}

		//*********************** debug dump ***********************
		public virtual void  ICompilerLog_logException(System.Exception e)
		{
			ICompilerLog_logException(null, e);
		}

		public virtual void  ICompilerLog_logException(System.String context, System.Exception e)
		{
			// The lock spans the framed message and the stack trace so they stay together; Monitor
			// locks are reentrant, so the nested locking in the calls below does not block.
			lock (getLoggingLock())
			{
				if (context == null)
				{
                    // This literal equals kExceptionWithoutContextPrefix followed by
                    // kMessageSeparator.
                    ICompilerLog_logErrorMessage("A problem occurred: " + e.Message);
				}
				else
				{
                    ICompilerLog_logErrorMessage(kExceptionWithContextPrefix + context + kMessageSeparator + e.Message);
				}
				
                SupportClass.WriteStackTrace(e, fLog);
				// Every logged exception adds one to the error count.
				fSummary.ISummaryInfo_addError();
			}
		}
		//*********************** ICompilerLog ***********************

		public virtual void  ICompilerLog_close()
		{
			// The summary and footer are written before the writer closes, all under one lock so
			// no other line lands between them.
			lock(getLoggingLock())
			{
				logSummary();
				logFooter();
                fLog.Close();
			}
		}

		//*********************** log writing ***********************
		
		private void  logSummary()
		{
			ICompilerLog_logMessage("");
			ICompilerLog_logMessage(kSummaryHeader);
			ICompilerLog_logMessage(kSummaryNumClassesPrefix + fSummary.ISummaryInfo_getNumClasses());
			ICompilerLog_logMessage(kSummaryNumModifiedClassesPrefix + fSummary.ISummaryInfo_getNumModifiedClasses());
			ICompilerLog_logMessage(kSummaryNumSkippedClassesPrefix + fSummary.ISummaryInfo_getNumSkippedClasses());
			ICompilerLog_logMessage(kSummaryNumArchivesPrefix + fSummary.ISummaryInfo_getNumArchives());
			ICompilerLog_logMessage(kSummaryNumCopiedFilesPrefix + fSummary.ISummaryInfo_getNumCopiedFiles());
			ICompilerLog_logMessage(kSummaryNumSkippedFilesPrefix + fSummary.ISummaryInfo_getNumSkippedFiles());
			ICompilerLog_logMessage(kSummaryNumErrorsPrefix + fSummary.ISummaryInfo_getNumErrors());
			ICompilerLog_logMessage("");
		}
		
		private void  logFooter()
		{
			ICompilerLog_logMessage("Log closed at: " + DateTime.Now.ToString ("r"));
		}

		private IStringLocalizer getStringLocalizer()
		{
			return fStringLocalizer;
		}

		private IModuleFeedbackChannel getModuleFeedback()
		{
			return fModuleFeedback;
		}

		public virtual void  INameChangeListener_nameChanged(System.String newAgentName)
		{
			// The entire swap runs under the logging lock, so no write can reach the writer while
			// it is closed or being replaced.
			lock(getLoggingLock())
			{
				// Without both names there is nothing to derive or rename, so the change is
				// ignored.
				if (fBaseName != null && fFullName != null)
				{
					System.String newFullName = LogFileUtilities.appendIdentifierToLogFileName(fBaseName, newAgentName);
					// An unchanged name leaves the open writer in place.
					if (fFullName.Equals(newFullName))
						return ;
					
					// The writer is closed before renaming so the file is not held open during the
					// move.
					fLog.Close();
					bool logRenamed = LogFileUtilities.renameLogFile(fFullName, newFullName, false, LogFileUtilities.kMaxRenameAppendFileLengthInBytes);

					FileStream out_Renamed = null;
					// If the renamed file cannot be opened, this is handled like a failed rename
					// and logging falls back to the old name.
					if (logRenamed)
					{
						try
						{
							out_Renamed = FileGlue.newFileOutputStream(newFullName, true);
						}
						catch (FileNotFoundException fe)
						{
							logRenamed = false;
							getModuleFeedback().verbose(fe);
						}
					}
					
					if (logRenamed)
					{
						// Reports the rename, adopts the new name and continues writing to the
						// renamed file with the configured encoding.
						if (fAutoProbeLogLimit <= 0)
						{
                            getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Renamed", new object[]{fApplicationName, fFullName, newFullName}));
							fFullName = newFullName;

                            fLog = createPrintWriterForEncoding(fEncoding, out_Renamed);
                            return;
						}
						else
						{
                            getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Renamed", new object[]{fApplicationName, fFullName, newFullName}));
							fFullName = newFullName;
							try
							{
								fLog = createPrintWriterWithFile(fFullName, out_Renamed);
                                return;
							}
							catch (FileNotFoundException e)
							{
                                getModuleFeedback().error("File Not Found", e);
								fLog = createPrintWriterForEncoding(fEncoding, out_Renamed);
                                return;
							}
						}
					}
                    // Reached only when the rename or reopening failed: reports it and reopens the
                    // log under its old name.
                    getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Renaming_Failed", new object[]{fApplicationName, fFullName, newFullName}));

                    try
                    {
                        if (fAutoProbeLogLimit <= 0)
                        {
							out_Renamed = FileGlue.newFileOutputStream(fFullName, true);
                            fLog = createPrintWriterForEncoding(fEncoding, out_Renamed);
                        }
                        else
                        {
                            fLog = createPrintWriterWithFile(fFullName, out_Renamed);
                        }
                        return;
                    }
                    catch (FileNotFoundException e)
                    {
                        getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Unable_To_Open_Log_File", new object[]{fApplicationName, fFullName, e.Message}));
                        getModuleFeedback().verbose(e);
                        // If even the old name cannot be opened, output goes to a null stream so
                        // later logging calls still have a writer.
                        fLog = new PrintWriterGlue(NullOutputStream.newNullOutputStream());
                        return;
                    }
				}
			}
		}

		private System.String buildIndentation()
		{
			// Eight spaces by default, or a single tab when fUseTabSeparator is set.
			System.String indentation = "        ";
			if (fUseTabSeparator)
			{
				indentation = "\t";
			}
			return indentation;
		}

		private System.String padPostfix(System.String string_Renamed, int desired_length)
		{
			// In tab mode the description is followed by a tab instead of being padded to a fixed
			// width.
			if (fUseTabSeparator)
			{
				return (string_Renamed + "\t");
			}
			else
			{
				return staticPadPostfix(string_Renamed, desired_length);
			}
		}

		/// <summary>
		/// Always returns exactly desired_length characters. Too long: ".." plus the last
		/// desired_length - 3 characters plus a space; e.g. a 40-character string with width 35
		/// keeps its last 32 characters. Short: padded with spaces on the right.
		/// </summary>
		public static System.String staticPadPostfix(System.String string_Renamed, int desired_length)
		{
			if (string_Renamed.Length >= desired_length)
			{
				// desired_length must be at least 3, or the Substring start lies past the end of
				// the string.
				return ".." + string_Renamed.Substring(string_Renamed.Length - desired_length + 3) + " ";
			}

			// The pad length equals the shortfall; e.g. 6 characters at width 35 get 29 spaces.
			char[] spaceString = new char[desired_length - string_Renamed.Length];
			for (int i = 0; i < spaceString.Length; i++)
			{
				spaceString[i] = ' ';
			}
			
			return string_Renamed + new System.String(spaceString);
		}
		
		// feature methods
		public virtual void  ICompilerLog_logClassTraced(System.String className)
		{
			// no-op
		}

		// "force" a flush
		public virtual void  ICompilerLog_suggestFlush()
		{
			// no-op
		}

		public virtual void  ICompilerLog_logMethodCalls(IModeledMethod method, ListGlue methodCalls)
		{
			// Writes only the method name and fixed text; the methodCalls list is not printed and
			// no counter changes.
			logOperation(method, 0, "not modified: ");
		}

		public virtual void  ICompilerLog_logMethodTraced(IModeledMethod method)
		{
			// Logging a traced method marks the current class as modified, once per class like the
			// other change methods.
			logOperation(method, 0, "modified");

			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logDetails(CompilerLogDetails details)
		{
			// no-op
		}

		public virtual bool ICompilerLog_isLogDynamicInstrEnabled()
		{
			// Always false in this class.
			return false;
		}

		public virtual void  ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass)
		{
			// Only stores the reference; nothing is written until ICompilerLog_logLastMutatedClass
			// is called.
			fLastMutatedClass = mutatedClass;
		}
		
		public virtual void  ICompilerLog_logLastMutatedClass()
		{
			// Does nothing when no class has been saved.
			if (fLastMutatedClass != null)
			{
				fLastMutatedClass.debugDump(fLog);
			}
		}
		
		/// <summary>
		/// Empty class whose instances serve only as monitors for lock statements.
		/// </summary>
		private sealed class Lock
		{
			public Lock()
			{
			}
		}


	}
}
