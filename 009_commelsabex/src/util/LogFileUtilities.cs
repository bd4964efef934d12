namespace com.melsabex.util
{
    using System;
    using com.melsabex.dotnetglue.java.util;
    using Calendar = System.Globalization.Calendar;
    using com.melsabex.dotnetglue.java.text;
    using SimpleDateFormatGlue = com.melsabex.dotnetglue.java.text.SimpleDateFormatGlue;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.io;
    using System.IO;
    using PrintWriter = System.IO.TextWriter;
    using IOException = System.IO.IOException;
    using SupportClass = com.melsabex.dotnetglue.java.io.SupportClass;
    using Collections = com.melsabex.dotnetglue.java.util.CollectionsGlue;

    /// <summary> Utilities removing non-letter/digit characters from a file name so that log files only
    /// contain alphabet characters, which can be used in a file name.
    /// 
    /// </summary>
	public sealed class LogFileUtilities {
        // method to append an identifier to a log file, making sure that at no point
        // will a violation of the operating system's filename convention is violated
        // Slightly changed it so that we remove all non-alphanumeric characters not just '.' and '-' characters
        // because apostrophes from Spanish time stamps were still getting in there.
        public const char kIllegalCharReplacement = '_';
        public const System.String kLogExtension = "log";
        public const System.String kWellKnownLog4jAppenderPrefix = "log4j.appender";
        public const System.String kWellKnownLog4jAppenderSuffix = "File";
        public const System.String kWellKnownLog4jLogFilePropKey =
            kWellKnownLog4jAppenderPrefix + ".logfile." + kWellKnownLog4jAppenderSuffix;
        public const System.String kInheritanceLog4jLogFilePropKey =
            kWellKnownLog4jAppenderPrefix + ".pbdlog." + kWellKnownLog4jAppenderSuffix;
		
		// private members

        private const String kTimestampFormatString = "yyyyMMdd-HHmmss";

        /// <summary>
        /// A single shared formatter instance is used by every caller of
        /// appendUniqueTimestampToLogFileName.
        /// </summary>
        private static readonly SimpleDateFormatGlue kTimestampFormat = new SimpleDateFormatGlue("yyyyMMdd-HHmmss");
		
		// max size that old log is allowed to take while renaming and appending to existing log files
		public const int kMaxRenameAppendFileLengthInBytes = 262144;
        private const String kAppendFileTooLongSuffix = "old";

        private LogFileUtilities() {}

        public static String appendUniqueTimestampToLogFileName(String fileName) {
            // append a timestamp
            Calendar calendar = new System.Globalization.GregorianCalendar();
            String timestamp =
                kTimestampFormat.format(SupportClass.CalendarManager.manager.GetDateTime(calendar));
            // The timestamp is inserted without character replacement, so its hyphen stays in the
            // name.
            fileName = appendIdentifierToLogFileName(fileName, timestamp, false);

            // append a unique (numeric) ID
            fileName = appendUniqueIdentifierToLogFile(fileName);
            return fileName;
        }

        public static String appendUniqueIdentifierToLogFile(String fileName) {
            if (fileName == null) {
                return null;
            }
            FileGlue file = new FileGlue(fileName);
            String baseFileName = fileName;
            int numberToAppend = 1;
            // Loops until a file can be created; if creation keeps failing for a reason other than
            // the name existing, the loop does not end.
            while (true) {
                // Creating the file both tests and reserves the name, so another caller cannot
                // claim the same name between the check and the use.
                bool foundUniqueFile = file.createNewFile();
                if (foundUniqueFile) {
                    return fileName;
                } else {
                    // Suffixes are always built from the original name, giving a_1.log, a_2.log
                    // and never a_1_2.log.
                    if (baseFileName.ToLower().EndsWith("." + kLogExtension)) {
                        // The final ".log" is replaced by "_N.log", so "agent.log" becomes
                        // "agent_1.log".
                        fileName = baseFileName.Substring(0, (baseFileName.LastIndexOf('.')) - (0)) + "_" + numberToAppend + "." +
                                   kLogExtension;
                    } else {
                        fileName = baseFileName + "_" + numberToAppend;
                    }
                    file = new FileGlue(fileName);
                    numberToAppend++;
                }
            }
        } // end appendUniqueIdentifierToLogFile

        private static String appendIdentifierToLogFileName(String fileName, String identifier,
                                                            bool replaceIllegalChars) {
            if (fileName == null) {
                return null;
            }
            if (replaceIllegalChars) {
                identifier = StringUtils.replaceNonAlphaNumericCharacters(identifier, kIllegalCharReplacement);
            }
            // The extension test ignores case, but the rebuilt name always ends in lowercase
            // "log".
            if (fileName.ToLower().EndsWith("." + kLogExtension)) {
                fileName = fileName.Substring(0, (fileName.LastIndexOf('.')) - (0)) + "." + identifier + "." +
                           kLogExtension;
            } else {
                // Without a ".log" ending, both the identifier and ".log" are appended, so "agent"
                // becomes "agent.<id>.log".
                fileName = fileName + "." + identifier + "." + kLogExtension;
            }
            return fileName;
        } // end appendIdentifierToLogFileName

        public static String appendIdentifierToLogFileName(String fileName, String identifier) {
            return appendIdentifierToLogFileName(fileName, identifier, true);
        }

        /// <summary>If "appendMode" is true, takes care of handling a previous existing file and renaming //
        /// appropriately for appending to an older log 
        /// </summary>
		public static bool renameLogFile(String oldFilename, String newFilename, bool appendMode,
                                         int maxFileLengthInBytes) {
            FileGlue oldFile = new FileGlue(oldFilename);
            FileGlue newFile = new FileGlue(newFilename);

            FileStream destStream = null;
            FileStream srcStream = null;

            // With no source file, returns false and leaves the destination untouched.
            if (!oldFile.exists()) {
                return false;
            }
			
			// if in append mode then perform a copy from old file to new file
            try {
                bool renameSucceeded = false;
                if (newFile.exists()) {
                    if (appendMode) {
                        // The source size is compared with the limit; the existing destination is
                        // set aside under a unique ".old" name and the source takes its place.
                        if (oldFile.length() > maxFileLengthInBytes)
                        {
                            // rename the previous log entries into a temp file,
                            // so we can start a fresh one
                            String tempFileName = appendIdentifierToLogFileName(newFilename, kAppendFileTooLongSuffix);
                            tempFileName = appendUniqueIdentifierToLogFile(tempFileName);
                            FileGlue tempFile = new FileGlue(tempFileName);
                            // The unique-name call has just created the empty temp file, so it is
                            // deleted to let the rename target that name.
                            tempFile.delete();
                            newFile.renameTo(tempFile);
                            renameSucceeded = oldFile.renameTo(newFile);

                        }
                        else
                        {
                            // Opens the destination for appending, so the source contents go after
                            // the existing entries.
                            destStream = FileGlue.newFileOutputStream(newFilename, true);						
                            srcStream = new FileStream(oldFile.getAbsolutePath(), FileMode.Open, FileAccess.Read);
                            // Reads the whole source into memory in one buffer; the size limit
                            // above bounds this only in append mode.
                            sbyte[] src = new sbyte[(int)oldFile.length()];
                            
                            com.melsabex.dotnetglue.java.io.SupportClass.ReadInput(srcStream, src, 0, src.Length);
                            SupportClass.WriteOutput(destStream, src);
                            
                            srcStream.Close();
                            destStream.Close();
                            // The source is deleted only after the copy finishes, so a failed
                            // write leaves it in place.
                            oldFile.delete();
                            
                            renameSucceeded = true;
                        }
                    } else {
                        // otherwise just try a straight file rename, first deleting the new
                        // file.  We don't have a rename-if-not-exists operation :-(
                        newFile.delete();
                        // The destination is deleted first so the rename can succeed; if the
                        // rename then fails, both the old destination and the new name are lost.
                        renameSucceeded = oldFile.renameTo(newFile);
                    }
                } else {
                    // no existing log file, so just try a straight file rename.
                    renameSucceeded = oldFile.renameTo(newFile);
                }
                return renameSucceeded;
            } catch (IOException e) {
                // An IO failure is reported as false and not rethrown.
                return false;
            } finally {
                // Streams are closed again here so an exception thrown mid-copy does not leave
                // them open; a second close after the normal path is harmless.
                try {
                    if (srcStream != null) srcStream.Close();
                } catch (IOException ignore) {
                }
                try {
                    if (destStream != null) destStream.Close();
                } catch (IOException ignore) {
                }
            }
		} // end renameLogFile

		
		/// <summary>Makes sure that the parent directories in "desiredPath" exists. If they don't then make them. 
		/// </summary>
		public static void ensureLogFilePath(String desiredPath) {
			// make sure that the desired path exists
			// otherwise attempts to open a log file will throw an exception and all the problems
			// associated with a missing first DataCapture log
			if (desiredPath != null) {
				// Failures are swallowed, so callers only find out later, when the log file cannot
				// be opened.
				try {
                    FileGlue file = new FileGlue(desiredPath).getParentFile();
                    // A bare file name has no parent, and nothing is created for it.
                    if (file != null && !file.exists()) {
                        file.mkdirs();
                    }
                } catch (System.Exception e) {
                }
            }
        } // end ensureLogFilePath

        // pull appender properties
        public static ListGlue getAppendersBasedOnFile(PropertiesGlue newProps) {
            ListGlue appenderKeys = new ArrayListGlue();
            EnumerationGlue properties = newProps.propertyNames();
            while (properties.hasMoreElements()) {
                System.String key = (System.String) properties.nextElement();
                // Matches every key of the form "log4j.appender...File", including both well-known
                // keys.
                if (key.StartsWith(kWellKnownLog4jAppenderPrefix) && key.EndsWith(kWellKnownLog4jAppenderSuffix)) {
                    appenderKeys.add(key);
                }
            }
            return appenderKeys;
        } // end getAppendersBasedOnFile

    } // end LogFileUtil class
}
