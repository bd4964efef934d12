/*
 * An Isengard exception for a path that already holds an entry; it keeps the path and the existing
 * directory entry, and puts the path in its message.
 */
using com.melsabex.isengard.util.tree;
using System;

namespace com.melsabex.isengard.util.tree
{
	
	public class EntryAlreadyExistsException:IsengardException
	{
		private const long serialVersionUID = 8490142616717210739L;
		private DirectoryEntry fEntry;
		private System.String fPath;
        /// <summary>
        /// Leaves both path and entry null.
        /// </summary>
        public EntryAlreadyExistsException()
        {

        }
        public EntryAlreadyExistsException(System.String path, DirectoryEntry entry):base("Path: " + path)
		{
			fPath = path;
			fEntry = entry;
		}
		
		public virtual DirectoryEntry getDirectoryEntry()
		{
			return fEntry;
		}
		
		public virtual System.String getPath()
		{
			return fPath;
		}
	}
}
