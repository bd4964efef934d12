using System;
namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary> Holds the (potentially possible,ME) metric names for an IntroscopeAppMapNode.<br>
	/// formerly known as IAppMapMetricPath.  ME = metric expression
	/// </summary>
	public interface IMetricPath
	{
		/// <summary>
		/// Can be a metric expression rather than one concrete metric name.
		/// </summary>
		String getMetricPath();
	}
}
