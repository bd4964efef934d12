/*
 * Writes files through IResourceWriter, resolving names against the base directory in the same way
 * the file reader does.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.util.resource.file
{
	public class FileBasedResourceWriter:AFileBasedResource, IResourceWriter
	{
		public FileBasedResourceWriter(FileGlue source):base(source)
		{}
        #region IResourceWriter Members

        public virtual System.String IResourceWriter_getResourceLocation(System.String name)
        {
            return getResourceLocation(name);
        }

        public virtual Stream IResourceWriter_getResource(System.String name)
        {
            FileGlue file = getRelativeFile(name);
            // FileMode.Create truncates an existing file or creates a new one, and the caller must
            // dispose the stream.
            return new FileStream(file.getAbsolutePath(), FileMode.Create);
        }
        #endregion

    }
}
