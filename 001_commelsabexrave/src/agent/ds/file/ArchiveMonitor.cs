/*
 * An archive-monitoring task that does no work. Every IDataSourceTask method is empty, and isDone
 * always reports true. Both getArchiveMonitor and getFileSystemMonitor return null, so callers of
 * the factory get no instance.
 */
using com.melsabex.rave.agent.ds.task;
using AFileSpec = com.melsabex.rave.agent.ds.@file.fileSpec.AFileSpec;
namespace com.melsabex.rave.agent.ds.file
{
	public class ArchiveMonitor:IDataSourceTask
	{
		protected internal ArchiveMonitor(FileSystemMonitor monitor)
		{
			// no op
		}
		/// <summary>
		/// Always returns null, whatever monitor is passed in.
		/// </summary>
		internal static ArchiveMonitor getArchiveMonitor(FileSystemMonitor monitor)
		{
			return null;
		}
		
		public virtual void  schedule()
		{
		}
		
		
		public virtual void  collect()
		{
		}
		
		public virtual bool isDone()
		{
			return true;
		}
		
		public virtual FileSystemMonitor getFileSystemMonitor()
		{
			return null;
		}
		public virtual void init(IDataSourceListener listener)
		{
		}
		
		public virtual void  stop()
		{
		}
		
		public virtual void  restartScan()
		{
		}
		
		public virtual void  restartCollection()
		{
		}
		
		public  void  reset()
		{
		}
		
		public  void  deleteArchive(AFileSpec archive)
		{
		}
		
		public  void  handleArchiveFileChange(ArchiveFileInfoHolder archiveFileHolder)
		{
		}
	}
}
