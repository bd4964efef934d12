namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	/// <summary>
	/// Marks the classes that use the dynamic instrumentation constants: the directive types,
	/// instrumentation flags and default group names in IDynamicInstrumentationImplementationConstants_Fields.
	/// </summary>
	public interface IDynamicInstrumentationImplementationConstants
	{
	}
}
