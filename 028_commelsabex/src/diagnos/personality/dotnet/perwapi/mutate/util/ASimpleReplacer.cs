/*
 * Base class for instruction replacers. It holds the StackUseTracker passed in by the mutation and
 * exposes it to subclasses, which implement only replace.
 */
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    public abstract class ASimpleReplacer : IInstructionReplacer
    {
        private readonly StackUseTracker fStack;
        
        protected ASimpleReplacer(StackUseTracker stack)
        {
            fStack = stack;
        }

        /// <summary>
        /// Subclasses report the stack depth added by their replacement code through this tracker.
        /// </summary>
        protected StackUseTracker getStack()
        {
            return fStack;
        }

        public abstract int replace(Instructions instructions, CILInstruction replacedInstruction);
    }
}
