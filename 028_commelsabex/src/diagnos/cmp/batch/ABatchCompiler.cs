using System;
using System.IO;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.ui;
using com.melsabex.util.task;

namespace com.melsabex.diagnos.cmp.batch
{
	/// <summary>
	/// Base of the batch compilers: holds the settings, the log and the optional progress UI,
	/// counts the entries toward the UI's status bar, and answers pause and stop requests of the
	/// interrupt source. A subclass does the work in compileClassFiles.
	/// </summary>
	public abstract class ABatchCompiler : IBatchCompiler
	{
		protected internal DGCompilerSettings fSettings;
		protected internal DGFileSettings fFileSettings;
		/// <summary>May be null: the compiler then runs without a UI.</summary>
		protected internal ICompilerUI fProgressUI;
		protected internal ICompilerLog fLog;

		private IInterruptSource fInterruptSource;
		private bool fCancelled;
		private int fEntryCount;
		private int fEntryNumber;

		protected ABatchCompiler(DGCompilerSettings settings, DGFileSettings fileSettings, ICompilerUI ui, ICompilerLog log)
		{
			fSettings = settings;
			fFileSettings = fileSettings;
			fProgressUI = ui;
			fLog = log;
		}

		/// <summary>
		/// Instruments every entry of the source. A DGCompilationFailedException of the subclass
		/// is passed on to the caller.
		/// </summary>
		protected internal abstract void compileClassFiles();

		/// <summary>
		/// Runs compileClassFiles; the interrupt source hears that the work has finished, also when
		/// it ended in an exception.
		/// </summary>
		public virtual void compileAll()
		{
			try
			{
				compileClassFiles();
			}
			finally
			{
				if (fInterruptSource != null)
				{
					fInterruptSource.IInterruptSource_hasFinished();
				}
			}
		}

		public virtual ICompilerLog getLog()
		{
			return fLog;
		}

		public virtual void setInterruptSource(IInterruptSource interruptSource)
		{
			fInterruptSource = interruptSource;
		}

		public virtual IInterruptSource getInterruptSource()
		{
			return fInterruptSource;
		}

		/// <summary>
		/// Starts the count of a source of itemCount entries, and shows it on the UI.
		/// </summary>
		protected internal virtual void prepare(string sourceName, int itemCount)
		{
			fEntryCount = itemCount;
			fEntryNumber = 0;
			if (fProgressUI != null)
			{
				fProgressUI.ICompilerUI_setup(sourceName, itemCount);
			}
		}

		/// <summary>
		/// Counts one more entry, named on the UI and reported to the interrupt source as progress.
		/// </summary>
		protected internal virtual void updateStatusBar(string entryName)
		{
			fEntryNumber++;
			if (fProgressUI != null)
			{
				fProgressUI.ICompilerUI_updateStatusBar(entryName, fEntryNumber);
			}
			if (fInterruptSource != null)
			{
				fInterruptSource.IInterruptSource_setProgress(fEntryNumber, fEntryCount);
			}
		}

		protected internal virtual void pauseIfNecessary()
		{
			if (fInterruptSource != null)
			{
				fInterruptSource.IInterruptSource_pauseIfNecessary();
			}
		}

		/// <summary>True once cancel was called or the interrupt source asks to stop.</summary>
		protected internal virtual bool shouldStop()
		{
			return fCancelled || (fInterruptSource != null && fInterruptSource.IInterruptSource_shouldStop());
		}

		/// <summary>Marks the run as cancelled; shouldStop answers true from then on.</summary>
		public virtual void cancel()
		{
			fCancelled = true;
		}

		/// <summary>
		/// Copies the source file unchanged to the destination and logs it as copied. A failure is
		/// logged and shown on the UI.
		/// </summary>
		protected internal virtual void fileCopy(FileGlue source, FileGlue destination)
		{
			try
			{
				File.Copy(source.getAbsolutePath(), destination.getAbsolutePath(), true);
				fLog.ICompilerLog_setCopiedFile(source.getAbsolutePath());
			}
			catch (IOException e)
			{
				logException(source.getAbsolutePath(), e);
				if (fProgressUI != null)
				{
					fProgressUI.ICompilerUI_handleExceptionCopyingFile(source.getAbsolutePath(), e);
				}
			}
		}

		/// <summary>Logs the file as skipped: nothing is written for it.</summary>
		protected internal virtual void skipFile(string fileName)
		{
			fLog.ICompilerLog_setSkippedFile(fileName);
		}

		protected internal virtual void logException(string context, Exception e)
		{
			fLog.ICompilerLog_logException(context, e);
		}

		protected internal virtual void logMessage(string message)
		{
			fLog.ICompilerLog_logMessage(message);
		}
	}
}
