/*
 * Walks the root of one directory scan spec and collects the regular files it finds into a
 * FileSet, then hands that set to the shared DirScannerListener. schedule registers the scanner as
 * a one-run collection task, named from the data source name, the class name and the spec. collect
 * does the walk. The report sits in a finally block, so it happens on success and on failure
 * alike, and the listener's count of reporters can still reach its total when a scan stops early.
 * Restart requests are passed on to the owning FileSystemMonitor.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.rave.agent.config;
using com.melsabex.rave.agent.ds.@file.fileSpec;
using com.melsabex.rave.agent.ds.exception;
using com.melsabex.rave.agent.ds.task;
using com.melsabex.rave.agent.task;
using ADataSourceCollectionException = com.melsabex.rave.agent.ds.exception.ADataSourceCollectionException;
using StopCollectionException = com.melsabex.rave.agent.ds.exception.StopCollectionException;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.rave.agent.ds.file
{
	/// <summary>Scans a directory for files to track. This class is not part of the Agent LiveBench API.</summary>
	internal class DirectoryScanner:IDataSourceTask
	{
		private FileSystemMonitor fsMonitor;
		private DirectoryScanSpec scanSpec;
		private IModuleFeedbackChannel feedback;
		private DirScannerListener scanListener;
		/// <summary>
		/// Shared by all scanners and set once in the static constructor to a one-run schedule.
		/// </summary>
		private static readonly Schedule kSchedule;
		
		public DirectoryScanner(FileSystemMonitor monitor, DirectoryScanSpec spec, DirScannerListener scanListener)
		{
			this.fsMonitor = monitor;
			this.scanSpec = spec;
			// The feedback channel comes from the monitor's data source listener, so that listener
			// must already exist when the scanner is built.
			this.feedback = this.fsMonitor.getDSListener().getFeedback();
			this.scanListener = scanListener;
		}
		
		/// <summary>Add this data source to the DS listener's task so it can get picked up later.</summary>
		public virtual void  schedule()
		{
			this.fsMonitor.getDSListener().addCollectionTask(this, kSchedule, this.fsMonitor.getDataSourceName() + ":" + (System.Object)(this.GetType().FullName) + ':' + this.scanSpec);
		}
		public virtual void  collect()
		{
			FileSet fileSet = new FileSet(this.feedback);
			try
			{
				feedback.debug("Looking for file changes in root directory " + scanSpec.getRootDirectory().getCanonicalPath());
				this.findFilesToTrack(fileSet, scanSpec.getRootDirectory());
				feedback.debug(fileSet.size() + " files in " + scanSpec);
			}
			catch (System.IO.IOException e)
			{
				feedback.error("Failed scanning directory!", e);
				// An IOException, for example from getCanonicalPath, stops the collection. The
				// partial set is still reported by the finally block.
				throw new StopCollectionException("Failed scanning directory" + e.Message);
			}
			finally
			{
				this.scanListener.report(this, fileSet);
			}
		}
		
		/// <summary>Recursively adds found files to the supplied fileSet.</summary>
		private void  findFilesToTrack(FileSet fileSet, FileGlue fileOrDirectory)
		{
			// A plain file passed in directly adds nothing. Files are added only from a directory
			// listing, after the spec's pattern filter has run.
			if (fileOrDirectory.isDirectory())
			{
				if (this.scanSpec.shouldProcessSubDirectory(fileOrDirectory))
				{
					FileGlue[] files = null;

					try
					{
						// A failed listing does not stop the walk. Denied access logs a warning,
						// any other exception is skipped without a message, and the scan goes on
						// with the rest of the tree.
						files = fileOrDirectory.listFilesAndSubdirectories(this.scanSpec.getFilePatternFilter());
					}
					catch (System.UnauthorizedAccessException e)
					{
						feedback.warn("No access to scan directory/file specified in File monitor data source");
						files = null;
					}
					catch (System.Exception e)
					{
						files = null;
					}
					if (files != null)
					{
						for (int i = 0; i < files.Length; i++)
						{
							// Entries that are not files are treated as directories. They are
							// followed only when the spec is recursive, and
							// shouldProcessSubDirectory is checked again for each one.
							if (files[i].isFile())
							{
								try
								{
									fileSet.addFile(RealFileSpec.get_Renamed(files[i]));
								}
								catch (System.IO.IOException e)
								{
									feedback.error("Failed scanning directory!", e);
									throw new StopCollectionException("Failed scanning directory!" + e.Message);
								}
							}
							else if (this.scanSpec.isRecursive())
							{
								// directory
								this.findFilesToTrack(fileSet, files[i]);
							}
						}
					}
				}
			}
		}

		public virtual void  init(IDataSourceListener listener)
		{
		}

		public virtual void  stop()
		{
		}
		
		public virtual void  restartScan()
		{
			this.fsMonitor.restartScan();
		}
		
		public virtual void  restartCollection()
		{
			this.fsMonitor.restartCollection();
		}
		
		static DirectoryScanner()
		{
			kSchedule = Schedule.getOneRunSchedule();
		}
	}
}
