/*
 * Wraps a CILInstructions sequence and routes every editing, navigation and writing call to it.
 * Most members pass through unchanged. The ones that introduce a metadata reference register it
 * with the ILReader first, so a caught exception type, a string literal or a called method has an
 * entry in the reader before the instruction that uses it is emitted. ldstr is the one case where
 * the reader's result feeds the instruction: the user-string index from addUserString is passed
 * along with the text.
 */
using System;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;
using System.Collections;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// Wrapper that hides the ilReader behind the method instructions.
	/// </summary>
	internal class MethodInstructions : Instructions
	{
		private readonly ILReader fReader;
		private readonly CILInstructions fInstructions;

		public MethodInstructions(ILReader reader, CILInstructions instructions )
		{
			fReader = reader;
			fInstructions = instructions;
		}

		public int NumInstructions()
		{
			return fInstructions.NumInstructions();
		}

		public IEnumerator enumerateTryBlocks()
		{
			return fInstructions.enumerateTryBlocks();
		}

        public bool InInsertMode()
        {
			return fInstructions.InInsertMode();
        }

        public void ReplaceInstruction(int pos)
        {
			fInstructions.ReplaceInstruction( pos );
        }

        public void StartInsert()
        {
			fInstructions.StartInsert();
        }

        public void EndInsert()
        {
			fInstructions.EndInsert();
        }

        public void ResetInstCounter()
        {
            fInstructions.ResetInstCounter();
        }

        public CILInstruction GetNextInstruction()
        {
			return fInstructions.GetNextInstruction();
        }

        public CILInstruction GetPrevInstruction()
        {
			return fInstructions.GetPrevInstruction();   
        }

		public void StartBlock()
		{
			fInstructions.StartBlock();
		}
		
		public TryBlock EndTryBlock()
		{
			return fInstructions.EndTryBlock();
		}
		
		public void EndCatchBlock(Class exceptType, TryBlock tryBlock)
		{
			// Registers the caught class as a type reference before the catch block is closed.
			fReader.addTypeRef(exceptType);
			fInstructions.EndCatchBlock(exceptType, tryBlock);
		}

		public void PushInt(int i)
		{
			fInstructions.PushInt( i );
		}

		/// <summary>
		/// Each Dereference method forwards to the matching width- and sign-specific operation,
		/// with no reader registration.
		/// </summary>
		public void DereferenceSignedByte()
		{
			fInstructions.DereferenceSignedByte();
		}

		public void DereferenceSignedTwoByte()
		{
			fInstructions.DereferenceSignedTwoByte();
		}

		public void DereferenceUnsignedByte()
		{
			fInstructions.DereferenceUnsignedByte();
		}

		public void DereferenceUnsignedTwoByte()
		{
			fInstructions.DereferenceUnsignedTwoByte();
		}

		public void DereferenceSignedFourByte()
		{
			fInstructions.DereferenceSignedFourByte();
		}

		public void DereferenceUnsignedFourByte()
		{
			fInstructions.DereferenceUnsignedFourByte();
		}

		public void DereferenceSignedEightByte()
		{
			fInstructions.DereferenceSignedEightByte();
		}

		public void DereferenceUnsignedEightByte()
		{
			fInstructions.DereferenceUnsignedEightByte();
		}

		/// <summary>
		/// Single precision floating point
		/// </summary>
		public void DereferenceFourByteReal()
		{
			fInstructions.DereferenceFourByteReal();
		}

		/// <summary>
		/// Double precision floating point
		/// </summary>
		public void DereferenceEightByteReal()
		{
			fInstructions.DereferenceEightByteReal();
		}

		public void DereferenceRef()
		{
			fInstructions.DereferenceRef();
		}

		/// <summary>
		/// Box instruction!
		/// </summary>
		public void Box( Type t )
		{
			// The boxed type is passed straight through, without being registered with the reader,
			// unlike the catch type in EndCatchBlock.
			fInstructions.Box( t );
		}

		public void ldstr(String str)
		{
			uint userStringIx = fReader.addUserString(str);
			fInstructions.ldstr(str, userStringIx);
		}

		public void Inst(Op inst)
		{
			fInstructions.Inst( inst );
		}

		public void MethInst(MethodOp inst, Method m)
		{
            // The target method is registered with the reader before the call instruction is
            // added.
            fReader.addMethodRef(m);
            fInstructions.MethInst(inst, m);
		}

		public void LoadArg(int argNo)
		{
			fInstructions.LoadArg( argNo );
		}

		public void LoadLocal(int locNo)
		{
			fInstructions.LoadLocal( locNo );
		}

		public void StoreLocal(int locNo)
		{
			fInstructions.StoreLocal( locNo );
		}

		public void CodeLabel(CILLabel lab)
		{
			fInstructions.CodeLabel( lab );
		}

		public void Branch(BranchOp inst, CILLabel lab)
		{
			fInstructions.Branch( inst, lab );
		}

		/// <summary>
		/// Writes the wrapped sequence; BackendMethod.Write emits the code buffer itself and does
		/// not go through this method.
		/// </summary>
		public void Write( MethodWriter writer )
		{
			fInstructions.Write( writer );
		}
	}
}
