namespace com.melsabex.rave.agent.ds.file
{
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.rave.agent;
	using com.melsabex.rave.agent.cache;
	using com.melsabex.rave.agent.config;
	using com.melsabex.rave.agent.ds;
	using com.melsabex.rave.agent.ds.file.fileSpec;
	using com.melsabex.rave.agent.ds.task;
	using com.melsabex.rave.spec.ds.filemonitor;
	using com.melsabex.rave.utils;
	using com.melsabex.util.feedback;
	using System;
	using System.IO;
	
	/// <summary> Check for a change in the content of the list of files being monitored.  If there has been a change to one of
	/// the files since this monitor last checked the file then a <code>IAgentContentChangeEvent</code> is raised.
	/// Each call to the poll method cause at most one event to be reported.
	/// </summary>
	/// <seealso cref="IPolledDataSource">
	/// </seealso>
	public class FileSystemMonitor : IPolledDataSource, IDataSource, IDataSourceTask
	{
		/// <summary>
		/// Name returned by getDataSourceName; it is the same for every instance of this monitor.
		/// </summary>
		private const string FS_DATA_SOURCE_TYPE = "File System Monitor";
		
		/// <summary>
		/// Shared iterator that is always exhausted, so the next collect() goes straight to
		/// handleIteratorOver() instead of dereferencing a null iterator.
		/// </summary>
		private static readonly IteratorGlue EMPTY_ITER = new AnonymousClassIterator();
		
		internal class AnonymousClassIterator : IteratorGlue
		{
			public virtual bool hasNext()
			{
				return false;
			}
			public virtual object next()
			{
				throw new System.ArgumentOutOfRangeException();
			}
			public virtual void  remove()
			{
				throw new System.NotSupportedException();
			}
		}
		
		protected internal ArchiveMonitor archiveMonitor;
		
		/// <summary> FileSet associated with the iterator.</summary>
		protected internal FileSet curFileSet;
		
		protected internal IteratorGlue fileSetIterator;
		
		private DirScannerListener dirScnannerReporterListener;
		
		/// <summary> true if iterator was just instatiated</summary>
		private bool beforeFirstScan;
		
		/// <summary> Miscellaneous properties specific to FileSystemDS.</summary>
		private FileDataSourceConfigProps dataSourceConfigProps;

        //Directory scanners, one per directory to be scanned.
        protected internal ListGlue dirScanners;

        // DSListener - For create a change event.
        private IDataSourceListener listener;
        // list -> ListGlue
        private ListGlue scanDirectories;

        /// <summary>
        /// Set by forceRestart(); while true, handleIteratorOver() waits for every directory
        /// scanner to report and skips the end-of-scan event for that pass.
        /// </summary>
        private bool forceWaitForDirScan;
		
		//
		// Constructors
		//
		// scanDirectories -> ListGlue Set of directories that need to be scanned.
		public FileSystemMonitor(ListGlue scanDirectories, FileDataSourceConfigProps dataSourceConfigProps)
		{
			this.dataSourceConfigProps = dataSourceConfigProps;			
			this.scanDirectories = scanDirectories;
		}
		
		//
		// DataCollector Methods
		//
		
		public virtual void  init(IDataSourceListener listener)
		{
			this.listener = listener;
			
			//Disable archives scanner before actually turning it on in config.
			archiveMonitor = null;
			
			// One listener counts reports from all scanners, so it is sized to the number of
			// configured directories before the scanners are built.
			dirScnannerReporterListener = new DirScannerListener(scanDirectories.size(), listener.getFeedback());
			dirScanners = new LinkedListGlue();
			IteratorGlue itr = scanDirectories.iterator();
			while (itr.hasNext())
			{
				dirScanners.add(new DirectoryScanner(this, (DirectoryScanSpec) itr.next(), dirScnannerReporterListener));
			}
			// The specs are now held by the scanners; the list is dropped and init() must not be
			// called twice on the same instance.
			scanDirectories = null;
			
			// forceRestart() must run before schedule() so the cache list and the empty iterator
			// exist before any scanner can report.
			forceRestart();
			schedule();
		}
		
