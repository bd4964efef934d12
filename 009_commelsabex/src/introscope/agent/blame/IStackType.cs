namespace com.melsabex.introscope.agent.blame
{
	/// <summary>
	/// Marks a kind of App Map stack entry. Each stack keeps one shared instance and compares
	/// types by reference, so the interface itself has no members.
	/// </summary>
	public interface IStackType
	{
	}
}
