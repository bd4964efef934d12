/*
 * Groups the key strings as compile-time constants in a class that cannot be instantiated, so code
 * refers to each key by name instead of repeating the literal text.
 */
namespace com.melsabex.introscope.agent.leakhunter.properties
{
	
	/// <summary> The KLeakHunterStringsKeys class defines the keys used to look up
	/// LeakHunter settings and log messages.
	/// </summary>
	public sealed class KLeakHunterStringsKeys
	{
		
		/// <summary> Prevents instatiation.</summary>
		private KLeakHunterStringsKeys()
		{
		}
		
		/// <summary>
		/// Since these are const, the compiler copies each value into every assembly that uses it,
		/// so after a value changes those assemblies must be rebuilt to see it. The keys from here
		/// through the Do_Not_Collect entry share the LeakHunter_Settings_ prefix and cover each
		/// setting's states, such as enabled versus disabled or append versus overwrite versus no
		/// log file.
		/// </summary>
		public const System.String kLeakHunterSettingsEnabledMessage = @"LeakHunter_Settings_Enabled";
		public const System.String kLeakHunterSettingsDisabledMessage = @"LeakHunter_Settings_Disabled";
		public const System.String kLeakHunterSettingsAppendLogFileMessage = @"LeakHunter_Settings_Append_Log_File";
		public const System.String kLeakHunterSettingsOverwriteLogFileMessage = @"LeakHunter_Settings_Overwrite_Log_File";
		public const System.String kLeakHunterSettingsNoLogFileMessage = @"LeakHunter_Settings_No_Log_File";
		public const System.String kLeakHunterSettingsLeakSensitivityMessage = @"LeakHunter_Settings_Leak_Sensitivity";
		public const System.String kLeakHunterSettingsInvalidLeakSensitivityMessage = @"LeakHunter_Settings_Invalid_Leak_Sensitivity";
		public const System.String kLeakHunterSettingsTimeoutInMinutesMessage = @"LeakHunter_Settings_Timeout_In_Minutes";
		public const System.String kLeakHunterSettingsNoTimeoutMessage = @"LeakHunter_Settings_No_Timeout";
		public const System.String kLeakHunterSettingsPotentialLeakLimitMessage = @"LeakHunter_Settings_Potential_Leak_Limit";
		public const System.String kLeakHunterSettingsTrackedReferenceLimitMessage = @"LeakHunter_Settings_Tracked_Reference_Limit";
		public const System.String kLeakHunterSettingsPollingPeriodMessage = @"LeakHunter_Settings_Polling_Period";
		public const System.String kLeakHunterSettingsCollectAllocationStackTracesMessage = @"LeakHunter_Settings_Collect_Allocation_Stack_Traces";
		public const System.String kLeakHunterSettingsDoNotCollectAllocationStackTracesMessage = @"LeakHunter_Settings_Do_Not_Collect_Allocation_Stack_Traces";
		/// <summary>
		/// The keys from here through the Timeout entry share the LeakHunter_Log_File_ prefix. The
		/// string value is the key that gets looked up, and it need not match the constant's name
		/// word for word, as this one shows.
		/// </summary>
		public const System.String kLeakHunterLogFileUnableToAppendUniqueTimestampToLogFile = @"LeakHunter_Log_File_Unable_To_Append_Unique_Timestamp_Log_File";
		public const System.String kLeakHunterLogFileUnableToCreateLogFile = @"LeakHunter_Log_File_Unable_To_Create_Log_File";
		public const System.String kLeakHunterLogFileUnableToOpenLogFile = @"LeakHunter_Log_File_Unable_To_Open_Log_File";
		public const System.String kLeakHunterLogFileRenamed = @"LeakHunter_Log_File_Renamed";
		public const System.String kLeakHunterLogFileRenamingFailed = @"LeakHunter_Log_File_Renaming_Failed";
		public const System.String kLeakHunterLogFileRenamingTruncated = @"LeakHunter_Log_File_Renaming_Truncated";
		public const System.String kLeakHunterLogFileMessagePrefix = @"LeakHunter_Log_File_Message_Prefix";
		public const System.String kLeakHunterLogFileMessageNewPotentialLeak = @"LeakHunter_Log_File_Message_New_Potential_Leak";
		public const System.String kLeakHunterLogFileUnknownData = @"LeakHunter_Log_File_Unknown_Data";
		public const System.String kLeakHunterLogFileMessageNoLongerLeaking = @"LeakHunter_Log_File_Message_No_Longer_Leaking";
		public const System.String kLeakHunterLogFileMessageLeakingAgain = @"LeakHunter_Log_File_Message_Leaking_Again";
		public const System.String kLeakHunterLogFileMessageTimeout = @"LeakHunter_Log_File_Message_Timeout";
		/// <summary>
		/// The remaining keys keep only the LeakHunter_ prefix, without the Settings or Log_File
		/// part.
		/// </summary>
		public const System.String kLeakHunterSampleContentFormat = @"LeakHunter_Sample_Content_Format";
		public const System.String kLeakHunterPotentialLeakLimitReachedMessage = @"LeakHunter_Potential_Leak_Limit_Reached";
		public const System.String kLeakHunterTrackedReferenceLimitReachedMessage = @"LeakHunter_Tracked_Reference_Limit_Reached";
		public const System.String kLeakHunterTimeoutOccurredMessage = @"LeakHunter_Timeout_Occurred";
		/// <summary>
		/// A new key needs a value distinct from all the others, because two constants with the
		/// same text would look up the same entry.
		/// </summary>
		public const System.String kLeakHunterTimeoutInvalidValue = @"LeakHunter_Timeout_Invalid_Value";
	}
}
