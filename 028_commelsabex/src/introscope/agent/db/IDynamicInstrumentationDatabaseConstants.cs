namespace com.melsabex.introscope.agent.db
{
	/// <summary>
	/// Marks the classes that use the dynamic instrumentation database's table names, held in
	/// IDynamicInstrumentationDatabaseConstants_Fields.
	/// </summary>
	public interface IDynamicInstrumentationDatabaseConstants
	{
	}
}
