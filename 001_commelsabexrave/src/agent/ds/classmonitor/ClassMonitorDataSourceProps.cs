/*
 * Plain public settings: maxFileSizeToUpload defaults to zero, maxClassesPerRun to 100.
 */
namespace com.melsabex.rave.agent.ds.classmonitor
{
    public sealed class ClassMonitorDataSourceProps
    {
        public long maxFileSizeToUpload;

        public long maxClassesPerRun = 100;

    }
}
