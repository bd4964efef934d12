/*
 * Base for the file readers and writers: it resolves names against a single canonical directory
 * fixed at construction. A directory source is used as it is, and any other source contributes its
 * parent. A null source leaves no directory, so names are used as given.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.io;
namespace com.melsabex.util.resource.file
{
	public abstract class AFileBasedResource
	{
		#region Fields
						private const System.String kEmptyString = "";
						private const System.String kForwardSlashString = "/";
				
		private FileGlue fDir;
		#endregion
		
		public AFileBasedResource(FileGlue source)
		{
			FileGlue canonicalDir = null;
			if (source == null)
			{
				canonicalDir = null;
			}
			else
			{
				System.String dir = source.getPath();
				// For a path that is not a directory, its parent directory is used instead.
				if (!source.isDirectory())
				{
					dir = source.getParent();
				}
				canonicalDir = ExtendedFile.getCanonicalFile(dir);
			}
			fDir = canonicalDir;
		}
		
		protected internal virtual FileGlue getRelativeFile(System.String name)
		{
			if (name == null)
			{
				name = kEmptyString;
			}
			FileGlue file = new FileGlue(name);
			
			// We handle the specific case where the name passed in is form root.
			// i.e getRoot("/") should return FileGlue("/");
			if (name.IndexOf(kForwardSlashString) == 0)
			{
				return file;
			}
			// Absolute names are kept as they are, and relative ones are joined to the stored
			// directory, e.g. directory /a/b and name c give /a/b/c.
			if (fDir != null && !file.isAbsolute())
			{
				file = new FileGlue(fDir, name);
			}
			return file;
		}
		
		protected internal virtual System.String getResourceLocation(System.String name)
		{
			FileGlue abstractFile = getRelativeFile(name);
			return ExtendedFile.safeGetCanonicalPath(abstractFile);
		}
	}
}