		/// <summary> Check to see if a new archive has been added to the files that
		/// must be monitored.
		/// Also trigger the files that have changed to be re-asseded for there changes.
		/// </summary>
		/// <throws>  AgentInitException  If initialize was not called before this call or error while initializing the parser.</throws>
		public virtual void  collect()
		{
			// At most this many files are polled per call; a value of zero or less still polls one
			// file because the loop is do-while.
			int numFiles = dataSourceConfigProps.filesPerIteration;
			
			do 
			{
				//if we're at the end of the file list
				if (!fileSetIterator.hasNext())
				{
					//try to load a new iterator (filling in newly discovered dirs
					handleIteratorOver();
					
					//if we still don't have anything new to iterate over, bail out.
					if (!fileSetIterator.hasNext())
						return ;
				}
				
				// Only RealFileSpec entries are expected in the file set; any other AFileSpec here
				// throws an InvalidCastException.
				IFileSpecRuntime fileS = new RealFileSpecRuntime((RealFileSpec) fileSetIterator.next());
				try
				{
					pollAndReportFileContent(fileS);
				}
				catch (System.IO.IOException ioEx)
				{
					// An IOException skips only this file; the loop continues and the file is
					// polled again on a later pass.
					getFeedbackChannel().warn("Error tracking change in " + fileS + ". No data will be reported for this file in this run. " + "If this is an intermittent problem (e.g. file locked) it may be ignored as long as it does not persist.");
					getFeedbackChannel().verbose("", ioEx);
				}
				
				numFiles--;			
		    } while(numFiles > 0);
		}
		
		/// <summary> When we hit the end of our iterator (whatever files we've known about up until
		/// this point), we need to do a few things.
		/// 
		/// 1. DirectoryScanners can be rescanned, so we need to 
		/// 	See if they've reported
		/// 		-If they have, reschedule them, and report any end-of-scan or deletions
		/// 		 as needed
		/// 		-If they haven't, the restart the collector (don't do anything until all are completeted 
		/// 
		/// 2. Archive monitor needs to schedule it's next iteration. 
		/// 
		/// (NOTE: we need to make sure to reschedule the directory scanners!)
		/// 
		/// </summary>
		private void  handleIteratorOver()
		{
			/*
			 * First, make sure the 'endOfScan' and 'reportDeletions' are reported
			 * together for reset's sakes.
			 */
			bool sendEndOfScanEvent = true;
			
			/* If we were forced to wait for a new scan to finish off because it was
			 * triggered by a restart, DON'T hit the end of scan event...it'll possibly
			 * cause things confusion from agent side.
			 */ 
			if (forceWaitForDirScan)
			{
				// Until every scanner has reported, collect() returns without polling, which keeps
				// a restart from reporting a partial file set.
				if (dirScnannerReporterListener.allReported())
				{
					forceWaitForDirScan = false;
					// The pass finished here followed a restart, so no endOfScan is sent, but
					// deletions are still checked below.
					sendEndOfScanEvent = false;
				}
				else
				{
					getFeedbackChannel().debug("Waiting for dir scanners to report.");
					return ;
				}
			}
			
			//reset, and wait for the archiver to finish off its iteration...
			if (archiveMonitor == null || archiveMonitor.isDone())
			{
				// When some scanners have not reported yet, the iterator stays exhausted and this
				// check repeats on the next collect().
				if (dirScnannerReporterListener.allReported())
				{
					//all the dir scanners have reported again, so we can rebuild a new set of files.
					FileSet nextFileSet = new FileSet(dirScnannerReporterListener.restartListening());
					
					// We should do the other scans schedule before the archive monitor.
					dirScannersSchedule();
					
					// On the first pass after an empty cache, nothing was known before, so neither
					// end-of-scan nor deletions are reported.
					if (!beforeFirstScan)
					{
						//kinda ghetto...we want to make sure to tell the agent when a scan for changes has finished
						if (sendEndOfScanEvent) listener.endOfScan();
						
						// Deletions are computed against curFileSet before it is replaced;
						// swapping these two steps would lose every delete.
						reportDeletions(nextFileSet);
					}
					else
					{
						beforeFirstScan = false;
					}
					
					//no report deleted, start from the beginning.
					curFileSet = nextFileSet;
					// Polling restarts from the first file of the new set.
					fileSetIterator = curFileSet.getFileIterator();
				}
			}
			else
			{
				getFeedbackChannel().info("Waiting for archive monitor to finish scan.");
			}
		}

