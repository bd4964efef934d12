using System;
using System.IO;

namespace com.melsabex.util.resource
{
	/// <summary>
	/// A named resource (a file, or a resource bundled with the code) that can be read, and
	/// that resolves other resources relative to itself.
	/// </summary>
	public interface IResource
	{
		/// <returns>true when the resource is a file on disk</returns>
		bool IResource_isFileResource();

		/// <returns>where the resource is, as text (for a file, its canonical path)</returns>
		string IResource_getLocation();

		Uri IResource_getURL();

		/// <returns>a new stream over the contents; the caller closes it</returns>
		Stream IResource_getContents();

		/// <returns>a reader of resources relative to this one</returns>
		IResourceReader IResource_getResourceReader();

		/// <returns>a writer of resources relative to this one</returns>
		IResourceWriter IResource_getResourceWriter();
	}
}
