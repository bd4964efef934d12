using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    /// <summary>
    /// Basically, a class that doesn't need to implement more than it wants to.
    /// Only to be used with visitors that need to maintain state beyond a single pass.
    /// </summary>
    public abstract class ASimpleVisitingTransmogrifier : IInstructionTransmogrifier
    {
        private readonly StackUseTracker fStack;
        
        protected ASimpleVisitingTransmogrifier(StackUseTracker stack)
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
            return false;
        }

        public virtual void visit(Instructions instructions, CILInstruction matchedInstruction)
        {
        }

        /// <summary>
        /// replace is not virtual; a visiting transmogrifier never replaces.
        /// </summary>
        public int replace(Instructions instructions, CILInstruction matchedInstruction)
        {
            return 0;
        }

        public virtual int insertSuffix(Instructions instructions, CILInstruction matchedInstruction)
        {
            return 0;
        }
    }
}
