using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.thread
{
	/// <summary>
	/// Makes the threads of a component, so the host decides their kind (daemon or not) and
	/// priority. The thread is returned unstarted.
	/// </summary>
	public interface IThreadFactory
	{
		/// <summary>Makes a thread at the factory's default priority.</summary>
		ThreadGlue IThreadFactory_createNewThread(System.String nameFragment, RunnableGlue toRun);

		/// <summary>Makes a thread at the given priority.</summary>
		ThreadGlue IThreadFactory_createNewThread(int priority, System.String nameFragment, RunnableGlue toRun);
	}
}
