/*
 * Holds seven integer counters for an instrumentation run: classes encountered, modified and
 * skipped, archives, copied files, skipped files and errors. Each add method raises one counter by
 * one, each get method returns it, and reset sets all of them to zero.
 */
using com.melsabex.util.feedback;

namespace com.melsabex.diagnos.cmp.log
{
	
	/// <summary> DGSummaryInfo: Summary information about the progress of instrumention.</summary>
	public class DGSummaryInfo:ISummaryInfo
	{
		/// <summary>
		/// Brings every counter to zero by way of reset.
		/// </summary>
		private void  InitBlock()
		{
			ISummaryInfo_reset();
		}
		
		private int fNumClasses;
		private int fNumModifiedClasses;
		private int fNumSkippedClasses;
		private int fNumArchives;
		private int fNumCopiedFiles;
		private int fNumSkippedFiles;
		private int fNumErrors;
		
		public DGSummaryInfo()
		{
			InitBlock();
		}

		/// <summary>
		/// Also sets the starting state; calling it in the middle of a run discards all counts
		/// gathered so far.
		/// </summary>
		public virtual void  ISummaryInfo_reset()
		{
			fNumClasses = 0;
			fNumModifiedClasses = 0;
			fNumSkippedClasses = 0;
			fNumArchives = 0;
			fNumCopiedFiles = 0;
			fNumSkippedFiles = 0;
			fNumErrors = 0;
		}

		/// <summary> Total number of classes that were compiled.</summary>
		public virtual void  ISummaryInfo_addClass()
		{
			// DGCompilerLog calls this from setCurrentClass and from both logSkipped class
			// methods.
			fNumClasses++;
		}

		public virtual int ISummaryInfo_getNumClasses()
		{
			return fNumClasses;
		}

		public virtual void  ISummaryInfo_addModifiedClass()
		{
			// DGCompilerLog guards this with a per-class flag, so the count is of classes, not of
			// single changes.
			fNumModifiedClasses++;
			
		}

		public virtual int ISummaryInfo_getNumModifiedClasses()
		{
			return fNumModifiedClasses;
		}
		
		public virtual void  ISummaryInfo_addSkippedClass()
		{
			fNumSkippedClasses++;
		}
		
		public virtual int ISummaryInfo_getNumSkippedClasses()
		{
			return fNumSkippedClasses;
		}

		public virtual void  ISummaryInfo_addArchive()
		{
			fNumArchives++;
		}

		public virtual int ISummaryInfo_getNumArchives()
		{
			return fNumArchives;
		}

		public virtual void  ISummaryInfo_addCopiedFile()
		{
			fNumCopiedFiles++;
		}

		public virtual int ISummaryInfo_getNumCopiedFiles()
		{
			return fNumCopiedFiles;
		}
		
		public virtual void  ISummaryInfo_addSkippedFile()
		{
			fNumSkippedFiles++;
		}
		
		public virtual int ISummaryInfo_getNumSkippedFiles()
		{
			return fNumSkippedFiles;
		}
		
		public virtual void  ISummaryInfo_addError()
		{
			fNumErrors++;
		}

		public virtual int ISummaryInfo_getNumErrors()
		{
			return fNumErrors;
		}
	}
}
