// Replaces: the parts of the PERWAPI core that the JIT-time readers of the perwapi/lib fork (ILReader,
// BlobReader, MetaDataReader, ILWriter) build on, outside code no registry serves: the opcode and
// coded-index tables (FileImage, MetaData), the metadata row readers (ClassDef.Read, ClassRef.Read,
// AssemblyRef.Read, Member.ReadMember, ...), the signature types (TypeSpec, MethodSpec, BoundArray, ...),
// exception clauses, and the raw body writer (CILInstructions.CheckCode/Write, SigWriter). There the
// method's bytes and metadata rows come from the profiler's metadata callbacks, not from a file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using Mono.Cecil.Cil;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// Token masks and the operand kind of every opcode.
	/// </summary>
	internal static class FileImage
	{
		internal const uint TableMask = 0xFF000000;
		internal const uint ElementMask = 0x00FFFFFF;
		internal static readonly uint[] iByteMask = { 0x000000FF, 0x0000FF00, 0x00FF0000, 0xFF000000 };
		/// <summary>Operand kind of each one-byte opcode.</summary>
		internal static readonly IType[] instrMap = new IType[256];
		/// <summary>Operand kind of each two-byte opcode, by its second byte.</summary>
		internal static readonly IType[] longInstrMap = new IType[256];

		static FileImage()
		{
			foreach (System.Reflection.FieldInfo f in typeof(OpCodes).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
			{
				OpCode o = (OpCode)f.GetValue(null);
				IType kind;
				switch (o.OperandType)
				{
					case OperandType.InlineMethod: kind = IType.methOp; break;
					case OperandType.InlineField: kind = IType.fieldOp; break;
					case OperandType.InlineType: kind = IType.typeOp; break;
					case OperandType.InlineBrTarget:
					case OperandType.ShortInlineBrTarget: kind = IType.branchOp; break;
					case OperandType.ShortInlineI: kind = o.Code == Code.Ldc_I4_S ? IType.int8Op : IType.uint8Op; break;
					case OperandType.ShortInlineVar:
					case OperandType.ShortInlineArg: kind = IType.uint8Op; break;
					case OperandType.InlineVar:
					case OperandType.InlineArg: kind = IType.uint16Op; break;
					case OperandType.InlineI: kind = IType.int32Op; break;
					case OperandType.InlineNone: kind = IType.op; break;
					default: kind = IType.specialOp; break;
				}
				if (o.Size == 1)
				{
					instrMap[o.Op2] = kind;
				}
				else
				{
					longInstrMap[o.Op2] = kind;
				}
			}
		}
	}

	/// <summary>
	/// The coded-index tables of ECMA-335 II.24.2.6.
	/// </summary>
	internal static class MetaData
	{
		/// <summary>The most rows a table may have for its indices to be 2 bytes wide.</summary>
		internal const uint maxSmlIxSize = 0xFFFF;
		internal static readonly uint[] CIxBitMasks = { 0x0, 0x1, 0x3, 0x7, 0xF, 0x1F };
		/// <summary>Tag bits of each coded index, by CIx.</summary>
		internal static readonly int[] CIxShiftMap = { 2, 2, 5, 1, 2, 3, 1, 1, 1, 2, 3, 2, 1 };
		/// <summary>The most rows of any of its tables for each coded index to be 2 bytes wide.</summary>
		internal static readonly uint[] CIxMaxMap = { 0x3FFF, 0x3FFF, 0x7FF, 0x7FFF, 0x3FFF, 0x1FFF, 0x7FFF, 0x7FFF, 0x7FFF, 0x3FFF, 0x1FFF, 0x3FFF, 0x7FFF };
		/// <summary>The table of each tag value, by CIx.</summary>
		internal static readonly int[][] CIxTables =
		{
			new int[] { (int)MDTable.TypeDef, (int)MDTable.TypeRef, (int)MDTable.TypeSpec },
			new int[] { (int)MDTable.Field, (int)MDTable.Param, (int)MDTable.Property },
			new int[] { (int)MDTable.Method, (int)MDTable.Field, (int)MDTable.TypeRef, (int)MDTable.TypeDef, (int)MDTable.Param, (int)MDTable.InterfaceImpl,
				(int)MDTable.MemberRef, (int)MDTable.Module, (int)MDTable.DeclSecurity, (int)MDTable.Property, (int)MDTable.Event, (int)MDTable.StandAloneSig,
				(int)MDTable.ModuleRef, (int)MDTable.TypeSpec, (int)MDTable.Assembly, (int)MDTable.AssemblyRef, (int)MDTable.File, (int)MDTable.ExportedType,
				(int)MDTable.ManifestResource, (int)MDTable.GenericParam, (int)MDTable.GenericParamConstraint, (int)MDTable.MethodSpec },
			new int[] { (int)MDTable.Field, (int)MDTable.Param },
			new int[] { (int)MDTable.TypeDef, (int)MDTable.Method, (int)MDTable.Assembly },
			new int[] { (int)MDTable.TypeDef, (int)MDTable.TypeRef, (int)MDTable.ModuleRef, (int)MDTable.Method, (int)MDTable.TypeSpec },
			new int[] { (int)MDTable.Event, (int)MDTable.Property },
			new int[] { (int)MDTable.Method, (int)MDTable.MemberRef },
			new int[] { (int)MDTable.Field, (int)MDTable.Method },
			new int[] { (int)MDTable.File, (int)MDTable.AssemblyRef, (int)MDTable.ExportedType },
			new int[] { 0, 0, (int)MDTable.Method, (int)MDTable.MemberRef, 0 },
			new int[] { (int)MDTable.Module, (int)MDTable.ModuleRef, (int)MDTable.AssemblyRef, (int)MDTable.TypeRef },
			new int[] { (int)MDTable.TypeDef, (int)MDTable.Method }
		};
	}

	/// <summary>
	/// Writes the types of signature blobs (ECMA-335 II.23.2).
	/// </summary>
	internal static class SigWriter
	{
		internal static void WriteCompressedNum(Stream str, uint val)
		{
			if (val <= 0x7F)
			{
				str.WriteByte((byte)val);
			}
			else if (val <= 0x3FFF)
			{
				str.WriteByte((byte)((val >> 8) | 0x80));
				str.WriteByte((byte)(val & 0xFF));
			}
			else
			{
				str.WriteByte((byte)((val >> 24) | 0xC0));
				str.WriteByte((byte)((val >> 16) & 0xFF));
				str.WriteByte((byte)((val >> 8) & 0xFF));
				str.WriteByte((byte)(val & 0xFF));
			}
		}

		/// <summary>A TypeDefOrRef coded index from a token.</summary>
		private static void WriteTypeDefOrRef(Stream str, uint token)
		{
			uint table = token >> 24;
			uint tag = table == (uint)MDTable.TypeDef ? 0u : table == (uint)MDTable.TypeRef ? 1u : 2u;
			WriteCompressedNum(str, ((token & FileImage.ElementMask) << 2) | tag);
		}

		internal static void WriteType(Stream str, Type t)
		{
			if (t is SystemClass)
			{
				t = ((SystemClass)t).fPrimitive;
			}
			if (t is PrimitiveType || t is GenericParam)
			{
				str.WriteByte(t.GetTypeIndex());
				if (t is GenericParam)
				{
					WriteCompressedNum(str, (uint)((GenericParam)t).Index());
				}
			}
			else if (t is TypeSpec)
			{
				WriteType(str, ((TypeSpec)t).fType);
			}
			else if (t is ClassSpec)
			{
				ClassSpec cs = (ClassSpec)t;
				str.WriteByte((byte)ElementType.GenericInst);
				WriteType(str, cs.GetGenericClass());
				WriteCompressedNum(str, (uint)cs.GetGenericArgs().Length);
				foreach (Type arg in cs.GetGenericArgs())
				{
					WriteType(str, arg);
				}
			}
			else if (t is Class)
			{
				str.WriteByte(((Class)t).isValueType() ? (byte)ElementType.ValueType : (byte)ElementType.Class);
				WriteTypeDefOrRef(str, t.Token());
			}
			else if (t is ZeroBasedArray)
			{
				str.WriteByte((byte)ElementType.SZArray);
				WriteType(str, ((ZeroBasedArray)t).fElemType);
			}
			else if (t is ManagedPointer)
			{
				str.WriteByte((byte)ElementType.ByRef);
				WriteType(str, ((ManagedPointer)t).fBaseType);
			}
			else if (t is UnmanagedPointer)
			{
				str.WriteByte((byte)ElementType.Ptr);
				WriteType(str, ((UnmanagedPointer)t).fBaseType);
			}
			else if (t is BoundArray)
			{
				BoundArray ba = (BoundArray)t;
				str.WriteByte((byte)ElementType.Array);
				WriteType(str, ba.fElemType);
				WriteCompressedNum(str, (uint)ba.fRank);
				WriteCompressedNum(str, ba.fSizes == null ? 0u : (uint)ba.fSizes.Length);
				if (ba.fSizes != null)
				{
					foreach (int s in ba.fSizes)
					{
						WriteCompressedNum(str, (uint)s);
					}
				}
				WriteCompressedNum(str, ba.fLowBounds == null ? 0u : (uint)ba.fLowBounds.Length);
				if (ba.fLowBounds != null)
				{
					foreach (int l in ba.fLowBounds)
					{
						WriteCompressedNum(str, (uint)l);
					}
				}
			}
			else if (t is CustomModifiedType)
			{
				CustomModifiedType cm = (CustomModifiedType)t;
				str.WriteByte((byte)cm.fModifier);
				WriteTypeDefOrRef(str, cm.fModifierClass.Token());
				if (cm.fPinned)
				{
					str.WriteByte((byte)ElementType.Pinned);
				}
				WriteType(str, cm.fType);
			}
			else
			{
				throw new TypeSignatureException("cannot write a signature for " + t.GetType().Name);
			}
		}
	}

	/// <summary>
	/// An exception clause as read from a method body, by byte offsets.
	/// </summary>
	internal class EHClause
	{
		internal readonly EHClauseType fType;
		internal readonly uint fTryOffset, fTryLength, fHandlerOffset, fHandlerLength;
		internal MetaDataElement fClass;
		internal uint fFilterOffset;

		internal EHClause(EHClauseType clauseType, uint tryOffset, uint tryLength, uint handlerOffset, uint handlerLength)
		{
			fType = clauseType;
			fTryOffset = tryOffset;
			fTryLength = tryLength;
			fHandlerOffset = handlerOffset;
			fHandlerLength = handlerLength;
		}

		internal void ClassToken(MetaDataElement cls)
		{
			fClass = cls;
		}

		internal void FilterOffset(uint offset)
		{
			fFilterOffset = offset;
		}
	}

	/// <summary>
	/// Reading a body from its bytes (offsets to labels) and writing it back as bytes.
	/// </summary>
	public partial class CILInstructions
	{
		internal const uint FormatMask = 0x03;
		internal const uint TinyFormat = 0x02;
		internal const uint FatFormat = 0x03;
		internal const uint MoreSects = 0x08;
		internal const uint InitLocals = 0x10;
		internal const uint EHTable = 0x01;
		internal const uint SectFatFormat = 0x40;
		internal const uint SectMoreSects = 0x80;
		internal const int FatEHClauseSize = 24;
		internal const int SmallEHClauseSize = 12;

		private readonly ArrayList fClauses = new ArrayList();
		private bool fForceFat;
		private uint fLocalSigIx;
		private bool fInitLocalsFlag;
		private int fMaxStackSize;

		internal void ForceFatFormat()
		{
			fForceFat = true;
		}

		/// <summary>
		/// Does nothing in this stub. Write always emits the exception section in the fat format (a
		/// SectFatFormat flag and 24-byte clauses), so there is nothing left for this call to
		/// force. For two clauses the data size written is 2 * 24 + 4 = 52.
		/// </summary>
		internal void ForceFatExceptionFormat()
		{
		}

		internal void AddEHClause(EHClause clause)
		{
			fClauses.Add(clause);
		}

		private static int OperandSize(CILInstruction ci, OpCode op)
		{
			switch (op.OperandType)
			{
				case OperandType.InlineNone: return 0;
				case OperandType.ShortInlineBrTarget:
				case OperandType.ShortInlineI:
				case OperandType.ShortInlineVar:
				case OperandType.ShortInlineArg: return 1;
				case OperandType.InlineVar:
				case OperandType.InlineArg: return 2;
				case OperandType.InlineI8:
				case OperandType.InlineR: return 8;
				case OperandType.InlineSwitch: return 4 + 4 * ((SwitchInstr)ci).GetDests().Length;
				default: return 4;
			}
		}

		private static int Size(CILInstruction ci, bool longBranches)
		{
			if (ci is CILLabel)
			{
				return 0;
			}
			uint value = ((Instr)ci).GetOpcode();
			if (longBranches)
			{
				value = LongForm(ci, value);
			}
			OpCode op = PEFile.OpCodeFor(value);
			return op.Size + OperandSize(ci, op);
		}

		private static uint LongForm(CILInstruction ci, uint value)
		{
			if (ci is BranchInstr && value >= 0x2B && value <= 0x37)
			{
				return value + 13;
			}
			if (ci is BranchInstr && value == 0xDE)
			{
				return 0xDD;
			}
			return value;
		}

		/// <summary>Puts labels where the read branches, switches and exception clauses point,
		/// and turns the clauses into try blocks.</summary>
		private void ResolveOffsets()
		{
			List<int> offsets = new List<int>();
			int offset = 0;
			foreach (CILInstruction ci in fBuffer)
			{
				offsets.Add(offset);
				offset += Size(ci, false);
			}
			Dictionary<int, CILLabel> labels = new Dictionary<int, CILLabel>();
			Func<int, CILLabel> labelAt = delegate(int at)
			{
				CILLabel l;
				if (!labels.TryGetValue(at, out l))
				{
					l = new CILLabel();
					labels[at] = l;
				}
				return l;
			};
			for (int i = 0; i < fBuffer.Count; i++)
			{
				int next = offsets[i] + Size((CILInstruction)fBuffer[i], false);
				BranchInstr b = fBuffer[i] as BranchInstr;
				if (b != null && b.GetDest() == null)
				{
					b.SetDest(labelAt(next + b.fOffset));
				}
				SwitchInstr s = fBuffer[i] as SwitchInstr;
				if (s != null && s.fOffsets != null)
				{
					for (int k = 0; k < s.fOffsets.Length; k++)
					{
						s.GetDests()[k] = labelAt(next + s.fOffsets[k]);
					}
				}
			}
			Dictionary<string, TryBlock> tries = new Dictionary<string, TryBlock>();
			foreach (EHClause c in fClauses)
			{
				string key = c.fTryOffset + "/" + c.fTryLength;
				TryBlock tb;
				if (!tries.TryGetValue(key, out tb))
				{
					tb = new TryBlock(labelAt((int)c.fTryOffset), labelAt((int)(c.fTryOffset + c.fTryLength)));
					tries[key] = tb;
					fTryBlocks.Add(tb);
				}
				CILLabel start = labelAt((int)c.fHandlerOffset);
				CILLabel end = labelAt((int)(c.fHandlerOffset + c.fHandlerLength));
				switch (c.fType)
				{
					case EHClauseType.Exception:
						tb.AddHandler(new Catch((Type)c.fClass, start, end));
						break;
					case EHClauseType.Filter:
						tb.AddHandler(new Filter(labelAt((int)c.fFilterOffset), start, end));
						break;
					case EHClauseType.Finally:
						tb.AddHandler(new Finally(start, end));
						break;
					default:
						tb.AddHandler(new Fault(start, end));
						break;
				}
			}
			fClauses.Clear();
			ArrayList withLabels = new ArrayList();
			for (int i = 0; i < fBuffer.Count; i++)
			{
				CILLabel l;
				if (labels.TryGetValue(offsets[i], out l))
				{
					withLabels.Add(l);
					labels.Remove(offsets[i]);
				}
				withLabels.Add(fBuffer[i]);
			}
			CILLabel endLabel;
			if (labels.TryGetValue(offset, out endLabel))
			{
				withLabels.Add(endLabel);
			}
			fBuffer.Clear();
			fBuffer.AddRange(withLabels);
			Renumber();
		}

		/// <summary>Takes the local signature token, the init-locals flag and the max stack the body
		/// is written with.</summary>
		internal void CheckCode(uint locSigIx, bool initLocals, int maxStack, object unused)
		{
			// Only stores the three values for Write. No code is checked or sized here, and the
			// fourth argument is ignored. Branch forms and code size are worked out later, in
			// Write.
			fLocalSigIx = locSigIx;
			fInitLocalsFlag = initLocals;
			fMaxStackSize = maxStack;
		}

		/// <summary>Writes the method body: header, code (branches in their long form) and the
		/// exception clauses.</summary>
		internal void Write(BinaryWriter writer, bool unused)
		{
			Dictionary<CILLabel, int> labelOffsets = new Dictionary<CILLabel, int>();
			int codeSize = 0;
			foreach (CILInstruction ci in fBuffer)
			{
				if (ci is CILLabel)
				{
					labelOffsets[(CILLabel)ci] = codeSize;
				}
				// Every branch is sized, and later written, in its long form through LongForm. For
				// example, br.s (0x2B, 2 bytes) goes out as br (0x2B + 13 = 0x38, 5 bytes), and
				// leave.s (0xDE) goes out as leave (0xDD). This differs from PERWAPI, which picks
				// the short form where the offset fits in a signed byte.
				codeSize += Size(ci, true);
			}
			bool hasClauses = fTryBlocks.Count > 0;
			if (!fForceFat && !hasClauses && fLocalSigIx == 0 && fMaxStackSize <= 8 && codeSize < 64)
			{
				writer.Write((byte)((codeSize << 2) | (int)TinyFormat));
			}
			else
			{
				uint flags = FatFormat | (fInitLocalsFlag ? InitLocals : 0) | (hasClauses ? MoreSects : 0);
				writer.Write((ushort)(flags | (3 << 12)));
				writer.Write((ushort)fMaxStackSize);
				writer.Write((uint)codeSize);
				writer.Write(fLocalSigIx == 0 || (fLocalSigIx & FileImage.TableMask) != 0 ? fLocalSigIx : (0x11000000 | fLocalSigIx));
			}
			int at = 0;
			foreach (CILInstruction ci in fBuffer)
			{
				if (ci is CILLabel)
				{
					continue;
				}
				at += Size(ci, true);
				WriteInstruction(writer, ci, at, labelOffsets);
			}
			if (hasClauses)
			{
				List<uint[]> clauses = new List<uint[]>();
				foreach (TryBlock tb in fTryBlocks)
				{
					uint tryStart = (uint)labelOffsets[tb.fStart];
					uint tryLength = (uint)labelOffsets[tb.fEnd] - tryStart;
					IEnumerator handlers = tb.enumerateHandlerBlocks();
					while (handlers.MoveNext())
					{
						HandlerBlock h = (HandlerBlock)handlers.Current;
						uint hStart = (uint)labelOffsets[h.fStart];
						uint kind = h is Catch ? 0u : h is Filter ? 1u : h is Finally ? 2u : 4u;
						uint last = h is Catch ? ((Catch)h).fType.Token() : h is Filter ? (uint)labelOffsets[((Filter)h).fFilterLabel] : 0u;
						clauses.Add(new uint[] { kind, tryStart, tryLength, hStart, (uint)labelOffsets[h.fEnd] - hStart, last });
					}
				}
				long pos = writer.BaseStream.Position;
				while (pos % 4 != 0)
				{
					writer.Write((byte)0);
					pos++;
				}
				uint dataSize = (uint)(clauses.Count * FatEHClauseSize + 4);
				writer.Write((byte)(EHTable | SectFatFormat));
				writer.Write((byte)(dataSize & 0xFF));
				writer.Write((byte)((dataSize >> 8) & 0xFF));
				writer.Write((byte)((dataSize >> 16) & 0xFF));
				foreach (uint[] c in clauses)
				{
					foreach (uint v in c)
					{
						writer.Write(v);
					}
				}
			}
		}

		private static void WriteInstruction(BinaryWriter writer, CILInstruction ci, int next, Dictionary<CILLabel, int> labelOffsets)
		{
			uint value = LongForm(ci, ((Instr)ci).GetOpcode());
			OpCode op = PEFile.OpCodeFor(value);
			if (op.Size == 2)
			{
				writer.Write((byte)0xFE);
			}
			writer.Write(op.Op2);
			if (ci is BranchInstr)
			{
				writer.Write(labelOffsets[((BranchInstr)ci).GetDest()] - next);
			}
			else if (ci is SwitchInstr)
			{
				CILLabel[] dsts = ((SwitchInstr)ci).GetDests();
				writer.Write((uint)dsts.Length);
				foreach (CILLabel l in dsts)
				{
					writer.Write(labelOffsets[l] - next);
				}
			}
			else if (ci is MethInstr)
			{
				writer.Write(((MethInstr)ci).GetMethod().Token());
			}
			else if (ci is FieldInstr)
			{
				writer.Write(((FieldInstr)ci).GetField().Token());
			}
			else if (ci is TypeInstr)
			{
				writer.Write(((TypeInstr)ci).GetTypeArg().Token());
			}
			else if (ci is StringInstr)
			{
				writer.Write(0x70000000 | ((StringInstr)ci).fStrIndex);
			}
			else if (ci is SigInstr)
			{
				writer.Write(((SigInstr)ci).fSig.Token());
			}
			else if (ci is LongInstr)
			{
				writer.Write(((LongInstr)ci).GetLong());
			}
			else if (ci is FloatInstr)
			{
				writer.Write(((FloatInstr)ci).GetFloat());
			}
			else if (ci is DoubleInstr)
			{
				writer.Write(((DoubleInstr)ci).GetDouble());
			}
			else if (ci is IntInstr)
			{
				int val = ((IntInstr)ci).GetInt();
				switch (OperandSize(ci, op))
				{
					case 1: writer.Write((byte)val); break;
					case 2: writer.Write((ushort)val); break;
					default: writer.Write(val); break;
				}
			}
		}
	}

	// ---------------------------------------------------------------- signature types

	/// <summary>An array with a rank and, possibly, sizes and lower bounds.</summary>
	public class BoundArray : Type
	{
		internal readonly Type fElemType;
		internal readonly int fRank;
		internal readonly int[] fSizes, fLowBounds;

		public BoundArray(Type elementType, int dimensions) : this(elementType, dimensions, null, null)
		{
		}

		public BoundArray(Type elementType, int dimensions, int[] size) : this(elementType, dimensions, null, size)
		{
		}

		public BoundArray(Type elementType, int dimensions, int[] loBounds, int[] upBounds) : base((byte)ElementType.Array)
		{
			fElemType = elementType;
			fRank = dimensions;
			fLowBounds = loBounds;
			if (upBounds != null && loBounds != null)
			{
				fSizes = new int[upBounds.Length];
				for (int i = 0; i < upBounds.Length; i++)
				{
					fSizes[i] = upBounds[i] - loBounds[i] + 1;
				}
			}
			else
			{
				fSizes = upBounds;
			}
		}

		public override IClassName GetClassName()
		{
			return ArrayClassName.getArrayClassName(fElemType.GetClassName(), (uint)fRank, fLowBounds, fSizes);
		}
	}

	/// <summary>A pointer to a method of the given signature.</summary>
	public class MethPtrType : Type
	{
		private readonly MethSig fSig;

		public MethPtrType(MethSig sig) : base((byte)ElementType.FnPtr)
		{
			fSig = sig;
		}

		public override IClassName GetClassName()
		{
			IClassName[] pars = new IClassName[fSig.parTypes.Length];
			for (int i = 0; i < pars.Length; i++)
			{
				pars[i] = fSig.parTypes[i].GetClassName();
			}
			return FunctionPointerClassName.getFunctionPointerClassName(fSig.retType.GetClassName(), pars);
		}
	}

	/// <summary>A type with a required or optional modifier.</summary>
	public class CustomModifiedType : Type
	{
		internal readonly Type fType;
		internal readonly CustomModifier fModifier;
		internal readonly Class fModifierClass;
		internal readonly bool fPinned;

		public CustomModifiedType(Type type, CustomModifier cmod, Class cmodType, bool pinned) : base((byte)cmod)
		{
			fType = type;
			fModifier = cmod;
			fModifierClass = cmodType;
			fPinned = pinned;
		}

		public override IClassName GetClassName()
		{
			return fType.GetClassName();
		}
	}

	/// <summary>The "pinned" marker in front of a local's type; a marker, not a type.</summary>
	public class Pinned : Type
	{
		private static readonly Pinned sSingleton = new Pinned();

		private Pinned() : base((byte)ElementType.Pinned)
		{
		}

		public static Pinned getSingleton()
		{
			return sSingleton;
		}

		public override IClassName GetClassName()
		{
			return null;
		}
	}

	/// <summary>The sentinel before the vararg parameters of a call site; a marker, not a type.</summary>
	public class Sentinel : Type
	{
		private static readonly Sentinel sSingleton = new Sentinel();

		private Sentinel() : base((byte)ElementType.Sentinel)
		{
		}

		public static Sentinel getSingleton()
		{
			return sSingleton;
		}

		public override IClassName GetClassName()
		{
			return null;
		}
	}

	/// <summary>A class built from a generic class and type arguments.</summary>
	public abstract class ConstructedTypeSpec : Class
	{
		protected ConstructedTypeSpec(string nsName, string name) : base(nsName, name)
		{
		}
	}

	/// <summary>
	/// A row of the TypeSpec table: a type given by a signature blob.
	/// </summary>
	public class TypeSpec : Class
	{
		protected readonly uint fSigIx;
		internal Type fType;

		internal TypeSpec(uint sigIx) : base("", "")
		{
			fSigIx = sigIx;
		}

		internal static TypeSpec Read(MetaDataReader buff, uint rowIx)
		{
			uint sigIx = buff.GetBlobIx();
			byte first = buff.FirstBlobByte(sigIx);
			TypeSpec spec = (first == (byte)ElementType.Var || first == (byte)ElementType.MVar) ? new GenericParTypeSpec(sigIx) : new TypeSpec(sigIx);
			spec.Row = rowIx;
			spec.unresolved = true;
			return spec;
		}

		internal override void Resolve(MethodReader buff)
		{
			fType = buff.GetBlobType(fSigIx);
			unresolved = false;
		}

		internal override uint TableId()
		{
			return (uint)MDTable.TypeSpec;
		}

		public override string Name()
		{
			return fType is Class ? ((Class)fType).Name() : fType.TypeName();
		}

		public override string NameSpace()
		{
			return fType is Class ? ((Class)fType).NameSpace() : "";
		}

		public override string TypeName()
		{
			return fType.TypeName();
		}

		public override ResolutionScope GetScope()
		{
			return fType is Class ? ((Class)fType).GetScope() : null;
		}

		public override IClassName GetClassName()
		{
			return fType.GetClassName();
		}
	}

	/// <summary>A TypeSpec naming a generic parameter.</summary>
	public class GenericParTypeSpec : TypeSpec
	{
		internal GenericParTypeSpec(uint sigIx) : base(sigIx)
		{
		}

		/// <summary>The parameter of that method (or of its class) this spec names.</summary>
		public GenericParam GetGenericParam(MethodDef meth)
		{
			GenericParam gp = fType as GenericParam;
			if (gp == null)
			{
				return null;
			}
			GenericParam found = null;
			if (gp.IsMethodParam())
			{
				found = meth.GetGenericParam(gp.Index());
			}
			else if (meth.GetParentClass() != null)
			{
				found = meth.GetParentClass().GetGenPar((uint)gp.Index());
			}
			return found != null ? found : gp;
		}
	}

	/// <summary>
	/// A row of the MethodSpec table: a generic method with its type arguments.
	/// </summary>
	public class MethodSpec : Method
	{
		internal const byte GENERICINST = 0x0A;
		private readonly Method fMethod;
		private readonly uint fInstIx;
		private Type[] fTypeArgs;

		private MethodSpec(Method m, uint instIx) : base(m.Name(), m.GetParentClass(), m.fSig)
		{
			fMethod = m;
			fInstIx = instIx;
		}

		internal static MethodSpec Read(MetaDataReader buff, uint rowIx)
		{
			uint methIx = buff.GetCodedIndex((uint)MDTable.MethodSpec, 0);
			uint instIx = buff.GetBlobIx();
			MethodSpec spec = new MethodSpec((Method)buff.GetCodedElement(CIx.MethodDefOrRef, methIx), instIx);
			spec.Row = rowIx;
			spec.unresolved = true;
			return spec;
		}

		internal override void Resolve(MethodReader buff)
		{
			fTypeArgs = buff.ReadMethSpecSig(fInstIx);
			unresolved = false;
		}

		internal override uint TableId()
		{
			return (uint)MDTable.MethodSpec;
		}
	}

	/// <summary>
	/// The module being read (row 1 of the Module table).
	/// </summary>
	public class Module : ResolutionScope
	{
		private Module(string name) : base(name)
		{
		}

		internal static Module Read(MetaDataReader buff, uint rowIx)
		{
			// Reads only the Generation column (skipped) and the Name column of the row. The Mvid,
			// EncId and EncBaseId GUID columns that ECMA-335 places after the name are not read.
			buff.ReadUInt16();
			Module m = new Module(buff.GetString());
			m.Row = rowIx;
			return m;
		}
	}

	// ---------------------------------------------------------------- row readers of the model's classes

	public partial class AssemblyRef
	{
		/// <summary>Reads an AssemblyRef row: version, flags, key, name, culture, hash.</summary>
		internal static AssemblyRef Read(MetaDataReader buff, uint rowIx)
		{
			int major = buff.ReadUInt16();
			int minor = buff.ReadUInt16();
			int build = buff.ReadUInt16();
			int revision = buff.ReadUInt16();
			// The Flags column is read only to move past it. Its value is dropped.
			buff.ReadUInt32();
			byte[] key = buff.GetBlob();
			// Name is the last column read. The Culture and HashValue columns that ECMA-335 places
			// after it are left unread, so the result carries no culture.
			string name = buff.GetString();
			AssemblyRef a = new AssemblyRef(name);
			a.AddVersionInfo(major, minor, build, revision);
			a.AddKeyToken(key);
			a.Row = rowIx;
			return a;
		}
	}

	public partial class ModuleRef
	{
		internal static ModuleRef Read(MetaDataReader buff, uint rowIx)
		{
			ModuleRef m = new ModuleRef(buff.GetString());
			m.Row = rowIx;
			return m;
		}
	}

	public partial class ClassRef
	{
		/// <summary>Reads a TypeRef row: scope, name, namespace. A class nested in another TypeRef
		/// is named "Outer+Inner" in the outer one's scope and namespace.</summary>
		internal static ClassRef Read(MetaDataReader buff, uint rowIx)
		{
			uint scopeIx = buff.GetCodedIndex((uint)MDTable.TypeRef, 0);
			string name = buff.GetString();
			string nsName = buff.GetString();
			MetaDataElement scope = buff.GetCodedElement(CIx.ResolutionScope, scopeIx);
			ClassRef result;
			if (scope is ClassRef)
			{
				ClassRef outer = (ClassRef)scope;
				result = new ClassRef(outer.GetScope(), outer.NameSpace(), outer.Name() + "+" + name);
			}
			else
			{
				result = new ClassRef(scope as ResolutionScope, nsName, name);
			}
			result.Row = rowIx;
			return result;
		}
	}

	public partial class ClassDef
	{
		/// <summary>Reads a TypeDef row: flags, name, namespace (the base class and member lists are
		/// not followed).</summary>
		internal static ClassDef Read(MetaDataReader buff, AssemblyRef scope, uint rowIx)
		{
			uint flags = buff.ReadUInt32();
			string name = buff.GetString();
			string nsName = buff.GetString();
			ClassDef c = new ClassDef(scope, nsName, name);
			c.fAttributes = (TypeAttr)flags;
			c.Row = rowIx;
			return c;
		}
	}

	public abstract partial class ClassDesc
	{
		/// <summary>Takes those generic parameters if the class has none yet.</summary>
		public void InitializeGenericParams(GenericParam[] pars)
		{
			if (fGenericParams.Length == 0)
			{
				fGenericParams = pars;
			}
		}
	}

	public partial class GenericParam
	{
		/// <summary>A class generic parameter with no class to belong to.</summary>
		public static GenericParam AnonClassPar(uint index)
		{
			return new GenericParam(null, (Class)null, (int)index);
		}

		/// <summary>A method generic parameter with no method to belong to.</summary>
		public static GenericParam AnonMethPar(uint index)
		{
			return new GenericParam(null, (Method)null, (int)index);
		}

		/// <summary>Reads a GenericParam row: number, flags, owner (not followed), name.</summary>
		internal static GenericParam Read(MetaDataReader buff, uint rowIx)
		{
			int number = buff.ReadUInt16();
			// The Flags column (variance and constraint bits) is read and dropped.
			buff.ReadUInt16();
			// The low bit is the TypeOrMethodDef tag: 1 means a MethodDef owner, 0 a TypeDef. The
			// owner row itself is not looked up, so the parameter gets a null owner either way.
			uint ownerIx = buff.GetCodedIndex((uint)MDTable.GenericParam, 2);
			GenericParam gp = (ownerIx & 1) != 0 ? new GenericParam(buff.GetString(), (Method)null, number) : new GenericParam(buff.GetString(), (Class)null, number);
			gp.Row = rowIx;
			return gp;
		}

		internal override uint TableId()
		{
			return (uint)MDTable.GenericParam;
		}
	}

	public abstract partial class Member
	{
		/// <summary>Reads a MemberRef row: parent, name, signature; the first byte of the signature
		/// tells a field from a method. The signature is read when the element is resolved.</summary>
		internal static Member ReadMember(MetaDataReader buff, uint rowIx)
		{
			uint parentIx = buff.GetCodedIndex((uint)MDTable.MemberRef, 0);
			string name = buff.GetString();
			uint sigIx = buff.GetBlobIx();
			Class parent = buff.GetCodedElement(CIx.MemberRefParent, parentIx) as Class;
			Member m;
			if (buff.FirstBlobByte(sigIx) == Field.FieldTag)
			{
				FieldRef f = new FieldRef(parent, name, null);
				f.fSigIx = sigIx;
				m = f;
			}
			else
			{
				MethodRef mr = new MethodRef(parent, name, null, new Type[0]);
				mr.fSigIx = sigIx;
				m = mr;
			}
			m.Row = rowIx;
			m.unresolved = true;
			return m;
		}
	}

	public partial class MethodRef
	{
		internal uint fSigIx;

		internal override void Resolve(MethodReader buff)
		{
			fSig = buff.ReadMethSig(this, fName, fSigIx);
			unresolved = false;
		}
	}

	public partial class FieldRef
	{
		internal uint fSigIx;

		internal override void Resolve(MethodReader buff)
		{
			fType = buff.GetFieldType(fSigIx);
			unresolved = false;
		}
	}

	public partial class FieldDef
	{
		private uint fSigIx;

		/// <summary>Reads a Field row: flags, name, signature (read when resolved).</summary>
		internal static FieldDef Read(MetaDataReader buff, uint rowIx, Class parent)
		{
			// The Flags column is read and dropped, so the FieldDef keeps no attributes from its
			// row.
			buff.ReadUInt16();
			string name = buff.GetString();
			FieldDef f = new FieldDef(name, null, parent);
			f.fSigIx = buff.GetBlobIx();
			f.Row = rowIx;
			f.unresolved = true;
			return f;
		}

		internal override void Resolve(MethodReader buff)
		{
			fType = buff.GetFieldType(fSigIx);
			unresolved = false;
		}
	}

	public partial class MethodDef
	{
		private uint fSigIx;
		private ushort fImplFlags;

		/// <summary>Reads a MethodDef row: RVA, impl flags, flags, name, signature (read when
		/// resolved), parameter list (not followed).</summary>
		internal static MethodDef Read(MetaDataReader buff, uint rowIx, Class parent)
		{
			// The RVA is read only to move past it. The MethodDef keeps no body location from its
			// row.
			buff.ReadUInt32();
			ushort implFlags = buff.ReadUInt16();
			ushort flags = buff.ReadUInt16();
			string name = buff.GetString();
			MethodDef m = new MethodDef(parent as ClassDef, new MethSig(name), flags);
			m.fImplFlags = implFlags;
			m.fSigIx = buff.GetBlobIx();
			m.Row = rowIx;
			m.unresolved = true;
			return m;
		}

		internal override void Resolve(MethodReader buff)
		{
			fSig = buff.ReadMethSig(this, fName, fSigIx);
			unresolved = false;
		}
	}
}
