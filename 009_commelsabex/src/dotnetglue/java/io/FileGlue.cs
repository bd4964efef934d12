using System;
using System.Collections;
using System.IO;

namespace com.melsabex.dotnetglue.java.io
{
	/// <summary>
	/// java.io.File over System.IO. The path is kept as given, but with '/' and '\' both turned
	/// into the platform separator and a trailing separator dropped, as Java normalizes it.
	/// Queries on a missing file answer false, 0 or null as in Java; only getCanonicalPath and
	/// createNewFile throw IOException.
	/// </summary>
	public class FileGlue
	{
		private static readonly char kSeparator = Path.DirectorySeparatorChar;

		/// <summary>
		/// Paths to delete when the process exits, in the order deleteOnExit was called.
		/// </summary>
		private static ArrayList sDeleteOnExit = null;

		private readonly String fPath;

		public FileGlue(String pathname)
		{
			if (pathname == null)
			{
				throw new NullReferenceException("pathname is null");
			}
			fPath = normalize(pathname);
		}

		/// <summary>
		/// A null parent is the same as new FileGlue(child); an empty one means the root.
		/// </summary>
		public FileGlue(String parent, String child)
		{
			if (child == null)
			{
				throw new NullReferenceException("child is null");
			}
			if (parent == null)
			{
				fPath = normalize(child);
			}
			else
			{
				fPath = resolve(normalize(parent), normalize(child));
			}
		}

		public FileGlue(FileGlue parent, String child) : this(parent == null ? null : parent.fPath, child)
		{
		}

		private static String normalize(String path)
		{
			String p = path.Replace('/', kSeparator).Replace('\\', kSeparator);
			String doubled = new String(kSeparator, 2);
			// a leading pair stays, for a Windows share name
			int start = (kSeparator == '\\' && p.StartsWith(doubled)) ? 1 : 0;
			while (p.IndexOf(doubled, start) >= 0)
			{
				p = p.Substring(0, start) + p.Substring(start).Replace(doubled, kSeparator.ToString());
			}
			if (p.Length > 1 && p[p.Length - 1] == kSeparator && !(p.Length == 3 && p[1] == ':'))
			{
				p = p.Substring(0, p.Length - 1);
			}
			return p;
		}

		private static String resolve(String parent, String child)
		{
			if (parent.Length == 0)
			{
				return kSeparator + child.TrimStart(kSeparator);
			}
			if (child.Length == 0)
			{
				return parent;
			}
			if (parent[parent.Length - 1] == kSeparator)
			{
				return parent + child.TrimStart(kSeparator);
			}
			return parent + kSeparator + child.TrimStart(kSeparator);
		}

		public String getPath()
		{
			return fPath;
		}

		/// <summary>
		/// The last name of the path; the whole path when it has no separator.
		/// </summary>
		public String getName()
		{
			int index = fPath.LastIndexOf(kSeparator);
			return (index < 0) ? fPath : fPath.Substring(index + 1);
		}

		/// <summary>
		/// The path up to the last separator, or null when there is none (a bare name).
		/// </summary>
		public String getParent()
		{
			int index = fPath.LastIndexOf(kSeparator);
			if (index < 0 || index == fPath.Length - 1)
			{
				return null;
			}
			if (index == 0)
			{
				return kSeparator.ToString();
			}
			if (index == 2 && fPath[1] == ':')
			{
				return fPath.Substring(0, 3);
			}
			return fPath.Substring(0, index);
		}

		public FileGlue getParentFile()
		{
			String parent = getParent();
			return (parent == null) ? null : new FileGlue(parent);
		}

		public bool isAbsolute()
		{
			return Path.IsPathRooted(fPath) && (kSeparator == '/' || fPath.IndexOf(':') == 1 || fPath.StartsWith(@"\\"));
		}

		/// <summary>
		/// Resolved against the current directory without removing "." or ".." parts, as in Java.
		/// </summary>
		public String getAbsolutePath()
		{
			return isAbsolute() ? fPath : resolve(normalize(Environment.CurrentDirectory), fPath);
		}

		public FileGlue getAbsoluteFile()
		{
			return new FileGlue(getAbsolutePath());
		}

		/// <summary>
		/// The absolute path with "." and ".." removed.
		/// </summary>
		public String getCanonicalPath()
		{
			try
			{
				return normalize(Path.GetFullPath(getAbsolutePath()));
			}
			catch (ArgumentException e)
			{
				throw new IOException(e.Message, e);
			}
			catch (NotSupportedException e)
			{
				throw new IOException(e.Message, e);
			}
		}

		public FileGlue getCanonicalFile()
		{
			return new FileGlue(getCanonicalPath());
		}

		public bool exists()
		{
			return File.Exists(fPath) || Directory.Exists(fPath);
		}

		public bool isDirectory()
		{
			return Directory.Exists(fPath);
		}

		public bool isFile()
		{
			return File.Exists(fPath);
		}

		/// <summary>
		/// Size in bytes; 0 when the file is missing or is a directory.
		/// </summary>
		public long length()
		{
			return File.Exists(fPath) ? new FileInfo(fPath).Length : 0L;
		}

