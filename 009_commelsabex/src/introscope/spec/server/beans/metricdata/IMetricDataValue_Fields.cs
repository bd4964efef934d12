/*
 * Holds one shared zero-length IMetricDataValue array for callers that need an empty result.
 */
namespace com.melsabex.introscope.spec.server.beans.metricdata
{
	public struct IMetricDataValue_Fields
	{
		public static readonly IMetricDataValue[] kCanonicalEmptyArray = new IMetricDataValue[0];
	}
}
