namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// Fault is 0x4, not 0x3.
	/// </summary>
	internal enum EHClauseType
	{
	  Exception = 0x0000, // A typed exception clause
	  Filter = 0x0001, // An exception filter and handler clause
	  Finally = 0x0002, // A finally clause
	  Fault = 0x0004  // Fault clause (finally that is called on exception only)
	}
}
