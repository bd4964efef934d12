namespace com.melsabex.diagnos.cmp.batch
{
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.dotnetglue.java.util;
	
	/// <summary>
	/// These are per-run file handling options. Copy mode defaults to on and flushing defaults to
	/// off.
	/// </summary>
	public class DGFileSettings
	{
		
		/// <summary> class variable fShouldCopyItems
		/// 
		/// if true, items should be copied from source to destination that
		/// don't need to be decompiled/recompiled.
		/// </summary>
		private bool fShouldCopyItems;
		
		/// <summary> class variable fShouldFlushDestination
		/// 
		/// if true, the destination directory should be flushed
		/// before any files are copied.  This causes the destination
		/// directory to be cleared before compilation occurs
		/// </summary>
		private bool fShouldFlushDestination;
		
		/// <summary> class variable fSkipDeletionFiles
		/// 
		/// vector of files that should be skipped relative to the deletion process.
		/// </summary>
		private VectorGlue fSkipDeletionFiles;
		
		/// <summary> class variable fIgnoredFiles
		/// 
		/// vector of files that should be skipped all together.  They are neither
		/// instrumented nor copied.
		/// </summary>
		private VectorGlue fIgnoredFiles;
		
		/// <summary> default constructor which sets all other instance variables to their initial values </summary>
		public DGFileSettings():this(true)
		{
		}
		
		/// <summary> constructor which specifies whether items should be copied and sets all
		/// other instance variables to their initial values
		/// 
		/// </summary>
		/// <param name="shouldCopyItems">whether files should be copied
		/// </param>
		public DGFileSettings(bool shouldCopyItems)
		{
			fShouldCopyItems = shouldCopyItems;
			fShouldFlushDestination = false;
			fSkipDeletionFiles = new VectorGlue();
			fIgnoredFiles = new VectorGlue();
		}
		
		/// <summary> returns whether items should be copied
		/// 
		/// </summary>
		/// <returns> shouldCopyItems variable
		/// </returns>
		/// <seealso cref="setShouldCopyItems">
		/// </seealso>
		public virtual bool shouldCopyItems()
		{
			return fShouldCopyItems;
		}
		
		/// <summary> sets whether items should be copied
		/// 
		/// </summary>
		/// <param name="shouldCopyItems">whether items should be copied
		/// </param>
		/// <seealso cref="shouldCopyItems">
		/// </seealso>
		public virtual void  setShouldCopyItems(bool shouldCopyItems)
		{
			fShouldCopyItems = shouldCopyItems;
		}
		
		public virtual bool shouldFlushDestination()
		{
			return fShouldFlushDestination;
		}
		
		public virtual void  setShouldFlushDestination(bool shouldFlushDestination)
		{
			fShouldFlushDestination = shouldFlushDestination;
		}

		public virtual void  addSkippedFile(FileGlue file)
		{
			if (file != null)
			{
				// Null entries are dropped, so contains never has to match null.
				fSkipDeletionFiles.add(file);
			}
		}

		public virtual bool skipFileDeletion(FileGlue file)
		{
			// Membership uses VectorGlue.contains, so a match depends on how FileGlue compares for
			// equality, not on reference identity.
			return fSkipDeletionFiles.contains(file);
		}

		public virtual void  addIgnoredFile(FileGlue file)
		{
			if (file != null)
			{
				fIgnoredFiles.add(file);
			}
		}
		
		public virtual void  addIgnoredFiles(FileGlue[] files)
		{
			// A null array is treated as empty, and null elements within it are skipped one at a
			// time.
			if (files != null)
			{
				for (int index = 0; index < files.Length; index++)
				{
					addIgnoredFile(files[index]);
				}
			}
        }

		public virtual bool shouldIgnoreFile(FileGlue file)
		{
			return fIgnoredFiles.contains(file);
		}
	}
}
