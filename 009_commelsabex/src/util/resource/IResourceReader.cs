using System.IO;

namespace com.melsabex.util.resource
{
	/// <summary>Reads resources named relative to a base resource.</summary>
	public interface IResourceReader
	{
		/// <returns>where the named resource is, as text</returns>
		string IResourceReader_getResourceLocation(string name);

		/// <returns>a new stream over the named resource; the caller closes it</returns>
		Stream IResourceReader_getResource(string name);

		/// <returns>true when the name depends on the platform (as file paths do)</returns>
		bool IResourceReader_isPlatformSpecific(string name);

		/// <returns>a reader whose base is the named resource</returns>
		IResourceReader IResourceReader_getResourceReader(string name);

		/// <returns>true when the named resource can list what it holds</returns>
		bool IResourceReader_supportsResourceLists(string name);

		/// <returns>the names held by the named resource; empty when it holds none</returns>
		string[] IResourceReader_getResourceList(string name);
	}
}
