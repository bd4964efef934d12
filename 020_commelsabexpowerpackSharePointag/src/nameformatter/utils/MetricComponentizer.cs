using System;
using System.Collections.Generic;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils {
	/// <summary>
	/// Handle for storing the componentized version of Metrics
	/// </summary>
	internal sealed class MetricComponentizer {
		private static Dictionary<String, ComponentizedMetric> metricTemplates = new Dictionary<String, ComponentizedMetric>();
		private static Object METRICTEMPLATELOCK = new Object();

		/// <summary>
		/// Query for ComponentizedMetric based on metric string
		/// </summary>
		public static ComponentizedMetric GetComponentizedMetric(String metricTemplateStr) {
			ComponentizedMetric retVal = null;
			if (!string.IsNullOrEmpty(metricTemplateStr)) {
				//Check in the metric template, is it already stored
				lock (METRICTEMPLATELOCK) {
					if (metricTemplates.ContainsKey(metricTemplateStr)) { // maintain pool
						retVal = metricTemplates[metricTemplateStr];
					}
				}
				if (retVal == null) {
					//Lock and Add it to the metric template and return it,.
					lock (METRICTEMPLATELOCK) {
						// Checked again under the lock so two threads missing the cache together
						// still create only one entry.
						if (!metricTemplates.ContainsKey(metricTemplateStr)) {
							retVal = new ComponentizedMetric(metricTemplateStr);
							metricTemplates.Add(metricTemplateStr, retVal);
							SPLogger.Logger.info(SPLogger.Module, "MetricComponentizer: Dictionary Size is: " + metricTemplates.Count);
						} else {
							retVal = metricTemplates[metricTemplateStr];
						}
					}
				}
			}
			return retVal;
		}
	}
}
