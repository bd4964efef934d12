/*
 * Base class for visitors that inspect or edit a matched instruction without inserting code. It
 * keeps the shared StackUseTracker for subclasses and leaves visit abstract.
 */
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    public abstract class ASimpleVisitor : IInstructionVisitor
    {
        private readonly StackUseTracker fStack;
        
        protected ASimpleVisitor(StackUseTracker stack)
        {
            fStack = stack;
        }

        /// <summary>
        /// Visitors that edit in place, such as MethodProviderTypeChanger, still report to this
        /// tracker, even when they report no use.
        /// </summary>
        protected StackUseTracker getStack()
        {
            return fStack;
        }

        public abstract void visit(Instructions instructions, CILInstruction matchedInstruction);
    }
}
