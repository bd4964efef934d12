/*
 * Implements the Instructions model over a CILInstructions buffer together with the ILReader that
 * holds the metadata. Most calls pass straight through to the buffer. The calls that refer to
 * metadata (closing a catch block, loading a string, emitting a method call) first register the
 * type, string or method with the reader, then emit the instruction. BackendMethod creates one of
 * these over a method's code buffer after the body has been read.
 */
using System;
using System.Collections.Generic;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	internal class MethodInstructions : com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions
	{
		private readonly ILReader fReader;
		private readonly CILInstructions fInstructions;
		public MethodInstructions(ILReader reader, CILInstructions instructions)
		{
			fReader = reader;
			fInstructions = instructions;
		}

		#region Instructions Members

		public int NumInstructions()
		{
			return fInstructions.NumInstructions();
		}

		public System.Collections.IEnumerator enumerateTryBlocks()
		{
			return fInstructions.enumerateTryBlocks();
		}

		public bool InInsertMode()
		{
			return fInstructions.InInsertMode();
		}

		public void ReplaceInstruction(int pos)
		{
			fInstructions.ReplaceInstruction(pos);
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

		/// <summary>
		/// The exception type is registered as a type reference before the catch block is closed.
		/// tryBlock is the value returned by EndTryBlock.
		/// </summary>
		public void EndCatchBlock(Class exceptType, TryBlock tryBlock)
		{
			fReader.addTypeRef(exceptType);
			fInstructions.EndCatchBlock(exceptType, tryBlock);
		}

		public void PushInt(int i)
		{
			fInstructions.PushInt(i);
		}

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

		public void DereferenceFourByteReal()
		{
			fInstructions.DereferenceFourByteReal();
		}

		public void DereferenceEightByteReal()
		{
			fInstructions.DereferenceEightByteReal();
		}

		public void DereferenceRef()
		{
			fInstructions.DereferenceRef();
		}

		public void Box(Type t)
		{
			fInstructions.Box(t);
		}

		/// <summary>
		/// The string is first added to the reader as a user string. The index that comes back is
		/// passed along with it, so the emitted ldstr refers to that entry.
		/// </summary>
		public void ldstr(string str)
		{
			uint ix = fReader.addUserString(str);
			fInstructions.ldstr(str, ix);
		}

		public void Inst(Op inst)
		{
			fInstructions.Inst(inst);
		}
		
		/// <summary>
		/// The method is registered with the reader as a method reference before the call
		/// instruction is emitted.
		/// </summary>
		public void MethInst(MethodOp inst, Method m) {
			fReader.addMethodRef(m);
			fInstructions.MethInst(inst, m);
		}
		
		public void LoadArg(int argNo)
		{
			fInstructions.LoadArg(argNo);
		}

		public void LoadLocal(int locNo)
		{
			fInstructions.LoadLocal(locNo);
		}

		public void StoreLocal(int locNo)
		{
			fInstructions.StoreLocal(locNo);
		}

		public void CodeLabel(CILLabel lab)
		{
			fInstructions.CodeLabel(lab);
		}

		public void Branch(com.melsabex.diagnos.personality.dotnet.perwapi.lib.BranchOp inst, CILLabel lab)
		{
			fInstructions.Branch(inst, lab);
		}
		#endregion

        /// <summary>
        /// Not part of the Instructions interface; writes the buffer's code to the given writer.
        /// </summary>
        public void Write(MethodWriter writer)
        {
            fInstructions.Write(writer);
        }
	}
}
