/*
 * Contract for the compiler's log. It records the run's structure, meaning archives, directories,
 * files, classes and methods as they start, finish or are skipped. It also records each change
 * made to code, settings problems, errors and exceptions. Summary counts are reachable through
 * ICompilerLog_getSummaryInfo.
 */
namespace com.melsabex.diagnos.cmp.log
{
	using com.melsabex.diagnos.cmp.batch;
	using com.melsabex.diagnos.cmp.tracer;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.util.classfile;

	public interface ICompilerLog
	{
	  string ICompilerLog_getPath();
	  void ICompilerLog_logHeader(string copyright, string releaseAndBuildVersion, string dgVersion);
	  void ICompilerLog_logSkippedBootstrapClass(string className);
	  void ICompilerLog_logSkippedClass(string className);
	  void ICompilerLog_logSkippedClassForFlag(string flagName);
	  void ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName);
	  void ICompilerLog_setCurrentClass(IClassName className);
	  void ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName);
	  void ICompilerLog_setSkippedClass(IClassName className);
	  void ICompilerLog_setCopiedFile(string filename);
	  void ICompilerLog_setSkippedFile(string filename);
	  /// <summary>
	  /// Archives and directories each have a start and a finish entry, and finishAborted and
	  /// finishException are finish entries that take an element name.
	  /// </summary>
	  void ICompilerLog_startArchive(string archive);
	  void ICompilerLog_finishArchive(string archive);
	  void ICompilerLog_startDirectory(string directory);
	  void ICompilerLog_finishDirectory(string directory);
	  void ICompilerLog_finishAborted(string element);
	  void ICompilerLog_finishException(string element);
	  /// <summary>
	  /// Entries for single code changes; most take the modeled method, and those that also take a
	  /// line number tie the change to a place in that method.
	  /// </summary>
	  void ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass);
	  void ICompilerLog_logMemberReferenceChange(string originalMember, string newMember);
	  void ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName);
  void ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName);
	  void ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName);
	  void ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, MethodTracer tracer);
	  void ICompilerLog_logSubstituteResult(IModeledMethod method, string substituteMethod);
	  void ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, string notificationMethod);
	  void ICompilerLog_logNoticeObjectCreation(IModeledMethod method, string createdType, IClassName notificationClass);
	  void ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass);
	  /// <summary>
	  /// Takes no argument, so it refers to whatever class the log currently has in context.
	  /// </summary>
	  void ICompilerLog_logClassAlreadyInstrumented();
	  void ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, string msg);
	  void ICompilerLog_logFileSettings(DGFileSettings fileSettings);
	  void ICompilerLog_dumpFile(string context, string filename, ListGlue contents);
	  void ICompilerLog_logInvalidSettings(string specifics);
	  void ICompilerLog_logTitleMessage(string title);
	  void ICompilerLog_logErrorMessage(string error);
	  void ICompilerLog_logMessage(string message);
	  /// <summary>
	  /// Two overloads, with and without a context string.
	  /// </summary>
	  void ICompilerLog_logException(System.Exception e);
	  void ICompilerLog_logException(string context, System.Exception e);
	  void ICompilerLog_close();

	  /// <summary>
	  /// Counters for the run; see ISummaryInfo for the kinds counted.
	  /// </summary>
	  ISummaryInfo ICompilerLog_getSummaryInfo();
	  /// <summary>
	  /// A flag callers can read before calling ICompilerLog_logMethodCalls with a list of method
	  /// calls.
	  /// </summary>
	  bool ICompilerLog_isLogDynamicInstrEnabled();
	  void ICompilerLog_logMethodCalls(IModeledMethod m, ListGlue methodCalls);

	  void ICompilerLog_logMethodTraced(IModeledMethod m);
	  void ICompilerLog_logClassTraced(string className);
	  void ICompilerLog_suggestFlush();

	  void ICompilerLog_logDetails(CompilerLogDetails details);
	  /// <summary>
	  /// The saved class is what ICompilerLog_logLastMutatedClass, which takes no argument, writes
	  /// out later.
	  /// </summary>
	  void ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass);
	  void ICompilerLog_logLastMutatedClass();

	}
}
