/*
 * Decorates an ICompilerLog so that most logging calls return at once. Each call is wrapped in a
 * small command object that holds its arguments and is handed to an IExecutionQueue. Only when the
 * queue runs that command does the matching method on the delegate log get called. Every command
 * reaches the delegate through the wrapper it was built with, read via Enclosing_Instance. Queries
 * and a few state calls (path, summary, the dynamic-instrumentation flag, flush, last mutated
 * class) skip the queue and reach the delegate on the caller's thread, so they can run before
 * commands queued earlier. A static constructor preloads several types before any instance exists.
 */
using System;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.task;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.tracer;

namespace com.melsabex.diagnos.cmp.log
{
	/// <summary>
	/// Holds no state of its own beyond the delegate and the queue, and takes no locks. Any thread
	/// safety for enqueueing comes from the queue implementation, and for the pass-through members
	/// from the delegate.
	/// </summary>
	public class AsynchCompilerLogWrapper : ICompilerLog
	{
        /// <summary>
        /// Runs once, before the first instance is built, so before any command can be enqueued.
        /// The lookups share one try block: a TypeLoadException from any entry skips every entry
        /// after it in the list. The exception is swallowed, so the wrapper still constructs and
        /// works, just without the remaining preloads.
        /// </summary>
        static AsynchCompilerLogWrapper()
        {
            // Ensure types are loaded before any synchronization locks are acquired. Because 
            // the logging thread can also acquire these locks while
            // class-loading a type can acquire locks internally, there is a real risk of deadlock 
            // between the class-loader and application thread in the agent environment.
            // This is done to ensure that all the types are loaded before anything could potentially hold any locks.
            // Else when a lock is held and a type is loaded in the constructor or static initializer of type during 
            // this period, this can lead to a deadlock between the logger thread as it will attempt to load that other 
            // class, and fail to be able to acquire the lock already held by another thread trying to log.
            try {
                // Nested types are looked up by their CLR full name, which joins the outer and
                // nested type with '+', for example
                // com.melsabex.diagnos.cmp.log.AsynchCompilerLogWrapper+AAsynchLoggingCommand.
                ClassGlue.forName(typeof(AAsynchLoggingCommand).FullName);
                ClassGlue.forName(typeof(LogHeaderCommand).FullName);
                ClassGlue.forName(typeof(LogSkippedBootstrapClassCommand).FullName);
                ClassGlue.forName(typeof(LogDetailsCommand).FullName);
                ClassGlue.forName(typeof(LogSkippedClassCommand).FullName);
                // From here to the end of the list, the types are declared outside this class.
                // CompilerLogDetails and IModeledClass are the types that logDetails and
                // saveLastMutatedClass pass through to the delegate.
                ClassGlue.forName(typeof(CompilerLogDetailsSession).FullName);
                ClassGlue.forName(typeof(CompilerLogDetails).FullName);
                ClassGlue.forName(typeof(CurrentCompilerLogDetails).FullName);
                ClassGlue.forName(typeof(IModeledClass).FullName);
            } catch (TypeLoadException) {
                // ignore.
            }
        }

		/// <summary>
		/// Receives every logging call. It is called later from a queued command's execute, or at
		/// once from the pass-through members. All commands built by this wrapper share this one
		/// delegate.
		/// </summary>
		private ICompilerLog fDelegate;
		/// <summary>
		/// Destination of every command built by addAsyncLoggingCommand. The queue, not this class,
		/// decides which thread runs the commands and when, and whether they run in the order they
		/// were added.
		/// </summary>
		private IExecutionQueue fQueue;
		
		/// <summary>
		/// Neither argument is checked. A null queue shows up as a NullReferenceException on the
		/// first queued call. A null delegate shows up on the first pass-through call, or on the
		/// queue's thread when a command executes.
		/// </summary>
		public AsynchCompilerLogWrapper(ICompilerLog delegateLog, IExecutionQueue queue)
		{
			fDelegate = delegateLog;
			fQueue = queue;
		}

		/// <summary>
		/// Deferred form of logSkippedMethod. All the numbered command classes below follow this
		/// same pattern: capture the call's arguments plus the wrapper, then replay them to the
		/// same-named delegate method when the queue executes the command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand(IClassName className, IMethodName methodName, AsynchCompilerLogWrapper enclosingInstance)
			{
				// The constructor does nothing beyond InitBlock, so a command is fully set up as
				// soon as it is constructed, before it is ever queued.
				InitBlock(className, methodName, enclosingInstance);
			}
		
