using com.melsabex.diagnos.cmp.batch;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.text;
namespace com.melsabex.diagnos.cmp.log{
	
	
	/// <summary>
	/// Writes one instrumentation log. Entries about a class or method are padded to a fixed
	/// 35-character column. Title lines are framed by '=' borders and error lines by '*' borders.
	/// When the agent name changes, it can switch to a log file carrying the new name.
	/// </summary>
	public class DGCompilerLog:ICompilerLog, INameChangeListener{
		private const System.String kProcessingClassPrefix = "Processing class ";
		private const System.String kSkippingClassPrefix = "Skipping class ";
		private const System.String kSkippingBootstrapClassPrefix = "Skipping bootstrap class ";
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
		private const System.String kFileDumpIndent = "> ";
		private const System.String kEndingFileDumpPrefix = "Finished file dump for ";
		private const System.String kInvalidSettingsPrefix = "Unable to instrument.  Invalid settings provided: ";
		private const System.String kExceptionWithoutContextPrefix = "A problem occurred";
		private const System.String kExceptionWithContextPrefix = "A problem occurred while processing ";
		private const System.String kMessageSeparator = ": ";
		private const System.String kSummaryHeader = "Results Summary:";
		private const System.String kSummaryNumClassesPrefix = "\tTotal Classes Encountered:     ";
		private const System.String kSummaryNumModifiedClassesPrefix = "\tTotal Classes Modified:        ";
		private const System.String kSummaryNumSkippedClassesPrefix = "\tTotal Classes Skipped:         ";
		private const System.String kSummaryNumArchivesPrefix = "\tTotal Number Of Archives:      ";
		private const System.String kSummaryNumCopiedFilesPrefix = "\tTotal Number Of Files Copied:  ";
		private const System.String kSummaryNumSkippedFilesPrefix = "\tTotal Number Of Files Skipped: ";
		private const System.String kSummaryNumErrorsPrefix = "\tTotal Number Of Errors:        ";
		private const char kTitleCharacter = '=';
		private const char kErrorCharacter = '*';
		/// <summary>
		/// With a positive size limit, the file size is checked once every 100 writes rather than
		/// on every write.
		/// </summary>
		private const int kLogSizeCheckFrequency = 100;
		private const int kIndentation = 35;
		private sealed class Lock{
			public Lock(){
			}
		}
		/// <summary>
		/// Every write to fLog happens under this object, so lines from different threads never
		/// interleave. C# lock is reentrant, so a method that already holds it (close,
		/// logException) can call other logging methods that take it again.
		/// </summary>
		private DGCompilerLog.Lock fLoggingLock;
		private System.String fEncoding;
		private PrintWriterGlue fLog;
		private System.String fPath;
		private FileGlue file;
		private com.melsabex.util.text.IStringLocalizer fStringLocalizer = null;
		private com.melsabex.util.feedback.IModuleFeedbackChannel fModuleFeedback = null;
		private System.String fApplicationName = null;
		private System.String fFullName = null;
		private System.String fBaseName = null;
		private DGSummaryInfo fSummary;
		private bool fCurrentClassModified;
		private FileGlue[] fCreatedDirs;
		
		private bool fUseTabSeparator = false;
		
		//Is set when the last mutation is to be logged
		private IModeledClass fLastMutatedClass = null;
		
		/// <summary>
		/// A value of zero or less turns off the size-limited write path. Any positive value is
		/// compared with the file length in thousands of bytes.
		/// </summary>
		private int fAutoProbeLogLimit = - 1;
		private void  InitBlock(){
			fLoggingLock = new Lock();
		}
		
		public DGCompilerLog(FileGlue file, System.String applicationName, com.melsabex.util.text.IStringLocalizer localizer, com.melsabex.util.feedback.IModuleFeedbackChannel feedback){
			InitBlock();
			initialize(file.ToString(), file.ToString(), safeMakeOutputStream(file.ToString()), applicationName, localizer, feedback);
		}
		
		public DGCompilerLog(System.String fullName, System.String baseName, System.IO.Stream out_Renamed, System.String applicationName, com.melsabex.util.text.IStringLocalizer localizer, com.melsabex.util.feedback.IModuleFeedbackChannel feedback){
			InitBlock();
			initialize(fullName, baseName, out_Renamed, applicationName, localizer, feedback);
		}
		
