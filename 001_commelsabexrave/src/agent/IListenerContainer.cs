/*
 * Supplies a data source listener from its names, type, deletion support and batch size.
 */
namespace com.melsabex.rave.agent
{
	
	using IDataSourceListener = com.melsabex.rave.agent.ds.IDataSourceListener;
	
	public interface IListenerContainer
	{
		IDataSourceListener getListener(string dataSourceName, string dataSourceDisplayName, string dataSourceType, bool deletionSupport, int batchSize);
	}
}
