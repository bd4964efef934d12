using System;
using System.Text;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.isengard.util.tree
{
	/// <summary>
	/// A "/"-separated path in a directory tree. Empty segments are dropped, so "a//b/" and
	/// "/a/b" name the same path, whose path string is "/a/b".
	/// </summary>
	public sealed class DirectoryPath : ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 1L;

		/// <summary>The separator between the names of a path.</summary>
		public const char kSeparator = '/';

		private String[] fNames;
		private String fPathString;

		/// <summary>For externalization only.</summary>
		public DirectoryPath()
		{
		}

		public DirectoryPath(String path)
		{
			if (path == null)
			{
				throw new InvalidPathException(path);
			}
			setNames(path.Split(new char[] { kSeparator }, StringSplitOptions.RemoveEmptyEntries));
		}

		private void setNames(String[] names)
		{
			fNames = names;
			StringBuilder buffer = new StringBuilder();
			foreach (String name in names)
			{
				buffer.Append(kSeparator).Append(name);
			}
			fPathString = buffer.Length == 0 ? kSeparator.ToString() : buffer.ToString();
		}

		/// <summary>The normalized path, "/" for the root.</summary>
		public String getPathString()
		{
			return fPathString;
		}

		/// <summary>The names of the path from the root down.</summary>
		public String[] getNames()
		{
			return fNames;
		}

		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeUTF(fPathString);
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			setNames(in_Renamed.readUTF().Split(new char[] { kSeparator }, StringSplitOptions.RemoveEmptyEntries));
		}

		public override bool Equals(Object obj)
		{
			return obj is DirectoryPath && ((DirectoryPath) obj).fPathString.Equals(fPathString);
		}

		public override int GetHashCode()
		{
			return fPathString.GetHashCode();
		}

		public override String ToString()
		{
			return fPathString;
		}
	}
}