		/// <summary>
		/// Milliseconds since 1970 (UTC) of the last write; 0 when missing.
		/// </summary>
		public long lastModified()
		{
			if (!exists())
			{
				return 0L;
			}
			DateTime written = File.Exists(fPath) ? File.GetLastWriteTimeUtc(fPath) : Directory.GetLastWriteTimeUtc(fPath);
			return (written - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / TimeSpan.TicksPerMillisecond;
		}

		/// <summary>
		/// Deletes a file or an empty directory; false when it fails.
		/// </summary>
		public bool delete()
		{
			try
			{
				if (File.Exists(fPath))
				{
					File.Delete(fPath);
					return true;
				}
				if (Directory.Exists(fPath))
				{
					Directory.Delete(fPath, false);
					return true;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		public void deleteOnExit()
		{
			lock (typeof(FileGlue))
			{
				if (sDeleteOnExit == null)
				{
					sDeleteOnExit = new ArrayList();
					AppDomain.CurrentDomain.ProcessExit += new EventHandler(deleteAllOnExit);
				}
				sDeleteOnExit.Add(this);
			}
		}

		private static void deleteAllOnExit(object sender, EventArgs args)
		{
			lock (typeof(FileGlue))
			{
				// reverse order, so files go before the directories holding them
				for (int i = sDeleteOnExit.Count - 1; i >= 0; i--)
				{
					((FileGlue)sDeleteOnExit[i]).delete();
				}
			}
		}

		/// <summary>
		/// False when the target exists or the move fails, as Java's renameTo.
		/// </summary>
		public bool renameTo(FileGlue dest)
		{
			try
			{
				if (dest.exists())
				{
					return false;
				}
				if (File.Exists(fPath))
				{
					File.Move(fPath, dest.fPath);
					return true;
				}
				if (Directory.Exists(fPath))
				{
					Directory.Move(fPath, dest.fPath);
					return true;
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		/// <summary>
		/// True when the directory was made; false when it exists or its parent is missing.
		/// </summary>
		public bool mkdir()
		{
			if (exists())
			{
				return false;
			}
			String parent = getParent();
			if (parent != null && !Directory.Exists(parent))
			{
				return false;
			}
			return mkdirs();
		}

		public bool mkdirs()
		{
			if (exists())
			{
				return false;
			}
			try
			{
				Directory.CreateDirectory(fPath);
				return true;
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return false;
		}

		/// <summary>
		/// Makes an empty file; false when one already exists.
		/// </summary>
		public bool createNewFile()
		{
			try
			{
				using (new FileStream(fPath, FileMode.CreateNew, FileAccess.Write))
				{
				}
				return true;
			}
			catch (IOException)
			{
				if (exists())
				{
					return false;
				}
				throw;
			}
		}

		/// <summary>
		/// A new empty file named prefix + number + suffix in the temp directory; a null suffix is
		/// ".tmp".
		/// </summary>
		public static FileGlue createTempFile(String prefix, String suffix)
		{
			return createTempFile(prefix, suffix, null);
		}

		public static FileGlue createTempFile(String prefix, String suffix, FileGlue directory)
		{
			String dir = (directory == null) ? Path.GetTempPath() : directory.fPath;
			Random random = new Random();
			while (true)
			{
				FileGlue candidate = new FileGlue(dir, prefix + random.Next() + (suffix == null ? ".tmp" : suffix));
				if (candidate.createNewFile())
				{
					return candidate;
				}
			}
		}

		public static FileStream newFileOutputStream(String name, bool append)
		{
			return new FileStream(name, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		/// <summary>
		/// Names (not paths) of the entries of this directory; null when it is not a directory.
		/// </summary>
		public String[] list()
		{
			if (!Directory.Exists(fPath))
			{
				return null;
			}
			String[] entries = Directory.GetFileSystemEntries(fPath);
			String[] names = new String[entries.Length];
			for (int i = 0; i < entries.Length; i++)
			{
				names[i] = Path.GetFileName(entries[i]);
			}
			return names;
		}

		public FileGlue[] listFiles()
		{
			return listFiles((FileFilterGlue)null);
		}

		/// <summary>
		/// Entries accepted by the filter (all with a null filter); null when not a directory.
		/// </summary>
		public FileGlue[] listFiles(FileFilterGlue filter)
		{
			String[] names = list();
			if (names == null)
			{
				return null;
			}
			ArrayList result = new ArrayList();
			foreach (String name in names)
			{
				FileGlue f = new FileGlue(this, name);
				if (filter == null || filter.accept(f))
				{
					result.Add(f);
				}
			}
			return (FileGlue[])result.ToArray(typeof(FileGlue));
		}

		public FileGlue[] listFiles(FilenameFilterGlue filter)
		{
			String[] names = list();
			if (names == null)
			{
				return null;
			}
			ArrayList result = new ArrayList();
			foreach (String name in names)
			{
				if (filter == null || filter.accept(this, name))
				{
					result.Add(new FileGlue(this, name));
				}
			}
			return (FileGlue[])result.ToArray(typeof(FileGlue));
		}

		/// <summary>
		/// Files and subdirectories the filter accepts; the caller descends into the directories.
		/// </summary>
		public FileGlue[] listFilesAndSubdirectories(FileFilterGlue filter)
		{
			return listFiles(filter);
		}

		/// <summary>
		/// Paths compare case-sensitively except on Windows, as Java's File.equals.
		/// </summary>
		public override bool Equals(object o)
		{
			FileGlue other = o as FileGlue;
			if (other == null)
			{
				return false;
			}
			return String.Equals(fPath, other.fPath, kSeparator == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public override int GetHashCode()
		{
			return (kSeparator == '\\' ? fPath.ToLowerInvariant() : fPath).GetHashCode() ^ 1234321;
		}

		public override String ToString()
		{
			return fPath;
		}
	}
}
