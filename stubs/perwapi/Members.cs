// Replaces: the PERWAPI core's members (Member, Method, MethodDef, MethodRef, MethSig, Field, FieldDef,
// FieldRef, Local, LocalSig), outside code no registry serves. Only the members the probe builder
// calls. A MethodDef read from an assembly hands out its body as CILInstructions and keeps the edits
// (instructions, locals, try blocks, attributes) until PEFile writes the assembly.
using System;
using System.Collections;
using System.IO;
using com.melsabex.diagnos.personality.dotnet.perwapi.model;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// A method or field of a class.
	/// </summary>
	public abstract partial class Member : MethodMetaDataElement
	{
		protected string fName;
		protected Class fParent;

		protected Member(string name, Class parent)
		{
			fName = name;
			fParent = parent;
		}

		public string Name()
		{
			return fName;
		}

		public Class GetParent()
		{
			return fParent;
		}

		public Class GetParentClass()
		{
			return fParent;
		}

		/// <summary>Moves the member to another class (a call through it then goes to that class).</summary>
		public void SetParent(Class paren)
		{
			fParent = paren;
			ForgetReadReference();
		}

		/// <summary>Drops the reference this was read from, so it is written from its parts.</summary>
		internal virtual void ForgetReadReference()
		{
		}

		/// <summary>"Ns.Class.Name".</summary>
		public string QualifiedName()
		{
			return (fParent == null ? "" : fParent.TypeName() + ".") + fName;
		}
	}

	/// <summary>
	/// A method signature: calling convention, return type, parameter types.
	/// </summary>
	public class MethSig
	{
		internal string name;
		internal CallConv callConv = CallConv.Default;
		internal Type retType;
		internal Type[] parTypes = new Type[0];
		internal Type[] optParTypes;
		internal uint numPars;
		internal uint numOptPars;
		internal uint numGenPars;

		public MethSig(string nam)
		{
			name = nam;
		}
	}

	/// <summary>
	/// A method, defined here or referenced.
	/// </summary>
	public abstract class Method : Member
	{
		protected internal MethSig fSig;
		protected GenericParam[] fGenericParams = new GenericParam[0];

		protected Method(string name, Class parent, MethSig sig) : base(name, parent)
		{
			fSig = sig;
			fSig.name = name;
		}

		public Type GetRetType()
		{
			return fSig.retType;
		}

		public Type[] GetParTypes()
		{
			return fSig.parTypes;
		}

		public void AddCallConv(CallConv cconv)
		{
			fSig.callConv |= cconv;
		}

		public CallConv GetCallConv()
		{
			return fSig.callConv;
		}

		public void SetGenericParams(GenericParam[] pars)
		{
			fGenericParams = pars;
		}

		public GenericParam GetGenericParam(int index)
		{
			return index < fGenericParams.Length ? fGenericParams[index] : null;
		}

		/// <summary>Writes the method's signature blob (calling convention, counts, return and parameter types).</summary>
		public void TypeSig(MemoryStream str)
		{
			str.WriteByte((byte)fSig.callConv);
			if ((fSig.callConv & CallConv.Generic) != 0)
			{
				SigWriter.WriteCompressedNum(str, (uint)fGenericParams.Length);
			}
			SigWriter.WriteCompressedNum(str, (uint)fSig.parTypes.Length);
			SigWriter.WriteType(str, fSig.retType);
			foreach (Type t in fSig.parTypes)
			{
				SigWriter.WriteType(str, t);
			}
		}

		/// <summary>The method's name with its parent, for messages.</summary>
		public string NameString()
		{
			return (fParent == null ? "" : fParent.TypeName() + "::") + fName;
		}

		public override string ToString()
		{
			return NameString();
		}
	}

	/// <summary>
	/// A method of another class, made by ClassRef.AddMethod or read from an instruction.
	/// </summary>
	public partial class MethodRef : Method
	{
		/// <summary>The Mono.Cecil reference this was read from, null for references made here.</summary>
		internal Mono.Cecil.MethodReference fCecil;

		internal override void ForgetReadReference()
		{
			fCecil = null;
		}

		internal override uint TableId()
		{
			return (uint)MDTable.MemberRef;
		}

		internal MethodRef(Class parent, string name, Type retType, Type[] pars) : base(name, parent, new MethSig(name))
		{
			fSig.retType = retType;
			fSig.parTypes = pars;
			fSig.numPars = (uint)pars.Length;
		}

		/// <summary>Gives the method numPars method generic parameters, if it has none yet.</summary>
		public void MakeGenericPars(uint numPars)
		{
			if (fGenericParams.Length == 0 && numPars > 0)
			{
				fGenericParams = new GenericParam[numPars];
				for (int i = 0; i < numPars; i++)
				{
					fGenericParams[i] = new GenericParam(null, this, i);
				}
			}
		}
	}

	/// <summary>
	/// A method defined in the assembly being instrumented.
	/// </summary>
	public partial class MethodDef : Method, IBackendMethod
	{
		internal readonly PEFile fFile;
		internal readonly Mono.Cecil.MethodDefinition fDef;
		private readonly ushort fFlags;
		private CILInstructions fCode;
		private ArrayList fLocals;
		private bool fInitLocals;
		private int fMaxStack;
		internal readonly ArrayList fAddedAttributes = new ArrayList();

		internal MethodDef(ClassDef parent, MethSig sig, ushort flags) : base(sig.name, parent, sig)
		{
			fFlags = flags;
		}

		internal MethodDef(PEFile file, ClassDef parent, Mono.Cecil.MethodDefinition def, MethSig sig) : base(def.Name, parent, sig)
		{
			fFile = file;
			fDef = def;
			fFlags = (ushort)def.Attributes;
			if (def.HasBody)
			{
				fInitLocals = def.Body.InitLocals;
				fMaxStack = def.Body.MaxStackSize;
			}
		}

		public bool IsStatic()
		{
			return (fFlags & (ushort)MethAttr.Static) != 0;
		}

		public bool IsAbstract()
		{
			return (fFlags & (ushort)MethAttr.Abstract) != 0;
		}

		/// <summary>Whether the body is CIL (not native, runtime-provided or an internal call).</summary>
		public bool IsCIL()
		{
			if (fDef == null)
			{
				return (fImplFlags & (ushort)ImplAttr.Runtime) == (ushort)ImplAttr.IL && (fImplFlags & (ushort)(ImplAttr.InternalCall | ImplAttr.Unmanaged)) == 0;
			}
			return fDef.IsIL && !fDef.IsInternalCall && !fDef.IsPInvokeImpl;
		}

		public bool HasEntryPoint()
		{
			return fDef != null && fDef.Module.EntryPoint == fDef;
		}

		public virtual bool HasInstructions()
		{
			return fDef == null ? fCode != null : fDef.HasBody;
		}

		/// <summary>The body, read from the assembly on the first call.</summary>
		public Instructions GetInstructions()
		{
			return GetCodeBuffer();
		}

		public CILInstructions GetCodeBuffer()
		{
			if (fCode == null && fDef != null && fDef.HasBody)
			{
				fCode = fFile.ReadBody(this);
			}
			return fCode;
		}

		/// <summary>Starts an empty body (for a reader that fills it).</summary>
		public CILInstructions CreateCodeBuffer()
		{
			fCode = new CILInstructions(this);
			return fCode;
		}

		/// <summary>Whether the body was handed out (and so may have been changed).</summary>
		internal bool BodyTouched()
		{
			return fCode != null;
		}

		public int GetMaxStack()
		{
			return fMaxStack;
		}

		public void SetMaxStack(int maxStack)
		{
			fMaxStack = maxStack;
		}

		public bool GetInitLocalsFlag()
		{
			return fInitLocals;
		}

		public void SetInitLocalsFlag(bool initLocals)
		{
			fInitLocals = initLocals;
		}

		/// <summary>The locals, or null when the method has none.</summary>
		public Local[] GetLocals()
		{
			return fLocals == null ? null : (Local[])fLocals.ToArray(typeof(Local));
		}

		public void AddLocals(Local[] locals, bool initLocals)
		{
			foreach (Local l in locals)
			{
				AddLocal(l);
			}
			fInitLocals = initLocals;
		}

		/// <summary>Adds a local at the next index; a method given a new local zeroes its locals.</summary>
		public void AddLocal(Local local)
		{
			if (local.fCecil == null && fCode == null && fDef != null && fDef.HasBody)
			{
				GetCodeBuffer(); // the method's own locals are read first and keep their indexes
			}
			if (fLocals == null)
			{
				fLocals = new ArrayList();
			}
			local.SetIndex(fLocals.Count);
			fLocals.Add(local);
			if (local.fCecil == null)
			{
				fInitLocals = true;
			}
		}

		public void AddLocal_Optimized(Local local)
		{
			AddLocal(local);
		}

		public CustomAttribute[] GetCustomAttributes()
		{
			return fFile == null ? (CustomAttribute[])fAddedAttributes.ToArray(typeof(CustomAttribute)) : fFile.GetCustomAttributes(fDef, fAddedAttributes);
		}

		public void AddCustomAttribute(Method ctorMeth, byte[] val)
		{
			fAddedAttributes.Add(new CustomAttribute(ctorMeth, val));
		}

		public override uint Token()
		{
			return fDef != null ? fDef.MetadataToken.ToUInt32() : base.Token();
		}

		internal override uint TableId()
		{
			return (uint)MDTable.Method;
		}
	}

	/// <summary>
	/// A field, defined here or referenced.
	/// </summary>
	public abstract class Field : Member
	{
		/// <summary>The first byte of a field signature.</summary>
		internal const byte FieldTag = 0x06;
		protected Type fType;

		protected Field(string name, Type fType, Class parent) : base(name, parent)
		{
			this.fType = fType;
		}

		public Type GetFieldType()
		{
			return fType;
		}
	}

	/// <summary>
	/// A field of another class.
	/// </summary>
	public partial class FieldRef : Field
	{
		internal Mono.Cecil.FieldReference fCecil;

		internal override void ForgetReadReference()
		{
			fCecil = null;
		}

		internal FieldRef(Class parent, string name, Type fType) : base(name, fType, parent)
		{
		}

		internal override uint TableId()
		{
			return (uint)MDTable.MemberRef;
		}
	}

	/// <summary>
	/// A field defined in the assembly being instrumented.
	/// </summary>
	public partial class FieldDef : Field
	{
		internal Mono.Cecil.FieldDefinition fDef;

		internal FieldDef(string name, Type fType, Class parent) : base(name, fType, parent)
		{
		}

		internal override uint TableId()
		{
			return (uint)MDTable.Field;
		}
	}

	/// <summary>
	/// A local variable of a method body; its index is given when it is added to the method.
	/// </summary>
	public class Local
	{
		private readonly string fName;
		private readonly Type fType;
		private readonly bool fPinned;
		private int fIndex = -1;
		/// <summary>The variable this was read from, null for locals added here.</summary>
		internal Mono.Cecil.Cil.VariableDefinition fCecil;

		public Local(string name, Type type) : this(name, type, false)
		{
		}

		public Local(string name, Type type, bool pinned)
		{
			fName = name;
			fType = type;
			fPinned = pinned;
		}

		public Type LocalType
		{
			get { return fType; }
		}

		public bool Pinned()
		{
			return fPinned;
		}

		public string Name()
		{
			return fName;
		}

		public int GetIndex()
		{
			return fIndex;
		}

		internal void SetIndex(int index)
		{
			fIndex = index;
		}
	}
}
