using System;
using com.melsabex.isengard.util.tree;

namespace com.melsabex.isengard.registry
{
	/// <summary>
	/// The registry entries kept in this process, in a directory tree.
	/// </summary>
	public class RegistryServiceLocal : IRegistryServiceLocal
	{
		private DirectoryTreeNode fRoot = new DirectoryTreeNode(null, "", null);

		public RegistryServiceLocal()
		{
		}

		/// <summary>Puts the entry at the path, replacing the one there.</summary>
		public virtual void addEntry(DirectoryPath path, RegistryEntry entry)
		{
			lock (this)
			{
				fRoot.put(new DirectoryPathTokenizer(path), entry);
			}
		}

		/// <exception cref="EntryNotFoundException">when the path holds no entry</exception>
		public virtual RegistryEntry getEntry(DirectoryPath path)
		{
			lock (this)
			{
				RegistryEntry entry = (RegistryEntry) fRoot.getEntry(new DirectoryPathTokenizer(path));
				if (entry == null)
				{
					throw new EntryNotFoundException(path.getPathString());
				}
				return entry;
			}
		}

		/// <exception cref="EntryNotFoundException">when the path holds no entry</exception>
		public virtual void deleteEntry(DirectoryPath path)
		{
			lock (this)
			{
				if (fRoot.deleteEntry(new DirectoryPathTokenizer(path)) == null)
				{
					throw new EntryNotFoundException(path.getPathString());
				}
			}
		}

		/// <exception cref="InvalidPathException">when there is no directory at the path</exception>
		public virtual String[] getSubDirectories(DirectoryPath path)
		{
			lock (this)
			{
				return fRoot.getSubDirectoryNames(new DirectoryPathTokenizer(path));
			}
		}
	}
}
