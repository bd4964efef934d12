/*
 * Pairs a directory-tree entry with the path it sits at, as DirectoryTreeNode builds them when
 * listing the entries below a node; externalization writes both as whole objects.
 */
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.isengard.util.tree
{
	/// <summary>
	/// An entry of a directory tree together with the path it is found at.
	/// </summary>
	public sealed class DirectoryPathAndEntry : ExternalizableGlue, SerializableGlue
	{
		private const long serialVersionUID = 1L;

		private DirectoryPath fPath;
		private DirectoryEntry fEntry;

		/// <summary>For externalization only.</summary>
		public DirectoryPathAndEntry()
		{
		}

		public DirectoryPathAndEntry(DirectoryPath path, DirectoryEntry entry)
		{
			fPath = path;
			fEntry = entry;
		}

		public DirectoryPath getPath()
		{
			return fPath;
		}

		public DirectoryEntry getEntry()
		{
			return fEntry;
		}

		/// <summary>
		/// Path goes first and entry second; readExternal reads them back in that same order, so
		/// both methods must change together.
		/// </summary>
		public void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fPath);
			out_Renamed.writeObject(fEntry);
		}

		public void readExternal(ObjectInputGlue in_Renamed)
		{
			fPath = (DirectoryPath) in_Renamed.readObject();
			fEntry = (DirectoryEntry) in_Renamed.readObject();
		}

		/// <summary>
		/// Gives "path=entry", for example "/a/b=RegistryEntry: …"; a null entry leaves nothing
		/// after "=".
		/// </summary>
		public override string ToString()
		{
			return fPath + "=" + fEntry;
		}
	}
}
