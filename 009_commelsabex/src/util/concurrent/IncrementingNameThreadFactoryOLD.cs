using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.thread;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.util.concurrent {
	
	
	/// <summary>
	/// A new thread factory that is identical to the old one, except that it
	/// will increment the name of the thread factory consistently.
	/// </summary>
	public class IncrementingNameThreadFactoryOLD : ThreadFactory {
		private int fCount;
		private string fName;
		private IThreadFactory fThreadFactory;
		
		public IncrementingNameThreadFactoryOLD (string name) {
			fName = name;
		}

		public IncrementingNameThreadFactoryOLD (string name, IThreadFactory threadFactory) : this (name) {
			fThreadFactory = threadFactory;
		}
		

		/// <summary>
		/// Creates a new thread named with the next number in the sequence. Invoked by QueuedExecutor methods when new threads need to be created.
		/// </summary>
		/// <returns> a new Thread </returns>
		public virtual ThreadGlue newThread(RunnableGlue command) {
			// The lock makes each caller get a distinct number, counting from 1 as in "name 1",
			// "name 2".
			lock (this) {
				fCount++;
				string thisName = fName + " " + fCount;
				if (fThreadFactory != null) {
					return fThreadFactory.IThreadFactory_createNewThread (thisName, command);
				} else {
					return new ThreadGlue (command, thisName);
				}
			}
		}
	}
}
