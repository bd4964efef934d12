using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using Instructions = com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
// ---------------------------------------------------------------------------
	/// <summary>
	/// Updates a given instruction
	/// </summary>
	public interface IInstructionReplacer
	{
		/// <summary>
		/// Executes a replacement at the current instruction
		/// </summary>
		/// <param name="instructions">Existing instruction flow</param>
		/// <param name="replacedInstruction">Current instruction</param>
		/// <returns>The index increment to be applied</returns>
		int replace(Instructions instructions, CILInstruction replacedInstruction);
		}
	}
