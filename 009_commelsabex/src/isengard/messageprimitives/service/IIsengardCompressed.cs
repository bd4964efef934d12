namespace com.melsabex.isengard.messageprimitives.service
{
	/// <summary>
	/// Marker of a service or pipe interface whose call parameters and results travel as one
	/// compressed byte array.
	/// </summary>
	public interface IIsengardCompressed
	{
	}
}
