/*
 * Implements the compiler log interface as a batching log that holds five lists of instrumentation
 * records and passes them to store helpers. The constructor creates the lists, registers a flush
 * behavior on the agent's common heartbeat, and reads the batch size and skip-storing switch from
 * agent properties. The heartbeat behavior and suggestFlush both end in executeDatabaseFlush,
 * which takes each list's lock in turn and hands the list to its store helper. The heartbeat
 * passes an immediate flag of false and suggestFlush passes true. The logging entry points and the
 * private log and store helpers have empty bodies, so these calls return without changing any
 * state.
 */
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.task;
using com.melsabex.util.text;
using System;
using System.Collections.Concurrent;

namespace com.melsabex.introscope.agent.db {
	/// <summary>
	/// Stores the infomation about the instrumented methods in memory
	/// then dumps the change information to the database
	/// </summary>
	public class DGCompilerDatabaseLog : ICompilerLog
	{
		/// <summary>
		/// The lists are created before the flush behavior is registered, so a heartbeat run that
		/// starts while the constructor is still going finds non-null lists to lock; locking on a
		/// null reference throws in C#.
		/// </summary>
		public DGCompilerDatabaseLog(IStringLocalizer localizer, IModuleFeedbackChannel feedback, IAgent heartbeatSource, IExecutionQueue queue) {
			this.fModuleFeedback = feedback;
			this.fLocalizer = localizer;
			this.fQueue = queue;
			this.fMethodsTraced = new ArrayListGlue();
			this.fMethodsNotTraced = new ArrayListGlue();
			this.fClassTraced = new ArrayListGlue();
			this.fSkipClassDetails = new ArrayListGlue();
			this.fMethodTracers = new ArrayListGlue();
			
			//this will dump accumulated information to the database every so often
			IntervalHeartbeat fCommonHeartbeat = heartbeatSource.IAgent_getCommonHeartbeat();
			// Registers under the name "database dump"; each run flushes with immediate set to
			// false, while suggestFlush passes true.
			fCommonHeartbeat.addBehavior(new DatabaseFlushBehavior(this), "database dump", true, 5000L, false);

			// The batch size comes from the logBatchSize property, with 2500 as the default handed
			// to the lookup; the agent's own feedback channel and localizer are passed here, not
			// the ones given to the constructor.
			kBatchSize = heartbeatSource.IAgent_getIndexedProperties().safeGetIntProperty("introscope.agent.remoteagentdynamicinstrumentation.logBatchSize", 2500, heartbeatSource.IAgent_getModuleFeedback(), heartbeatSource.IAgent_getStringLocalizer());
			// Storing skips stays off unless the storeSkips property turns it on; the default
			// passed is false.
			kStoreClassSkip = heartbeatSource.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.remoteagentdynamicinstrumentation.storeSkips", false, heartbeatSource.IAgent_getModuleFeedback(), heartbeatSource.IAgent_getStringLocalizer());
		}

		/// <summary>
		/// Returns without touching fMethodsTraced or any counter.
		/// </summary>
		public virtual void ICompilerLog_logMethodTraced(IModeledMethod m) {
		}

		public virtual void ICompilerLog_logClassTraced(string className) {
		}

		public virtual void ICompilerLog_logDetails(CompilerLogDetails details) {
		}

		/// <summary>
		/// Receives a method with its list of calls, the pair the memory log queues as not traced;
		/// here it returns with no state change.
		/// </summary>
		public virtual void ICompilerLog_logMethodCalls(IModeledMethod method, ListGlue methodCalls) {
		}

        public virtual void ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, MethodTracer tracer) {
		}

		/// <summary>
		/// The private log helpers have empty bodies, so nothing in this class appends to the five
		/// lists.
		/// </summary>
		private void logMethodTraced(IModeledMethod m) {
		}

		private void logMethodNotTraced(IModeledMethod m, ListGlue methodCalls) {
		}

		private void logClassTraced(string className) {
		}

		private void logSkipClassDetails(CompilerLogDetails detail) {
		}

		private void logMethodTracers(IModeledMethod method, MethodTracer tracer) {
		}

		/// <summary>
		/// Each store helper gets the immediate flag and the live list while executeDatabaseFlush
		/// holds that list's lock; the bodies are empty, so the list is neither read nor cleared.
		/// </summary>
		private void storeMethodsTraced(bool immediate, ListGlue methodsTraced) {
		}

		private void storeMethodsNotTraced(bool immediate, ListGlue methodsNotTraced) {
		}

		private void storeClassTraced(bool immediate, ListGlue classTraced) {
		}

		private void storeSkipClassDetails(bool immediate, ListGlue skipClassDetails) {
		}

		private void storeMethodTracers(bool immediate, ListGlue methodTracers) {
		}

