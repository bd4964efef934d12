/*
 * Collects instrumentation records in four in-memory lists and hands each list to
 * DatabaseStoreDelegate in batches. The logging entry points record only when a connection manager
 * is present; they bump a counter and append to the matching list under that list's lock. A list
 * is stored and cleared as soon as it grows past kBatchSize, and suggestFlush stores and clears
 * all four lists regardless of size. Permanent directive details skip the lists and go straight to
 * the delegate. There is no heartbeat here, so leftover records wait for the next suggestFlush or
 * batch overflow.
 */
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using System;
using System.Collections.Concurrent;

namespace com.melsabex.introscope.agent.db {
	/// <summary>
	/// A {@link ICompilerLog} that stores infomation about the instrumented methods in memory
	/// then dumps the change information to the database
	/// </summary>
	public class DGCompilerMemoryLog : ICompilerLog
	{
		/// <summary>
		/// The field initializer sets kBatchSize to 25000, but the constructor replaces it with the
		/// logBatchSize property, whose default argument is 2500. So 2500 applies unless the
		/// property is configured.
		/// </summary>
		public DGCompilerMemoryLog(IAgent agent) {
			this.fMethodsTraced = new ArrayListGlue();
			this.fMethodsNotTraced = new ArrayListGlue();
			this.fClassTraced = new ArrayListGlue();
			this.fMethodTracers = new ArrayListGlue();
			
			var props = agent.IAgent_getIndexedProperties();
			this.kBatchSize = props.safeGetIntProperty("introscope.agent.remoteagentdynamicinstrumentation.logBatchSize", 2500, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			this.kStoreClassSkip = props.safeGetBooleanProperty("introscope.agent.remoteagentdynamicinstrumentation.storeSkips", false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
		}

		/// <summary>
		/// Records nothing unless a connection manager is set; the manager is only checked, not
		/// passed on.
		/// </summary>
		public virtual void ICompilerLog_logMethodTraced(IModeledMethod m) {
			if(getManager() != null) {
				setCountLogMethodNotTraced(getCountLogMethodNotTraced() + 1);
				logMethodTraced(m);
			}
		}

		public virtual void ICompilerLog_logClassTraced(string className) {
			if(getManager() != null) {
				setCountLogClassTraced(getCountLogClassTraced() + 1);
				logClassTraced(className);
			}
		}

		public virtual void ICompilerLog_logMethodCalls(IModeledMethod method, ListGlue methodCalls) {
			if(getManager() != null) {
				setCountLogMethodTraced(getCountLogMethodTraced() + 1);
				logMethodNotTraced(method, methodCalls);
			}
		}

		/// <summary>
		/// lineNumber is not stored; only the method and the tracer reach the list.
		/// </summary>
		public virtual void ICompilerLog_logMethodTracer(IModeledMethod method, int lineNumber, MethodTracer tracer) {
			if(getManager() != null) {
				setCountLogMethodTracer(getCountLogMethodTracer() + 1);
				logMethodTracers(method, tracer);
			}
		}

		/// <summary>
		/// Goes straight to the delegate with no manager check, no lock and no batching, so each
		/// call is stored on its own.
		/// </summary>
		public virtual void logPermanentDirectiveInfo(IClassName className, string methodName, string tracerName, string tracerGroupName, string tracerParameters, string tracerClass, string tracerResource) {
			DatabaseStoreDelegate.storeSpecialMethodsTracers(className, methodName, tracerName, tracerGroupName, tracerParameters, tracerClass, tracerResource);
		}

		/// <summary>
		/// Holds the list's lock for the append and for any store, so other callers logging the
		/// same kind wait while a full batch is written. With kBatchSize 2500, the 2501st add makes
		/// the size 2501, which is over 2500, so the list is stored and emptied and the next add
		/// starts at 1.
		/// </summary>
		private void logMethodTraced(IModeledMethod m) {
			lock(fMethodsTraced) {
				fMethodsTraced.add(m);
				if( fMethodsTraced.size() > kBatchSize) {
					// If the store call throws, clear is skipped, so the entries stay queued for
					// the next flush and the exception escapes to the logging caller.
					DatabaseStoreDelegate.storeMethodsTraced( fMethodsTraced);
					fMethodsTraced.clear();
				}
			}
		}

		/// <summary>
		/// Adds two entries per call, the method and then its call list, so the size check counts
		/// entries, not methods. With kBatchSize 2500 the store fires on the 1251st call, at 2502
		/// entries, and a stored list always holds whole pairs.
		/// </summary>
		private void logMethodNotTraced(IModeledMethod m, ListGlue methodCalls) {
			lock(fMethodsNotTraced) {
				fMethodsNotTraced.add(m);
				fMethodsNotTraced.add(methodCalls);
				if( fMethodsNotTraced.size() > kBatchSize) {
					DatabaseStoreDelegate.storeMethodsNotTraced( fMethodsNotTraced);
					fMethodsNotTraced.clear();
				}
			}
		}

		/// <summary>
		/// Class names are stored as plain strings, one entry per call.
		/// </summary>
		private void logClassTraced(string className) {
			lock(fClassTraced) {
				fClassTraced.add(className);
				if( fClassTraced.size() > kBatchSize) {
					DatabaseStoreDelegate.storeClassesTraced( fClassTraced);
					fClassTraced.clear();
				}
			}
		}

		/// <summary>
		/// Uses the same pairing as the not-traced list, method then tracer, so the batch fires
		/// after kBatchSize/2 + 1 calls, which is 1251 for 2500.
		/// </summary>
		private void logMethodTracers(IModeledMethod method, MethodTracer tracer) {
			lock (fMethodTracers) {
				fMethodTracers.add(method);
				fMethodTracers.add(tracer);
				if (fMethodTracers.size() > kBatchSize) {
					DatabaseStoreDelegate.storeMethodsTracers(fMethodTracers);
					fMethodTracers.clear();
				}
			}
		}

        /// <summary>
        /// The remaining interface members do nothing; getPath and getSummaryInfo return null.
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
        /// <summary>
        /// Details are dropped; unlike the database log, this class has no skip-details list to
        /// hold them.
        /// </summary>
        public virtual void ICompilerLog_logDetails(CompilerLogDetails details) { }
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
			// executeDatabaseFlush does not consult the immediate flag passed here; every flush
			// stores and clears all four lists.
			executeDatabaseFlush(true);
		}

		/// <summary>
		/// Every logging entry point checks this; while the manager is null, those calls neither
		/// count nor store anything.
		/// </summary>
		private IConnectionManager getManager() {
			return manager;
		}

		/// <summary>
		/// Plain read-then-write accessors; callers increment through them without holding any
		/// lock.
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

		private void setCountLogMethodTracer(int countLogMethodTracer) {
			this.countLogMethodTracer=  countLogMethodTracer;
		}

		private int getCountLogMethodTracer() {
			return countLogMethodTracer;
		}

		/// <summary>
		/// Stores each list even when it is empty, in the order classes, methods not traced,
		/// methods traced, tracers, and releases each lock before taking the next.
		/// </summary>
		private void executeDatabaseFlush(bool immediate) {
			lock (fClassTraced) {
				// The same list object is cleared and reused, so anything the delegate needs from
				// it has to be taken before the call returns.
				DatabaseStoreDelegate.storeClassesTraced( fClassTraced);
				fClassTraced.clear();
			}

			lock (fMethodsNotTraced) {
				DatabaseStoreDelegate.storeMethodsNotTraced( fMethodsNotTraced);
				fMethodsNotTraced.clear();
			}

			lock (fMethodsTraced) {
				DatabaseStoreDelegate.storeMethodsTraced( fMethodsTraced);
				fMethodsTraced.clear();
			}

			lock (fMethodTracers) {
				DatabaseStoreDelegate.storeMethodsTracers(fMethodTracers);
				fMethodTracers.clear();
			}
		}

		/// <summary>
		/// This log is always enabled (all calls store use into database)
		/// </summary>
		public virtual bool ICompilerLog_isLogDynamicInstrEnabled()
		{
			// Returns true whether or not a manager is set, even though the entry points record
			// nothing without one.
			return true;
		}

		/// <summary>
		/// The last-mutated-class hooks are empty in this log too.
		/// </summary>
		public void ICompilerLog_saveLastMutatedClass(IModeledClass modeledClass) {}

		public void ICompilerLog_logLastMutatedClass() {}

		/// <summary>
		/// Largest number of directives that can be queued up for database inclusion, unless a flush is forced, before a flush of the list occurs (to prevent excessive memory consumption)
		/// </summary>
		private int kBatchSize = 25000;
		//[ not willing to live with bloat of DGCompilerDatabaseLog
		private int countLogMethodNotTraced;
		/// <summary>
		/// Counters start at zero and go up once per accepted call; batching is driven by list
		/// sizes, not by these counts.
		/// </summary>
		private int countLogMethodTraced;
		private int countLogClassTraced;
		private int countLogSkippedMethodDetails;
		private int countLogSkippedClassDetails;
		private int countLogMethodTracer;
		/// <summary>
		/// Each list is created once in the constructor and also serves as its own lock, so loggers
		/// and flushes synchronize on the same object.
		/// </summary>
		private ListGlue fMethodsTraced;
		private ListGlue fMethodsNotTraced;
		private ListGlue fClassTraced;
		private ListGlue fMethodTracers;
		/// <summary>
		/// Checked by every logging entry point; while it is null, nothing is recorded.
		/// </summary>
		private IConnectionManager manager;
		//]
		//true means we log class files that were skipped for other reasons than more efficient instrumentation (start with java.lang or sun, abstract class or interface, classfile too big, etc...)
		private bool kStoreClassSkip;
	}
}
