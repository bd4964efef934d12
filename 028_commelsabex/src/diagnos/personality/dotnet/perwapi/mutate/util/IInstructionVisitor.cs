using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using Instructions = com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions;


namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
// ---------------------------------------------------------------------------
	/// <summary>
	/// Visitor to inspect/update an instruction flow
	/// </summary>
	public interface IInstructionVisitor
	{
		/// <summary>
		/// Called by the instruction enumerator to allow the visitor
		/// to inspect or update the instruction flow/method body 
		/// </summary>
		/// <param name="instructions">Instruction flow with the enumerator pointing at the given instruction</param>
		/// <param name="matchedInstruction">The current instruction</param>
		void visit(Instructions instructions, CILInstruction matchedInstruction);
		}
	}
