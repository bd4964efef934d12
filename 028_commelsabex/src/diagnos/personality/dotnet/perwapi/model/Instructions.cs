using System.Collections;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;



namespace com.melsabex.diagnos.personality.dotnet.perwapi.model
{
// ---------------------------------------------------------------------------
	/// <summary>
	/// Controls the CIL instructions associated with a <see cref="Method"/>
	/// </summary>
	public interface Instructions
	{
		int NumInstructions();

		/// <summary> Enumerate the try blocks</summary>
		IEnumerator enumerateTryBlocks();

		bool InInsertMode();

		/// <summary>
		/// Replaces the instruction at the given address
		/// </summary>
		/// <param name="pos">Adress of the instruction to be replaced</param>
		void ReplaceInstruction(int pos);
		/// <summary>
		/// StartInsert and EndInsert are a pair, and InInsertMode reports whether the flow is
		/// currently between them.
		/// </summary>
		void StartInsert();
		void EndInsert();
		
		/// <summary>
		/// Rewinds the instruction pointer that GetNextInstruction and GetPrevInstruction move.
		/// </summary>
		void ResetInstCounter();
		CILInstruction GetNextInstruction();
		/// <returns>
		/// Returns the previous instruction. The instruction pointer will 
		/// be at that location, which is the same as the last instruction
		/// returned by GetNextInstruction().
		/// If no such instruction, return null.
		/// </returns>
		CILInstruction GetPrevInstruction();

		/// <summary>
		/// EndTryBlock returns the TryBlock that EndCatchBlock takes, so a try block must be ended
		/// before its catch block.
		/// </summary>
		void StartBlock();
		TryBlock EndTryBlock();
		void EndCatchBlock(Class exceptType, TryBlock tryBlock);


		//// ok, now some basic code generation ops

		void PushInt(int i);
		
		/// <summary> Wrapper around ldstr opcode</summary>
		void ldstr(string str);

		/// <summary> Instruction that takes no arguments </summary>
		void Inst(Op inst);
		
		/// <summary> Instruction that takes a method as an argument</summary>
		void MethInst(MethodOp inst, Method m);

		/// <summary> Load given argument</summary>
		void LoadArg(int argNo);

		// Load local variable
		void LoadLocal(int locNo);

		/// <summary> Store local variable</summary>
		void StoreLocal(int locNo);

		//// 'psuedocode' instructions like code labels and label references
		void CodeLabel(CILLabel lab);

		/// <summary> Generate code for instructions that transfer control </summary>
		/// <remarks>The passed Label must be in the method instructions</remarks>
		void Branch(BranchOp inst, CILLabel lab);

		/// <summary> Box value on top of stack</summary>
		void Box(Type t);

		// methods for the stobj instruction
		// The value at the stop of the stack has a refernece to tell it what address to store to
 		void DereferenceSignedByte();
 		void DereferenceSignedTwoByte();
 		void DereferenceUnsignedByte();
 		void DereferenceUnsignedTwoByte();
 		void DereferenceSignedFourByte();
 		void DereferenceUnsignedFourByte();
 		void DereferenceSignedEightByte();
 		void DereferenceUnsignedEightByte();
 		void DereferenceFourByteReal();
 		void DereferenceEightByteReal();
 		void DereferenceRef();
		}
	
}
