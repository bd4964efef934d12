namespace com.melsabex.isengard.postofficehub.link.net
{
	/// <summary>
	/// Marks a socket factory whose connections run through an HTTP tunnel instead of a plain
	/// socket; the server locator then opens an HTTP based connection.
	/// </summary>
	public interface IHTTPSocketFactory
	{
	}
}
