using System.IO;

namespace com.melsabex.util.resource
{
	/// <summary>Writes resources named relative to a base resource.</summary>
	public interface IResourceWriter
	{
		/// <returns>where the named resource is, as text</returns>
		string IResourceWriter_getResourceLocation(string name);

		/// <returns>a new stream that replaces the named resource; the caller closes it</returns>
		Stream IResourceWriter_getResource(string name);
	}
}