        public override string ToString()
        {
            // Uses listener, so this throws before init() has been called.
            return "FileSystemMonitor[" + listener.getDSInstance() + "]";
        }

        public virtual void reset()
        {
            forceRestart();
        }

        public virtual string getDataSourceName()
        {
            return FS_DATA_SOURCE_TYPE;
        }

        public virtual FileDataSourceConfigProps getConfigurationProps()
        {
            return dataSourceConfigProps;
        }

        public virtual void  stop()
		{
		}
		
		/// <summary>Restarts scanning and reporting from the beginning.  This method
		/// also calls <code>listener.restartScan()</code>.  Normally this is
		/// the method you would call if the file set being monitored has either
		/// gained or lost files.
		/// </summary>
		public virtual void  restartScan()
		{
			forceRestart();
			listener.restartScan();
		}

		/// <summary>
		/// Same as restartScan() but signals the listener to restart collection instead of the
		/// scan.
		/// </summary>
		public virtual void  restartCollection()
		{
			forceRestart();
			listener.restartCollection();
		}
		
		//
		// public methods
		//

		internal virtual IDataSourceListener getDSListener()
		{
			return listener;
		}
		
		//
		// internal methods
		//
		
		/// <summary>Restart from the beginning of the file set.  Mostly used of debugging scenarios.</summary>
		private void  forceRestart()
		{
			// The archive monitor is reset first so its state lines up with the rebuilt cache
			// list.
			if (archiveMonitor != null)
			{
				archiveMonitor.reset();
			}
			
			loadCacheList();
			
			// The empty iterator forces the next collect() into handleIteratorOver(), which then
			// waits for the scanners.
			fileSetIterator = EMPTY_ITER;
			
			forceWaitForDirScan = true;
		}
		
		/// <summary> Initialize <code>curFileSet</code>, and fill it with any files that are
		/// lingering in the agent cache, but are not members of any configuration elements.
		/// 
		/// This allows us to make sure a file that was recently removed from a configuration element
		/// immediately still gets a delete event
		/// </summary>
		private void  loadCacheList()
		{
			curFileSet = new FileSet(getFeedbackChannel());
			
			// Cached specs that no longer match any configured directory stay in curFileSet, so
			// the next reportDeletions() emits their delete events.
			IteratorGlue cacheIt = listener.getCache().keySet().iterator();
			while (cacheIt.hasNext())
			{
				AFileSpec aSpec = (AFileSpec) cacheIt.next();
				if (aSpec is RealFileSpec)
				{
					curFileSet.addFile(aSpec);
				}
			}
			
			// An empty cache means nothing has been reported yet; the first completed scan is then
			// treated as a baseline with no deletions.
			if (curFileSet.size() == 0)
			{
				beforeFirstScan = true;
			}
			else
			{
				beforeFirstScan = false;
			}
		}
		
		/// <summary> Convenience method to get the module feedback</summary>
		/// <returns> module feedback channel
		/// </returns>
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return listener.getFeedback();
		}
		
		
		/// <summary> Kick off all the dir scanning tasks again</summary>
		private void  dirScannersSchedule()
		{
            IteratorGlue itr = dirScanners.iterator();
			while (itr.hasNext())
			{
				((DirectoryScanner) itr.next()).schedule();
			}
		}
		
		/// <summary> Schedule the directory scanners, and the archive scanner, if any...</summary>
		/// <returns> void
		/// </returns>
		private void  schedule()
		{
			dirScannersSchedule();
			if (archiveMonitor != null)
				archiveMonitor.schedule();
		}
		
		/// <summary> Decides whether to report a file that has been detected as deleted as an archiveFile delete, or a normal file delete...</summary>
		/// <param name="fileS">the file that has been deleted.
		/// </param>
		internal virtual void  reportDeletion(AFileSpec fileS)
		{
			// Archive files are routed to the archive monitor only when one exists; otherwise they
			// get a plain delete event.
			if (archiveMonitor != null && AFileSpecRuntime.isArchiveFile(fileS.getName()).booleanValue())
			{
				archiveMonitor.deleteArchive(fileS);
			}
			else
			{
				reportDeleteEvent(fileS);
			}
		}
		
