using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server;
using com.melsabex.diagnos.cmp.tracer;

namespace com.melsabex.introscope.probebuilder.validate {
	/// <summary>
	/// Accepts a resource as the "name" and checks it as the metric made from that resource plus
	/// "Stalled Method Count". All other rules come from the base class.
	/// </summary>
	public sealed class StalledMethodTracerValidator : com.melsabex.introscope.probebuilder.validate.MetricNameAndThresholdValidator {
		private const string kStalledMethodCountMetricName = "Stalled Method Count";

		/// <summary>
		/// This writes into the caller's parameters, so after the call "name" holds the built
		/// metric name, not the resource that was passed in.
		/// </summary>
		public override void IMethodTracerValidator_validateParameters(AttributeListing parameters) {
			// determine the resource type and modify the name to make it look like other KVI specifiers, for validation
			string metricName = parameters.get_Renamed("name");
			// A name that is not a valid resource is left as it is, so the base class can check it
			// as a metric name and report any error.
			if (metricName != null && isValidResource(metricName)) {
				string resource = metricName;
				// For example, a resource R becomes R, then the metric separator, then "Stalled
				// Method Count".
				string entryCountMetricName = resource + KESESpecifierConstants.kMetricSeparatorString + kStalledMethodCountMetricName;
				parameters.put("name", entryCountMetricName);
			}
			// invalid names are reported by the base class validation
			// this has to be called after we've done messing with the above name
			base.IMethodTracerValidator_validateParameters(parameters);
		}
		/// <summary>
		/// Returns true when the name is a valid resource and false when it is not. It never throws
		/// BadlyFormedNameException.
		/// </summary>
		private bool isValidResource(string name) {
			try {
				AgentMetricPrefix.verifyValidResource(name);
				return (true);
			} catch (BadlyFormedNameException ) {
				// ignore, expected behavior for a resource check against an invalid base type 
			}
			return (false);
		}

	}
}
