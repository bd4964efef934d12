using com.melsabex.diagnos.personality.dotnet.perwapi.lib;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
// ---------------------------------------------------------------------------
	/// <summary>
	/// Test interface to match a given instruction
	/// </summary>
	public interface IInstructionMatcher
	{
		/// <summary>
		/// Returns true when the given instruction counts as a match.
		/// </summary>
		bool matches(CILInstruction instruction);
		}
	}