		/// <summary> Given the file set generated at the current iteration, compare it to the last file set
		/// (stored in <code>curFileSet</code>).  Any file that was in the <code>curFileSet</code> but not in the 
		/// <code>nextFileSet</code> is detected as deleted, and passed to <code>reportDeletion(...)</code> (which
		/// decides whether to report a deleted file, or archive file).
		/// 
		/// To sum up:
		/// Given two FileSets A (curFileSet) and B (nextFileSet), (A !subset_of B) are files that were present in the last
		/// iteration, but are not any more, and are therefor considered deleted.
		/// </summary>
		/// <param name="nextFileSet">the file set generated during this iteration (current iteration)
		/// </param>
		private void  reportDeletions(FileSet nextFileSet)
		{
			IteratorGlue it = curFileSet.getFileIterator();
			while (it.hasNext())
			{
				AFileSpec curFileS = (AFileSpec) it.next();
				// Set difference, current minus next: a file present last pass and absent now is
				// treated as deleted.
				if (!nextFileSet.contains(curFileS))
				{
					reportDeletion(curFileS);
				}
			}
		}
		
		/// <summary> Test if the <code>fileS</code> has changed since the last file
		/// set <code>instance file set</code> and report an event if it has.
		/// 
		/// The Optimization strategy for file pattern matching is this, check to see if it
		/// is already in the cache, If it is not or if the size and time is different,
		/// then calculate the content digest and compare it to the cache.  Report
		/// and event if there is a difference.
		/// </summary>
		/// <param name="fileS">- file to check for content in the cache.</param>
		/// <throws>  IOException  If there was a I/O error reading the file, should be treated as warning. </throws>
		internal virtual void  pollAndReportFileContent(IFileSpecRuntime fileS)
		{
			// A missing file is skipped here; its deletion is reported through reportDeletions()
			// once a scan no longer lists it.
			if (!fileS.exists())
			{
				return ;
			}
			
			IRaveContentCache cache = listener.getCache();
			FileCacheEntry cachedEntry = (FileCacheEntry) cache.get_Renamed(fileS.getFileSpec());
			bool reportContent = false;
			// Negative lengths and times are clamped to 0 so they compare consistently with cached
			// values.
			long length = (fileS.length() >= 0) ? fileS.length() : 0;
			long lastMod = (fileS.lastModified() >= 0) ? fileS.lastModified() : 0;
			bool newFile = false;
			sbyte[] digest = null;
			
			if (cachedEntry == null)
			{
				reportContent = true;
				newFile = true;
			}
			else if (cachedEntry.hasDigest())
			{
				// useDigest 1 always hashes, ignoring size and time. Value 0 hashes only when size
				// or time changed, so a touched file with the same bytes is not reported. Value 2
				// compares size and time only.
				if (dataSourceConfigProps.useDigest == 1)
				{
					digest = FastMD5Encoder.getInstance().encode(fileS.getFile());
					if (!compareDigest(digest, cachedEntry.getDigest()))
					{
						// Files differ
						reportContent = true;
					}
				}
				else
				{	
					// Check Size and Time.
					if (length != cachedEntry.getLength() || lastMod != cachedEntry.getLastModified())
					{
						reportContent = true;
					}
					
					if (reportContent && dataSourceConfigProps.useDigest == 0)
					{
						// Calculate Digest
						digest = FastMD5Encoder.getInstance().encode(fileS.getFile());
						// Compare Digest
						if (compareDigest(digest, cachedEntry.getDigest()))
						{
							// Files the same
							reportContent = false;
						}
					}
				}
			}
			else if (dataSourceConfigProps.useDigest == 2)
			{
				// The cached entry has no digest, so with mode 2 only a size or time difference
				// counts as a change.
				if (length != cachedEntry.getLength() || lastMod != cachedEntry.getLastModified())
				{
					reportContent = true;
				}
			}
			else
			{
				// The cached entry has no digest and the mode expects one, so the file is reported
				// again in order to store a digest.
				reportContent = true;
			}
			
			if (reportContent)
			{
				if (archiveMonitor != null && fileS.isArchive())
				{
					// Original code notes that there was an issue where the
					// archive monitor was generating bad ArtifactStat events.
					// I.e it was first thinking a file was new, and then 
					// calling it a change.  We should verify this, and it
					// still exists, report it was new again.
					
					// Hand off to archive monitor scanner.
					archiveMonitor.handleArchiveFileChange(new ArchiveFileInfoHolder(fileS.getFileSpec(), fileS.getFile(), newFile, lastMod, length, digest));
				}
				else
				{
					FileContent fileContent;
					// For every mode except 2 a digest is sent. One computed above is reused so
					// the file is hashed at most once.
					bool genDigest = dataSourceConfigProps.useDigest != 2; // Alogothim received is not NONE
					
					// We haev alogorithm this for instction.
					if (digest == null)
					{
						if (genDigest)
						{
							// i.e. API or new AUTO_DETECT
							// Generate Digest
							digest = FastMD5Encoder.getInstance().encode(fileS.getFile());
						}
					}
					
					if (genDigest)
					{
						// Content is attached only for small ASCII files that are not on the
						// binary list, so the upload size stays bounded.
						if (this.reportContent(fileS))
						{
							fileContent = new ASCIIFileContent(listener.getDSInstance(), fileS.getFullName(), fileS.getFileOwner(), new FileContentValue(fileS.getContent()), lastMod, length, digest);
						}
						else
						{
							fileContent = new FileContent(listener.getDSInstance(), fileS.getFullName(), fileS.getFileOwner(), lastMod, length, digest);
						}
					}
					else
					{
						if (this.reportContent(fileS))
						{
							fileContent = new ASCIIFileContent(listener.getDSInstance(), fileS.getFullName(), fileS.getFileOwner(), new FileContentValue(fileS.getContent()), lastMod, length);
						}
						else
						{
							fileContent = new FileContent(listener.getDSInstance(), fileS.getFullName(), fileS.getFileOwner(), lastMod, length);
						}
					}
					// newFile comes only from the cache lookup, so a file missing from the cache
					// is reported as an addition even if it existed on an earlier pass.
					reportChangeEvent(fileContent, fileS.getFileSpec(), newFile);
						
				}
			}
		}
		
