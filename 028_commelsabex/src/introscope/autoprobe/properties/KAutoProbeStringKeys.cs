namespace com.melsabex.introscope.autoprobe.properties
{
	///
	/// <summary> Contains keys needed for string resources used by the AutoProbe
	/// </summary>
	public sealed class KAutoProbeStringKeys
	{
		/// <summary>Prevents construction.</summary>
		private KAutoProbeStringKeys()
		{
		}

		/// <summary> Key for the printable name of the AutoProbe</summary>
		public const System.String kAutoProbePrintableName = "Auto_Probe_Printable_Name";

		//keys for feedbacks

		/// <summary> Key to be used when submitting feedback regarding the success of log
		/// file opening during startup e.g. "AutoProbe log file ''{0}'' opened".
		/// </summary>
		public const System.String kAutoProbeLogFileOpened = "Auto_Probe_Log_File_Opened";

		/// <summary> Key to be using when submitting feedback regarding the AutoProbe's
		/// behavior toward unnamed classes during startup
		/// e.g. "The AutoProbe will not process unnamed classes."
		///  or  "The AutoProbe will process unnamed classes
		/// </summary>
		public const System.String kAutoProbeProcessUnnamedClasses = "Auto_Probe_Process_Unnamed_Classes";

		/// <summary> Key to be used for the placeholder, name of the unnamed class, used
		/// during the feedback message, submitted to the user, indicating the
		/// AutoProbe behavior. kAutoProbeProcessUnnamedClasses
		/// </summary>
		public const System.String kAutoProbeUnnamedClassPlaceholder = "Auto_Probe_Unnamed_Class_Placeholder";

		/// <summary> Key to be using when submitting feedback regarding the successful reloading
		/// of new directives. e.g. "(not used currently) AutoProbe Directives Reloaded"
		/// </summary>
		public const System.String kAutoProbeDirectivesReloaded = "Auto_Probe_Directives_Reloaded";

		/// <summary> Key to be using when submitting feedback that the current directive(s) is illegal.</summary>
		public const System.String kAutoProbeIllegalDirectiveRefreshInfo = "Auto_Probe_Illegal_Directive_Refresh_Info";


		//keys for exception/error

		/// <summary> Key to be using when submitting feedback that the instrumentor is disabled.
		/// e.g "Agent Instrumentation is disabled in the agent profile. Auto-Probe will now exit."
		/// </summary>
		public const System.String kAutoProbeDisabledByUserError = "Auto_Probe_Disabled_By_User_Error";

		/// <summary> Key to be used when the AutoProbe failed to open its log file.</summary>
		public const System.String kAutoProbeLogFileNotSpecifiedError = "Auto_Probe_Log_File_Not_Specified_Error";

		/// <summary> Key to be used when the AutoProbe failed to open its log file and we want
		/// to give users some reason for the failire. e.g.
		/// "AutoProbe failed to open log file ''{0}'' for writing. {1}. Proceeding without logging."
		/// </summary>
		public const System.String kAutoProbeLogCreationFailureReasonAttached = "Auto_Probe_Log_Creation_Failure_Reason_Attached";

		/// <summary> Key to be used when the AutoProbe failed to append timestamp to log file name</summary>
		public const System.String kAutoProbeLogFileUnableToAppendUniqueTimestampToLogFile = "Auto_Probe_Log_File_Unable_To_Append_Unique_Timestamp_To_Log_File";

		/// <summary> Key to be used when a required directive file does not exist.</summary>
		public const System.String kAutoProbeRequiredDirectivesFileDoesNotExistError = "Auto_Probe_Required_Directives_File_Does_Not_Exist_Error";

		/// <summary> Key to be used when no directive file is being specified</summary>
		public const System.String kAutoProbeDirectivesFilesNotSpecifiedError = "Auto_Probe_Directives_Files_Not_Specified_Error";

		/// <summary> Key to be used when there is a problem loading directives files</summary>
		public const System.String kAutoProbeDirectivesFilesLoadingError = "Auto_Probe_Directives_Files_Loading_Error";

		/// <summary> Key to be used when the AutoProbe encounters invalid directives.</summary>
		public const System.String kAutoProbeInvalidDirectivesError = "Auto_Probe_Invalid_Directives_Error";

		/// <summary> Key to be used when the AutoProbe fails to instrument a class due to some exception.
		/// e.g. "AutoProbe Exception on instrumenting" "foo.bar.MyClass", class version XX.YY". ...a ClassTooLargeException"
		/// 
		/// </summary>
		public const System.String kAutoProbeExceptionWhileInstrumentingError = "Auto_Probe_Exception_While_Instrumenting_Error";

		/// <summary> Key to be used when the AutoProbe fails to refresh its directives
		/// due to some exceptions.
		/// </summary>
		public const System.String kAutoProbeDirectivesFilesRefreshError = "Auto_Probe_Failed_During_Directives_Files_Refresh";

		/// <summary>Key to be used when an Agent Profile fails to load.</summary>
		public const System.String kAutoProbeAgentProfileLoadingError = "Auto_Probe_Agent_Profile_Loading_Error";
	}
}
