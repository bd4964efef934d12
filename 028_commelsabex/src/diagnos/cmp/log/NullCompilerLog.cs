/*
 * Implements the compiler log interface with members that record nothing: every void method has an
 * empty body, both getters return null and the dynamic-instrumentation query returns false. It
 * fits wherever a log object is required but no output or counting is wanted, though callers that
 * read getPath or getSummaryInfo from it get null back. All members are virtual, so a subclass can
 * override just the notifications it needs.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using System;
/*
*
*  NullCompilerLog
*
*  This works real hard at doing absolutely nothing.
*
*/
namespace com.melsabex.diagnos.cmp.log
{
    public class NullCompilerLog : ICompilerLog
    {
        public virtual string ICompilerLog_getPath()
        {
            // No log file exists, so there is no path to report.
            return null;
        }

        /// <summary>
        /// Header text is discarded; nothing is written anywhere.
        /// </summary>
        public virtual void ICompilerLog_logHeader(string copyrightString, string releaseAndBuilderVersion, string dgVersion)
        { }

        public virtual void ICompilerLog_logSkippedBootstrapClass(string className)
        { }

        public virtual void ICompilerLog_logSkippedClass(string className)
        { }

        public virtual void ICompilerLog_logSkippedClassForFlag(string flagName)
        { }

        /// <summary>
        /// Skipped methods leave no trace; neither argument is inspected, so null arguments raise
        /// no error here.
        /// </summary>
        public virtual void ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName)
        { }

        public virtual void ICompilerLog_setCurrentClass(IClassName className)
        { }

        public virtual void ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName)
        { }

        public virtual void ICompilerLog_setSkippedClass(IClassName className)
        { }

        public virtual void ICompilerLog_setCopiedFile(string filename)
        { }

        public virtual void ICompilerLog_setSkippedFile(string filename)
        { }

        public virtual void ICompilerLog_startArchive(string archive)
        { }

        public virtual void ICompilerLog_finishArchive(string archive)
        { }

        public virtual void ICompilerLog_startDirectory(string directory)
        { }

        public virtual void ICompilerLog_finishDirectory(string directory)
        { }

        public virtual void ICompilerLog_finishAborted(string element)
        { }

        public virtual void ICompilerLog_finishException(string element)
        { }

        public virtual void ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass)
        { }

        public virtual void ICompilerLog_logMemberReferenceChange(string originalMember, string newMember)
        { }

        /// <summary>
        /// Instrumentation notifications such as this one are ignored, so no class is ever counted
        /// as modified.
        /// </summary>
        public virtual void ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName)
        { }

        public virtual void ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName)
        { }

        public virtual void ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName)
        { }

        public virtual void ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, com.melsabex.diagnos.cmp.tracer.MethodTracer tracer)
        { }

        public virtual void ICompilerLog_logSubstituteResult(IModeledMethod method, string substituteMethod)
        { }

        public virtual void ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, string notificationMethod)
        { }

        public virtual void ICompilerLog_logNoticeObjectCreation(IModeledMethod method, string createdType, IClassName notificationClass)
        { }

        public virtual void ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass)
        { }

        public virtual void ICompilerLog_logClassAlreadyInstrumented()
        { }

        /// <summary>
        /// Internal errors are dropped without being counted or shown.
        /// </summary>
        public virtual void ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, string msg)
        { }

        public virtual void ICompilerLog_logFileSettings(com.melsabex.diagnos.cmp.batch.DGFileSettings fileSettings)
        { }

        /// <summary>
        /// The supplied contents list is neither read nor stored.
        /// </summary>
        public virtual void ICompilerLog_dumpFile(string context, string filename, ListGlue contents)
        { }

        public virtual void ICompilerLog_logInvalidSettings(string specifics)
        { }

        public virtual void ICompilerLog_logTitleMessage(string title)
        { }

        public virtual void ICompilerLog_logErrorMessage(string error)
        { }

        public virtual void ICompilerLog_logMessage(string message)
        { }

        /// <summary>
        /// The exception is swallowed: it is not rethrown and leaves no record.
        /// </summary>
        public virtual void ICompilerLog_logException(Exception e)
        { }

        public virtual void ICompilerLog_logException(string context, Exception e)
        { }

        /// <summary>
        /// There is nothing to release, so calling close more than once, or never, has no effect.
        /// </summary>
        public virtual void ICompilerLog_close()
        { }

        public virtual ISummaryInfo ICompilerLog_getSummaryInfo()
        {
            // Returns null rather than an empty summary, so a caller reading counts must check for
            // null first.
            return null;
        }

        public virtual void ICompilerLog_logSkippedClassDetails(CompilerLogDetails details)
        {
        }

        public virtual void ICompilerLog_logSkippedMethodDetails(CompilerLogDetails details)
        { }

        public virtual void ICompilerLog_logMethodCalls(IModeledMethod m, ListGlue methodCalls)
        {
        }

        public virtual void ICompilerLog_logMethodTraced(IModeledMethod m)
        {   }

        /// <summary>
        /// The given log is not kept, so events are never forwarded to it.
        /// </summary>
        public virtual void addDelegate(ICompilerLog instance)
        {
        }

        public virtual void ICompilerLog_logClassTraced(string className)
        {
        }

        public virtual void ICompilerLog_suggestFlush()
        {
        }

        public virtual void ICompilerLog_logDetails(CompilerLogDetails details)
        {
        }

        public virtual bool ICompilerLog_isLogDynamicInstrEnabled()
        {
            // Reports dynamic instrumentation logging as disabled, so any caller checking this
            // flag sees it off.
            return false;
        }

        public virtual void ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass)
        {
        }

        /// <summary>
        /// Since saveLastMutatedClass keeps nothing, there is nothing to write here.
        /// </summary>
        public virtual void ICompilerLog_logLastMutatedClass()
        {
        }
    }
}