		/// <summary> Report a <code>CDFilebased</code> creation, and modification events.</summary>
		/// <param name="fileContent">- the corisponding <code>FileContent</code> object
		/// </param>
		/// <param name="fileS">- file that has the new content
		/// </param>
		/// <param name="newFile">- true is a new file, false is a modified file.
		/// </param>
		/// <throws>  IOException  determine if file type is ASCII </throws>
		internal virtual void  reportChangeEvent(FileContent fileContent, AFileSpec fileS, bool newFile)
		{
			IAgentContentChangeEvent agentFileChangeEvent;
			
			if (newFile)
			{
				agentFileChangeEvent = AgentFileChangeEvent.getAdditionChangeEvent(getMillisecondNow(), fileS, fileContent);
			}
			else
			{
				agentFileChangeEvent = AgentFileChangeEvent.getModificationChangeEvent(getMillisecondNow(), fileS, fileContent);
			}
			
			listener.contentChangeEvent(agentFileChangeEvent);
		}
		
		/// <summary> Report a <code>CDFilebased</code> deleted event.</summary>
		/// <param name="fileS">- file that was deleted
		/// </param>
		internal virtual void  reportDeleteEvent(AFileSpec fileS)
		{
			// only report it, if the agent actually knows about it.
			FileCacheEntry cachedEntry = (FileCacheEntry) listener.getCache().get_Renamed(fileS);
			// A file that was never reported, and so is not in the cache, produces no delete
			// event.
			if (cachedEntry == null)
				return ;
			
			IAgentContentChangeEvent agentFileChangeEvent = AgentFileChangeEvent.getDeletionChangeEvent(getMillisecondNow(), fileS, listener.getDSInstance(), typeof(FileContent));
			
			listener.contentChangeEvent(agentFileChangeEvent);
		}
		
