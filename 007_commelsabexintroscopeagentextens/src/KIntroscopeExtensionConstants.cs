namespace com.melsabex.introscope.agent.extensions
{
	/// <summary>
	/// Shared property names and defaults for boundary tracing; the protected constructor only lets
	/// subclasses create instances.
	/// </summary>
	public abstract class KIntroscopeExtensionConstants
	{
		/// <summary>
		/// The switch of boundary tracing: the key the core's allocator reads, so one setting turns
		/// both the service and the allocated stacks off.
		/// </summary>
		public const string kBundledTraceEnablingProperty = com.melsabex.introscope.agent.transactiontrace.ExtensionsBlameStackAllocator.kBundledTraceEnablingProperty;
		public const int kBundledTraceSizeDefaultValue = 1000;
		public const string kBundledTraceClampProperty = "com.wily.introscope.agent.transactiontrace.boundaryTracing.clamp";
		public const int kBundledTraceClampDefaultValue = 10000;
		public const string kBundledTraceTimeConstraintProperty = "com.wily.introscope.agent.transactiontrace.boundaryTracing.timeOut";
		public const string kBundledTraceCacheFlushFrequency = "com.wily.introscope.agent.transactiontrace.boundaryTracing.cacheFlushFrequency";
		/// <summary>
		/// Flush interval in seconds, kept as long unlike the int size defaults.
		/// </summary>
		public const long kBundledTraceCacheFlushDefaultValue = 30; // seconds

		protected KIntroscopeExtensionConstants()
		{
		}

		/// <summary>
		/// Key under which the tracer stores the caller node id in the map component parameters.
		/// </summary>
		public static string kOutgoingNode = "OutgoingNode";
	}

}
