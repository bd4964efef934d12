/*
 * Gathers the file sets from a fixed number of directory scanners into one pending set. Each
 * scanner reports once per run. When all have reported, restartListening hands over the merged set
 * and starts an empty one for the next run. Every method locks the instance, so scanners can
 * report from different threads.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
namespace com.melsabex.rave.agent.ds.file
{
	
	public sealed class DirScannerListener
	{
		private int numReporters;
		private SetGlue reporters;
		private FileSet nextFileSet;
		private IModuleFeedbackChannel feedback;
		
		internal DirScannerListener(int numReporters, IModuleFeedbackChannel feedback)
		{
			this.numReporters = numReporters;
			this.reporters = new HashSetGlue();
			this.feedback = feedback;
			this.nextFileSet = new FileSet(feedback);
		}
		
		internal FileSet restartListening()
		{
			lock (this)
			{
				// Handing over the set before every reporter is in would give out a partial set,
				// so this throws instead.
				if (!allReported())
				{
					throw new System.SystemException("Request to start listening while run not complete!");
				}
				this.reporters.clear();
				FileSet fs = this.nextFileSet;
				this.nextFileSet = new FileSet(feedback);
				return fs;
			}
		}
		
		internal void  report(DirectoryScanner reporter, FileSet newFileSet)
		{
			lock (this)
			{
				// A second report from the same scanner throws before its files are merged, so the
				// pending set stays as it was.
				if (reporters.contains(reporter))
				{
					throw new System.SystemException("Reporter reported more than once! Reporter: " + reporter);
				}
				
				nextFileSet.addAll(newFileSet);
				reporters.add(reporter);
			}
		}
		
		internal bool allReported()
		{
			lock (this)
			{
				return this.reporters.size() == this.numReporters;
			}
		}
	}
}
