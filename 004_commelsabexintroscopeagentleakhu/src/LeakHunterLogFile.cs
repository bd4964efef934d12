/*
 * Writes LeakHunter events to a log file as localized text, each entry being a prefix line
 * followed by a formatted message whose "\n" breaks become the platform line separator. The
 * constructor opens the file once from the configured location, optionally with a unique timestamp
 * added. When no location is set or the open fails, it uses a writer over a null output stream
 * instead, so the log methods need no null check. Every public method locks this instance, which
 * keeps the two lines of an entry together and keeps writes apart from the writer swap done when
 * the agent name changes and the file is renamed.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.text;
using System;
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.text;

namespace com.melsabex.introscope.agent.leakhunter
{
	/*
	JavaSourceFileGuid:9f59b67a-4eb9-4d72-b6ba-b4be33d8bc42
	JavaSourceFileName:LeakHunterLogFile.java
	*/
	internal sealed class LeakHunterLogFile: INameChangeListener
	{
		/// <summary>
		/// Upper bound on agent name length plus base path length when renaming; a longer agent
		/// name is cut so the two lengths add up to exactly this value.
		/// </summary>
		private const int kSafeWindowsFileNameLength = 253;

		internal LeakHunterLogFile(LeakHunterSettings settings, Boolean appendTimestampToLogFileName)
		{
			fSettings = settings;
			// fSettings has to be assigned first, because initializeLogFile reads the location,
			// append mode, feedback channel and localizer through it.
			fWriter = initializeLogFile(appendTimestampToLogFileName);
			fFormat = DateFormatGlue.getDateTimeInstance(3, 0);
			fLineSeparator = SystemGlue.getProperty("line.separator");
		}

		private LeakHunterSettings getSettings()
		{
			return fSettings;
		}
	
		private IModuleFeedbackChannel getModuleFeedback()
		{
			return(getSettings().getModuleFeedback());
		}
	
		private IStringLocalizer getStringLocalizer()
		{
			return(getSettings().getStringLocalizer());
		}
	
		private Boolean isAppendMode()
		{
			return(getSettings().isAppendMode());
		}
	
		private String getLogFileLocation()
		{
			return(getSettings().getLogFileLocation());
		}

		/// <summary>
		/// Returns a writer on the log file, or one over a null output stream when the location is
		/// null or the open fails. fBaseFilename keeps the configured path without any suffix.
		/// fFullFilename is set only after a successful open, so it stays null on failure and later
		/// renames are skipped.
		/// </summary>
		private PrintWriterGlue initializeLogFile(Boolean appendTimestampToLogFileName)
		{
			fBaseFilename = getLogFileLocation();
			String filename = fBaseFilename;
			if (filename != null)
			{
				if (appendTimestampToLogFileName)
				{
					try
					{
						// If stamping fails, the warning is logged and the plain configured path
						// is opened instead.
						filename = LogFileUtilities.appendUniqueTimestampToLogFileName(filename);
					}
					catch (IOException ioe)
					{
						getModuleFeedback().warn(
							getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
								"LeakHunter_Log_File_Unable_To_Append_Unique_Timestamp_Log_File",
								ioe.Message,
								filename));
						getModuleFeedback().verbose(ioe);
					}
				}
				try
				{
					// In append mode earlier content is kept; otherwise an existing file is
					// overwritten.
					FileStream fileOutputStream = FileGlue.newFileOutputStream(filename, isAppendMode());
					fFullFilename = filename;
					if (isAppendMode())
					{
						getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Append_Log_File", fFullFilename));
					}
					else
					{
						getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Settings_Overwrite_Log_File", fFullFilename));
					}
					return new PrintWriterGlue(fileOutputStream, true);
				}
				catch (IOException ioe)
				{
					getModuleFeedback().error(
						getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
							"LeakHunter_Log_File_Unable_To_Create_Log_File",
							ExtendedFile.safeGetCanonicalPath(new FileGlue(filename)),
							ioe.Message));
					getModuleFeedback().verbose(ioe);
				}
			}
			// Reached when no location is configured or the open failed; all later output is
			// discarded.
			return new PrintWriterGlue(NullOutputStream.newNullOutputStream());
		}
	
		private PrintWriterGlue getWriter()
		{
			return fWriter;
		}
	
		private String convertLineSeparators(String original)
		{
			// Localized texts use "\n", and each one is swapped for the separator read in the
			// constructor; e.g. "a\nb" becomes "a\r\nb" when that separator is "\r\n".
			return StringUtils.replace(original,"\n",fLineSeparator);
		}

		public void logNewPotentialLeak(String potentialLeakID, String className, String allocationMethod, long allocationTimestamp, String stackTraceAsString, String[] assignedFields, int size)
		{
			lock(this)
			{
				// The plain text fills single-value slots; the tab-indented copy fills the
				// multi-line stack trace and field slots so it lines up with their tab-indented
				// lines.
				String unknownDataText = getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Log_File_Unknown_Data");
				String indentedUnknownDataText = "\t" + unknownDataText;
				StringBuilder assignedFieldsText = new StringBuilder();
				if (assignedFields != null)
				{
					// The loop stops at the first null entry, so anything after a null is ignored;
					// each field goes on its own tab-indented line.
					for(int i=0; i<assignedFields.Length && assignedFields[i] != null; i++)
					{
						assignedFieldsText.Append("\t");
						assignedFieldsText.Append(FieldRecord.getFullyQualifiedFieldName(assignedFields[i]));
						assignedFieldsText.Append(fLineSeparator);
					}
				}
				// DateTime(long) takes 100-nanosecond ticks, so both the millisecond timestamp and
				// the fixed millisecond offset are multiplied by 10000. The resulting value has
				// unspecified kind, which ToLocalTime treats as UTC.
				DateTime gmtAllocationTime = new DateTime(allocationTimestamp*10000 + 62135596800000*10000);
				DateTime localTimeAllocationTime = gmtAllocationTime.ToLocalTime();			
				// The order of these values must match the placeholders of the localized message;
				// a negative timestamp is shown as unknown.
				String[] arguments = {fFormat.format(DateTime.Now),
					potentialLeakID,
					className,
					(allocationMethod==null?unknownDataText:allocationMethod),
					(allocationTimestamp < 0?unknownDataText:fFormat.format(localTimeAllocationTime)),
					(stackTraceAsString==null?indentedUnknownDataText:stackTraceAsString),
					(assignedFieldsText.Length==0?indentedUnknownDataText:assignedFieldsText.ToString()),
					Convert.ToString(size)
				};
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Log_File_Message_Prefix")));
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Message_New_Potential_Leak",arguments)));
			}
		}
	
		public void logNoLongerLeaking(String potentialLeakID, String className, int size)
		{
			lock(this)
			{
				String[] arguments = {fFormat.format(DateTime.Now),
					potentialLeakID,
					className,
					Convert.ToString(size)
				};
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Log_File_Message_Prefix")));
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Message_No_Longer_Leaking",arguments)));
			}
		}
	
		public void logLeakingAgain(String potentialLeakID, String className, int size)
		{
			lock(this)
			{
				String[] arguments = {fFormat.format(DateTime.Now),
					potentialLeakID,
					className,
					Convert.ToString(size)
				};
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Log_File_Message_Prefix")));
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Message_Leaking_Again",arguments)));
			}
		}
	
		public void logTimeout(int potentialLeakCount)
		{
			lock(this)
			{
				String[] arguments = {fFormat.format(DateTime.Now),
						Convert.ToString(potentialLeakCount)
				};
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getLocalizedString("LeakHunter_Log_File_Message_Prefix")));
				getWriter().WriteLine(convertLineSeparators(this.getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Message_Timeout",arguments)));
			}
		}
	
		/// <summary>
		/// Renames the log file so its name carries the new agent name; it does nothing unless a
		/// file was opened. The new name is always built from fBaseFilename, so repeated renames do
		/// not pile up suffixes.
		/// </summary>
		public void INameChangeListener_nameChanged(String newAgentName)
		{
			lock(this)
			{
				if (fBaseFilename!=null && fFullFilename!=null)
				{
					int maxFileLength = newAgentName.Length + fBaseFilename.Length;
					if (maxFileLength > kSafeWindowsFileNameLength)
					{
						// E.g. a 250-character base path and a 10-character name give 260, which
						// is 7 over, so the name is cut to its first 3 characters.
						newAgentName = newAgentName.Substring(0, newAgentName.Length - (maxFileLength - kSafeWindowsFileNameLength));
						getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Renaming_Truncated", newAgentName));
					}
					String newFilename = LogFileUtilities.appendIdentifierToLogFileName(fBaseFilename, newAgentName);
					// The writer is flushed and closed before renameLogFile runs so the file is
					// not held open during the move; the lock keeps log calls from using the
					// closed writer meanwhile.
					tearDown();
					Boolean success = LogFileUtilities.renameLogFile(fFullFilename, newFilename, isAppendMode(), LogFileUtilities.kMaxRenameAppendFileLengthInBytes);
					FileStream fileOutputStream = null;
					if (success)
					{
						try
						{
							// The renamed file is opened for append so the content carried over by
							// the rename is kept.
							fileOutputStream = FileGlue.newFileOutputStream(newFilename, true);
						}
						catch (FileNotFoundException fnfe)
						{
							success = false;
							getModuleFeedback().verbose(fnfe);
						}
					}
					if (success)
					{
						getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Renamed",fFullFilename,newFilename));
						// fFullFilename is updated only after the message, so the message shows
						// both the old and the new name.
						fFullFilename = newFilename;
						fWriter = new PrintWriterGlue(fileOutputStream,true);
					}
					else
					{
						getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Renaming_Failed",fFullFilename,newFilename));
						try
						{
							// The old file is reopened for append so logging continues after its
							// existing content; if that fails too, output goes to a null stream so
							// later log calls don't throw.
							fileOutputStream = FileGlue.newFileOutputStream(fFullFilename, true);
							fWriter = new PrintWriterGlue(fileOutputStream,true);
						}
						catch (FileNotFoundException fnfe)
						{
							getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("LeakHunter_Log_File_Unable_To_Open_Log_File",fFullFilename,fnfe.Message));
							getModuleFeedback().verbose(fnfe);
							fWriter = new PrintWriterGlue(NullOutputStream.newNullOutputStream());
						}
					}
				}
			}
		}
	
		public void tearDown()
		{
			lock(this)
			{
				// Flushing before closing writes out any buffered text first.
				fWriter.Flush();
				fWriter.Close();
			}
		}

		private LeakHunterSettings fSettings = null;
		private DateFormatGlue fFormat = null;
		private String fLineSeparator = null;

		/// <summary>
		/// Replaced when the file is renamed; it is read and swapped only under the instance lock.
		/// </summary>
		private PrintWriterGlue fWriter = null;
		private String fBaseFilename = null;
		private String fFullFilename = null;
	}
}
