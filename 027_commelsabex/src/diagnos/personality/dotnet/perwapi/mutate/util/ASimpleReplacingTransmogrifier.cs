using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
	/**
	 * This version of an instruction transmogrifier is intended to simplify the development
	 * of a class that needs to replace an instruction, and possibly prefix and suffix instructions
	 * as well as any of those.  The class always pretends to replace the instruction, though
	 * it may substitute nothing in the process.  This causes the visitor mechanism to move past
	 * the instruction, allowing for proper operation.
	 * @see IInstructionReplacer
	 * @see IInstructionTransmogrifier
	 */
	public abstract class ASimpleReplacingTransmogrifier : IInstructionTransmogrifier, IInstructionVisitor, IInstructionReplacer
	{
		private readonly StackUseTracker fStack;

		protected ASimpleReplacingTransmogrifier(StackUseTracker stack)
		{
			fStack = stack;
		}

		protected StackUseTracker getStack()
		{
			return (fStack);
		}

		public virtual int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
		{
			return (0);
		}

		public bool willReplace(Instructions instructions, CILInstruction matchedInstruction)
		{
			return (true);
		}

		/// <summary>
		/// This does nothing on purpose, because all work happens in the insert and replace hooks.
		/// </summary>
		public void visit(Instructions instructions, CILInstruction matchedInstruction)
		{
			//Dummy - do nothing at all
		}

		public virtual int replace(Instructions instructions, CILInstruction matchedInstruction)
		{
			return (0);
		}

		public virtual int insertSuffix(Instructions instructions, CILInstruction matchedInstruction)
		{
			return (0);
		}
	}
}
