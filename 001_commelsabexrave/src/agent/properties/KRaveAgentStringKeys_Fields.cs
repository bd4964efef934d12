/*
 * String keys exposed as static readonly fields: the agent's printable name and enabled state, log
 * file messages (opening, append or overwrite settings, missing name, creation, renaming and
 * timestamping failures), class file collection and save errors, and product, release and build
 * strings.
 */
using System;

namespace com.melsabex.rave.agent.properties
{
	public struct KRaveAgentStringKeys_Fields
	{
		public static readonly System.String kRaveAgentPrintableName = "Rave_Agent_Printable_Name";
		public static readonly System.String kRaveAgentEnabled = "Rave_Agent_Enabled";
		public static readonly System.String kRaveAgentLogFileOpened = "Rave_Agent_Log_File_Opened";
		public static readonly System.String kRaveAgentDisabledByUserError = "Rave_Agent_Disabled_By_User_Error";
		/// <summary>
		/// The key text ends in Append_Log_File, without the Message suffix the field name has.
		/// </summary>
		public static readonly System.String kRaveAgentSettingsAppendLogFileMessage = "Rave_Agent_Settings_Append_Log_File";
		public static readonly System.String kRaveAgentSettingsOverwriteLogFileMessage = "Rave_Agent_Settings_Overwrite_Log_File";
		public static readonly System.String kRaveAgentLogFileNotSpecifiedError = "Rave_Agent_Log_File_Not_Specified_Error";
		public static readonly System.String kRaveAgentLogCreationFailureReasonAttached = "Rave_Agent_Log_Creation_Failure_Reason_Attached";
		public static readonly System.String kRaveAgentLogFileRenamed = "Rave_Agent_Log_File_Renamed";
		public static readonly System.String kRaveAgentLogFileRenamingFailed = "Rave_Agent_Log_File_Renaming_Failed";
		public static readonly System.String kRaveAgentLogFileUnableToOpenLogFile = "Rave_Agent_Log_File_Unable_To_Open_Log_File";
		public static readonly System.String kRaveAgentLogFileUnableToAppendUniqueTimestampToLogFile = "Rave_Agent_Log_File_Unable_To_Append_Unique_Timestamp_To_Log_File";
		public static readonly System.String kRaveAgentExceptionWhileCollectingClassfileError = "Rave_Agent_Exception_While_Collecting_Classfile_Error";
		/// <summary>
		/// The key text has no Error suffix, unlike the field name.
		/// </summary>
		public static readonly System.String kRaveAgentFailedToSaveClassError = "Rave_Agent_Failed_To_Save_Class";
		public static readonly System.String kFormattedProductNameAndReleaseAndBuildString = "FormattedProductNameAndReleaseAndBuildString";
		public static readonly System.String kFormattedChangeDetectorReleaseAndBuildString = "FormattedChangeDetectorReleaseAndBuildString";
		public static readonly System.String kReleaseString_Key = "Release_String_Key";
		public static readonly System.String kBuildNumberStringKey = "Build_Number_String_Key";
	}
}
