/*
 * Checks the parameters of a method tracer that needs a metric name and a threshold. It throws a
 * ValidationException with a localizable message at the first problem it finds, and returns
 * normally when every check passes. The keys are scanned first. Then the name is checked for
 * presence and form, and last the threshold for presence, integer form and sign, so a bad name is
 * reported before any threshold problem.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using com.melsabex.introscope.spec.metric;
using com.melsabex.diagnos.cmp.tracer;

namespace com.melsabex.introscope.probebuilder.validate {
	public class MetricNameAndThresholdValidator : IMethodTracerValidator {

		public virtual void IMethodTracerValidator_validateParameters(AttributeListing parameters) {
			string name = null;
			string threshold = null;
			IteratorGlue keys = parameters.getKeys();
			while (keys.hasNext()) {
				string key = (string) keys.next();
				// the name of the metric of this type
				if (key.Equals("name")) {
					name = parameters.get_Renamed(key);
				}
				else if (key.Equals("threshold")) {
					threshold = parameters.get_Renamed(key);
				}
				else {
					// Any key other than name and threshold is rejected at once with that key in
					// the message, even when name and threshold are both fine.
					throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Unexpected_Tracer_Parameter_Error", key));
				}
			}
			if (name == null || name.Length == 0) {
				throw new ValidationException(new SimpleLocalizableMessage("Probe_Builder_Validation_Exception_Missing_Metric_Name_Error"));
			}
			try {
				AgentMetric.verifyValidMetricName(name);
			}
			catch (BadlyFormedNameException e) {
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Invalid_Metric_Name_Error", e.ILocalizableException_getLocalizableMessage()));
			}
			if (threshold == null || threshold.Length == 0) {
				throw new ValidationException(new SimpleLocalizableMessage("Probe_Builder_Validation_Exception_Missing_Threshold_Error"));
			}
			try {
				int intVal = IntegerGlue.parseInt(threshold);
				if (intVal < 0) {
					// A value such as "-5" parses and is reported here with "-5", while "0"
					// passes, so zero is an allowed threshold.
					throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Negative_Threshold_Error", Convert.ToString(intVal)));
				}
			}
			catch (FormatException ) {
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Threshold_Not_An_Integer_Error", threshold));
			}
		}

	}
}
