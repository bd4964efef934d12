/*
 * Registers temporary files for deletion at process exit and holds a weak reference to each in a
 * synchronized set; calling enqueue on a reference deletes the file through its saved directory
 * and name and drops the reference from the set. A separate helper empties a directory and fails
 * if any file in it could not be deleted.
 */
namespace com.melsabex.rave.utils
{
	
	using File = com.melsabex.dotnetglue.java.io.FileGlue;
	using FileFilterGlue = com.melsabex.dotnetglue.java.io.FileFilterGlue;
	using IOException = System.IO.IOException;
	using ReferenceQueueGlue = com.melsabex.dotnetglue.java.lang.reference.ReferenceQueueGlue;
	using WeakReferenceGlue = com.melsabex.dotnetglue.java.lang.reference.WeakReferenceGlue;
	using CollectionsGlue = com.melsabex.dotnetglue.java.util.CollectionsGlue;
	using HashSetGlue = com.melsabex.dotnetglue.java.util.HashSetGlue;
	using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
    using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;

	/// <summary>
	/// Keeps track of temporary files and deletes them.
	/// </summary>
	public class TmpFile
	{
		/// <summary>
		/// Holding each TmpFileRef here keeps the reference object reachable until its enqueue
		/// removes it.
		/// </summary>
		private static readonly SetGlue refSet = CollectionsGlue.synchronizedSet((SetGlue) new HashSetGlue());
		
		public static void  regTmpFile(File tmpFile)
		{
			((CollectionGlue) refSet).add(new TmpFileRef(tmpFile));
		}
		
		public static void  deleteAllFiles(File dir)
		{
			if (dir.exists())
			{
				Filter.deleteAllFiles(dir);
			}
		}
		
		private sealed class TmpFileRef:WeakReferenceGlue
		{
			/// <summary>
			/// Directory and name are copied out so enqueue can still delete the file without the
			/// referent.
			/// </summary>
			private string dirPath;
			private string fileName;
			private static readonly ReferenceQueueGlue queue = new ReferenceQueueGlue();
			
			internal TmpFileRef(File tmpFile):base(tmpFile, queue)
			{
				tmpFile.deleteOnExit();
				string par = tmpFile.getParent();
				// Interned, so references to files in one directory share a single string.
				dirPath = (par == null)?null:string.Intern(par);
				fileName = tmpFile.getName();
			}
			
			/// <summary>
			/// Returns false even after deleting the file and unregistering.
			/// </summary>
			public  bool enqueue()
			{
				new File(dirPath, fileName).delete();
				((CollectionGlue) refSet).remove(this);
				return false;
			}
		}
		
		private class Filter:FileFilterGlue
		{
			private static readonly Filter filter = new Filter();

            /// <summary>
            /// listFiles runs accept on every entry and accept deletes it, so only undeletable
            /// entries come back; for example two such files give an IOException naming the first.
            /// </summary>
            public static void deleteAllFiles(File dir)
            {
                File[] files = dir.listFiles(filter);
                if (files.Length > 0)
                {
                    throw new IOException("Failed to delete " + files.Length + " files. The first one was " + files[0]);
                }
            }

			/* (non-Javadoc)
			* @see java.io.FileFilter#accept(File)
			*/
			public virtual bool accept(File file)
			{
				// A true result lists the entry as a failure.
				if (file.delete() == false)
				{
					return true;
				}
				return false;
			}
		}
	}
}
