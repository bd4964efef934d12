using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.thread;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.util.concurrent {
	
	
	/// <summary>
	/// Used as a factory of Threads which have a constant name.
	/// </summary>
	public class ConstantNameThreadFactory : ThreadFactory {
		private string fName;
		private IThreadFactory fThreadFactory;
		
		public ConstantNameThreadFactory (string name) {
			fName = name;
		}

		public ConstantNameThreadFactory (string name, IThreadFactory threadFactory) : this (name) {
			fThreadFactory = threadFactory;
		}
		

		/// <summary>
		/// Creates a new thread with the constant name. Invoked by QueuedExecutor methods when new threads need to be created.
		/// </summary>
		/// <returns> a new Thread </returns>
		public virtual ThreadGlue newThread(RunnableGlue command) {
			// Every thread gets the same name. A supplied factory creates the threads when one is
			// given, otherwise a plain thread is made.
			if (fThreadFactory != null) {
				return fThreadFactory.IThreadFactory_createNewThread (fName, command);
			} else {
				return new ThreadGlue (command, fName);
			}
		}
	}
}