		/// <summary>
		/// The remaining interface members do nothing; getPath and getSummaryInfo return null, so
		/// callers must cope with a null path and a null summary from this log.
		/// </summary>
		public virtual void ICompilerLog_close() { }
		public virtual void ICompilerLog_dumpFile(string context, string filename, ListGlue contents) { }
		public virtual void ICompilerLog_finishAborted(string element) { }
		public virtual void ICompilerLog_finishArchive(string archive) { }
		public virtual void ICompilerLog_finishDirectory(string directory) { }
		public virtual void ICompilerLog_finishException(string element) { }
		public virtual string ICompilerLog_getPath() { return null; }
		public virtual ISummaryInfo ICompilerLog_getSummaryInfo() { return null; }
		public virtual void ICompilerLog_logClassAlreadyInstrumented() { }
		public virtual void ICompilerLog_logClassSubstitution(IModeledMethod method, int lineNumber, string originalClassName, string substituteClassName) { }
		public virtual void ICompilerLog_logErrorMessage(string error) { }
		public virtual void ICompilerLog_logException(Exception e) { }
		public virtual void ICompilerLog_logException(string context, Exception e) { }
		public virtual void ICompilerLog_logFileSettings(DGFileSettings fileSettings) { }
		public virtual void ICompilerLog_logHeader(string copyright, string releaseAndBuildVersion, string dgVersion) { }
		public virtual void ICompilerLog_logInheritanceChange(IClassName originalSuperClass, IClassName newSuperClass) { }
		public virtual void ICompilerLog_logInstrumentation(IModeledMethod method, int lineNumber, string fullyQualifiedMethodName) { }
		public virtual void ICompilerLog_logInternalError(IModeledMethod method, int lineNumber, string msg) { }
		public virtual void ICompilerLog_logInvalidSettings(string specifics) { }
		public virtual void ICompilerLog_logMemberReferenceChange(string originalMember, string newMember) { }
		public virtual void ICompilerLog_logMessage(string message) { }
		public virtual void ICompilerLog_logNoticeConstructorCompletion(IModeledMethod method, string notificationMethod) { }
		public virtual void ICompilerLog_logNoticeFieldAssignment(IModeledMethod method, string fieldClass, string fieldName, IClassName notificationClass) { }
		public virtual void ICompilerLog_logNoticeObjectCreation(IModeledMethod method, string createdType, IClassName notificationClass) { }
		public virtual void ICompilerLog_logSkippedBootstrapClass(string className) { }
		public virtual void ICompilerLog_logSkippedClass(string className) { }
		public virtual void ICompilerLog_logSkippedClassForFlag(string flagName) { }
		public virtual void ICompilerLog_logSkippedMethod(IClassName className, IMethodName methodName) { }
		public virtual void ICompilerLog_logStartupCallInsertion(IModeledMethod method, int lineNumber, IClassName traceClassName) { }
		public virtual void ICompilerLog_logSubstituteResult(IModeledMethod method, string substituteMethod) { }
		public virtual void ICompilerLog_logTitleMessage(string title) { }
		public virtual void ICompilerLog_setCopiedFile(string filename) { }
		public virtual void ICompilerLog_setCurrentClass(IClassName className) { }
		public virtual void ICompilerLog_setCurrentMethod(IClassName className, IMethodName methodName) { }
		public virtual void ICompilerLog_setSkippedClass(IClassName className) { }
		public virtual void ICompilerLog_setSkippedFile(string filename) { }
		public virtual void ICompilerLog_startArchive(string archive) { }
		public virtual void ICompilerLog_startDirectory(string directory) { }

		/// <summary>
		/// Called when the instrumentation of a class is finished, and flushes the information into the database
		/// </summary>
		public virtual void ICompilerLog_suggestFlush() {
			// Passes immediate as true, which separates this end-of-class flush from the
			// heartbeat's periodic flush, which passes false.
			executeDatabaseFlush(true);
		}

		private void setManager(IConnectionManager manager) {
			this.manager = manager;
		}

		private IConnectionManager getManager() {
			return manager;
		}

		/// <summary>
		/// Private counter accessors; an increment through them is a separate read and write, so it
		/// is not atomic across threads.
		/// </summary>
		private void setCountLogMethodNotTraced(int countLogMethodNotTraced) {
			this.countLogMethodNotTraced = countLogMethodNotTraced;
		}

		private int getCountLogMethodNotTraced() {
			return countLogMethodNotTraced;
		}

		private void setCountLogMethodTraced(int countLogMethodTraced) {
			this.countLogMethodTraced = countLogMethodTraced;
		}

		private int getCountLogMethodTraced() {
			return countLogMethodTraced;
		}

		private void setCountLogClassTraced(int countLogClassTraced) {
			this.countLogClassTraced = countLogClassTraced;
		}

		private int getCountLogClassTraced() {
			return countLogClassTraced;
		}

		private void setCountLogSkippedMethodDetails(int countLogSkippedMethodDetails) {
			this.countLogSkippedMethodDetails=  countLogSkippedMethodDetails;
		}

