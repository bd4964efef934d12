// Replaces: the PERWAPI core's instruction model (CILInstruction, Instr, MethInstr, FieldInstr,
// TypeInstr, IntInstr, UIntInstr, LongInstr, FloatInstr, DoubleInstr, StringInstr, BranchInstr,
// SwitchInstr, CILLabel, CILInstructions, TryBlock, HandlerBlock, Catch, Finally, Fault, Filter),
// outside code no registry serves. Only the members the probe builder calls.
using System;
using System.Collections;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// One element of a method body: an instruction or a label.
	/// </summary>
	public abstract class CILInstruction
	{
		internal int fPos;

		/// <summary>The position of this element in its body's buffer.</summary>
		public int GetPos()
		{
			return fPos;
		}

		/// <summary>The IL mnemonic ("ldarg.0", "volatile.", ...); empty for a label.</summary>
		public abstract string GetInstName();

		internal virtual void Resolve()
		{
		}

		public override string ToString()
		{
			return GetInstName();
		}
	}

	/// <summary>
	/// An instruction with its opcode; the base of all operand kinds.
	/// </summary>
	public class Instr : CILInstruction
	{
		protected uint fInstr;

		public Instr(Op inst)
		{
			fInstr = (uint)inst;
		}

		internal Instr(uint inst)
		{
			fInstr = inst;
		}

		public Op GetOp()
		{
			return (Op)fInstr;
		}

		internal uint GetOpcode()
		{
			return fInstr;
		}

		public override string GetInstName()
		{
			return PEFile.OpCodeFor(fInstr).Name;
		}
	}

	public class MethInstr : Instr
	{
		private Method fMeth;

		public MethInstr(MethodOp inst, Method m) : base((uint)inst)
		{
			fMeth = m;
		}

		public Method GetMethod()
		{
			return fMeth;
		}

		public void SetMethod(Method m)
		{
			fMeth = m;
		}
	}

	public class FieldInstr : Instr
	{
		private Field fField;

		public FieldInstr(FieldOp inst, Field f) : base((uint)inst)
		{
			fField = f;
		}

		public Field GetField()
		{
			return fField;
		}

		public void SetField(Field f)
		{
			fField = f;
		}
	}

	public class TypeInstr : Instr
	{
		private readonly Type fType;

		public TypeInstr(TypeOp inst, Type t) : base((uint)inst)
		{
			fType = t;
		}

		public Type GetTypeArg()
		{
			return fType;
		}
	}

	/// <summary>An instruction with a signed integer operand (ldc.i4, ldarg.s, ldloc, ...).</summary>
	public class IntInstr : Instr
	{
		private readonly int fVal;

		public IntInstr(IntOp inst, int num) : base((uint)inst)
		{
			fVal = num;
		}

		public int GetInt()
		{
			return fVal;
		}
	}

	/// <summary>An instruction with an unsigned integer operand (ldarg.s, ldloc.s, unaligned., ...).</summary>
	public class UIntInstr : IntInstr
	{
		public UIntInstr(IntOp inst, uint num) : base(inst, (int)num)
		{
		}
	}

	public class LongInstr : Instr
	{
		private readonly long fVal;

		public LongInstr(SpecialOp inst, long l) : base((uint)inst)
		{
			fVal = l;
		}

		public long GetLong()
		{
			return fVal;
		}
	}

	public class FloatInstr : Instr
	{
		private readonly float fVal;

		public FloatInstr(SpecialOp inst, float f) : base((uint)inst)
		{
			fVal = f;
		}

		public float GetFloat()
		{
			return fVal;
		}
	}

	public class DoubleInstr : Instr
	{
		private readonly double fVal;

		public DoubleInstr(SpecialOp inst, double d) : base((uint)inst)
		{
			fVal = d;
		}

		public double GetDouble()
		{
			return fVal;
		}
	}

	/// <summary>ldstr, with the string and its user-string index (0 when it has none yet).</summary>
	public class StringInstr : Instr
	{
		private readonly string fVal;
		internal readonly uint fStrIndex;

		public StringInstr(SpecialOp inst, string str, uint strIndex) : base((uint)inst)
		{
			fVal = str;
			fStrIndex = strIndex;
		}

		public string GetString()
		{
			return fVal;
		}
	}

	/// <summary>calli, with the stand-alone signature of its call site.</summary>
	public class SigInstr : Instr
	{
		internal readonly CalliSig fSig;

		public SigInstr(SpecialOp inst, CalliSig sig) : base((uint)inst)
		{
			fSig = sig;
		}
	}

	/// <summary>An instruction whose operand this model keeps as read (calli's call site).</summary>
	internal class OpaqueInstr : Instr
	{
		internal readonly object fOperand;

		internal OpaqueInstr(uint inst, object operand) : base(inst)
		{
			fOperand = operand;
		}
	}

	/// <summary>
	/// A branch to a label. Written out, the short or long form is chosen by distance.
	/// </summary>
	public class BranchInstr : Instr
	{
		private CILLabel fDest;

		public BranchInstr(BranchOp inst, CILLabel dst) : base((uint)inst)
		{
			fDest = dst;
		}

		/// <summary>As read from a body: the target is a byte offset from the next instruction until
		/// the body is resolved.</summary>
		internal BranchInstr(uint inst, int offset) : base(inst)
		{
			fOffset = offset;
		}

		internal int fOffset;

		public CILLabel GetDest()
		{
			return fDest;
		}

		public void SetDest(CILLabel dst)
		{
			fDest = dst;
		}
	}

	public class SwitchInstr : Instr
	{
		private readonly CILLabel[] fCases;

		public SwitchInstr(CILLabel[] dsts) : base(0x45)
		{
			fCases = dsts;
		}

		/// <summary>As read from a body: byte offsets from the next instruction until resolved.</summary>
		internal SwitchInstr(int[] offsets) : base(0x45)
		{
			fOffsets = offsets;
			fCases = new CILLabel[offsets.Length];
		}

		internal readonly int[] fOffsets;

		public CILLabel[] GetDests()
		{
			return fCases;
		}
	}

	/// <summary>
	/// A position in a body that branches and blocks refer to; it takes no space when written.
	/// </summary>
	public class CILLabel : CILInstruction
	{
		private readonly string fName;

		public CILLabel()
		{
		}

		public CILLabel(string name)
		{
			fName = name;
		}

		public override string GetInstName()
		{
			return "";
		}

		public override string ToString()
		{
			return fName == null ? "label" : fName;
		}
	}

	/// <summary>
	/// A protected block and its handlers.
	/// </summary>
	public class TryBlock
	{
		internal readonly CILLabel fStart, fEnd;
		private readonly ArrayList fHandlers = new ArrayList();

		public TryBlock(CILLabel start, CILLabel end)
		{
			fStart = start;
			fEnd = end;
		}

		public void AddHandler(HandlerBlock handler)
		{
			fHandlers.Add(handler);
		}

		public IEnumerator enumerateHandlerBlocks()
		{
			return fHandlers.GetEnumerator();
		}
	}

	public abstract class HandlerBlock
	{
		internal readonly CILLabel fStart, fEnd;

		protected HandlerBlock(CILLabel start, CILLabel end)
		{
			fStart = start;
			fEnd = end;
		}

		public CILLabel getHandlerStart()
		{
			return fStart;
		}

		public CILLabel getHandlerEnd()
		{
			return fEnd;
		}
	}

	public class Catch : HandlerBlock
	{
		internal readonly Type fType;

		public Catch(Type except, CILLabel handlerStart, CILLabel handlerEnd) : base(handlerStart, handlerEnd)
		{
			fType = except;
		}

		public Type GetExceptionType()
		{
			return fType;
		}
	}

	public class Finally : HandlerBlock
	{
		public Finally(CILLabel handlerStart, CILLabel handlerEnd) : base(handlerStart, handlerEnd)
		{
		}
	}

	public class Fault : HandlerBlock
	{
		public Fault(CILLabel handlerStart, CILLabel handlerEnd) : base(handlerStart, handlerEnd)
		{
		}
	}

	public class Filter : HandlerBlock
	{
		internal readonly CILLabel fFilterLabel;

		public Filter(CILLabel filterLabel, CILLabel handlerStart, CILLabel handlerEnd) : base(handlerStart, handlerEnd)
		{
			fFilterLabel = filterLabel;
		}
	}

	/// <summary>
	/// The instructions of a method body, with a cursor and an insert mode.
	/// The cursor is the position of the last instruction handed out (-1 before the first).
	/// Outside insert mode new elements are appended at the end; between StartInsert and EndInsert
	/// they are collected and EndInsert puts them after the cursor, leaving the cursor where it was.
	/// ReplaceInstruction(pos) deletes the element at pos and starts an insert that takes its place;
	/// its EndInsert leaves the cursor on the first element put in (or before pos if none).
	/// </summary>
	public partial class CILInstructions : Instructions
	{
		private readonly MethodDef fMethod;
		private readonly ArrayList fBuffer = new ArrayList();
		private ArrayList fInserts;
		private int fCurrI = -1;
		private int fReplacePos = -1;
		private readonly ArrayList fBlockStack = new ArrayList();
		private readonly ArrayList fTryBlocks = new ArrayList();

		internal CILInstructions(MethodDef method)
		{
			fMethod = method;
		}

		internal ArrayList Buffer()
		{
			return fBuffer;
		}

		internal ArrayList TryBlocks()
		{
			return fTryBlocks;
		}

		private void Renumber()
		{
			for (int i = 0; i < fBuffer.Count; i++)
			{
				((CILInstruction)fBuffer[i]).fPos = i;
			}
		}

		/// <summary>Puts a read body in place of whatever the buffer holds; branch offsets and
		/// exception clauses read from bytes are turned into labels and try blocks.</summary>
		public void SetAndResolveInstructions(CILInstruction[] insts)
		{
			fBuffer.Clear();
			bool raw = fClauses.Count > 0;
			foreach (CILInstruction i in insts)
			{
				if (i != null)
				{
					fBuffer.Add(i);
					raw |= (i is BranchInstr && ((BranchInstr)i).GetDest() == null) || (i is SwitchInstr && ((SwitchInstr)i).fOffsets != null);
				}
			}
			Renumber();
			if (raw)
			{
				ResolveOffsets();
			}
		}

		/// <summary>Writes the body as bytes with what CheckCode took.</summary>
		internal void Write(System.IO.BinaryWriter writer)
		{
			Write(writer, false);
		}

		internal void AddTryBlock(TryBlock t)
		{
			fTryBlocks.Add(t);
		}

		private void AddToBuffer(CILInstruction inst)
		{
			if (fInserts != null)
			{
				fInserts.Add(inst);
			}
			else
			{
				inst.fPos = fBuffer.Count;
				fBuffer.Add(inst);
			}
		}

		public int NumInstructions()
		{
			return fBuffer.Count;
		}

		public IEnumerator enumerateTryBlocks()
		{
			return fTryBlocks.GetEnumerator();
		}

		public bool InInsertMode()
		{
			return fInserts != null;
		}

		public void StartInsert()
		{
			if (fInserts != null)
			{
				throw new InvalidOperationException("Cannot insert into an insert which is already in progress");
			}
			fInserts = new ArrayList();
		}

		public void EndInsert()
		{
			if (fInserts == null)
			{
				throw new InvalidOperationException("Not inserting");
			}
			if (fReplacePos >= 0)
			{
				fBuffer.InsertRange(fReplacePos, fInserts);
				fCurrI = fInserts.Count > 0 ? fReplacePos : fReplacePos - 1;
				fReplacePos = -1;
			}
			else
			{
				fBuffer.InsertRange(fCurrI + 1, fInserts);
			}
			fInserts = null;
			Renumber();
		}

		public void ReplaceInstruction(int pos)
		{
			if (fInserts != null)
			{
				throw new InvalidOperationException("Cannot replace an instruction during an insert");
			}
			fBuffer.RemoveAt(pos);
			Renumber();
			fReplacePos = pos;
			StartInsert();
		}

		public void ResetInstCounter()
		{
			fCurrI = -1;
		}

		public void EndInstCounter()
		{
			fCurrI = fBuffer.Count;
		}

		public CILInstruction GetNextInstruction()
		{
			if (fInserts != null)
			{
				throw new InvalidOperationException("Cannot access next instruction during insert");
			}
			if (fCurrI + 1 < fBuffer.Count)
			{
				return (CILInstruction)fBuffer[++fCurrI];
			}
			return null;
		}

		public CILInstruction GetPrevInstruction()
		{
			if (fInserts != null)
			{
				throw new InvalidOperationException("Cannot access previous instruction during insert");
			}
			if (fCurrI > 0)
			{
				return (CILInstruction)fBuffer[--fCurrI];
			}
			return null;
		}

		private CILLabel NewCodedLabel()
		{
			CILLabel lab = new CILLabel();
			AddToBuffer(lab);
			return lab;
		}

		/// <summary>Marks here as the start of a block (try or handler).</summary>
		public void StartBlock()
		{
			fBlockStack.Insert(0, NewCodedLabel());
		}

		private CILLabel PopBlockStart()
		{
			if (fBlockStack.Count == 0)
			{
				throw new InvalidOperationException("No block started");
			}
			CILLabel start = (CILLabel)fBlockStack[0];
			fBlockStack.RemoveAt(0);
			return start;
		}

		/// <summary>Ends the innermost block here as a try block.</summary>
		public TryBlock EndTryBlock()
		{
			CILLabel start = PopBlockStart();
			return new TryBlock(start, NewCodedLabel());
		}

		/// <summary>Ends the innermost block here as a catch handler of tryBlock.</summary>
		public void EndCatchBlock(Class exceptType, TryBlock tryBlock)
		{
			CILLabel start = PopBlockStart();
			AddHandler(tryBlock, new Catch(exceptType, start, NewCodedLabel()));
		}

		public void EndFinallyBlock(TryBlock tryBlock)
		{
			CILLabel start = PopBlockStart();
			AddHandler(tryBlock, new Finally(start, NewCodedLabel()));
		}

		private void AddHandler(TryBlock tryBlock, HandlerBlock handler)
		{
			tryBlock.AddHandler(handler);
			if (!fTryBlocks.Contains(tryBlock))
			{
				fTryBlocks.Add(tryBlock);
			}
		}

		public void Inst(Op inst)
		{
			AddToBuffer(new Instr(inst));
		}

		public void IntInst(IntOp inst, int val)
		{
			AddToBuffer(new IntInstr(inst, val));
		}

		public void MethInst(MethodOp inst, Method m)
		{
			AddToBuffer(new MethInstr(inst, m));
		}

		public void FieldInst(FieldOp inst, Field f)
		{
			AddToBuffer(new FieldInstr(inst, f));
		}

		public void TypeInst(TypeOp inst, Type aType)
		{
			AddToBuffer(new TypeInstr(inst, aType));
		}

		public void Box(Type t)
		{
			TypeInst(TypeOp.box, t);
		}

		public void ldstr(string str)
		{
			ldstr(str, 0);
		}

		public void ldstr(string str, uint strIndex)
		{
			AddToBuffer(new StringInstr(SpecialOp.ldstr, str, strIndex));
		}

		/// <summary>Pushes an int with the shortest ldc.i4 form.</summary>
		public void PushInt(int i)
		{
			if (i >= -1 && i <= 8)
			{
				Inst((Op)((int)Op.ldc_i4_0 + i));
			}
			else if (i >= sbyte.MinValue && i <= sbyte.MaxValue)
			{
				IntInst(IntOp.ldc_i4_s, i);
			}
			else
			{
				IntInst(IntOp.ldc_i4, i);
			}
		}

		public void LoadArg(int argNo)
		{
			if (argNo < 4)
			{
				Inst((Op)((int)Op.ldarg_0 + argNo));
			}
			else if (argNo <= byte.MaxValue)
			{
				IntInst(IntOp.ldarg_s, argNo);
			}
			else
			{
				IntInst(IntOp.ldarg, argNo);
			}
		}

		public void LoadLocal(int locNo)
		{
			if (locNo < 4)
			{
				Inst((Op)((int)Op.ldloc_0 + locNo));
			}
			else if (locNo <= byte.MaxValue)
			{
				IntInst(IntOp.ldloc_s, locNo);
			}
			else
			{
				IntInst(IntOp.ldloc, locNo);
			}
		}

		public void StoreLocal(int locNo)
		{
			if (locNo < 4)
			{
				Inst((Op)((int)Op.stloc_0 + locNo));
			}
			else if (locNo <= byte.MaxValue)
			{
				IntInst(IntOp.stloc_s, locNo);
			}
			else
			{
				IntInst(IntOp.stloc, locNo);
			}
		}

		/// <summary>Places the label here.</summary>
		public void CodeLabel(CILLabel lab)
		{
			AddToBuffer(lab);
		}

		public void Branch(BranchOp inst, CILLabel lab)
		{
			AddToBuffer(new BranchInstr(inst, lab));
		}

		// Loads of the value a reference on the stack points to (ldind.*), by its width
		public void DereferenceSignedByte() { Inst(Op.ldind_i1); }
		public void DereferenceSignedTwoByte() { Inst(Op.ldind_i2); }
		public void DereferenceUnsignedByte() { Inst(Op.ldind_u1); }
		public void DereferenceUnsignedTwoByte() { Inst(Op.ldind_u2); }
		public void DereferenceSignedFourByte() { Inst(Op.ldind_i4); }
		public void DereferenceUnsignedFourByte() { Inst(Op.ldind_u4); }
		public void DereferenceSignedEightByte() { Inst(Op.ldind_i8); }
		public void DereferenceUnsignedEightByte() { Inst(Op.ldind_i8); }
		public void DereferenceFourByteReal() { Inst(Op.ldind_r4); }
		public void DereferenceEightByteReal() { Inst(Op.ldind_r8); }
		public void DereferenceRef() { Inst(Op.ldind_ref); }
	}
}
