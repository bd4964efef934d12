using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using Instructions = com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
// ---------------------------------------------------------------------------
	/// <summary>
	/// Handles instruction insertion and/or replacement
	/// </summary>
	public interface IInstructionTransmogrifier : IInstructionVisitor, IInstructionReplacer
	{
		/// <summary>
		/// Call at the first match for actions to be performed
		/// </summary>
		/// <param name="instructions">Instruction flow being mutated</param>
		/// <param name="matchedInstruction">Last retrieved instruction</param>
		/// <returns>The index increment to be applied</returns>
		int insertPrefix(Instructions instructions, CILInstruction matchedInstruction);
		
		/// <summary>
		/// Returns false where there is no intent to make any replacements,
		/// so that suffix isnt called
		/// </summary>
		/// <param name="instructions"></param>
		/// <param name="matchedInstruction"></param>
		/// <returns></returns>
		bool willReplace(Instructions instructions, CILInstruction matchedInstruction);
		
		/// <summary>
		/// Call after completing of the first match, which includes any replacements.
		/// </summary>
		/// <param name="instructions">Instruction flow being mutated</param>
		/// <param name="matchedInstruction">Matched instruction</param>
		/// <returns>The index increment to be applied</returns>
		int insertSuffix(Instructions instructions, CILInstruction matchedInstruction);
	
	}
}
