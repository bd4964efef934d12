/*
 * Carries the file-handling options for one run: whether items are copied, whether the destination
 * is flushed, and two lists of files, one whose deletion is skipped and one to ignore. Callers
 * fill the lists with the add methods and later ask about membership; the class only records these
 * choices.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.diagnos.cmp.batch
{
	public class DGFileSettings
	{
		
		private bool fShouldCopyItems;
		private bool fShouldFlushDestination;
        private VectorGlue fSkipDeletionFiles;
        private VectorGlue fIgnoredFiles;
		
		/// <summary>
		/// With no arguments copying is on; in both constructors flushing starts off and both lists
		/// start empty.
		/// </summary>
		public DGFileSettings()
            : this(true)
		{
		}
        public DGFileSettings(bool shouldCopyItems)
		{
			fShouldCopyItems = shouldCopyItems;
			fShouldFlushDestination = false;
			fSkipDeletionFiles = new VectorGlue();
			fIgnoredFiles = new VectorGlue();
		}
        
        public virtual bool shouldCopyItems()
        {
            return fShouldCopyItems;
        }
        public virtual void setShouldCopyItems(bool shouldCopyItems)
        {
            fShouldCopyItems = shouldCopyItems;
        }

        public virtual bool shouldFlushDestination()
        {
            return fShouldFlushDestination;
        }
        public virtual void setShouldFlushDestination(bool shouldFlushDestination)
        {
            fShouldFlushDestination = shouldFlushDestination;
        }

        
		/// <summary>
		/// A null file is dropped. Adding the same file twice stores it twice, which does not
		/// change the answer of skipFileDeletion.
		/// </summary>
		public virtual void  addSkippedFile(FileGlue file)
		{
			if (file != null)
				fSkipDeletionFiles.add(file);
		}
        public virtual bool skipFileDeletion(FileGlue file)
		{
			return fSkipDeletionFiles.contains(file);
		}
		
		public virtual void  addIgnoredFile(FileGlue file)
		{
			if (file != null)
				fIgnoredFiles.add(file);
		}
		/// <summary>
		/// A null array does nothing, and each element goes through addIgnoredFile, so null entries
		/// inside the array are skipped as well.
		/// </summary>
		public virtual void  addIgnoredFiles(FileGlue[] files)
		{
			if (files != null)
			{
				for (int i = 0; i < files.Length; i++)
				{
					addIgnoredFile(files[i]);
				}
			}
		}
		public virtual bool shouldIgnoreFile(FileGlue file)
		{
			return fIgnoredFiles.contains(file);
		}
	}
}
