// Replaces: the PERWAPI core's PEFile and PEReader (reading and writing assemblies), outside code no
// registry serves. The reading and writing of the PE file itself is handed on to Mono.Cecil: a PEFile
// holds the Cecil module, hands out ClassDefs and MethodDefs over it, turns a method body into
// CILInstructions when asked, and on WritePEFile puts every handed-out body (with its new locals,
// try blocks and references) and every added custom attribute back into the module and writes it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// An assembly file read for instrumentation.
	/// </summary>
	public class PEFile
	{
		private string fFileName;
		private string fOutputDirectory;
		private ModuleDefinition fModule;
		private AssemblyRef fThisAssembly;
		private readonly Dictionary<TypeDefinition, ClassDef> fClasses = new Dictionary<TypeDefinition, ClassDef>();
		private readonly Dictionary<MethodDefinition, MethodDef> fMethods = new Dictionary<MethodDefinition, MethodDef>();
		private readonly List<ClassDef> fClassList = new List<ClassDef>();
		private static Dictionary<uint, OpCode> sOpCodes;

		public PEFile(string fileName)
		{
			fFileName = Path.GetFileName(fileName);
			fOutputDirectory = Path.GetDirectoryName(Path.GetFullPath(fileName));
		}

		/// <summary>Reads the assembly in that file; an unreadable file throws PEFileException.</summary>
		public static PEFile ReadPEFile(string fileName)
		{
			PEFile file = new PEFile(fileName);
			byte[] bytes;
			try
			{
				bytes = File.ReadAllBytes(fileName);
			}
			catch (IOException e)
			{
				throw new PEFileException(e.Message);
			}
			file.Load(new MemoryStream(bytes));
			return file;
		}

		internal void Load(Stream peStream)
		{
			try
			{
				fModule = ModuleDefinition.ReadModule(peStream, new ReaderParameters(ReadingMode.Immediate));
			}
			catch (BadImageFormatException e)
			{
				throw new PEFileException(e.Message);
			}
			fThisAssembly = new AssemblyRef(fModule.Assembly != null ? fModule.Assembly.Name.Name : fModule.Name);
			foreach (TypeDefinition t in fModule.GetTypes())
			{
				ClassDef c;
				if (t.IsNested)
				{
					c = new NestedClassDef(this, fThisAssembly, fClasses[t.DeclaringType], t);
				}
				else
				{
					c = new ClassDef(this, fThisAssembly, t);
				}
				fClasses[t] = c;
				fClassList.Add(c);
			}
		}

		public string Name()
		{
			return fFileName;
		}

		public void SetFileName(string fileName)
		{
			fFileName = fileName;
		}

		public void SetOutputDirectory(string dirName)
		{
			fOutputDirectory = dirName;
		}

		/// <summary>Every class of the module, nested ones included, &lt;Module&gt; first.</summary>
		public ClassDef[] GetClasses()
		{
			return fClassList.ToArray();
		}

		/// <summary>Drops the strong name, so the changed assembly loads without a signature.</summary>
		public void stripStrongNames()
		{
			if (fModule.Assembly != null)
			{
				fModule.Assembly.Name.PublicKey = new byte[0];
				fModule.Assembly.Name.HasPublicKey = false;
			}
			fModule.Attributes &= ~ModuleAttributes.StrongNameSigned;
		}

		/// <summary>Writes the (changed) assembly to the output directory under the file name.</summary>
		public void WritePEFile(bool writePDB)
		{
			// The writePDB argument is ignored: this stub never writes a PDB, whereas PERWAPI
			// writes debug information for the assembly when it is true. Only the module file
			// itself goes to the output directory.
			foreach (ClassDef c in fClassList)
			{
				AddAttributes(c.fDef, c.fAddedAttributes);
				if (c.SuperTypeChanged())
				{
					c.fDef.BaseType = c.SuperType == null ? null : ToCecil(c.SuperType);
				}
				foreach (MethodDef m in c.GetMethods())
				{
					AddAttributes(m.fDef, m.fAddedAttributes);
					if (m.BodyTouched())
					{
						WriteBody(m);
					}
				}
			}
			Directory.CreateDirectory(fOutputDirectory);
			fModule.Write(Path.Combine(fOutputDirectory, fFileName));
		}

		// ---------------------------------------------------------------- opcodes

		/// <summary>The opcode of that value (0xFExx for the two-byte ones).</summary>
		internal static OpCode OpCodeFor(uint value)
		{
			if (sOpCodes == null)
			{
				Dictionary<uint, OpCode> map = new Dictionary<uint, OpCode>();
				foreach (System.Reflection.FieldInfo f in typeof(OpCodes).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				{
					OpCode o = (OpCode)f.GetValue(null);
					map[o.Size == 1 ? o.Op2 : (0xFE00u | o.Op2)] = o;
				}
				sOpCodes = map;
			}
			return sOpCodes[value];
		}

		// ---------------------------------------------------------------- Cecil -> model

		internal MethodDef GetMethodDef(MethodDefinition md)
		{
			MethodDef m;
			if (!fMethods.TryGetValue(md, out m))
			{
				m = new MethodDef(this, fClasses[md.DeclaringType], md, ReadSig(md));
				fMethods[md] = m;
			}
			return m;
		}

		private MethSig ReadSig(MethodReference mr)
		{
			MethSig sig = new MethSig(mr.Name);
			sig.callConv = mr.HasThis ? CallConv.Instance : CallConv.Default;
			if (mr.HasGenericParameters)
			{
				sig.callConv |= CallConv.Generic;
				sig.numGenPars = (uint)mr.GenericParameters.Count;
			}
			sig.retType = FromCecil(mr.ReturnType);
			sig.parTypes = new Type[mr.Parameters.Count];
			for (int i = 0; i < sig.parTypes.Length; i++)
			{
				sig.parTypes[i] = FromCecil(mr.Parameters[i].ParameterType);
			}
			sig.numPars = (uint)sig.parTypes.Length;
			return sig;
		}

		private ResolutionScope ScopeFromCecil(IMetadataScope scope)
		{
			AssemblyNameReference an = scope as AssemblyNameReference;
			if (an != null)
			{
				AssemblyRef a = new AssemblyRef(an.Name);
				a.AddVersionInfo(an.Version.Major, an.Version.Minor, an.Version.Build, an.Version.Revision);
				a.AddKeyToken(an.PublicKeyToken);
				return a;
			}
			if (scope is ModuleReference && !(scope is ModuleDefinition))
			{
				return new ModuleRef(scope.Name);
			}
			return fThisAssembly;
		}

		internal Type FromCecil(TypeReference t)
		{
			TypeDefinition td = t as TypeDefinition;
			if (td != null && td.Module == fModule && fClasses.ContainsKey(td))
			{
				return fClasses[td];
			}
			Type result;
			if (t.IsPrimitive || t.MetadataType == MetadataType.Void || t.MetadataType == MetadataType.String
				|| t.MetadataType == MetadataType.Object || t.MetadataType == MetadataType.TypedByReference)
			{
				return PrimitiveType.FromName(t.Name);
			}
			else if (t is ArrayType && ((ArrayType)t).IsVector)
			{
				result = new ZeroBasedArray(FromCecil(((ArrayType)t).ElementType));
			}
			else if (t is ByReferenceType)
			{
				result = new ManagedPointer(FromCecil(((ByReferenceType)t).ElementType));
			}
			else if (t is PointerType)
			{
				result = new UnmanagedPointer(FromCecil(((PointerType)t).ElementType));
			}
			else if (t is GenericParameter)
			{
				GenericParameter gp = (GenericParameter)t;
				result = gp.Type == GenericParameterType.Method ? new GenericParam(gp.Name, (Method)null, gp.Position) : new GenericParam(gp.Name, (Class)null, gp.Position);
			}
			else if (t is GenericInstanceType)
			{
				GenericInstanceType gi = (GenericInstanceType)t;
				Type[] args = new Type[gi.GenericArguments.Count];
				for (int i = 0; i < args.Length; i++)
				{
					args[i] = FromCecil(gi.GenericArguments[i]);
				}
				ClassSpec spec = new ClassSpec(AsClass(gi.ElementType), args);
				if (gi.IsValueType)
				{
					spec.MakeValueClass();
				}
				result = spec;
			}
			else if (t is TypeSpecification)
			{
				result = new OpaqueType(t);
			}
			else
			{
				string name = t.Name;
				TypeReference outer = t;
				while (outer.DeclaringType != null)
				{
					outer = outer.DeclaringType;
					name = outer.Name + "+" + name;
				}
				ClassRef c = new ClassRef(ScopeFromCecil(outer.Scope), outer.Namespace, name);
				if (t.IsValueType)
				{
					c.MakeValueClass();
				}
				result = c;
			}
			result.fCecil = t;
			return result;
		}

		/// <summary>The type as a class; a type that is no class is named by a ClassRef that writes back as read.</summary>
		private Class AsClass(TypeReference t)
		{
			Type type = FromCecil(t);
			Class c = type as Class;
			if (c == null)
			{
				c = new ClassRef(fThisAssembly, "", t.FullName);
				c.fCecil = t;
			}
			return c;
		}

		internal Method FromCecil(MethodReference mr)
		{
			MethodDefinition md = mr as MethodDefinition;
			if (md != null && md.Module == fModule)
			{
				return GetMethodDef(md);
			}
			MethSig sig = ReadSig(mr);
			MethodRef m = new MethodRef(AsClass(mr.DeclaringType), mr.Name, sig.retType, sig.parTypes);
			m.AddCallConv(sig.callConv);
			m.fCecil = mr;
			return m;
		}

		internal Field FromCecil(FieldReference fr)
		{
			FieldDefinition fd = fr as FieldDefinition;
			if (fd != null && fd.Module == fModule)
			{
				FieldDef f = new FieldDef(fd.Name, FromCecil(fd.FieldType), (Class)FromCecil(fd.DeclaringType));
				f.fDef = fd;
				return f;
			}
			FieldRef r = new FieldRef(AsClass(fr.DeclaringType), fr.Name, FromCecil(fr.FieldType));
			r.fCecil = fr;
			return r;
		}

		internal CustomAttribute[] GetCustomAttributes(ICustomAttributeProvider provider, ArrayList added)
		{
			ArrayList list = new ArrayList();
			foreach (Mono.Cecil.CustomAttribute ca in provider.CustomAttributes)
			{
				list.Add(new CustomAttribute(FromCecil(ca.Constructor), ca.GetBlob()));
			}
			list.AddRange(added);
			return (CustomAttribute[])list.ToArray(typeof(CustomAttribute));
		}

		/// <summary>The body of the method as instructions, with a label before every branch target
		/// and block boundary, and its locals added to the method.</summary>
		internal CILInstructions ReadBody(MethodDef m)
		{
			MethodBody body = m.fDef.Body;
			CILInstructions code = new CILInstructions(m);
			for (int i = 0; i < body.Variables.Count; i++)
			{
				VariableDefinition v = body.Variables[i];
				TypeReference vt = v.VariableType;
				bool pinned = vt is PinnedType;
				Local l = new Local("loc" + i, FromCecil(pinned ? ((PinnedType)vt).ElementType : vt), pinned);
				l.fCecil = v;
				m.AddLocal(l);
			}
			m.SetInitLocalsFlag(body.InitLocals);
			Dictionary<Instruction, CILLabel> labels = new Dictionary<Instruction, CILLabel>();
			CILLabel endLabel = null;
			Func<Instruction, CILLabel> label = delegate(Instruction ins)
			{
				if (ins == null)
				{
					if (endLabel == null)
					{
						endLabel = new CILLabel();
					}
					return endLabel;
				}
				CILLabel l;
				if (!labels.TryGetValue(ins, out l))
				{
					l = new CILLabel();
					labels[ins] = l;
				}
				return l;
			};
			foreach (ExceptionHandler eh in body.ExceptionHandlers)
			{
				label(eh.TryStart);
				label(eh.TryEnd);
				label(eh.HandlerStart);
				label(eh.HandlerEnd);
				if (eh.FilterStart != null)
				{
					label(eh.FilterStart);
				}
			}
			foreach (Instruction ins in body.Instructions)
			{
				if (ins.Operand is Instruction)
				{
					label((Instruction)ins.Operand);
				}
				else if (ins.Operand is Instruction[])
				{
					foreach (Instruction t in (Instruction[])ins.Operand)
					{
						label(t);
					}
				}
			}
			List<CILInstruction> list = new List<CILInstruction>();
			foreach (Instruction ins in body.Instructions)
			{
				CILLabel l;
				if (labels.TryGetValue(ins, out l))
				{
					list.Add(l);
				}
				list.Add(ReadInstruction(ins, label));
			}
			if (endLabel != null)
			{
				list.Add(endLabel);
			}
			code.SetAndResolveInstructions(list.ToArray());
			Dictionary<string, TryBlock> tries = new Dictionary<string, TryBlock>();
			foreach (ExceptionHandler eh in body.ExceptionHandlers)
			{
				string key = label(eh.TryStart).GetHashCode() + "/" + label(eh.TryEnd).GetHashCode();
				TryBlock tb;
				if (!tries.TryGetValue(key, out tb))
				{
					tb = new TryBlock(label(eh.TryStart), label(eh.TryEnd));
					tries[key] = tb;
					code.AddTryBlock(tb);
				}
				switch (eh.HandlerType)
				{
					case ExceptionHandlerType.Catch:
						tb.AddHandler(new Catch(FromCecil(eh.CatchType), label(eh.HandlerStart), label(eh.HandlerEnd)));
						break;
					case ExceptionHandlerType.Filter:
						tb.AddHandler(new Filter(label(eh.FilterStart), label(eh.HandlerStart), label(eh.HandlerEnd)));
						break;
					case ExceptionHandlerType.Finally:
						tb.AddHandler(new Finally(label(eh.HandlerStart), label(eh.HandlerEnd)));
						break;
					default:
						tb.AddHandler(new Fault(label(eh.HandlerStart), label(eh.HandlerEnd)));
						break;
				}
			}
			return code;
		}

		private CILInstruction ReadInstruction(Instruction ins, Func<Instruction, CILLabel> label)
		{
			OpCode op = ins.OpCode;
			uint value = op.Size == 1 ? op.Op2 : (0xFE00u | op.Op2);
			object operand = ins.Operand;
			switch (op.OperandType)
			{
				case OperandType.InlineNone:
					return new Instr(value);
				case OperandType.InlineMethod:
					return new MethInstr((MethodOp)value, FromCecil((MethodReference)operand));
				case OperandType.InlineField:
					return new FieldInstr((FieldOp)value, FromCecil((FieldReference)operand));
				case OperandType.InlineType:
					return new TypeInstr((TypeOp)value, FromCecil((TypeReference)operand));
				case OperandType.InlineTok:
					if (operand is MethodReference)
					{
						return new MethInstr((MethodOp)value, FromCecil((MethodReference)operand));
					}
					if (operand is FieldReference)
					{
						return new FieldInstr((FieldOp)value, FromCecil((FieldReference)operand));
					}
					return new TypeInstr((TypeOp)value, FromCecil((TypeReference)operand));
				case OperandType.ShortInlineBrTarget:
				case OperandType.InlineBrTarget:
					return new BranchInstr((BranchOp)value, label((Instruction)operand));
				case OperandType.InlineSwitch:
				{
					Instruction[] targets = (Instruction[])operand;
					CILLabel[] dsts = new CILLabel[targets.Length];
					for (int i = 0; i < dsts.Length; i++)
					{
						dsts[i] = label(targets[i]);
					}
					return new SwitchInstr(dsts);
				}
				case OperandType.ShortInlineI:
					return new IntInstr((IntOp)value, operand is sbyte ? (sbyte)operand : Convert.ToInt32(operand));
				case OperandType.InlineI:
					return new IntInstr((IntOp)value, (int)operand);
				case OperandType.ShortInlineVar:
				case OperandType.InlineVar:
					return new IntInstr((IntOp)value, ((VariableDefinition)operand).Index);
				case OperandType.ShortInlineArg:
				case OperandType.InlineArg:
					return new IntInstr((IntOp)value, ((ParameterDefinition)operand).Sequence);
				case OperandType.InlineI8:
					return new LongInstr((SpecialOp)value, (long)operand);
				case OperandType.ShortInlineR:
					return new FloatInstr((SpecialOp)value, (float)operand);
				case OperandType.InlineR:
					return new DoubleInstr((SpecialOp)value, (double)operand);
				case OperandType.InlineString:
					return new StringInstr((SpecialOp)value, (string)operand, 0);
				default:
					return new OpaqueInstr(value, operand);
			}
		}

		// ---------------------------------------------------------------- model -> Cecil

		private IMetadataScope ScopeToCecil(ResolutionScope scope)
		{
			if (scope is MSCorLib)
			{
				return fModule.TypeSystem.CoreLibrary;
			}
			if (scope == null || scope == fThisAssembly || (fModule.Assembly != null && scope.Name() == fModule.Assembly.Name.Name))
			{
				return fModule;
			}
			if (scope is ModuleRef)
			{
				foreach (ModuleReference mref in fModule.ModuleReferences)
				{
					if (mref.Name == scope.Name())
					{
						return mref;
					}
				}
				ModuleReference newRef = new ModuleReference(scope.Name());
				fModule.ModuleReferences.Add(newRef);
				return newRef;
			}
			foreach (AssemblyNameReference an in fModule.AssemblyReferences)
			{
				if (an.Name == scope.Name())
				{
					return an;
				}
			}
			AssemblyRef a = (AssemblyRef)scope;
			AssemblyNameReference added = new AssemblyNameReference(a.Name(), new Version(a.MajorVersion(), a.MinorVersion(), a.BuildNumber(), a.RevisionNumber()));
			if (a.GetKey() != null && a.GetKey().Length > 0)
			{
				added.PublicKeyToken = a.GetKey();
			}
			fModule.AssemblyReferences.Add(added);
			return added;
		}

		private TypeReference PrimitiveToCecil(string name)
		{
			TypeSystem ts = fModule.TypeSystem;
			switch (name)
			{
				case "Void": return ts.Void;
				case "Boolean": return ts.Boolean;
				case "Char": return ts.Char;
				case "SByte": return ts.SByte;
				case "Byte": return ts.Byte;
				case "Int16": return ts.Int16;
				case "UInt16": return ts.UInt16;
				case "Int32": return ts.Int32;
				case "UInt32": return ts.UInt32;
				case "Int64": return ts.Int64;
				case "UInt64": return ts.UInt64;
				case "Single": return ts.Single;
				case "Double": return ts.Double;
				case "String": return ts.String;
				case "TypedReference": return ts.TypedReference;
				case "IntPtr": return ts.IntPtr;
				case "UIntPtr": return ts.UIntPtr;
				case "Object": return ts.Object;
				default: return null;
			}
		}

		internal TypeReference ToCecil(Type t)
		{
			if (t.fCecil != null)
			{
				return t.fCecil.Module == fModule ? t.fCecil : fModule.ImportReference(t.fCecil);
			}
			if (t is PrimitiveType)
			{
				return PrimitiveToCecil(((PrimitiveType)t).GetName());
			}
			if (t is ZeroBasedArray)
			{
				return new ArrayType(ToCecil(((ZeroBasedArray)t).fElemType));
			}
			if (t is ManagedPointer)
			{
				return new ByReferenceType(ToCecil(((ManagedPointer)t).fBaseType));
			}
			if (t is UnmanagedPointer)
			{
				return new PointerType(ToCecil(((UnmanagedPointer)t).fBaseType));
			}
			if (t is GenericParam)
			{
				// PERWAPI writes a generic parameter made in code as a VAR or MVAR signature
				// element. This stub can write back only generic parameters read from the
				// assembly, which keep their Cecil reference and return at the top of this method.
				// Any other generic parameter throws here.
				throw new PEFileException("a generic parameter not read from the assembly has no owner to be written with");
			}
			if (t is ClassSpec)
			{
				ClassSpec cs = (ClassSpec)t;
				GenericInstanceType gi = new GenericInstanceType(ToCecil(cs.GetGenericClass()));
				foreach (Type arg in cs.GetGenericArgs())
				{
					gi.GenericArguments.Add(ToCecil(arg));
				}
				return gi;
			}
			Class c = (Class)t;
			if (c.GetScope() is MSCorLib && c.NameSpace() == "System")
			{
				TypeReference prim = PrimitiveToCecil(c.Name());
				if (prim != null)
				{
					return prim;
				}
			}
			if (c is ClassDef)
			{
				TypeDefinition own = fModule.GetType(c.TypeName().Replace('+', '/'));
				if (own != null)
				{
					return own;
				}
			}
			IMetadataScope scope = ScopeToCecil(c.GetScope());
			string[] names = c.Name().Split('+');
			TypeReference result = new TypeReference(c.NameSpace(), names[0], fModule, scope, names.Length == 1 && c.isValueType());
			for (int i = 1; i < names.Length; i++)
			{
				TypeReference inner = new TypeReference("", names[i], fModule, scope, i == names.Length - 1 && c.isValueType());
				inner.DeclaringType = result;
				result = inner;
			}
			return result;
		}

		internal MethodReference ToCecil(Method m)
		{
			MethodDef md = m as MethodDef;
			if (md != null && md.fDef != null)
			{
				return md.fDef.Module == fModule ? md.fDef : fModule.ImportReference(md.fDef);
			}
			MethodRef mr = m as MethodRef;
			if (mr != null && mr.fCecil != null)
			{
				return mr.fCecil.Module == fModule ? mr.fCecil : fModule.ImportReference(mr.fCecil);
			}
			// A method made in code is rebuilt from its name, return type, parent and parameter
			// types, with only the instance flag carried over. Its generic or vararg calling
			// convention and its optional parameter types are not written, while PERWAPI writes
			// the full calling convention into the signature.
			MethodReference result = new MethodReference(m.Name(), ToCecil(m.GetRetType()), ToCecil(m.GetParentClass()));
			result.HasThis = (m.GetCallConv() & CallConv.Instance) != 0;
			foreach (Type p in m.GetParTypes())
			{
				result.Parameters.Add(new ParameterDefinition(ToCecil(p)));
			}
			return result;
		}

		internal FieldReference ToCecil(Field f)
		{
			FieldDef fd = f as FieldDef;
			if (fd != null && fd.fDef != null)
			{
				return fd.fDef.Module == fModule ? fd.fDef : fModule.ImportReference(fd.fDef);
			}
			FieldRef fr = f as FieldRef;
			if (fr != null && fr.fCecil != null)
			{
				return fr.fCecil.Module == fModule ? fr.fCecil : fModule.ImportReference(fr.fCecil);
			}
			return new FieldReference(f.Name(), ToCecil(f.GetFieldType()), ToCecil(f.GetParentClass()));
		}

		private void AddAttributes(ICustomAttributeProvider provider, ArrayList added)
		{
			foreach (CustomAttribute ca in added)
			{
				MethodReference ctor = ToCecil(ca.GetMethodType());
				byte[] val = ca.GetValue();
				provider.CustomAttributes.Add(val == null || val.Length == 0 ? new Mono.Cecil.CustomAttribute(ctor) : new Mono.Cecil.CustomAttribute(ctor, val));
			}
			added.Clear();
		}

		/// <summary>Puts the method's instructions, locals and try blocks back into its Cecil body.</summary>
		private void WriteBody(MethodDef m)
		{
			MethodBody body = m.fDef.Body;
			CILInstructions code = m.GetCodeBuffer();
			body.Variables.Clear();
			Local[] locals = m.GetLocals();
			if (locals != null)
			{
				foreach (Local l in locals)
				{
					VariableDefinition v = l.fCecil;
					if (v == null)
					{
						TypeReference lt = ToCecil(l.LocalType);
						v = new VariableDefinition(l.Pinned() ? new PinnedType(lt) : lt);
					}
					body.Variables.Add(v);
				}
			}
			body.InitLocals = m.GetInitLocalsFlag() && body.Variables.Count > 0;
			body.MaxStackSize = m.GetMaxStack();

			// first pass: an instruction for every element that is not a label, and where each label points
			ArrayList buffer = code.Buffer();
			List<Instruction> il = new List<Instruction>();
			Dictionary<CILLabel, int> labelAt = new Dictionary<CILLabel, int>();
			Dictionary<int, CILInstruction> sources = new Dictionary<int, CILInstruction>();
			foreach (CILInstruction ci in buffer)
			{
				if (ci is CILLabel)
				{
					labelAt[(CILLabel)ci] = il.Count;
					continue;
				}
				Instr instr = (Instr)ci;
				uint value = instr.GetOpcode();
				if (ci is BranchInstr && value >= 0x2B && value <= 0x37)
				{
					value += 13;
				}
				else if (ci is BranchInstr && value == 0xDE)
				{
					value = 0xDD;
				}
				Instruction ins = Instruction.Create(OpCodes.Nop);
				ins.OpCode = OpCodeFor(value);
				sources[il.Count] = ci;
				il.Add(ins);
			}
			Func<CILLabel, Instruction> target = delegate(CILLabel l)
			{
				int at;
				if (l == null || !labelAt.TryGetValue(l, out at) || at >= il.Count)
				{
					return null;
				}
				return il[at];
			};

			// second pass: operands
			for (int i = 0; i < il.Count; i++)
			{
				il[i].Operand = ToCecilOperand(sources[i], il[i].OpCode, body, target);
			}
			body.Instructions.Clear();
			foreach (Instruction ins in il)
			{
				body.Instructions.Add(ins);
			}
			body.ExceptionHandlers.Clear();
			foreach (TryBlock tb in code.TryBlocks())
			{
				IEnumerator handlers = tb.enumerateHandlerBlocks();
				while (handlers.MoveNext())
				{
					HandlerBlock h = (HandlerBlock)handlers.Current;
					ExceptionHandlerType kind = h is Catch ? ExceptionHandlerType.Catch : h is Finally ? ExceptionHandlerType.Finally
						: h is Filter ? ExceptionHandlerType.Filter : ExceptionHandlerType.Fault;
					ExceptionHandler eh = new ExceptionHandler(kind);
					eh.TryStart = target(tb.fStart);
					eh.TryEnd = target(tb.fEnd);
					eh.HandlerStart = target(h.fStart);
					eh.HandlerEnd = target(h.fEnd);
					if (h is Catch)
					{
						eh.CatchType = ToCecil(((Catch)h).fType);
					}
					if (h is Filter)
					{
						eh.FilterStart = target(((Filter)h).fFilterLabel);
					}
					body.ExceptionHandlers.Add(eh);
				}
			}
			body.OptimizeMacros();
		}

		private object ToCecilOperand(CILInstruction ci, OpCode op, MethodBody body, Func<CILLabel, Instruction> target)
		{
			if (ci is MethInstr)
			{
				return ToCecil(((MethInstr)ci).GetMethod());
			}
			if (ci is FieldInstr)
			{
				return ToCecil(((FieldInstr)ci).GetField());
			}
			if (ci is TypeInstr)
			{
				return ToCecil(((TypeInstr)ci).GetTypeArg());
			}
			if (ci is BranchInstr)
			{
				return target(((BranchInstr)ci).GetDest());
			}
			if (ci is SwitchInstr)
			{
				CILLabel[] dsts = ((SwitchInstr)ci).GetDests();
				Instruction[] targets = new Instruction[dsts.Length];
				for (int i = 0; i < dsts.Length; i++)
				{
					targets[i] = target(dsts[i]);
				}
				return targets;
			}
			if (ci is LongInstr)
			{
				return ((LongInstr)ci).GetLong();
			}
			if (ci is FloatInstr)
			{
				return ((FloatInstr)ci).GetFloat();
			}
			if (ci is DoubleInstr)
			{
				return ((DoubleInstr)ci).GetDouble();
			}
			if (ci is StringInstr)
			{
				return ((StringInstr)ci).GetString();
			}
			if (ci is OpaqueInstr)
			{
				return ((OpaqueInstr)ci).fOperand;
			}
			if (ci is IntInstr)
			{
				int val = ((IntInstr)ci).GetInt();
				switch (op.OperandType)
				{
					case OperandType.ShortInlineVar:
					case OperandType.InlineVar:
						return body.Variables[val];
					case OperandType.ShortInlineArg:
					case OperandType.InlineArg:
						if (body.Method.HasThis)
						{
							return val == 0 ? body.ThisParameter : body.Method.Parameters[val - 1];
						}
						return body.Method.Parameters[val];
					case OperandType.ShortInlineI:
						return op.Code == Code.Ldc_I4_S ? (object)(sbyte)val : (object)(byte)val;
					default:
						return val;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Reads a PE file from a stream into a PEFile.
	/// </summary>
	public class PEReader : BaseReader
	{
		public PEReader(PEFile file, Stream peStream, bool skipBody) : base(peStream)
		{
			// skipBody is ignored: the whole module, bodies included, is read through Cecil in
			// immediate mode. PERWAPI's reader leaves method bodies unread when skipBody is true.
			// Here a body is turned into instructions only when GetCodeBuffer first asks for it.
			file.Load(peStream);
		}

		/// <summary>For readers of parts of a file (method bodies, signatures).</summary>
		internal PEReader(Stream stream) : base(stream)
		{
		}
	}
}
