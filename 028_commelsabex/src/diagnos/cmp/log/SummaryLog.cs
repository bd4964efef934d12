/*
 * Turns compiler log events into counts held in one DGSummaryInfo: classes, skipped classes,
 * modified classes, copied and skipped files, archives and errors. Each notification either raises
 * one or more counters or does nothing, and the text output members are empty. setCurrentClass
 * opens a class and clears a per-class flag. Every event that changes code goes through
 * logModified, which counts the current class as modified at most once until the next
 * setCurrentClass. getSummaryInfo hands back the counter object for reading the totals.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using System;

namespace com.melsabex.diagnos.cmp.log
{
	public class SummaryLog : ICompilerLog
	{

		/// <summary>
		/// Created once in the constructor and never replaced, so all events over this log's
		/// lifetime add to the same totals.
		/// </summary>
		private DGSummaryInfo fSummary;

		/// <summary>
		/// True once the current class has been counted as modified; it starts false, so a change
		/// reported before any setCurrentClass is still counted once.
		/// </summary>
		private bool fCurrentClassModified;

		public SummaryLog()
		{
			fSummary = new DGSummaryInfo();
			fCurrentClassModified = false;
		}

		public virtual string ICompilerLog_getPath()
		{
			return null;
		}

		public virtual void ICompilerLog_logHeader(string copyrightString, string releaseAndBuildVersion, string dgVersion)
		{ }

		public virtual ISummaryInfo ICompilerLog_getSummaryInfo()
		{
			return fSummary;
		}

		/// <summary>
		/// One call counts the class both as a class and as skipped; the plain and details variants
		/// below do the same.
		/// </summary>
		public virtual void ICompilerLog_logSkippedBootstrapClass(string className)
		{
			fSummary.ISummaryInfo_addClass();
			fSummary.ISummaryInfo_addSkippedClass();
		}


		public virtual void ICompilerLog_logSkippedClass(string className)
		{
			fSummary.ISummaryInfo_addClass();
			fSummary.ISummaryInfo_addSkippedClass();
		}

		public virtual void ICompilerLog_logSkippedClassDetails(CompilerLogDetails details)
		{
			fSummary.ISummaryInfo_addClass();
			fSummary.ISummaryInfo_addSkippedClass();
		}


		public virtual void ICompilerLog_setCurrentClass(IClassName className)
		{
			fSummary.ISummaryInfo_addClass();
			fCurrentClassModified = false;
		}

		public virtual void ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName)
		{ }

		/// <summary>
		/// Only the skipped counter moves here, so if setCurrentClass already counted this class
		/// the class total is not raised a second time.
		/// </summary>
		public virtual void ICompilerLog_setSkippedClass(IClassName className)
		{
			fSummary.ISummaryInfo_addSkippedClass();
		}

		public virtual void ICompilerLog_setCopiedFile(string filename)
		{
			fSummary.ISummaryInfo_addCopiedFile();
		}

		public virtual void ICompilerLog_setSkippedFile(string filename)
		{
			fSummary.ISummaryInfo_addSkippedFile();
		}

		public virtual void ICompilerLog_startArchive(string archive)
		{
			// Each started archive adds one; finishing an archive and entering or leaving
			// directories change no counter.
			fSummary.ISummaryInfo_addArchive();
		}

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

		/// <summary>
		/// Example: setCurrentClass followed by an inheritance change, two instrumentations and a
		/// substitution adds one to the modified count, not four; the next setCurrentClass clears
		/// the flag so the following class can be counted.
		/// </summary>
		private void logModified()
		{
			if (!fCurrentClassModified)
			{
				fSummary.ISummaryInfo_addModifiedClass();
				fCurrentClassModified = true;
			}
		}

		public virtual void ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass)
		{
			logModified();
		}

		public virtual void ICompilerLog_logMemberReferenceChange(string originalMember, string newMember)
		{
			logModified();
		}

		public virtual void ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName)
		{
			logModified();
		}

		public virtual void ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName)
		{
			logModified();
		}

		public virtual void ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName)
		{
			logModified();
		}

		public virtual void ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, com.melsabex.diagnos.cmp.tracer.MethodTracer tracer)
		{
			logModified();
		}

		/// <summary>
		/// Reporting method calls marks the current class as modified in the same way as a direct
		/// code change.
		/// </summary>
		public virtual void ICompilerLog_logMethodCalls(IModeledMethod method, ListGlue methodCalls)
		{
			logModified();
		}

		public virtual void ICompilerLog_logMethodTraced(IModeledMethod method)
		{
			logModified();
		}

		public virtual void ICompilerLog_logSubstituteResult(IModeledMethod method, string substituteMethod)
		{
			logModified();
		}

		public virtual void ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, string notificationMethod)
		{
			logModified();
		}

		public virtual void ICompilerLog_logNoticeObjectCreation(IModeledMethod method, string createdType, IClassName notificationClass)
		{
			logModified();
		}

		public virtual void ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass)
		{
			logModified();
		}

		/// <summary>
		/// A class reported as already instrumented is not counted as modified.
		/// </summary>
		public virtual void ICompilerLog_logClassAlreadyInstrumented()
		{ }

		public virtual void ICompilerLog_logSkippedClassForFlag(string flagName)
		{
		}

		/// <summary>
		/// Skipped methods change no counter.
		/// </summary>
		public virtual void ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName)
		{
		}

		public virtual void ICompilerLog_logSkippedMethodDetails(CompilerLogDetails details)
		{
		}

		public virtual void ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, string msg)
		{
			// Internal errors and both logException overloads each add one error, while
			// logErrorMessage below adds none.
			fSummary.ISummaryInfo_addError();
		}

		public virtual void ICompilerLog_logFileSettings(com.melsabex.diagnos.cmp.batch.DGFileSettings fileSettings)
		{ }

		public virtual void ICompilerLog_dumpFile(string context, string filename, ListGlue contents)
		{ }

		public virtual void ICompilerLog_logInvalidSettings(string specifics)
		{ }

		public virtual void ICompilerLog_logTitleMessage(string message)
		{ }

		public virtual void ICompilerLog_logErrorMessage(string error)
		{ }

		public virtual void ICompilerLog_logMessage(string message)
		{ }

		public virtual void ICompilerLog_logException(Exception e)
		{
			fSummary.ISummaryInfo_addError();
		}

		public virtual void ICompilerLog_logException(string context, Exception e)
		{
			fSummary.ISummaryInfo_addError();
		}

		public virtual void ICompilerLog_close()
		{ }

		/// <summary>
		/// The given log is not kept, so no other log receives these events.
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
			return false;
		}

		public virtual void ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass)
		{
		}

		public virtual void ICompilerLog_logLastMutatedClass()
		{
		}
	}
}
