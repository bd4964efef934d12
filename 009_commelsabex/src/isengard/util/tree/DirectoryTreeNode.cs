using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.isengard.util.tree
{
	/// <summary>
	/// A node of a directory tree: a name, an optional entry and named children. Paths are given
	/// as tokenizers walking down from this node. Not synchronized; callers lock.
	/// </summary>
	public class DirectoryTreeNode
	{
		private DirectoryTreeNode fParent;
		private String fName;
		private DirectoryEntry fEntry;
		private HashMapGlue fChildren = new HashMapGlue();

		public DirectoryTreeNode(DirectoryTreeNode parent, String name, DirectoryEntry entry)
		{
			fParent = parent;
			fName = name;
			fEntry = entry;
		}

		/// <summary>The path of this node from the root.</summary>
		public virtual String getPathString()
		{
			if (fParent == null)
			{
				return "";
			}
			return fParent.getPathString() + DirectoryPath.kSeparator + fName;
		}

		/// <summary>The node at the path, or null when a name on the way does not exist.</summary>
		private DirectoryTreeNode findNode(DirectoryPathTokenizer path)
		{
			DirectoryTreeNode node = this;
			while (node != null && path.hasMoreTokens())
			{
				node = (DirectoryTreeNode) node.fChildren.getValue(path.nextToken());
			}
			return node;
		}

		/// <summary>Puts the entry at the path, creating the nodes on the way.</summary>
		/// <exception cref="EntryAlreadyExistsException">when the path holds an entry already</exception>
		public virtual void addIfNotExists(DirectoryPathTokenizer path, DirectoryEntry entry)
		{
			DirectoryTreeNode node = this;
			while (path.hasMoreTokens())
			{
				String name = path.nextToken();
				DirectoryTreeNode child = (DirectoryTreeNode) node.fChildren.getValue(name);
				if (child == null)
				{
					child = new DirectoryTreeNode(node, name, null);
					node.fChildren.put(name, child);
				}
				node = child;
			}
			if (node.fEntry != null)
			{
				throw new EntryAlreadyExistsException(node.getPathString(), node.fEntry);
			}
			node.fEntry = entry;
		}

		/// <summary>Puts the entry at the path, replacing the one there.</summary>
		public virtual void put(DirectoryPathTokenizer path, DirectoryEntry entry)
		{
			DirectoryTreeNode node = this;
			while (path.hasMoreTokens())
			{
				String name = path.nextToken();
				DirectoryTreeNode child = (DirectoryTreeNode) node.fChildren.getValue(name);
				if (child == null)
				{
					child = new DirectoryTreeNode(node, name, null);
					node.fChildren.put(name, child);
				}
				node = child;
			}
			node.fEntry = entry;
		}

		/// <summary>The entry at the path, or null.</summary>
		public virtual DirectoryEntry getEntry(DirectoryPathTokenizer path)
		{
			DirectoryTreeNode node = findNode(path);
			return node == null ? null : node.fEntry;
		}

		public virtual bool hasEntry(DirectoryPathTokenizer path)
		{
			return getEntry(path) != null;
		}

		/// <summary>Removes the entry at the path, and the nodes left empty by that; returns the
		/// entry, or null when there was none.</summary>
		public virtual DirectoryEntry deleteEntry(DirectoryPathTokenizer path)
		{
			DirectoryTreeNode node = findNode(path);
			if (node == null)
			{
				return null;
			}
			DirectoryEntry entry = node.fEntry;
			node.fEntry = null;
			while (node.fParent != null && node.fEntry == null && node.fChildren.isEmpty())
			{
				node.fParent.fChildren.remove(node.fName);
				node = node.fParent;
			}
			return entry;
		}

		/// <summary>The names of the children of the node at the path.</summary>
		/// <exception cref="InvalidPathException">when there is no node at the path</exception>
		public virtual String[] getSubDirectoryNames(DirectoryPathTokenizer path)
		{
			DirectoryTreeNode node = findNode(path);
			if (node == null)
			{
				throw new InvalidPathException(getPathString());
			}
			return (String[]) node.fChildren.keySet().toArray(new String[0]);
		}

		/// <summary>Every entry below the node at the path, as DirectoryPathAndEntry.</summary>
		/// <exception cref="InvalidPathException">when there is no node at the path</exception>
		public virtual IteratorGlue getSubDirectoryIterator(DirectoryPathTokenizer path)
		{
			DirectoryTreeNode node = findNode(path);
			if (node == null)
			{
				throw new InvalidPathException(getPathString());
			}
			ArrayListGlue result = new ArrayListGlue();
			foreach (Object child in node.fChildren.values().toArray())
			{
				((DirectoryTreeNode) child).collect(result);
			}
			return result.iterator();
		}

		/// <summary>Every entry of this node and below, as DirectoryPathAndEntry.</summary>
		public virtual IteratorGlue iterator()
		{
			ArrayListGlue result = new ArrayListGlue();
			collect(result);
			return result.iterator();
		}

		private void collect(ArrayListGlue result)
		{
			if (fEntry != null)
			{
				result.add(new DirectoryPathAndEntry(new DirectoryPath(getPathString()), fEntry));
			}
			foreach (Object child in fChildren.values().toArray())
			{
				((DirectoryTreeNode) child).collect(result);
			}
		}

		/// <summary>Drops every entry and child of this node.</summary>
		public virtual void clear()
		{
			fEntry = null;
			fChildren.clear();
		}
	}
}
