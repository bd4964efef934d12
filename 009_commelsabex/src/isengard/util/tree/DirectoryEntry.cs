namespace com.melsabex.isengard.util.tree
{
	/// <summary>
	/// The data held at a node of a directory tree.
	/// </summary>
	public abstract class DirectoryEntry
	{
	}
}
