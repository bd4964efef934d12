using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.resource.file;

namespace com.melsabex.util.resource
{
	/// <summary>
	/// A resource that is a file on disk. Relative names resolve against the file's directory.
	/// </summary>
	public class FileBasedResource : IResource
	{
		private string fPath;

		public FileBasedResource(string path)
		{
			fPath = path;
		}

		/// <summary>
		/// The file that a name denotes relative to a resource: an absolute name stands for
		/// itself, a relative one is resolved by the resource's reader.
		/// </summary>
		public static IResource getRelativeResource(string name, IResource resource)
		{
			return new FileBasedResource(resource.IResource_getResourceReader().IResourceReader_getResourceLocation(name));
		}

		public virtual bool IResource_isFileResource()
		{
			return true;
		}

		/// <returns>the full path of the file</returns>
		public virtual string IResource_getLocation()
		{
			return Path.GetFullPath(fPath);
		}

		public virtual Uri IResource_getURL()
		{
			return new Uri(IResource_getLocation());
		}

		/// <summary>Opens the file for reading; a missing file throws.</summary>
		public virtual Stream IResource_getContents()
		{
			return new FileStream(IResource_getLocation(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public virtual IResourceReader IResource_getResourceReader()
		{
			return new FileBasedResourceReader(new FileGlue(IResource_getLocation()));
		}

		public virtual IResourceWriter IResource_getResourceWriter()
		{
			return new FileBasedResourceWriter(new FileGlue(IResource_getLocation()));
		}

		public override string ToString()
		{
			return IResource_getLocation();
		}
	}
}
