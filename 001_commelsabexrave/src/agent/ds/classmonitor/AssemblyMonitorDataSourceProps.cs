/*
 * Plain public settings: upload size limit, classes per run, initial wait.
 */
namespace com.melsabex.rave.agent.ds.classmonitor
{
	public sealed class AssemblyMonitorDataSourceProps
	{
		public long maxFileSizeToUpload;
		
		public long maxClassesPerRun = 100;
		
		public long initialWaitTime = 300;
	}
}