		private int getCountLogSkippedMethodDetails() {
			return countLogSkippedMethodDetails;
		}

		private void setCountLogSkippedClassDetails(int countLogSkippedClassDetails) {
			this.countLogSkippedClassDetails=  countLogSkippedClassDetails;
		}

		private int getCountLogSkippedClassDetails() {
			return countLogSkippedClassDetails;
		}

		private void setCountLogMethodTracer(int countLogMethodTracer) {
			this.countLogMethodTracer=  countLogMethodTracer;
		}

		private int getCountLogMethodTracer() {
			return countLogMethodTracer;
		}

		/// <summary>
		/// Visits the lists in a fixed order: classes, methods not traced, methods traced, skip
		/// details, tracers. Each lock is released before the next is taken, so a flush never holds
		/// two list locks. A caller blocked on one list waits only for that list's store call.
		/// </summary>
		private void executeDatabaseFlush(bool immediate) {
			// Locks on the list object itself, the same monitor any code appending to that list
			// would use.
			lock (fClassTraced) {
				storeClassTraced(immediate, fClassTraced);
			}

			lock (fMethodsNotTraced) {
				storeMethodsNotTraced(immediate, fMethodsNotTraced);
			}

			lock (fMethodsTraced) {
				storeMethodsTraced(immediate, fMethodsTraced);
			}

			lock (fSkipClassDetails) {
				storeSkipClassDetails(immediate, fSkipClassDetails);
			}

			lock (fMethodTracers) {
				storeMethodTracers(immediate, fMethodTracers);
			}
		}

		/// <summary>
		/// This log is always enabled (all calls store use into database)
		/// </summary>
		public virtual bool ICompilerLog_isLogDynamicInstrEnabled()
		{
			// Returns true regardless of configuration; neither kStoreClassSkip nor the batch size
			// affects it.
			return true;
		}

		/// <summary>
		/// The last-mutated-class hooks are empty: nothing is saved, so there is nothing to log
		/// later.
		/// </summary>
		public void ICompilerLog_saveLastMutatedClass(IModeledClass modeledClass) {}

		public void ICompilerLog_logLastMutatedClass() {}


		///<summary>
		///A task that flushes the accumulated information to the database
		///
		///Scheduled on the common heartbeat every 5 seconds
		///</summary>
		private sealed class DatabaseFlushBehavior : ITimestampedRunnable {
			/// <summary>
			/// Back-reference to the owning log, set once through InitBlock from the constructor.
			/// </summary>
			private DGCompilerDatabaseLog enclosingInstance;
			public DatabaseFlushBehavior(DGCompilerDatabaseLog enclosingInstance) {
				InitBlock(enclosingInstance);
			}
			private void InitBlock(DGCompilerDatabaseLog enclosingInstance) {
				this.enclosingInstance = enclosingInstance;
			}
			public DGCompilerDatabaseLog Enclosing_Instance
			{
				get{
					return enclosingInstance;
				}
			}
			/// <summary>
			/// The timestamp is ignored; each heartbeat run performs a non-immediate flush of all
			/// five lists.
			/// </summary>
			public void ITimestampedRunnable_execute(long nowInMillis) {
				Enclosing_Instance.executeDatabaseFlush(false);
			}
		}

		/// <summary>
		/// Largest number of directives that can be queued up for database inclusion, unless a flush is forced, before a flush of the queue occurs (to prevent excessive memory consumption)
		/// </summary>
		private int kBatchSize = 2500;
		//[ not willing to live with bloat of DGCompilerMemoryLog
		private int countLogMethodNotTraced;
		/// <summary>
		/// The counters start at zero and change only through the private setters; none of them is
		/// compared against kBatchSize.
		/// </summary>
		private int countLogMethodTraced;
		private int countLogClassTraced;
		private int countLogSkippedMethodDetails;
		private int countLogSkippedClassDetails;
		private int countLogMethodTracer;
		private IModuleFeedbackChannel fModuleFeedback;
		private IStringLocalizer fLocalizer;
		private IExecutionQueue fQueue;
		/// <summary>
		/// The five pending lists are created once and never replaced. Each one also serves as the
		/// monitor for its own lock in executeDatabaseFlush, which keeps those locks on a stable
		/// object.
		/// </summary>
		private ListGlue fMethodsTraced;
		private ListGlue fMethodsNotTraced;
		private ListGlue fSkipClassDetails;
		private ListGlue fClassTraced;
		private ListGlue fMethodTracers;
		/// <summary>
		/// Connection manager, which stays null until setManager assigns it.
		/// </summary>
		private IConnectionManager manager;
		//]
		//true means we log class files that were skipped for other reasons than more efficient instrumentation (start with java.lang or sun, abstract class or interface, classfile too big, etc...)
		private bool kStoreClassSkip;
	}
}
