using System;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.io
{
	/// <summary>
	/// A file with the path helpers the agent and the probe builder share: canonical paths that
	/// fall back to the absolute path instead of failing, extensions, and directory creation
	/// that counts a directory made meanwhile by another thread as success.
	/// </summary>
	public class ExtendedFile
	{
		private FileGlue fFile;

		public ExtendedFile(System.String pathname)
		{
			fFile = new FileGlue(pathname);
		}

		public ExtendedFile(System.String parent, System.String child)
		{
			fFile = new FileGlue(parent, child);
		}

		public ExtendedFile(FileGlue parent, System.String child)
		{
			fFile = new FileGlue(parent, child);
		}

		public ExtendedFile(ExtendedFile parent, System.String child) : this(parent == null ? null : parent.getFile(), child)
		{
		}

		/// <summary>The plain file this one extends.</summary>
		public virtual FileGlue getFile()
		{
			return fFile;
		}

		public virtual bool exists()
		{
			return fFile.exists();
		}

		public virtual bool isDirectory()
		{
			return fFile.isDirectory();
		}

		public virtual bool isAbsolute()
		{
			return fFile.isAbsolute();
		}

		public virtual System.String getName()
		{
			return fFile.getName();
		}

		public virtual System.String getAbsolutePath()
		{
			return fFile.getAbsolutePath();
		}

		/// <summary>Throws IOException when the path cannot be made canonical.</summary>
		public virtual System.String getCanonicalPath()
		{
			return fFile.getCanonicalPath();
		}

		/// <summary>The canonical path, or the absolute path when it cannot be made canonical.</summary>
		public virtual System.String safeGetCanonicalPath()
		{
			return safeGetCanonicalPath(fFile);
		}

		/// <summary>
		/// Makes the directory and every missing parent. True when the directory exists
		/// afterwards, also when another thread made it meanwhile.
		/// </summary>
		public virtual bool makeDirectories()
		{
			return fFile.mkdirs() || fFile.isDirectory();
		}

		public override System.String ToString()
		{
			return fFile.ToString();
		}

		/// <summary>True when the path names a file from the root, not from the working directory.</summary>
		public static bool isAbsolutePath(System.String path)
		{
			return path != null && new FileGlue(path).isAbsolute();
		}

		/// <summary>The canonical file of the path, or its absolute file when it cannot be made canonical.</summary>
		public static FileGlue getCanonicalFile(System.String path)
		{
			FileGlue file = new FileGlue(path);
			return new FileGlue(safeGetCanonicalPath(file));
		}

		/// <summary>The canonical path of the file, or its absolute path when it cannot be made canonical.</summary>
		public static System.String safeGetCanonicalPath(FileGlue file)
		{
			try
			{
				return file.getCanonicalPath();
			}
			catch (System.IO.IOException)
			{
				return file.getAbsolutePath();
			}
		}

		/// <summary>The text after the last '.' of the file name, "" when the name has none.</summary>
		public static System.String getExtension(System.String path)
		{
			return path == null ? "" : getExtension(new FileGlue(path));
		}

		/// <summary>The text after the last '.' of the file name, "" when the name has none.</summary>
		public static System.String getExtension(FileGlue file)
		{
			System.String name = file.getName();
			int dot = name.LastIndexOf('.');
			return dot < 0 ? "" : name.Substring(dot + 1);
		}
	}
}
