namespace com.melsabex.introscope.spec.server.xml
{
	/// <summary>
	/// The names that the metric type descriptions use for the parts of a metric type (see
	/// KMetricTypeDTDConstants_Fields); TypeInquisitor turns them into type cookie bits.
	/// </summary>
	public interface KMetricTypeDTDConstants
	{
	}

	/// <summary>The lowercase names of the metric type parts.</summary>
	public struct KMetricTypeDTDConstants_Fields
	{
		// underlying value types
		public const string kUnderlyingIntegerType = "integer";
		public const string kUnderlyingLongType = "long";
		public const string kUnderlyingStringType = "string";

		// kinds of numeric metrics
		public const string kCounterElement = "counter";
		public const string kFluctuatingCounterElement = "fluctuatingcounter";
		public const string kMonotonicallyIncreasingCounterElement = "monotonicallyincreasingcounter";
		public const string kRateElement = "rate";
		public const string kSaturationElement = "saturation";
		public const string kDurationElement = "duration";
		public const string kTimestampElement = "timestamp";
		public const string kPercentageElement = "percentage";
		public const string kIntervalCounterElement = "intervalcounter";

		// kinds of string metrics
		public const string kCollatingElement = "collating";
		public const string kCollatingSystemLogElement = "systemlog";
		public const string kIndividualEventsElement = "individualevents";
		public const string kThrowExceptionIndividualEventsElement = "throwexception";
		public const string kCatchExceptionIndividualEventsElement = "catchexception";

		// type properties
		public const string kConstantPropertyConstantValue = "constant";
		public const string kConstantPropertyChangingValue = "changing";
		public const string kConstantPropertyAggregationValue = "aggregation";
		public const string kConstantPropertyZeroCountAsHoleValue = "zerocountashole";
		public const string kPropertyDoNotAggregateValue = "donotaggregate";
	}
}
