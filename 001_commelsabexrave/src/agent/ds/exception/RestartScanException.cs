using System;
namespace com.melsabex.rave.agent.ds.exception
{
	/// <summary> Thrown by DirectoryScanner when there is a need to restart the scan.
	/// An example is when a new file Agent File Spec is added which affects a already in-progress scan.
	/// 
	/// This class is NOT part of the Agent LiveBench API.</summary>
	public class RestartScanException:ADataSourceCollectionException
	{
		private const long serialVersionUID=1L;
		public RestartScanException(System.String reason):base(reason)
		{
		}
		/// <summary>
		/// The reason is stored only as the exception Message, so this returns exactly what the
		/// constructor received.
		/// </summary>
		public virtual System.String getReason()
		{
			return this.Message;
		}
	}
}