		public DGCompilerLog(System.String fullName, System.String baseName, System.IO.Stream out_Renamed, System.String path, System.String applicationName, com.melsabex.util.text.IStringLocalizer localizer, com.melsabex.util.feedback.IModuleFeedbackChannel feedback){
			InitBlock();
			initialize(fullName, baseName, out_Renamed, applicationName, localizer, feedback);
			fPath = path;
		}
		
		public DGCompilerLog(System.String fullName, System.IO.Stream out_Renamed, System.String applicationName, com.melsabex.util.text.IStringLocalizer localizer, com.melsabex.util.feedback.IModuleFeedbackChannel feedback){
			InitBlock();
			initialize(fullName, fullName, out_Renamed, applicationName, localizer, feedback);
		}
		/// <summary>
		/// Shared by all constructors. The writer has to exist before anything is logged, and the
		/// summary counters start from zero.
		/// </summary>
		private void  initialize(System.String fullName, System.String baseName, System.IO.Stream out_Renamed, System.String applicationName, com.melsabex.util.text.IStringLocalizer localizer, com.melsabex.util.feedback.IModuleFeedbackChannel feedback){
			fApplicationName = applicationName;
			fStringLocalizer = localizer;
			fModuleFeedback = feedback;
			fLastMutatedClass = null;
			
			// The product-specific encoding property takes priority. A null or empty value falls
			// back to the platform's file.encoding property.
			fEncoding = SystemGlue.getProperty("com.melsabex.introscope.default.encoding");
			if (fEncoding == null || "".Equals(fEncoding))
			{
				fEncoding = SystemGlue.getProperty("file.encoding");
			}
			// The writer is built before the lock is taken. Only the assignment to fLog needs to
			// be atomic with respect to other writers.
			PrintWriterGlue a_fLog = createPrintWriterForEncoding(fEncoding, out_Renamed);
			Lock tempLock = getLoggingLock();
			//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
			lock (tempLock)
			{
				fLog = a_fLog;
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
		private PrintWriterGlue createPrintWriterWithFile(System.String fullName, System.IO.Stream out_Renamed)
		{
			PrintWriterGlue result = null;
			result = createPrintWriterForEncoding(fEncoding, out_Renamed);
			return result;
		}
		/// <summary>
		/// An empty or null encoding uses the writer's default. An encoding the runtime rejects
		/// with NotSupportedException or ArgumentException also uses the default: the stack trace
		/// goes to stderr instead of failing construction. The parameter shadows the field of the
		/// same name.
		/// </summary>
		private PrintWriterGlue createPrintWriterForEncoding(System.String fEncoding, System.IO.Stream out_Renamed)
		{
			try
			{
				if (fEncoding == null || "".Equals(fEncoding))
				{
					return new PrintWriterGlue(out_Renamed, true);
				}
				else
				{
					return new PrintWriterGlue(new System.IO.StreamWriter(out_Renamed,System.Text.Encoding.GetEncoding(fEncoding)),true);
				}
			}
			catch (System.NotSupportedException e)
			{
				SupportClass.WriteStackTrace(e, System.Console.Error);
				return new PrintWriterGlue(out_Renamed, true);
			}
			catch (System.ArgumentException e)
			{
				SupportClass.WriteStackTrace(e, System.Console.Error);
				return new PrintWriterGlue(out_Renamed, true);
			}
		}
		private Lock getLoggingLock()
		{
			return fLoggingLock;
		}
		//UPGRADE_NOTE: Access modifier of this method was changed from 'private' to 'protected internal' because it can be overridden by a subclass. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1043"'
		protected internal virtual System.IO.Stream safeMakeOutputStream(System.String fileName)
		{
			FileGlue file = safeMakeFile(fileName);
			return new System.IO.BufferedStream(new System.IO.FileStream(file.getAbsolutePath(), System.IO.FileMode.Create));
		}
		//UPGRADE_NOTE: Access modifier of this method was changed from 'private' to 'protected internal' because it can be overridden by a subclass. 'ms-help://MS.VSCC.2003/commoner/redir/redirect.htm?keyword="jlca1043"'
		protected internal virtual FileGlue safeMakeFile(System.String fileName){
			FileGlue file = ExtendedFile.getCanonicalFile(fileName);
			System.String parent = file.getParent();
			if (parent != null){
				ExtendedFile extFile = new ExtendedFile(parent);
				if (!extFile.exists()){
					// Recorded before makeDirectories runs. Afterwards every level would exist and
					// the list would come out empty.
					fCreatedDirs = missingDirs(extFile.getFile());
					extFile.makeDirectories();
				}
			}
			fPath = file.getAbsolutePath();
			return file;
		}
		/// <summary>
		/// Walks upward from path and collects each level that does not exist. The deepest
		/// directory comes first, then its parents in turn, stopping at the first existing
		/// ancestor.
		/// </summary>
		private FileGlue[] missingDirs(FileGlue path){
			VectorGlue missing = new VectorGlue();
			while (path != null && !path.exists()){
				missing.add(path);
				System.String parent = path.getParent();
				path = new FileGlue(parent);
			}
			FileGlue[] results = new FileGlue[missing.size()];
			missing.copyInto(results);
			return results;
		}
		
		/// <summary>
		/// Null unless safeMakeFile actually had to create a parent directory.
		/// </summary>
		public virtual FileGlue[] getCreatedDirectories()
		{
			return fCreatedDirs;
		}
		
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
			ICompilerLog_logMessage("Log opened at " + System.DateTime.Now.ToString("r"));
			ICompilerLog_logMessage(copyrightString);
			ICompilerLog_logMessage("==================================================================");
		}
		/// <summary>
		/// A skipped bootstrap class is counted both as encountered and as skipped, which keeps the
		/// totals consistent with the summary.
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
		public virtual void  ICompilerLog_logSkippedClassForFlag(System.String flagName)
		{
			logOperation(kSkippingClassForFlagPrefix + flagName);
		}
		public virtual void  ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName){
			ICompilerLog_logMessage(kSkippingMethodPrefix + className.getContainerAndPackageAndNameString() + kSkippingMethodClassSeparator + methodName.getNameAndSignatureString());
		}
		