			/// <summary>
			/// Copies each argument into the field of the same name. The caller's values are fixed
			/// at this point, and later reassignment of the caller's local variables has no effect
			/// on what the delegate receives.
			/// </summary>
			private void  InitBlock(IClassName className, IMethodName methodName, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.className = className;
				this.methodName = methodName;
				this.enclosingInstance = enclosingInstance;
			}
			private IClassName className;
			private IMethodName methodName;
			/// <summary>
			/// Back-reference used only to reach fDelegate at execution time. While the command
			/// waits in the queue, it keeps the wrapper, and through it the delegate, reachable.
			/// </summary>
			private AsynchCompilerLogWrapper enclosingInstance;
			/// <summary>
			/// Read-only access to the captured wrapper. execute reads fDelegate through it when
			/// the command runs rather than storing the delegate itself. fDelegate is only assigned
			/// in the wrapper's constructor, so both forms give the same target.
			/// </summary>
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			/// <summary>
			/// Runs on whatever thread the queue uses for its items. An exception thrown by the
			/// delegate is not caught here and propagates out of execute, so the queue decides what
			/// happens to it.
			/// </summary>
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logSkippedMethod(className, methodName);
			}
		}
		
		/// <summary>
		/// Deferred logSkippedClassForFlag, carrying only the flag name string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand1 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand1(string flagName, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(flagName, enclosingInstance);
			}
		
			private void  InitBlock(string flagName, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.flagName = flagName;
				this.enclosingInstance = enclosingInstance;
			}
			private string flagName;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logSkippedClassForFlag(flagName);
			}
		}
		
		/// <summary>
		/// Deferred setCurrentClass. Because it is queued like the log calls around it, the
		/// delegate's current class changes in step with the commands as the queue runs them, not
		/// at the moment the caller made the call.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand2 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand2(IClassName className, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(className, enclosingInstance);
			}
		
			private void  InitBlock(IClassName className, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.className = className;
				this.enclosingInstance = enclosingInstance;
			}
			private IClassName className;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				// Changes delegate state that later queued commands may depend on, so it reaches
				// the delegate at the point in the queue where it was added, not earlier.
				Enclosing_Instance.fDelegate.ICompilerLog_setCurrentClass(className);
			}
		}
		
		/// <summary>
		/// Deferred setCurrentMethod. It captures the class and the method name together, so the
		/// pair stays consistent even if the caller moves on to another method before the queue
		/// runs this command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand3 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand3(IClassName className, IMethodName methodName, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(className, methodName, enclosingInstance);
			}
		
			private void  InitBlock(IClassName className, IMethodName methodName, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.className = className;
				this.methodName = methodName;
				this.enclosingInstance = enclosingInstance;
			}
			private IClassName className;
			private IMethodName methodName;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_setCurrentMethod(className, methodName);
			}
		}
		
		/// <summary>
		/// Deferred setSkippedClass, capturing an IClassName. Compare LogSkippedClassCommand, which
		/// forwards a plain string to the delegate's logSkippedClass instead.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand4 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand4(IClassName className, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(className, enclosingInstance);
			}
		
			private void  InitBlock(IClassName className, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.className = className;
				this.enclosingInstance = enclosingInstance;
			}
			private IClassName className;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_setSkippedClass(className);
			}
		}
		
		/// <summary>
		/// Deferred setCopiedFile, capturing the file name string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand5 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand5(string filename, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(filename, enclosingInstance);
			}
		
			private void  InitBlock(string filename, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.filename = filename;
				this.enclosingInstance = enclosingInstance;
			}
			private string filename;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_setCopiedFile(filename);
			}
		}
		
		/// <summary>
		/// Deferred setSkippedFile, capturing the file name string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand6 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand6(string filename, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(filename, enclosingInstance);
			}
		
			private void  InitBlock(string filename, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.filename = filename;
				this.enclosingInstance = enclosingInstance;
			}
			private string filename;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_setSkippedFile(filename);
			}
		}
		
		/// <summary>
		/// Deferred startArchive. Start and finish are separate commands, so nothing here checks
		/// that a started archive is later finished or that the names match.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand7 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand7(string archive, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(archive, enclosingInstance);
			}
		
			private void  InitBlock(string archive, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.archive = archive;
				this.enclosingInstance = enclosingInstance;
			}
			private string archive;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_startArchive(archive);
			}
		}
		
		/// <summary>
		/// Deferred finishArchive, the counterpart of the startArchive command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand8 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand8(string archive, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(archive, enclosingInstance);
			}
		
			private void  InitBlock(string archive, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.archive = archive;
				this.enclosingInstance = enclosingInstance;
			}
			private string archive;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_finishArchive(archive);
			}
		}
		
		/// <summary>
		/// Deferred startDirectory. Like the archive pair, it is not matched with its finish
		/// command here.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand9 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand9(string directory, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(directory, enclosingInstance);
			}
		
			private void  InitBlock(string directory, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.directory = directory;
				this.enclosingInstance = enclosingInstance;
			}
			private string directory;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_startDirectory(directory);
			}
		}
		
		/// <summary>
		/// Deferred finishDirectory, the counterpart of the startDirectory command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand10 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand10(string directory, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(directory, enclosingInstance);
			}
		
			private void  InitBlock(string directory, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.directory = directory;
				this.enclosingInstance = enclosingInstance;
			}
			private string directory;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_finishDirectory(directory);
			}
		}
		
		/// <summary>
		/// Deferred finishAborted, capturing only the element string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand11 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand11(string element, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(element, enclosingInstance);
			}
		
			private void  InitBlock(string element, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.element = element;
				this.enclosingInstance = enclosingInstance;
			}
			private string element;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_finishAborted(element);
			}
		}
		
		/// <summary>
		/// Deferred finishException. It takes a string describing the element, not an exception
		/// object; compare the logException commands further down.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand12 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand12(string element, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(element, enclosingInstance);
			}
		
			private void  InitBlock(string element, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.element = element;
				this.enclosingInstance = enclosingInstance;
			}
			private string element;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_finishException(element);
			}
		}
		
		/// <summary>
		/// Deferred logInheritanceChange, holding both the old and the new superclass names so they
		/// reach the delegate as a pair.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand13 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand13(IClassName originalSuperClass, IClassName newSuperClass, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(originalSuperClass, newSuperClass, enclosingInstance);
			}
		
			private void  InitBlock(IClassName originalSuperClass, IClassName newSuperClass, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.originalSuperClass = originalSuperClass;
				this.newSuperClass = newSuperClass;
				this.enclosingInstance = enclosingInstance;
			}
			private IClassName originalSuperClass;
			private IClassName newSuperClass;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logInheritanceChange(originalSuperClass, newSuperClass);
			}
		}
		
		/// <summary>
		/// Deferred logMemberReferenceChange, holding the original and the replacement member as
		/// strings.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand14 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand14(string originalMember, string newMember, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(originalMember, newMember, enclosingInstance);
			}
		
			private void  InitBlock(string originalMember, string newMember, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.originalMember = originalMember;
				this.newMember = newMember;
				this.enclosingInstance = enclosingInstance;
			}
			private string originalMember;
			private string newMember;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logMemberReferenceChange(originalMember, newMember);
			}
		}
		
		/// <summary>
		/// Deferred logStartupCallInsertion. lineNumber is an int, so its value is fixed when the
		/// command is built; a caller passing 42 gives the delegate 42 whenever the command runs.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand15 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand15(IModeledMethod method, int lineNumber, IClassName traceClassName, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, lineNumber, traceClassName, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, int lineNumber, IClassName traceClassName, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.lineNumber = lineNumber;
				this.traceClassName = traceClassName;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private int lineNumber;
			private IClassName traceClassName;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logStartupCallInsertion(method, lineNumber, traceClassName);
			}
		}
		
		/// <summary>
		/// Deferred logClassSubstitution, carrying the method, the line number and both class
		/// names.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand16 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand16(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, lineNumber, originalClassName, substituteClassName, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.lineNumber = lineNumber;
				this.originalClassName = originalClassName;
				this.substituteClassName = substituteClassName;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private int lineNumber;
			private string originalClassName;
			private string substituteClassName;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logClassSubstitution(method, lineNumber, originalClassName, substituteClassName);
			}
		}
		
		/// <summary>
		/// Deferred logInstrumentation, carrying the method, the line number and the fully
		/// qualified method name string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand17 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand17(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, lineNumber, fullyQualifiedMethodName, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.lineNumber = lineNumber;
				this.fullyQualifiedMethodName = fullyQualifiedMethodName;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private int lineNumber;
			private string fullyQualifiedMethodName;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logInstrumentation(method, lineNumber, fullyQualifiedMethodName);
			}
		}
		
		/// <summary>
		/// Deferred logMethodTracer. The MethodTracer object is held as given and passed to the
		/// delegate when the command runs.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand18 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand18(IModeledMethod method, int lineNumber, MethodTracer tracer, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, lineNumber, tracer, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, int lineNumber, MethodTracer tracer, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.lineNumber = lineNumber;
				this.tracer = tracer;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private int lineNumber;
			private MethodTracer tracer;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logMethodTracer(method, lineNumber, this.tracer);
			}
		}
		
		/// <summary>
		/// Deferred logMethodCalls. Nothing here snapshots methodCalls: the command holds on to the
		/// list it was given until the queue runs it. It is only ever built when the
		/// dynamic-instrumentation check in ICompilerLog_logMethodCalls passes.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand19 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand19(IModeledMethod method, ListGlue methodCalls, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, methodCalls, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, ListGlue methodCalls, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.methodCalls = methodCalls;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private ListGlue methodCalls;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logMethodCalls(method, methodCalls);
			}
		}
		
		/// <summary>
		/// Deferred logMethodTraced, built only when the dynamic-instrumentation flag was on at
		/// call time.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand20 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand20(IModeledMethod method, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logMethodTraced(method);
			}
		}
		
		/// <summary>
		/// Deferred logSubstituteResult, carrying the method and the substitute method's name.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand21 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand21(IModeledMethod method, string substituteMethod, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, substituteMethod, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, string substituteMethod, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.substituteMethod = substituteMethod;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private string substituteMethod;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logSubstituteResult(method, substituteMethod);
			}
		}
		
		/// <summary>
		/// Deferred logNoticeConstructorCompletion, carrying the method and the notification
		/// method's name.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand22 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand22(IModeledMethod method, string notificationMethod, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, notificationMethod, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, string notificationMethod, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.notificationMethod = notificationMethod;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private string notificationMethod;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logNoticeConstructorCompletion(method, notificationMethod);
			}
		}
		
		/// <summary>
		/// Deferred logNoticeObjectCreation, carrying the method, the created type and the
		/// notification class.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand23 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand23(IModeledMethod method, string createdType, IClassName notificationClass, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, createdType, notificationClass, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, string createdType, IClassName notificationClass, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.createdType = createdType;
				this.notificationClass = notificationClass;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private string createdType;
			private IClassName notificationClass;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logNoticeObjectCreation(method, createdType, notificationClass);
			}
		}
		
		/// <summary>
		/// Deferred logNoticeFieldAssignment, the widest of the notice commands at four captured
		/// values: method, the field's class, the field's name and the notification class.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand24 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand24(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, fieldClass, fieldName, notificationClass, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.fieldClass = fieldClass;
				this.fieldName = fieldName;
				this.notificationClass = notificationClass;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private string fieldClass;
			private string fieldName;
			private IClassName notificationClass;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logNoticeFieldAssignment(method, fieldClass, fieldName, notificationClass);
			}
		}
		
		/// <summary>
		/// Deferred logClassAlreadyInstrumented. It carries no arguments, so which class the entry
		/// concerns is not recorded in the command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand25 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand25(AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
		
			private void  InitBlock(AsynchCompilerLogWrapper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logClassAlreadyInstrumented();
			}
		}
		
		/// <summary>
		/// Deferred logInternalError, carrying the method, the line number and the message text.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand26 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand26(IModeledMethod method, int lineNumber, string msg, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(method, lineNumber, msg, enclosingInstance);
			}
		
			private void  InitBlock(IModeledMethod method, int lineNumber, string msg, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.method = method;
				this.lineNumber = lineNumber;
				this.msg = msg;
				this.enclosingInstance = enclosingInstance;
			}
			private IModeledMethod method;
			private int lineNumber;
			private string msg;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logInternalError(method, lineNumber, msg);
			}
		}
		
		/// <summary>
		/// Deferred logFileSettings. The DGFileSettings object is held as given until the queue
		/// runs the command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand27 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand27(DGFileSettings fileSettings, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(fileSettings, enclosingInstance);
			}
		
			private void  InitBlock(DGFileSettings fileSettings, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.fileSettings = fileSettings;
				this.enclosingInstance = enclosingInstance;
			}
			private DGFileSettings fileSettings;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logFileSettings(fileSettings);
			}
		}
		
		/// <summary>
		/// Deferred dumpFile. The contents list is held, not snapshotted, so the delegate reads it
		/// when the command runs rather than when dumpFile was called.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand28 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand28(string context, string filename, ListGlue contents, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(context, filename, contents, enclosingInstance);
			}
		
			private void  InitBlock(string context, string filename, ListGlue contents, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.context = context;
				this.filename = filename;
				this.contents = contents;
				this.enclosingInstance = enclosingInstance;
			}
			private string context;
			private string filename;
			private ListGlue contents;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_dumpFile(context, filename, contents);
			}
		}
		
		/// <summary>
		/// Deferred logInvalidSettings, carrying only the specifics string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand29 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand29(string specifics, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(specifics, enclosingInstance);
			}
		
			private void  InitBlock(string specifics, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.specifics = specifics;
				this.enclosingInstance = enclosingInstance;
			}
			private string specifics;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logInvalidSettings(specifics);
			}
		}
		
		/// <summary>
		/// Deferred logTitleMessage, carrying only the title string.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand30 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand30(string title, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(title, enclosingInstance);
			}
		
			private void  InitBlock(string title, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.title = title;
				this.enclosingInstance = enclosingInstance;
			}
			private string title;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logTitleMessage(title);
			}
		}
		
		/// <summary>
		/// Deferred logErrorMessage, carrying only the error text.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand31 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand31(string error, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(error, enclosingInstance);
			}
		
			private void  InitBlock(string error, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.error = error;
				this.enclosingInstance = enclosingInstance;
			}
			private string error;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logErrorMessage(error);
			}
		}
		
		/// <summary>
		/// Deferred logMessage, the plain-message command.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand32 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand32(string message, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(message, enclosingInstance);
			}
		
			private void  InitBlock(string message, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.message = message;
				this.enclosingInstance = enclosingInstance;
			}
			private string message;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logMessage(message);
			}
		}
		
		/// <summary>
		/// Deferred logException. The delegate receives the same Exception instance later, after
		/// the code that caught it has moved on.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand33 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand33(Exception e, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(e, enclosingInstance);
			}
		
			private void  InitBlock(Exception e, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.e = e;
				this.enclosingInstance = enclosingInstance;
			}
			private Exception e;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logException(e);
			}
		}
		
		/// <summary>
		/// Deferred two-argument logException. The context string and the exception travel
		/// together, so they stay paired however many other commands are queued between.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand34 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand34(string context, Exception e, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(context, e, enclosingInstance);
			}
		
			private void  InitBlock(string context, Exception e, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.context = context;
				this.e = e;
				this.enclosingInstance = enclosingInstance;
			}
			private string context;
			private Exception e;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logException(context, e);
			}
		}
		
		/// <summary>
		/// Deferred close. Because closing is queued rather than called directly, the delegate is
		/// closed only when the queue reaches this command. Pass-through calls made after
		/// ICompilerLog_close returns still go straight to the delegate, and may do so before it is
		/// closed.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand35 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand35(AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
		
			private void  InitBlock(AsynchCompilerLogWrapper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_close();
			}
		}
		
		/// <summary>
		/// Deferred logClassTraced. It takes a string class name, unlike setCurrentClass, which
		/// takes an IClassName.
		/// </summary>
		private class AnonymousClassAAsynchLoggingCommand36 : AAsynchLoggingCommand
		{
		
			public AnonymousClassAAsynchLoggingCommand36(string className, AsynchCompilerLogWrapper enclosingInstance)
			{
				InitBlock(className, enclosingInstance);
			}
		
			private void  InitBlock(string className, AsynchCompilerLogWrapper enclosingInstance)
			{
				this.className = className;
				this.enclosingInstance = enclosingInstance;
			}
			private string className;
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logClassTraced(className);
			}
		}
		
		/// <summary>
		/// Common base for every command in this class. It adapts IExecutableItem so that each
		/// subclass only has to supply execute; the two shutdown hooks are shared.
		/// </summary>
		private abstract class AAsynchLoggingCommand : IExecutableItem
		{
			/// <summary>
			/// Each subclass forwards exactly one call to the delegate here.
			/// </summary>
			public abstract void IExecutableItem_execute();

			/// <summary> enqueued items need to know if to skip to the end or just skip over a command when the queue is being shutdown</summary>
			public virtual bool IExecutableItem_shouldStillExecute()
			{
				// Returns true for every command, since no subclass in this class overrides it. No
				// logging entry, close included, asks to be dropped when the queue shuts down.
				return true;
			}
			/// <summary> enqueued items may want to know so that some task(like cleanup) can be associated with this</summary>
			public virtual void IExecutableItem_executionAborted()
			{
			}
		}
		
		/// <summary>
		/// Deferred logHeader. Unlike the numbered commands, it is named, is listed in the static
		/// preload, and takes the wrapper as its first constructor argument.
		/// </summary>
		private class LogHeaderCommand : AAsynchLoggingCommand
		{
			private void  InitBlock(AsynchCompilerLogWrapper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			
			/// <summary>
			/// The three header strings are captured at call time and passed to the delegate in the
			/// same order they were received.
			/// </summary>
			private string fCopyright;
			private string fReleaseAndBuildVersion;
			private string fDGVersion;
			
			public LogHeaderCommand(AsynchCompilerLogWrapper enclosingInstance, string copyrightString, string releaseAndBuildVersionString, string dgVersion)
			{
				InitBlock(enclosingInstance);
				fCopyright = copyrightString;
				fReleaseAndBuildVersion = releaseAndBuildVersionString;
				fDGVersion = dgVersion;
			}
			
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logHeader(fCopyright, fReleaseAndBuildVersion, fDGVersion);
			}
		}
		
		/// <summary>
		/// Deferred logSkippedClass, taking the class name as a plain string. It is one of the
		/// named commands the static constructor preloads.
		/// </summary>
		private class LogSkippedClassCommand : AAsynchLoggingCommand
		{
			private void  InitBlock(AsynchCompilerLogWrapper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			protected internal string fClassName;
			
			public LogSkippedClassCommand(AsynchCompilerLogWrapper enclosingInstance, string className)
			{
				InitBlock(enclosingInstance);
				fClassName = className;
			}
			
			public override void  IExecutableItem_execute()
			{
				// Calls logSkippedClass with a string, not setSkippedClass, which the numbered
				// command 4 calls with an IClassName.
				Enclosing_Instance.fDelegate.ICompilerLog_logSkippedClass(fClassName);
			}
		}
		
		/// <summary>
		/// Deferred logSkippedBootstrapClass, with the same shape as LogSkippedClassCommand but a
		/// private name field and a different delegate method.
		/// </summary>
		private class LogSkippedBootstrapClassCommand : AAsynchLoggingCommand
		{
			private void  InitBlock(AsynchCompilerLogWrapper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			
			private string fClassName;
			
			public LogSkippedBootstrapClassCommand(AsynchCompilerLogWrapper enclosingInstance, string className)
			{
				InitBlock(enclosingInstance);
				fClassName = className;
			}
			
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logSkippedBootstrapClass(fClassName);
			}
		}
		
		/// <summary>
		/// Deferred logDetails. It is only ever created when ICompilerLog_logDetails finds the
		/// dynamic-instrumentation flag on at call time.
		/// </summary>
		private class LogDetailsCommand : AAsynchLoggingCommand
		{
			private void  InitBlock(AsynchCompilerLogWrapper enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private AsynchCompilerLogWrapper enclosingInstance;
			public AsynchCompilerLogWrapper Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			
			}
			
			/// <summary>
			/// The CompilerLogDetails object is held as given, so the delegate sees its state as of
			/// execution, not as of the logDetails call.
			/// </summary>
			private CompilerLogDetails fDetails;
			
			public LogDetailsCommand(AsynchCompilerLogWrapper enclosingInstance, CompilerLogDetails details)
			{
				InitBlock(enclosingInstance);
				fDetails = details;
			}
			
			public override void  IExecutableItem_execute()
			{
				Enclosing_Instance.fDelegate.ICompilerLog_logDetails(fDetails);
			}
		}
		#region # ICompilerLog implementation
		/// <summary>
		/// Pass-through: asks the delegate directly on the caller's thread and does not wait for
		/// queued commands.
		/// </summary>
		public virtual string ICompilerLog_getPath()
		{
			return fDelegate.ICompilerLog_getPath();
		}
		/// <summary>
		/// From here on, each logging member only builds a command and enqueues it; the call itself
		/// does no logging and returns without waiting for the delegate.
		/// </summary>
		public virtual void  ICompilerLog_logHeader(string copyrightString, string releaseAndBuildVersion, string dgVersion)
		{
			addAsyncLoggingCommand(new LogHeaderCommand(this, copyrightString, releaseAndBuildVersion, dgVersion));
		}
		public virtual void  ICompilerLog_logSkippedBootstrapClass(string className)
		{
			addAsyncLoggingCommand(new LogSkippedBootstrapClassCommand(this, className));
		}
		public virtual void  ICompilerLog_logSkippedClass(string className)
		{
			addAsyncLoggingCommand(new LogSkippedClassCommand(this, className));
		}
		/// <summary>
		/// The skipped-method entry goes through the first numbered command, which replays
		/// className and methodName to the delegate.
		/// </summary>
		public virtual void  ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand(className, methodName, this));
		}
		public virtual void  ICompilerLog_logSkippedClassForFlag(string flagName)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand1(flagName, this));
		}
		/// <summary>
		/// Queued like the logging calls, so the current class the delegate sees follows the
		/// queue's execution order, not the caller's timing.
		/// </summary>
		public virtual void  ICompilerLog_setCurrentClass(IClassName className)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand2(className, this));
		}
		public virtual void  ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand3(className, methodName, this));
		}
		public virtual void  ICompilerLog_setSkippedClass(IClassName className)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand4(className, this));
		}
		public virtual void  ICompilerLog_setCopiedFile(string filename)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand5(filename, this));
		}
		public virtual void  ICompilerLog_setSkippedFile(string filename)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand6(filename, this));
		}
		/// <summary>
		/// Archive and directory start/finish calls are each queued on their own; the pairing is
		/// left entirely to the caller.
		/// </summary>
		public virtual void  ICompilerLog_startArchive(string archive)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand7(archive, this));
		}
		public virtual void  ICompilerLog_finishArchive(string archive)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand8(archive, this));
		}
		public virtual void  ICompilerLog_startDirectory(string directory)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand9(directory, this));
		}
		public virtual void  ICompilerLog_finishDirectory(string directory)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand10(directory, this));
		}
		public virtual void  ICompilerLog_finishAborted(string element)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand11(element, this));
		}
		public virtual void  ICompilerLog_finishException(string element)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand12(element, this));
		}
		public virtual void  ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand13(originalSuperClass, newSuperClass, this));
		}
		public virtual void  ICompilerLog_logMemberReferenceChange(string originalMember, string newMember)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand14(originalMember, newMember, this));
		}
		public virtual void  ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand15(method, lineNumber, traceClassName, this));
		}
		public virtual void  ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand16(method, lineNumber, originalClassName, substituteClassName, this));
		}
		public virtual void  ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand17(method, lineNumber, fullyQualifiedMethodName, this));
		}
		public virtual void  ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, MethodTracer tracer)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand18(method, lineNumber, tracer, this));
		}
		/// <summary>
		/// The enabled check runs now, on the caller's thread, by asking the delegate directly. If
		/// it returns false, no command is built and the call does nothing. The flag is not
		/// rechecked in execute, so a command queued while it was true is still delivered even if
		/// it reads false by the time the queue runs.
		/// </summary>
		public virtual void  ICompilerLog_logMethodCalls(IModeledMethod method, ListGlue methodCalls)
		{
			if (ICompilerLog_isLogDynamicInstrEnabled())
			{
				addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand19(method, methodCalls, this));
			}
		}
		/// <summary>
		/// Same gate as logMethodCalls: when the flag is off, nothing is queued and the method
		/// returns at once.
		/// </summary>
		public virtual void  ICompilerLog_logMethodTraced(IModeledMethod method)
		{
			if (ICompilerLog_isLogDynamicInstrEnabled())
			{
				addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand20(method, this));
			}
		}
		public virtual void  ICompilerLog_logSubstituteResult(IModeledMethod method, string substituteMethod)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand21(method, substituteMethod, this));
		}
		public virtual void  ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, string notificationMethod)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand22(method, notificationMethod, this));
		}
		public virtual void  ICompilerLog_logNoticeObjectCreation(IModeledMethod method, string createdType, IClassName notificationClass)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand23(method, createdType, notificationClass, this));
		}
		public virtual void  ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand24(method, fieldClass, fieldName, notificationClass, this));
		}
		/// <summary>
		/// Queues a command with no arguments; any class context for it is whatever the delegate
		/// holds when the command runs.
		/// </summary>
		public virtual void  ICompilerLog_logClassAlreadyInstrumented()
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand25(this));
		}
		public virtual void  ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, string msg)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand26(method, lineNumber, msg, this));
		}
		/// <summary>
		/// The settings object is queued by reference, not copied, and is read by the delegate
		/// later.
		/// </summary>
		public virtual void  ICompilerLog_logFileSettings(DGFileSettings fileSettings)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand27(fileSettings, this));
		}
		public virtual void  ICompilerLog_dumpFile(string context, string filename, ListGlue contents)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand28(context, filename, contents, this));
		}
		public virtual void  ICompilerLog_logInvalidSettings(string specifics)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand29(specifics, this));
		}
		public virtual void  ICompilerLog_logTitleMessage(string title)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand30(title, this));
		}
		public virtual void  ICompilerLog_logErrorMessage(string error)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand31(error, this));
		}
		public virtual void  ICompilerLog_logMessage(string message)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand32(message, this));
		}
		/// <summary>
		/// Both logException overloads queue their own command; they differ only in whether a
		/// context string goes along with the exception.
		/// </summary>
		public virtual void  ICompilerLog_logException(System.Exception e)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand33(e, this));
		}
		public virtual void  ICompilerLog_logException(string context, System.Exception e)
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand34(context, e, this));
		}
		/// <summary>
		/// Enqueues the close instead of closing now; see the command class above for what that
		/// means for calls made afterwards.
		/// </summary>
		public virtual void  ICompilerLog_close()
		{
			addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand35(this));
		}
		/// <summary>
		/// Read straight from the delegate without waiting for the queue. It covers only what the
		/// delegate has received so far: with ten calls queued and three executed, it can reflect
		/// at most those three.
		/// </summary>
		public virtual ISummaryInfo ICompilerLog_getSummaryInfo()
		{
			return fDelegate.ICompilerLog_getSummaryInfo();
		}
		/// <summary>
		/// Gated on the dynamic-instrumentation flag exactly like logMethodCalls; when the flag is
		/// off, the class name is dropped here.
		/// </summary>
		public virtual void  ICompilerLog_logClassTraced(string className)
		{
			if (ICompilerLog_isLogDynamicInstrEnabled())
			{
				addAsyncLoggingCommand(new AnonymousClassAAsynchLoggingCommand36(className, this));
			}
		}
		
		/// <summary>
		/// The single point where every deferred command enters the queue. It does not wait for
		/// execution, so each logging method returns as soon as the queue accepts the item.
		/// </summary>
		private void  addAsyncLoggingCommand(IExecutableItem item)
		{
			fQueue.IExecutionQueue_addExecutableItem(item);
		}
		
		/// <summary>
		/// Not queued: the delegate is asked to flush now, which covers only entries whose commands
		/// have already run, not those still waiting in the queue.
		/// </summary>
		public virtual void  ICompilerLog_suggestFlush()
		{
			fDelegate.ICompilerLog_suggestFlush();
		}
		
		/// <summary>
		/// Same gate as the other dynamic-instrumentation methods; details are dropped when the
		/// flag is off at call time.
		/// </summary>
		public virtual void  ICompilerLog_logDetails(CompilerLogDetails details)
		{
			if (ICompilerLog_isLogDynamicInstrEnabled())
			{
				addAsyncLoggingCommand(new LogDetailsCommand(this, details));
			}
		}
		
		/// <summary>
		/// Also called by the four gated methods (logMethodCalls, logMethodTraced, logClassTraced,
		/// logDetails). Each call reaches the delegate synchronously on the caller's thread.
		/// </summary>
		public virtual bool  ICompilerLog_isLogDynamicInstrEnabled()
		{
			return fDelegate.ICompilerLog_isLogDynamicInstrEnabled();
		}
		
		/// <summary>
		/// Not queued, so the delegate's saved class is replaced immediately, while commands queued
		/// before this call may still be waiting to run.
		/// </summary>
		public virtual void  ICompilerLog_saveLastMutatedClass(IModeledClass mutatedClass)
		{
			fDelegate.ICompilerLog_saveLastMutatedClass(mutatedClass);
		}
		
		/// <summary>
		/// Also direct: whatever this logs reaches the delegate ahead of any commands still waiting
		/// in the queue, so its position relative to queued entries depends on how far the queue
		/// has got.
		/// </summary>
		public virtual void  ICompilerLog_logLastMutatedClass()
		{
			fDelegate.ICompilerLog_logLastMutatedClass();
		}
        #endregion
	}
}
