namespace com.melsabex.introscope.api.instrument.dynamic {
	/// <summary>
	/// Wrapper class around the few properties that we need out of the Introscope properties file to configure the DynamicInstrumentationEventListener for later dynamic instrumentation calls.
	/// </summary>
	public class ADynamicInstrumentationPropertyDelegate
	{
		/// <summary>
		/// <value>the largest size of a class file in bytes that this DynamicInstrumentationEventListener will process (classes larger than this will be skipped and logged)</value>
		/// </summary>
		public virtual int getClassFileSizeLimit()
		{
			// No size held in an int can exceed int.MaxValue, so no class is skipped for size
			// here.
			return int.MaxValue;
		}
	}
}