		/// <summary>
		/// Starts a new class. The per-class modified flag is reset here, so each class adds at
		/// most one to the modified-class count.
		/// </summary>
		public virtual void  ICompilerLog_setCurrentClass(IClassName className){
			ICompilerLog_logMessage(kProcessingClassPrefix + className.getContainerAndPackageAndNameString());
			fSummary.ISummaryInfo_addClass();
			fCurrentClassModified = false;
		}
		
		public virtual void  ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName){
			ICompilerLog_logMessage(kProcessingMethodPrefix + className.getContainerAndPackageAndNameString() + kProcessingMethodClassSeparator + methodName.getNameAndSignatureString());
		}
		
		/// <summary>
		/// Counts only the skip. The class is expected to have been counted as encountered through
		/// setCurrentClass already.
		/// </summary>
		public virtual void  ICompilerLog_setSkippedClass(IClassName className){
			ICompilerLog_logMessage(kSkippingClassPrefix + className.getContainerAndPackageAndNameString());
			fSummary.ISummaryInfo_addSkippedClass();
		}
		
		public virtual void  ICompilerLog_setCopiedFile(System.String filename){
			ICompilerLog_logMessage(kCopyingFilePrefix + filename);
			fSummary.ISummaryInfo_addCopiedFile();
		}
		
		public virtual void  ICompilerLog_setSkippedFile(System.String filename){
			ICompilerLog_logMessage(kSkippingFilePrefix + filename);
			fSummary.ISummaryInfo_addSkippedFile();
		}
		
		/// <summary>
		/// The blank line comes before the title, so the archive block is visually separated from
		/// the preceding entries.
		/// </summary>
		public virtual void  ICompilerLog_startArchive(System.String archive){
			ICompilerLog_logMessage("");
			ICompilerLog_logTitleMessage(kStartingArchive + archive);
			fSummary.ISummaryInfo_addArchive();
		}
		/// <summary>
		/// Order mirrors startArchive: the title comes first, then a blank line.
		/// </summary>
		public virtual void  ICompilerLog_finishArchive(System.String archive){
			ICompilerLog_logTitleMessage(kFinishedArchive + archive);
			ICompilerLog_logMessage("");
		}
		
		public virtual void  ICompilerLog_startDirectory(System.String directory){
			ICompilerLog_logMessage("");
			ICompilerLog_logTitleMessage(kStartingDirectory + directory);
		}
		public virtual void  ICompilerLog_finishDirectory(System.String directory){
			ICompilerLog_logTitleMessage(kFinishedDirectory + directory);
			ICompilerLog_logMessage("");
		}
		
