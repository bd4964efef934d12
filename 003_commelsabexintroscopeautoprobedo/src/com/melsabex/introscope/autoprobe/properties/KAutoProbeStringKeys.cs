/*
 * Gathers string constants that identify AutoProbe messages. They range from notices, such as a
 * log file being opened or directives being reloaded, to errors about logging, directives files,
 * instrumentation and agent profile loading.
 */
namespace com.melsabex.introscope.autoprobe.properties {
    public sealed class KAutoProbeStringKeys {
        /// <summary>
        /// The private constructor keeps the holder from being instantiated. Each value is const
        /// and is compiled into every caller that uses it.
        /// </summary>
        private KAutoProbeStringKeys () {}
        public const string kAutoProbePrintableName = "Auto_Probe_Printable_Name";

        /// <summary>
        /// Most values spell the constant's name without its k prefix, with underscores between
        /// words. For example, kAutoProbeLogFileOpened maps to Auto_Probe_Log_File_Opened.
        /// </summary>
        public const string kAutoProbeLogFileOpened = "Auto_Probe_Log_File_Opened";

        public const string kAutoProbeProcessUnnamedClasses = "Auto_Probe_Process_Unnamed_Classes";

        public const string kAutoProbeUnnamedClassPlaceholder = "Auto_Probe_Unnamed_Class_Placeholder";

        public const string kAutoProbeDirectivesReloaded = "Auto_Probe_Directives_Reloaded";
        public const string kAutoProbeIllegalDirectiveRefreshInfo = "Auto_Probe_Illegal_Directive_Refresh_Info";

        public const string kAutoProbeDisabledByUserError = "Auto_Probe_Disabled_By_User_Error";

        public const string kAutoProbeLogFileNotSpecifiedError = "Auto_Probe_Log_File_Not_Specified_Error";
        public const string kAutoProbeLogCreationFailureReasonAttached = "Auto_Probe_Log_Creation_Failure_Reason_Attached";
        public const string kAutoProbeLogFileUnableToAppendUniqueTimestampToLogFile = "Auto_Probe_Log_File_Unable_To_Append_Unique_Timestamp_To_Log_File";

        public const string kAutoProbeRequiredDirectivesFileDoesNotExistError = "Auto_Probe_Required_Directives_File_Does_Not_Exist_Error";
        public const string kAutoProbeDirectivesFilesNotSpecifiedError = "Auto_Probe_Directives_Files_Not_Specified_Error";
        public const string kAutoProbeDirectivesFilesLoadingError = "Auto_Probe_Directives_Files_Loading_Error";
        public const string kAutoProbeInvalidDirectivesError = "Auto_Probe_Invalid_Directives_Error";

        public const string kAutoProbeExceptionWhileInstrumentingError = "Auto_Probe_Exception_While_Instrumenting_Error";

        /// <summary>
        /// This value does not mirror its constant's name as its neighbours do. Searching for text
        /// derived from the name will not find it, so search for the value itself.
        /// </summary>
        public const string kAutoProbeDirectivesFilesRefreshError = "Auto_Probe_Failed_During_Directives_Files_Refresh";

        public const string kAutoProbeAgentProfileLoadingError = "Auto_Probe_Agent_Profile_Loading_Error";
    }
}
