/*
 * Matches instructions whose opcode is one of a stored set of raw opcode values. The public
 * constructors accept a single Op, a single MethodOp, or an array of FieldOp. They all convert to
 * uint so that one PERWAPIGlue.matchesAnyOpcode check serves every opcode family.
 */
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    public class OpcodeMatcher : IInstructionMatcher
    {
        private readonly uint[] fOpcodes;
    
        /// <summary>
        /// The private constructor stores the converted array as given, so later changes to that
        /// array would affect matching.
        /// </summary>
        private OpcodeMatcher(uint[] opcodes)
        {
            fOpcodes = opcodes;
        }
    
        public OpcodeMatcher(Op opcode) :
            this(new uint[]{(uint)opcode})
        {
        }
    
        public OpcodeMatcher(MethodOp opcode) :
            this(new uint[]{(uint)opcode})
        {
        }
    
        public OpcodeMatcher(FieldOp[] opcodes) :
            this(convertToUntypedArray(opcodes))
        {
        }
  
        private static uint[] convertToUntypedArray(FieldOp[] typed)
        {
            // Example: an array of two FieldOp values becomes a uint array of length 2, holding
            // the same numeric values in the same order.
            uint[] untyped = new uint[typed.Length];
            for (int idx = 0; idx < typed.Length; idx++)
                untyped[idx] = (uint)typed[idx];
            return untyped;
        }

        public virtual bool matches(CILInstruction instruction)
        {
            return PERWAPIGlue.matchesAnyOpcode(instruction, fOpcodes);
        }
    }
}
