namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// A trace support: the shared object behind a family of tracers (the business transaction
	/// definitions, the application map oracle, ...), handed out by ITraceSupportFactory and
	/// loaded by TraceSupportFactoryLoader from a "tracesupport" plugin.
	/// </summary>
	public interface ITraceSupport
	{
	}
}
