/*
 * Fans each compiler-log event out to an ordered list of ICompilerLog instances, so one caller can
 * feed a main log plus any extra logs through a single ICompilerLog reference. The constructor
 * puts the main log in the list first, and addDelegate appends further logs. Every void event
 * method walks the list from the front and repeats the same call with the same arguments on each
 * entry. The path and summary queries are answered by the main log alone, while the
 * dynamic-instrumentation flag is true if any entry reports true. No method catches exceptions, so
 * a log that throws stops delivery to the logs after it, and the exception reaches the caller.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.tracer;

namespace com.melsabex.diagnos.cmp.log
{
	public class CompilerLogCollection : ICompilerLog
	{
		/// <summary>
		/// Receives events in insertion order, and index 0 is always the main log because the
		/// constructor adds it first and nothing removes entries. Duplicates are kept, so a log
		/// added twice gets every event twice.
		/// </summary>
		private ListGlue fCompilerLogs;
		/// <summary>
		/// Kept apart from the list so that getPath and getSummaryInfo can go straight to the main
		/// log without asking the other logs.
		/// </summary>
		private ICompilerLog fMainLog;
		
		/// <summary>
		/// mainLog is not checked for null; it is stored and also added as the first list entry.
		/// </summary>
		public CompilerLogCollection(ICompilerLog mainLog)
		{
			fMainLog = mainLog;
			fCompilerLogs = new LinkedListGlue();
			fCompilerLogs.add(fMainLog);
		}
		
		/// <summary>
		/// Closes the logs in insertion order, main log first. The list is not emptied, so any
		/// event sent after close is still forwarded to every log.
		/// </summary>
		public virtual void ICompilerLog_close()
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_close();
			}
		}
		
		/// <summary>
		/// The same contents list reference goes to every log, so a log that alters the list
		/// changes what the logs after it receive.
		/// </summary>
		public virtual void ICompilerLog_dumpFile(System.String context, System.String filename, ListGlue contents)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_dumpFile(context, filename, contents);
			}
		}
		
		public virtual void ICompilerLog_finishAborted(System.String element)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_finishAborted(element);
			}
		}
		
		public virtual void ICompilerLog_finishArchive(System.String archive)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_finishArchive(archive);
			}
		}
		
		public virtual void ICompilerLog_finishDirectory(System.String directory)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_finishDirectory(directory);
			}
		}
		
		public virtual void ICompilerLog_finishException(System.String element)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_finishException(element);
			}
		}
		
		/// <summary>
		/// Only the main log's path is returned; paths of added logs are never consulted.
		/// </summary>
		public virtual System.String ICompilerLog_getPath()
		{
			return fMainLog.ICompilerLog_getPath();
		}
		
		/// <summary>
		/// The summary comes from the main log only, so any counts kept by added logs are not
		/// merged in.
		/// </summary>
		public virtual ISummaryInfo ICompilerLog_getSummaryInfo()
		{
			return fMainLog.ICompilerLog_getSummaryInfo();
		}
		
		public virtual void ICompilerLog_logClassAlreadyInstrumented()
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logClassAlreadyInstrumented();
			}
		}
		
		/// <summary>
		/// lineNumber and both class names are forwarded unchanged, so every log sees the same
		/// values.
		/// </summary>
		public virtual void ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, System.String originalClassName, System.String substituteClassName)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logClassSubstitution(method, lineNumber, originalClassName, substituteClassName);
			}
		}
		
		public virtual void ICompilerLog_logClassTraced(System.String className)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logClassTraced(className);
			}
		}
		
		public virtual void ICompilerLog_logErrorMessage(System.String error)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logErrorMessage(error);
			}
		}
		
		/// <summary>
		/// This one-argument overload forwards to the one-argument overload of each log, and the
		/// context overload below forwards to the two-argument form, so each log keeps its own
		/// handling of the two.
		/// </summary>
		public virtual void ICompilerLog_logException(System.Exception e)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logException(e);
			}
		}
		
		public virtual void ICompilerLog_logException(System.String context, System.Exception e)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logException(context, e);
			}
		}
		
		public virtual void ICompilerLog_logFileSettings(DGFileSettings fileSettings)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logFileSettings(fileSettings);
			}
		}
		
		public virtual void ICompilerLog_logHeader(System.String copyright, System.String releaseAndBuildVersion, System.String dgVersion)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logHeader(copyright, releaseAndBuildVersion, dgVersion);
			}
		}
		
		public virtual void ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logInheritanceChange(originalSuperClass, newSuperClass);
			}
		}
		
		public virtual void ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, System.String fullyQualifiedMethodName)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logInstrumentation(method, lineNumber, fullyQualifiedMethodName);
			}
		}
		
		public virtual void ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, System.String msg)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logInternalError(method, lineNumber, msg);
			}
		}
		
		public virtual void ICompilerLog_logInvalidSettings(System.String specifics)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logInvalidSettings(specifics);
			}
		}
		
		public virtual void ICompilerLog_logMemberReferenceChange(System.String originalMember, System.String newMember)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logMemberReferenceChange(originalMember, newMember);
			}
		}
		
		public virtual void ICompilerLog_logMessage(System.String message)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logMessage(message);
			}
		}
		
		public virtual void ICompilerLog_logMethodCalls(IModeledMethod m, ListGlue methodCalls)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logMethodCalls(m, methodCalls);
			}
		}
		
		public virtual void ICompilerLog_logMethodTraced(IModeledMethod m)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logMethodTraced(m);
			}
		}
		
		public virtual void ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, MethodTracer tracer)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logMethodTracer(method, lineNumber, tracer);
			}
		}
		
		public virtual void ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, System.String notificationMethod)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logNoticeConstructorCompletion(method, notificationMethod);
			}
		}
		
		public virtual void ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, System.String fieldClass, System.String fieldName, IClassName notificationClass)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logNoticeFieldAssignment(method, fieldClass, fieldName, notificationClass);
			}
		}
		
		public virtual void ICompilerLog_logNoticeObjectCreation(IModeledMethod method, System.String createdType, IClassName notificationClass)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logNoticeObjectCreation(method, createdType, notificationClass);
			}
		}
		
		public virtual void ICompilerLog_logSkippedBootstrapClass(System.String className)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logSkippedBootstrapClass(className);
			}
		}
		
		public virtual void ICompilerLog_logSkippedClass(System.String className)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logSkippedClass(className);
			}
		}
		
		public virtual void ICompilerLog_logSkippedClassForFlag(System.String flagName)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logSkippedClassForFlag(flagName);
			}
		}
		
		public virtual void ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logSkippedMethod(className, methodName);
			}
		}
		
		public virtual void ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logStartupCallInsertion(method, lineNumber, traceClassName);
			}
		}
		
		public virtual void ICompilerLog_logSubstituteResult(IModeledMethod method, System.String substituteMethod)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logSubstituteResult(method, substituteMethod);
			}
		}
		
		public virtual void ICompilerLog_logTitleMessage(System.String title)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logTitleMessage(title);
			}
		}
		
		public virtual void ICompilerLog_setCopiedFile(System.String filename)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_setCopiedFile(filename);
			}
		}
		
		/// <summary>
		/// Forwarding the current class to every log keeps their context in step, so each log
		/// attributes the events that follow to the same class.
		/// </summary>
		public virtual void ICompilerLog_setCurrentClass(IClassName className)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_setCurrentClass(className);
			}
		}
		
		/// <summary>
		/// The class and method names are passed together, so each log can set both parts of its
		/// context in one call.
		/// </summary>
		public virtual void ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_setCurrentMethod(className, methodName);
			}
		}
		
		public virtual void ICompilerLog_setSkippedClass(IClassName className)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_setSkippedClass(className);
			}
		}
		
		public virtual void ICompilerLog_setSkippedFile(System.String filename)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_setSkippedFile(filename);
			}
		}
		
		public virtual void ICompilerLog_startArchive(System.String archive)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_startArchive(archive);
			}
		}
		
		public virtual void ICompilerLog_startDirectory(System.String directory)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_startDirectory(directory);
			}
		}
		
		/// <summary>
		/// Appends at the end, so the new log is called after all earlier ones and only sees events
		/// sent after it is added. A null instance is not rejected here.
		/// </summary>
		public virtual void addDelegate(ICompilerLog instance)
		{
			fCompilerLogs.add(instance);
		}
		
		/// <summary>
		/// Only passes the suggestion on; each log decides for itself whether to flush.
		/// </summary>
		public virtual void ICompilerLog_suggestFlush()
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_suggestFlush();
			}
		}
		
		/// <summary>
		/// The same details object goes to every log. Its setters are public, so a log that changes
		/// it alters what later logs see.
		/// </summary>
		public virtual void ICompilerLog_logDetails(CompilerLogDetails details)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logDetails(details);
			}
		}
		
		/// <summary>
		/// Stops at the first log that reports true, so the logs after it are not asked. For
		/// example, if the main log returns false and the first added log returns true, a second
		/// added log is never queried and the result is true.
		/// </summary>
		public virtual bool ICompilerLog_isLogDynamicInstrEnabled()
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				if (((ICompilerLog) logs.next()).ICompilerLog_isLogDynamicInstrEnabled())
				{
					return true;
				}
			}
			// Reached only when every log returned false. The list is never empty, because the
			// constructor adds the main log.
			return false;
		}
		
		/// <summary>
		/// Each log keeps its own saved class; the matching logLastMutatedClass call below is
		/// forwarded in the same order.
		/// </summary>
		public virtual void ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass)
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_saveLastMutatedClass(mutatedClass);
			}
		}
		
		public virtual void ICompilerLog_logLastMutatedClass()
		{
			IteratorGlue logs = fCompilerLogs.iterator();
			while (logs.hasNext())
			{
				((ICompilerLog) logs.next()).ICompilerLog_logLastMutatedClass();
			}
		}
	}
}