		public virtual void  ICompilerLog_finishAborted(System.String element){
			ICompilerLog_logErrorMessage(kAbortedMessage + element);
		}
		
		public virtual void  ICompilerLog_finishException(System.String element){
			ICompilerLog_logErrorMessage(kErrorMessage + element);
			ICompilerLog_logMessage("");
		}
		/// <summary>
		/// This and the other change-logging methods below share one rule: the first change in the
		/// current class bumps the modified count and sets the flag, and later changes in the same
		/// class do not count again.
		/// </summary>
		public virtual void  ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass){
			logOperation("Inheritance Change: Superclass changed from " + originalSuperClass.getContainerAndPackageAndNameString() + " to " + newSuperClass.getContainerAndPackageAndNameString());
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		public virtual void  ICompilerLog_logMemberReferenceChange(System.String originalMember, System.String newMember){
			logOperation("Member reference change: references changed from " + originalMember + " to " + newMember);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		public virtual void  ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName){
			logOperation(method, lineNumber, "Inserted startup call to " + traceClassName.getContainerAndPackageAndNameString() + ".ProbeBuilderEntryPoint_initializeAgentShim()");
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		public virtual void  ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, System.String originalClassName, System.String substituteClassName){
			logOperation(method, lineNumber, "Substitute Class Allocation: " + originalClassName + " replaced by " + substituteClassName);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		public virtual void  ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, System.String fullyQualifiedMethodName){
			logOperation(method, lineNumber, "Instrumentation Point: call to static method " + fullyQualifiedMethodName);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		public virtual void  ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, com.melsabex.diagnos.cmp.tracer.MethodTracer tracer){
			System.String tracerClassName = tracer.getTracerClass().getContainerAndPackageAndNameString();
			logOperation(method, lineNumber, "inserted method tracer object allocation: " + tracerClassName);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logSubstituteResult(IModeledMethod method, System.String substituteMethod){
			// Line number 0 is passed, so the entry shows ":0" instead of omitting the line part.
			logOperation(method, 0, "substituted result with result of: " + substituteMethod);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, System.String notificationMethod){
			logOperation(method, 0, "noticed constructor completion with: " + notificationMethod);
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logNoticeObjectCreation(IModeledMethod method, System.String createdType, IClassName notificationClass){
			logOperation(method, 0, "noticed creation of type " + createdType + " with class " + notificationClass.getContainerAndPackageAndNameString());
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		public virtual void  ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, System.String fieldClass, System.String fieldName, IClassName notificationClass){
			logOperation(method, 0, "noticed assignment of field " + fieldClass + "." + fieldName + " with class " + notificationClass.getContainerAndPackageAndNameString());
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void  ICompilerLog_logClassAlreadyInstrumented(){
			ICompilerLog_logMessage(kClassAlreadyInstrumentedMessage);
		}
		/// <summary>
		/// Counts toward the error total but does not reset or touch the per-class modified flag.
		/// </summary>
		public virtual void  ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, System.String msg){
			logOperation(method, lineNumber, "Error: " + msg);
			fSummary.ISummaryInfo_addError();
		}
		/// <summary>
		/// Operations with no method context use the placeholder "&lt; n/a &gt;" in the description
		/// column.
		/// </summary>
		private void  logOperation(System.String message){
			logOperation("< n/a >", message);
		}
		
		/// <summary>
		/// Builds the description column as method name plus line. A null method becomes
		/// "&lt;Unknown&gt;". A negative line is omitted. For example, method "run" at line 12
		/// gives "run:12", while line -1 gives just "run".
		/// </summary>
		private void  logOperation(IModeledMethod method, int lineNumber, System.String message){
			System.String rawMethodName = "<Unknown>";
			if (method != null){
				rawMethodName = method.getMethodName().getNameString();
			}
			System.String rawLineNumber = null;
			if (lineNumber >= 0)
			{
				rawLineNumber = IntegerGlue.toString(lineNumber);
			}
			System.String desc = (rawLineNumber == null) ? rawMethodName : rawMethodName + ":" + rawLineNumber;
			logOperation(desc, message);
		}

		/// <summary>
		/// A null desc prints the bare message without indentation or padding. This is used for
		/// plain messages on the size-limited path.
		/// </summary>
		private void  doPrint(System.String desc, System.String message)
		{
			Lock tempLock = getLoggingLock();
			//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
			lock (tempLock)
			{
            if (desc != null)
                fLog.WriteLine(buildIndentation() + padPostfix(desc, kIndentation) + message);

            else
                fLog.WriteLine(message);

			}
		}
		
		private void  doLogBorder(int length, char borderChar)
		{
			int i;
			Lock tempLock = getLoggingLock();
			//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
			lock (tempLock)
			{
				for (i = 0; i < length; i++)
				{
					fLog.Write(borderChar);
				}
				fLog.WriteLine();
			}
		}
		
		/// <summary>
		/// Size-limited border writer. On the 100th call it checks the file length. If length/1000
		/// reaches the limit, the log is closed and the border is not written. Otherwise the border
		/// is written and the counter restarts.
		/// </summary>
		private void  logOperationWithAutoprobeSizeSet(int length, char borderChar)
		{	
			count++;
			if (count >= kLogSizeCheckFrequency)
			{
				long fileLength = file.length();
				if (fileLength / 1000L >= fAutoProbeLogLimit)
				{
					Lock tempLock = getLoggingLock();
					//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
					lock (tempLock)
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
		
		/// <summary>
		/// Same size check as the border variant, applied to a line of text.
		/// </summary>
		private void  logOperationWithAutoprobeSizeSet(System.String desc, System.String message)
		{	
			count++;
			if (count >= kLogSizeCheckFrequency)
			{
				long fileLength = file.length();
				if (fileLength / 1000L >= fAutoProbeLogLimit)
				{
					Lock tempLock = getLoggingLock();
					//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
					lock (tempLock)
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
		/// Static, so the write counter is shared by every instance of this class rather than kept
		/// per log.
		/// </summary>
		private static int count;
		
		/// <summary>
		/// Indented entry: indentation, then the description padded to kIndentation, then the
		/// message.
		/// </summary>
		private void  logOperation(System.String desc, System.String message)
		{
			if (fAutoProbeLogLimit > 0)
			{
				logOperationWithAutoprobeSizeSet(desc, message);
			}
			else
			{
				Lock tempLock = getLoggingLock();
				//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
				lock (tempLock)
				{
					fLog.WriteLine(buildIndentation() + padPostfix(desc, kIndentation) + message);
				}
			}
		}
		
		public virtual void  ICompilerLog_logFileSettings(DGFileSettings fileSettings)
		{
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
		
		/// <summary>
		/// A null contents list still produces the start and end markers, with nothing in between.
		/// Each element is cast to string, so the list must contain strings.
		/// </summary>
		public virtual void  ICompilerLog_dumpFile(System.String context, System.String filename, ListGlue contents)
		{
			ICompilerLog_logMessage("");
			ICompilerLog_logMessage(context);
			ICompilerLog_logMessage(kStartingFileDumpPrefix + filename);
			if (contents != null)
			{
				for (int i = 0; i < contents.size(); i++)
				{
					ICompilerLog_logMessage(kFileDumpIndent + ((System.String) contents.getValue(i)));
				}
			}
			ICompilerLog_logMessage(kEndingFileDumpPrefix + filename);
			ICompilerLog_logMessage("");
		}
		
		public virtual void  ICompilerLog_logInvalidSettings(System.String specifics)
		{
			ICompilerLog_logErrorMessage(kInvalidSettingsPrefix + specifics);
		}
		
		/// <summary>
		/// Border length equals the message length, so the frame matches the text width exactly.
		/// For example, a 20-character title gets two rows of 20 '=' characters.
		/// </summary>
		public virtual void  ICompilerLog_logTitleMessage(System.String message)
		{
			logBorder(message.Length, '=');
			ICompilerLog_logMessage(message);
			logBorder(message.Length, '=');
		}
		
		public virtual void  ICompilerLog_logErrorMessage(System.String error)
		{
			logBorder(error.Length, '*');
			ICompilerLog_logMessage(error);
			logBorder(error.Length, '*');
		}
		
		/// <summary>
		/// Repeats the borderChar length times and ends the line. A length of zero produces an
		/// empty line.
		/// </summary>
		private void  logBorder(int length, char borderChar)
		{
			int i;
			if (fAutoProbeLogLimit > 0)
			{
				logOperationWithAutoprobeSizeSet(length, borderChar);
			}
			else
			{
				Lock tempLock = getLoggingLock();
				//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
				lock (tempLock)
				{
					for (i = 0; i < length; i++)
					{
						fLog.Write(borderChar);
					}
					fLog.WriteLine();
				}
			}
		}
		
		public virtual void  ICompilerLog_logMessage(System.String message)
		{
			if (fAutoProbeLogLimit > 0)
			{
				logOperationWithAutoprobeSizeSet(message);
			}
			else
			{
				Lock tempLock = getLoggingLock();
				//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
				lock (tempLock)
				{
					fLog.WriteLine(message);
				}
			}
		}
		
		public virtual void  ICompilerLog_logException(System.Exception e)
		{
			ICompilerLog_logException(null, e);
		}
		
		/// <summary>
		/// The lock is held across the error text, the stack trace and the counter update, so a
		/// concurrent entry cannot land between them. A null context uses the shorter prefix
		/// without any location.
		/// </summary>
		public virtual void  ICompilerLog_logException(System.String context, System.Exception e)
		{
			
			Lock tempLock = getLoggingLock();
			//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
			lock (tempLock)
			{
            if (context == null)
                ICompilerLog_logErrorMessage("A problem occurred: " + e.Message);

            else
                ICompilerLog_logErrorMessage(kExceptionWithContextPrefix + context + kMessageSeparator +
                                             e.Message);

            SupportClass.WriteStackTrace(e, fLog);
            fSummary.ISummaryInfo_addError();

       		}
		}
		
		
		

		/// <summary>
		/// The summary and footer must be written before the writer is closed. Everything runs
		/// under one lock, so no other entry can slip in after the summary.
		/// </summary>
		public virtual void  ICompilerLog_close(){
			Lock tempLock = getLoggingLock();
			//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
			lock (tempLock)
			{
				logSummary();
				logFooter();
				fLog.Close();
			}
		}
		/// <summary>
		/// Counters are read here at close time, so they reflect everything logged up to this
		/// point.
		/// </summary>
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
			ICompilerLog_logMessage("Log closed at: " + System.DateTime.Now.ToString("r"));
		}
		
		private IStringLocalizer getStringLocalizer()
		{
			return fStringLocalizer;
		}
		
		private IModuleFeedbackChannel getModuleFeedback()
		{
			return fModuleFeedback;
		}
		
		/// <summary>
		/// Switches to a file named from the base name and the new agent name. Nothing happens when
		/// either stored name is null or the computed name equals the current one. The whole switch
		/// runs under the logging lock, so no write can reach a closed writer.
		/// </summary>
		public virtual void  INameChangeListener_nameChanged(System.String newAgentName)
		{
			Lock tempLock = getLoggingLock();
			//UPGRADE_WARNING: Locked statement was changed to use .NET synchronization constructs.
			lock (tempLock)
			{
				if (fBaseName != null && fFullName != null)
				{
					System.String newFullName = LogFileUtilities.appendIdentifierToLogFileName(fBaseName, newAgentName);
					if (fFullName.Equals(newFullName))
					{
						return ;
					}
					// The writer has to be closed before the rename, so the file is not held open
					// while it is moved.
					fLog.Close();
					bool renameSuccess = LogFileUtilities.renameLogFile(fFullName, newFullName, false, LogFileUtilities.kMaxRenameAppendFileLengthInBytes);
					System.IO.FileStream outStream = null;
					if (renameSuccess)
					{
						try
						{
							// Opened in append mode, so the renamed file's existing contents are
							// kept. If the open fails, the code falls through to the failure
							// branch and reopens the old name instead.
							outStream = FileGlue.newFileOutputStream(newFullName, true);
						}
						catch (System.IO.FileNotFoundException e)
						{
							renameSuccess = false;
							getModuleFeedback().verbose(e);
						}
					}
					if (renameSuccess)
					{
						if (fAutoProbeLogLimit <= 0)
						       {
							getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Renamed", fApplicationName, fFullName, newFullName));
							fFullName = newFullName;
							// fFullName is updated only after a successful rename and open, so a
							// later call compares against the name actually in use.
							fLog = createPrintWriterForEncoding(fEncoding, outStream);
						}
						else
						{
							getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Renamed", fApplicationName, fFullName, newFullName));
							fFullName = newFullName;
							try
							{
								fLog = createPrintWriterWithFile(fFullName, outStream);
							}
							catch (System.IO.FileNotFoundException e)
							{
								getModuleFeedback().error("File Not Found", e);
								fLog = createPrintWriterForEncoding(fEncoding, outStream);
							}
						}
					}
					else
					{
						// Warn that the name could not be changed and the old name will be used....   even if can't open
						getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Renaming_Failed", fApplicationName, fFullName, newFullName));
						try
						{
							if (fAutoProbeLogLimit <= 0)
							{
								outStream = FileGlue.newFileOutputStream(fFullName, true);
								fLog = createPrintWriterForEncoding(fEncoding, outStream);
							}
							else
							{
								fLog = createPrintWriterWithFile(fFullName, outStream);
							}
						}
						catch (System.IO.FileNotFoundException e)
						{
							getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Diagnos_Log_File_Unable_To_Open_Log_File", fApplicationName, fFullName, e.Message));
							getModuleFeedback().verbose(e);
							// If even the old file cannot be opened, output goes to a null stream.
							// Later writes then still succeed but are discarded.
							fLog = new PrintWriterGlue(NullOutputStream.newNullOutputStream());
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Eight spaces, or a single tab when tab-separated output is selected.
		/// </summary>
		private System.String buildIndentation()
		{
			System.String indent = "        ";
			if (fUseTabSeparator)
			{
				indent = "\t";
			}
			
			return indent;
		}

      /// <summary>
      /// In tab mode the description is followed by a tab and never truncated. Otherwise it is
      /// padded or trimmed to a fixed width.
      /// </summary>
      private System.String padPostfix(System.String string_Renamed, int desired_length){
			if (fUseTabSeparator)
			{
				return string_Renamed + "\t";
			}
			else
			{
				return staticPadPostfix(string_Renamed, desired_length);
			}
        }

		/// <summary>
		/// The result is always exactly desired_length characters. A shorter string is padded with
		/// spaces: with width 35, "run:12" (6 characters) gets 29 spaces. A string at or over the
		/// width keeps its last desired_length-3 characters, prefixed by ".." and followed by one
		/// space: a 40-character name becomes ".." + its last 32 characters + " ", which is 35 in
		/// total.
		/// </summary>
		public static System.String staticPadPostfix(System.String string_Renamed, int desired_length)
		{
			if (string_Renamed.Length >= desired_length)
			{
				return ".." + string_Renamed.Substring(string_Renamed.Length - desired_length + 3) + " ";
			}
			
			char[] filler = new char[desired_length - string_Renamed.Length];
			for (int i = 0; i < filler.Length; i++)
			{
				filler[i] = ' ';
			}
			
			return string_Renamed + new System.String(filler);
		}


		//NOOP.  Not needed in CE.
		public virtual void  ICompilerLog_logClassTraced(System.String className)
		{
		}

		//NOOP.  Not needed in CE.
		public virtual void  ICompilerLog_suggestFlush()
		{
		}

		/// <summary>
		/// methodCalls is not written out. Only the method name and ":0" appear, and the modified
		/// count is not changed.
		/// </summary>
		public virtual void  ICompilerLog_logMethodCalls(IModeledMethod method, ListGlue methodCalls)
		{
			logOperation(method, 0, "not modified: ");
		}
		
		/// <summary>
		/// Counts the class as modified once, like the other change-logging methods.
		/// </summary>
		public virtual void  ICompilerLog_logMethodTraced(IModeledMethod method)
		{
			logOperation(method, 0, "modified");
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}
		
		//NOOP.  Not needed in CE.
		public virtual void  ICompilerLog_logDetails(CompilerLogDetails details)
		{
		}
		
		//NOOP.  Not needed in CE.
		public virtual bool ICompilerLog_isLogDynamicInstrEnabled()
		{
			return false;
		}

		/// <summary>
		/// Only the most recent class is kept. Each call replaces the previous one.
		/// </summary>
		public virtual void ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass)
		{
			fLastMutatedClass = mutatedClass;
		}
		
		/// <summary>
		/// Writes nothing when no class has been saved.
		/// </summary>
		public virtual void ICompilerLog_logLastMutatedClass()
		{
			if (fLastMutatedClass != null)
			{
				fLastMutatedClass.debugDump(fLog);
            }
		}

	}
}
