namespace com.melsabex.isengard.data
{
	/// <summary>
	/// Marker of externalizable data that the isengard object stream sends once per connection
	/// and refers to by id afterwards; implementers must be immutable and compare by value.
	/// </summary>
	public interface IIsengardCachedData
	{
	}
}
