/*
 * Replaces each matched instruction with nothing: replace reports that zero instructions were put
 * in its place and tells the stack tracker no extra stack depth is needed.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util {
	
	using Instructions = com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions;
	using CILInstruction = com.melsabex.diagnos.personality.dotnet.perwapi.lib.CILInstruction;
	
	public class OpcodeRemover:ASimpleReplacingTransmogrifier {
		
		public OpcodeRemover(StackUseTracker stack):base(stack) {
		}
		
		public override int replace(Instructions instructions, CILInstruction matchedInstruction) {
			getStack().useNoStack(); // well, not more than before
			return 0; // ie remove opcode
		}
	}
}
