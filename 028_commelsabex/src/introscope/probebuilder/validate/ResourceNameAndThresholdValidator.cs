/*
 * Checks the parameters of a method tracer that needs a resource name and a threshold, and throws
 * a ValidationException with a localizable message at the first problem. Only the keys name and
 * threshold are allowed. The name must be non-empty and pass the resource check of
 * AgentMetricPrefix, and the threshold must be a non-empty, non-negative integer. Name problems
 * are reported before threshold problems.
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
	public class ResourceNameAndThresholdValidator : IMethodTracerValidator {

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
					throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Unexpected_Tracer_Parameter_Error", key));
				}
			}
			if (name == null || name.Length == 0) {
				throw new ValidationException(new SimpleLocalizableMessage("Probe_Builder_Validation_Exception_Missing_Resource_Name_Error"));
			}
			try {
				AgentMetricPrefix.verifyValidResource(name);
			}
			catch (BadlyFormedNameException ) {
				// The error message carries the rejected name itself, not the message of the
				// caught exception.
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Invalid_Resource_Name_Error", name));
			}
			if (threshold == null || threshold.Length == 0) {
				throw new ValidationException(new SimpleLocalizableMessage("Probe_Builder_Validation_Exception_Missing_Threshold_Error"));
			}
			try {
				int intVal = IntegerGlue.parseInt(threshold);
				if (intVal < 0) {
					throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Negative_Threshold_Error", Convert.ToString(intVal)));
				}
			}
			catch (FormatException ) {
				// Text such as "12a" lands here and is echoed back unchanged in the message, while
				// a negative number such as "-3" is reported by the sign check above.
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Threshold_Not_An_Integer_Error", threshold));
			}
		}

	}
}
