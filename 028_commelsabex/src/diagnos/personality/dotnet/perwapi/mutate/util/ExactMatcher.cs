/*
 * Matches an instruction only when the supplied list contains it, as decided by IList.Contains and
 * the instruction type's equality.
 */
using System.Collections;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    public class ExactMatcher : IInstructionMatcher
    {
        private readonly IList fList;

        public ExactMatcher(IList list)
        {
            fList = list;
        }

        public virtual bool matches(CILInstruction instruction)
        {
            return fList.Contains(instruction);
        }   
    }
}