		/// <summary> Check to see if we should report the content of the file</summary>
		/// <param name="fileS">- file specification to check if it should get content
		/// </param>
		/// <exception cref="System.IO.IOException"> If something goes wrong during length or isArchiveFile ops.</exception>
		/// <returns> true - report content</returns>
		///
		internal virtual bool reportContent(IFileSpecRuntime fileS)
		{
			String fileName = fileS.getName();
			// Checks run in order and stop at the first that is true, so the size and suffix tests
			// come before isASCII(), which reads the whole file. The suffix match is
			// case-sensitive, so ".GIF" does not match.
			if (
				        fileS.length() >= dataSourceConfigProps.maxFileSizeToUpload ||
                        fileName.EndsWith(".class") ||
				        fileName.EndsWith(".gif") ||
				        fileName.EndsWith(".jpeg") ||
				        fileName.EndsWith(".jpg") ||
				        fileName.EndsWith(".png") ||
				        fileName.EndsWith(".bmp") ||
				        fileName.EndsWith(".pdf") ||
				        fileName.EndsWith(".doc") ||
				        fileName.EndsWith(".exe") ||
				        fileName.EndsWith(".dll") ||
				        fileName.EndsWith(".cab") ||
				        fileName.EndsWith(".ocx") ||
				        fileName.EndsWith(".sys") ||
				        fileName.EndsWith(".bin") ||
				        fileName.EndsWith(".so") ||
                        fileName.EndsWith(".ico") ||
				        fileName.EndsWith(".tar") ||            
                        fileS.isArchive() ||
				        !fileS.isASCII())
            {
				return false;
			}
			return true;
		}
		
		private static bool compareDigest(sbyte[] first, sbyte[] second)
		{
			// Both arrays are converted to unsigned bytes and compared element by element.
			return SupportClass.ArraySupport.Equals(SupportClass.ToByteArray(first), SupportClass.ToByteArray(second));
		}
		
		public static long getMillisecondNow()
		{
			return SystemGlue.currentTimeMillis();
		}
		
		// time is time_t format (in seconds)
		public static long convertToMillisecond(long time)
		{
			// The comment above says input is time_t seconds, but the value is passed straight to
			// a ticks conversion.
			return SystemGlue.convertTicksToUnixTimebaseMillis(time);
		}
	}
		
	/// <summary> A synchronized implementation of a FileSet</summary>
	public class SyncFileSet:FileSet
	{
		
		public SyncFileSet(IModuleFeedbackChannel logger):base(logger)
		{
		}

		public SyncFileSet(FileSet fileSetToWrap):base(fileSetToWrap)
		{
		}
		
		public override IteratorGlue getFileIterator()
		{
			// Each call locks on the set itself. The returned iterator is not locked, so callers
			// that iterate concurrently must synchronize themselves.
			lock (this)
			{
				return base.getFileIterator();
			}
		}
		
		public override void  addFile(AFileSpec fileS)
		{
			lock (this)
			{
				base.addFile(fileS);
			}
		}
		
		public override bool removeFile(AFileSpec fileS)
		{
			lock (this)
			{
				return base.removeFile(fileS);
			}
		}
		
		public override bool contains(AFileSpec fileS)
		{
			lock (this)
			{
				return base.contains(fileS);
			}
		}
		
		public override int size()
		{
			lock (this)
			{
				return base.size();
			}
		}
		
		public void  addAll(SyncFileSet newFileSet)
		{
			lock (this)
			{
				// Locks this set first and then the argument. Two threads calling a.addAll(b) and
				// b.addAll(a) at the same time can deadlock.
				lock (newFileSet)
				{
					base.addAll(newFileSet);
				}
			}
		}
		
		public override void  addAll(FileSet newFileSet)
		{
			lock (this)
			{
				base.addAll(newFileSet);
			}
		}
		
		public override System.Object[] toArray()
		{
			lock (this)
			{
				return base.toArray();
			}
		}
		
		public override System.Object[] toArray(System.Object[] a)
		{
			lock (this)
			{
				return base.toArray(a);
			}
		}
	}
}
