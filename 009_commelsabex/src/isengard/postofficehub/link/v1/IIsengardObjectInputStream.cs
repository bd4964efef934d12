namespace com.melsabex.isengard.postofficehub.link.v1
{
	/// <summary>
	/// Reads the objects an IsengardObjectOutputStream wrote.
	/// </summary>
	public interface IIsengardObjectInputStream
	{
		object readObject();
	}
}
