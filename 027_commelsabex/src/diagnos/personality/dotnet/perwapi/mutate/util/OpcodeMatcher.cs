using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
	/**
	 * This nugget matches if a given opcode is in a list that the matcher is created with.
	 */
	public class OpcodeMatcher : IInstructionMatcher
	{
		/// <summary>
		/// These opcodes are kept as untyped values so that Op, MethodOp and FieldOp values can
		/// share one comparison.
		/// </summary>
		private readonly UInt32[] fOpcodes;
	
		private OpcodeMatcher(UInt32[] opcodes)
		{
			fOpcodes = opcodes;
		}
	
		public OpcodeMatcher(Op opcode) : this(new UInt32[] { (UInt32) opcode })
		{
			//method body comes from ctor delegation
		}
	
		public OpcodeMatcher(MethodOp opcode)  : this(new UInt32[] { (UInt32) opcode })
		{
			//method body comes from ctor delegation
		}
	
		public OpcodeMatcher(FieldOp[] opcodes) : this(convertToUntypedArray(opcodes))
		{
			//method body comes from ctor delegation
		}

		/// <summary>
		/// Each FieldOp is cast to its numeric opcode value. An empty array yields a matcher that
		/// matches nothing.
		/// </summary>
		private static UInt32[] convertToUntypedArray(FieldOp[] typed)
		{
			UInt32[] unTyped = new UInt32[typed.Length];
			for (int i=0; i<typed.Length; i++) {
				unTyped[i] = (UInt32) typed[i];
			}
			return (unTyped);
		}

		public virtual bool matches(CILInstruction instruction)
		{
			return (PERWAPIGlue.matchesAnyOpcode(instruction, fOpcodes));
		}
	}
}
