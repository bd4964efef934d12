using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    /// <summary>
    /// Basically, a class that doesn't need to implement more than it wants to.
    /// Only to be used with visitors that need to maintain state beyond a single pass.
    /// </summary>
    public abstract class ASimpleReplacingTransmogrifier : IInstructionTransmogrifier
    {
        private readonly StackUseTracker fStack;
        
        protected ASimpleReplacingTransmogrifier(StackUseTracker stack)
        {
            fStack = stack;
        }

        protected StackUseTracker getStack()
        {
            return fStack;
        }

        public virtual int insertPrefix(Instructions instructions, CILInstruction matchedInstruction)
        {
            return 0;
        }

        public bool willReplace(Instructions instructions, CILInstruction matchedInstruction)
        {
            return true;
        }

        /// <summary>
        /// visit is not virtual, so subclasses cannot hook into it.
        /// </summary>
        public void visit(Instructions instructions, CILInstruction matchedInstruction)
        {
        }

        public virtual int replace(Instructions instructions, CILInstruction matchedInstruction)
        {
            return 0;
        }

        public virtual int insertSuffix(Instructions instructions, CILInstruction matchedInstruction)
        {
            return 0;
        }
    }
}
