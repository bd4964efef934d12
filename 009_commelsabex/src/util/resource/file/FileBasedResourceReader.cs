/*
 * Reads files under a base directory through IResourceReader. Each name goes through the inherited
 * getRelativeFile, so a reader for a subdirectory is just a new reader rooted at the resolved
 * path.
 */
using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.resource.file
{
	public class FileBasedResourceReader:AFileBasedResource, IResourceReader
	{
		public FileBasedResourceReader(FileGlue source):base(source)
		{}
		
        #region IResourceReader Members

        public virtual System.String IResourceReader_getResourceLocation(System.String name)
        {
            return getResourceLocation(name);
        }

        public virtual Stream IResourceReader_getResource(System.String name)
        {
            FileGlue file = getRelativeFile(name);
            // Opens the file read-only, and FileStream throws if it is missing. The caller owns
            // the returned stream and must dispose it.
            return new FileStream(file.getAbsolutePath(), FileMode.Open, FileAccess.Read);
        }

        public virtual bool IResourceReader_isPlatformSpecific(System.String name)
        {
            return true;
        }

        public virtual IResourceReader IResourceReader_getResourceReader(System.String name)
        {
            FileGlue file = getRelativeFile(name);
            // The new reader takes the resolved path as its source, so if that path is a file, the
            // reader is rooted at the file's parent.
            return new FileBasedResourceReader(file);
        }

        public virtual bool IResourceReader_supportsResourceLists(System.String name)
        {
            FileGlue file = getRelativeFile(name);
            return file.isDirectory();
        }

        public virtual System.String[] IResourceReader_getResourceList(System.String name)
        {
            FileGlue file = getRelativeFile(name);
            // A path that is not a directory yields an empty array rather than null.
            if (!file.isDirectory())
            {
                return new System.String[0];
            }
            return file.list();
        }
        #endregion

    }
}
