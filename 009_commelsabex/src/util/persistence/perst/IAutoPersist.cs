namespace com.melsabex.util.persistence.perst
{
	/// <summary>
	/// Marks the objects of the change-detection data that are stored in its object database
	/// with every object they reference, without being stored one by one.
	/// </summary>
	public interface IAutoPersist
	{
	}
}
