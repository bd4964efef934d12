/*
 * Checks that a method tracer's parameters carry a non-empty name that AgentMetric accepts as a
 * metric name, and throws a ValidationException with a localizable message otherwise.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using com.melsabex.introscope.spec.metric;
using com.melsabex.diagnos.cmp.tracer;

namespace com.melsabex.introscope.probebuilder.validate {
	public class MetricNameValidator : IMethodTracerValidator {

		public virtual void IMethodTracerValidator_validateParameters(AttributeListing parameters) {
			string name = null;
			IteratorGlue keys = parameters.getKeys();
			while (keys.hasNext()) {
				string key = (string) keys.next();
				if (key.Equals("name")) {
					name = parameters.get_Renamed(key);
					// Scanning stops at the first name key, and keys other than name are neither
					// read nor rejected.
					break;
				}
			}
			// A missing key and an empty value both give the same missing-name error.
			if (name == null || name.Length == 0) {
				throw new ValidationException(new SimpleLocalizableMessage("Probe_Builder_Validation_Exception_Missing_Metric_Name_Error"));
			}
			try {
				AgentMetric.verifyValidMetricName(name);
			}
			catch (BadlyFormedNameException e) {
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Invalid_Metric_Name_Error", e.ILocalizableException_getLocalizableMessage()));
			}
		}

	}
}
