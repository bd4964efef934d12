using System;

namespace com.melsabex.isengard.util.tree
{
	/// <summary>
	/// Walks the names of a path from the root down.
	/// </summary>
	public sealed class DirectoryPathTokenizer
	{
		private String[] fNames;
		private int fPosition;

		public DirectoryPathTokenizer(DirectoryPath path)
		{
			fNames = path.getNames();
		}

		public DirectoryPathTokenizer(String path) : this(new DirectoryPath(path))
		{
		}

		public bool hasMoreTokens()
		{
			return fPosition < fNames.Length;
		}

		public String nextToken()
		{
			return fNames[fPosition++];
		}
	}
}
