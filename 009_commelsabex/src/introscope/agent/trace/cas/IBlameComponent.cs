namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// The key of a blamed component in the transaction structure: two keys that are Equals (and
	/// have the same hash) name the same component, so the same child element is reused.
	/// </summary>
	public interface IBlameComponent
	{
	}
}
