// Replaces: the PERWAPI core's metadata and type model (MetaDataElement, ResolutionScope, AssemblyRef,
// MSCorLib, ModuleRef, Type, PrimitiveType, Class, ClassDesc, ClassRef, ClassDef, NestedClassDef,
// ClassSpec, GenericParam, ZeroBasedArray, ManagedPointer, UnmanagedPointer, CustomAttribute), outside
// code no registry serves. Only the members the probe builder calls; types read from an assembly keep
// the Mono.Cecil reference they came from, which PEFile uses when it writes the assembly back.
using System;
using System.Collections;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using DotNetClassName = com.melsabex.util.classfile.dotnet.ClassName;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// Anything that has a row in a metadata table.
	/// </summary>
	public abstract class MetaDataElement
	{
		/// <summary>The token (or row) given to this element by the emitter, 0 when it has none.</summary>
		internal uint Row;
		internal bool unresolved = false;

		internal virtual void Resolve(PEReader buff)
		{
		}

		/// <summary>The metadata token: Row when it holds a whole token (given by an emitter), else
		/// Row in the element's own table.</summary>
		public virtual uint Token()
		{
			return (Row & 0xFF000000) != 0 ? Row : (TableId() << 24) | Row;
		}

		/// <summary>The metadata table of this kind of element.</summary>
		internal virtual uint TableId()
		{
			return 0;
		}
	}

	/// <summary>
	/// Where a referenced class lives: an assembly or a module.
	/// </summary>
	public abstract class ResolutionScope : MetaDataElement
	{
		protected readonly string fName;
		private readonly ArrayList fClasses = new ArrayList();

		protected ResolutionScope(string name)
		{
			fName = name;
		}

		public string Name()
		{
			return fName;
		}

		/// <summary>The class of that namespace and name added to this scope, or null.</summary>
		public virtual ClassRef GetClass(string nsName, string name)
		{
			return FindClass(nsName, name);
		}

		private ClassRef FindClass(string nsName, string name)
		{
			lock (fClasses)
			{
				foreach (ClassRef c in fClasses)
				{
					if (c.Name() == name && c.NameSpace() == nsName)
					{
						return c;
					}
				}
			}
			return null;
		}

		public ClassRef AddClass(string nsName, string name)
		{
			lock (fClasses)
			{
				ClassRef c = FindClass(nsName, name);
				if (c == null)
				{
					c = new ClassRef(this, nsName, name);
					fClasses.Add(c);
				}
				return c;
			}
		}

		public void AddClass(ClassRef newClass)
		{
			lock (fClasses)
			{
				if (!fClasses.Contains(newClass))
				{
					fClasses.Add(newClass);
				}
			}
		}
	}

	/// <summary>
	/// A reference to another assembly, with its version and public key token.
	/// </summary>
	public partial class AssemblyRef : ResolutionScope
	{
		private int fMajor, fMinor, fBuild, fRevision;
		private byte[] fKeyToken;

		public AssemblyRef(string name) : base(name)
		{
		}

		public void AddVersionInfo(int majVer, int minVer, int bldNo, int revNo)
		{
			fMajor = majVer;
			fMinor = minVer;
			fBuild = bldNo;
			fRevision = revNo;
		}

		public void AddKeyToken(byte[] key)
		{
			fKeyToken = key;
		}

		public byte[] GetKey()
		{
			return fKeyToken;
		}

		public int MajorVersion()
		{
			return fMajor;
		}

		public int MinorVersion()
		{
			return fMinor;
		}

		public int BuildNumber()
		{
			return fBuild;
		}

		public int RevisionNumber()
		{
			return fRevision;
		}

		/// <summary>Whether the version was set.</summary>
		internal bool HasVersion()
		{
			return (fMajor | fMinor | fBuild | fRevision) != 0;
		}
	}

	/// <summary>
	/// The system library; its classes are made on first request, so a lookup never fails. Written
	/// out it stands for the core library that the instrumented module itself references.
	/// </summary>
	public class MSCorLib : AssemblyRef
	{
		public static readonly MSCorLib mscorlib = new MSCorLib();

		private MSCorLib() : base("mscorlib")
		{
		}

		public override ClassRef GetClass(string nsName, string name)
		{
			lock (this)
			{
				return FaultInClass(nsName, name);
			}
		}

		private ClassRef FaultInClass(string nsName, string name)
		{
			ClassRef c = base.GetClass(nsName, name);
			if (c == null)
			{
				PrimitiveType prim = nsName == "System" ? PrimitiveType.FromName(name) : null;
				if (prim != null)
				{
					c = new SystemClass(this, prim);
					AddClass(c);
				}
				else
				{
					c = AddClass(nsName, name);
				}
			}
			return c;
		}
	}

	/// <summary>
	/// A reference to another module of the same assembly.
	/// </summary>
	public partial class ModuleRef : ResolutionScope
	{
		public ModuleRef(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// Any type a signature or an instruction can name.
	/// </summary>
	public abstract class Type : MethodMetaDataElement
	{
		/// <summary>The element type byte (ECMA-335 II.23.1.16) that starts this type's signature.</summary>
		protected byte fTypeIndex;
		/// <summary>The Mono.Cecil reference this type was read from, null for types made here.</summary>
		internal Mono.Cecil.TypeReference fCecil;

		protected Type(byte typeIndex)
		{
			fTypeIndex = typeIndex;
		}

		public virtual byte GetTypeIndex()
		{
			return fTypeIndex;
		}

		/// <summary>The project's name for this type.</summary>
		public abstract IClassName GetClassName();

		/// <summary>The namespace-qualified name of this type.</summary>
		public virtual string TypeName()
		{
			return GetClassName().getPackageAndNameString();
		}
	}

	/// <summary>
	/// The built-in types of the runtime.
	/// </summary>
	public class PrimitiveType : Type
	{
		private readonly string fName;
		private readonly bool fIsValue;

		public static readonly PrimitiveType Void = new PrimitiveType(0x01, "Void", false);
		public static readonly PrimitiveType Boolean = new PrimitiveType(0x02, "Boolean", true);
		public static readonly PrimitiveType Char = new PrimitiveType(0x03, "Char", true);
		public static readonly PrimitiveType Int8 = new PrimitiveType(0x04, "SByte", true);
		public static readonly PrimitiveType UInt8 = new PrimitiveType(0x05, "Byte", true);
		public static readonly PrimitiveType Int16 = new PrimitiveType(0x06, "Int16", true);
		public static readonly PrimitiveType UInt16 = new PrimitiveType(0x07, "UInt16", true);
		public static readonly PrimitiveType Int32 = new PrimitiveType(0x08, "Int32", true);
		public static readonly PrimitiveType UInt32 = new PrimitiveType(0x09, "UInt32", true);
		public static readonly PrimitiveType Int64 = new PrimitiveType(0x0A, "Int64", true);
		public static readonly PrimitiveType UInt64 = new PrimitiveType(0x0B, "UInt64", true);
		public static readonly PrimitiveType Float32 = new PrimitiveType(0x0C, "Single", true);
		public static readonly PrimitiveType Float64 = new PrimitiveType(0x0D, "Double", true);
		public static readonly PrimitiveType String = new PrimitiveType(0x0E, "String", false);
		public static readonly PrimitiveType TypedRef = new PrimitiveType(0x16, "TypedReference", true);
		public static readonly PrimitiveType IntPtr = new PrimitiveType(0x18, "IntPtr", true);
		public static readonly PrimitiveType UIntPtr = new PrimitiveType(0x19, "UIntPtr", true);
		public static readonly PrimitiveType Object = new PrimitiveType(0x1C, "Object", false);

		/// <summary>Indexed by element type, for the codes 0x00 to 0x0E (0x00 has no type).</summary>
		internal static readonly PrimitiveType[] primitives = { null, Void, Boolean, Char, Int8, UInt8, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float32, Float64, String };
		private static readonly PrimitiveType[] sAll = { Void, Boolean, Char, Int8, UInt8, Int16, UInt16, Int32, UInt32, Int64, UInt64, Float32, Float64, String, TypedRef, IntPtr, UIntPtr, Object };

		private PrimitiveType(byte typeIndex, string name, bool isValue) : base(typeIndex)
		{
			fName = name;
			fIsValue = isValue;
		}

		/// <summary>The System name of the type, e.g. "Int32".</summary>
		public string GetName()
		{
			return fName;
		}

		public override IClassName GetClassName()
		{
			return DotNetClassName.getStandardClassName(AssemblyName.getAssemblyNameFromSimpleName(MSCorLib.mscorlib.Name()), "System", fName);
		}

		/// <summary>The primitive with that System name, or null.</summary>
		internal static PrimitiveType FromName(string name)
		{
			foreach (PrimitiveType p in sAll)
			{
				if (p.fName == name)
				{
					return p;
				}
			}
			return null;
		}

		internal bool IsValue()
		{
			return fIsValue;
		}
	}

	/// <summary>
	/// A class, value type or interface.
	/// </summary>
	public abstract class Class : Type
	{
		protected string fNameSpace;
		protected string fName;
		protected GenericParam[] fGenericParams = new GenericParam[0];

		protected Class(string nsName, string name) : base(0x12)
		{
			fNameSpace = nsName == null ? "" : nsName;
			fName = name;
		}

		public virtual string Name()
		{
			return fName;
		}

		public virtual string NameSpace()
		{
			return fNameSpace;
		}

		/// <summary>The namespace-qualified name ("Ns.Name", or "Name" without a namespace).</summary>
		public override string TypeName()
		{
			return fNameSpace.Length == 0 ? Name() : fNameSpace + "." + Name();
		}

		/// <summary>The assembly-qualified name, "[Assembly]Ns.Name".</summary>
		public string ClassName()
		{
			return GetClassName().getContainerAndPackageAndNameString();
		}

		public void MakeValueClass()
		{
			fTypeIndex = 0x11;
		}

		public bool isValueType()
		{
			return fTypeIndex == 0x11;
		}

		public virtual bool isDef()
		{
			return false;
		}

		public abstract ResolutionScope GetScope();

		public override IClassName GetClassName()
		{
			ResolutionScope scope = GetScope();
			IContainerName container = scope == null ? null : AssemblyName.getAssemblyNameFromSimpleName(scope.Name());
			return DotNetClassName.getStandardClassName(container, fNameSpace, Name());
		}

		public void SetGenericParams(GenericParam[] pars)
		{
			fGenericParams = pars;
		}

		/// <summary>Sets the generic parameter at index, growing the list as needed.</summary>
		public void SetGenericParam(GenericParam par, int index)
		{
			if (index >= fGenericParams.Length)
			{
				GenericParam[] grown = new GenericParam[index + 1];
				Array.Copy(fGenericParams, grown, fGenericParams.Length);
				fGenericParams = grown;
			}
			fGenericParams[index] = par;
		}

		public GenericParam GetGenPar(uint index)
		{
			return index < fGenericParams.Length ? fGenericParams[index] : null;
		}

		public override string ToString()
		{
			return TypeName();
		}
	}

	/// <summary>
	/// A class described by name (defined here or referenced), as opposed to a constructed one.
	/// </summary>
	public abstract partial class ClassDesc : Class
	{
		protected ClassDesc(string nsName, string name) : base(nsName, name)
		{
		}
	}

	/// <summary>
	/// A class of another assembly or module.
	/// </summary>
	public partial class ClassRef : ClassDesc
	{
		private readonly ResolutionScope fScope;
		private readonly ArrayList fMethods = new ArrayList();
		private readonly ArrayList fFields = new ArrayList();

		public ClassRef(ResolutionScope scope, string nsName, string name) : base(nsName, name)
		{
			fScope = scope;
		}

		internal override uint TableId()
		{
			return (uint)MDTable.TypeRef;
		}

		public override ResolutionScope GetScope()
		{
			return fScope;
		}

		/// <summary>Adds a method reference; its calling convention starts as Default (static).</summary>
		public MethodRef AddMethod(string name, Type retType, Type[] pars)
		{
			MethodRef m = new MethodRef(this, name, retType, pars);
			lock (fMethods)
			{
				fMethods.Add(m);
			}
			return m;
		}

		/// <summary>The method added with that name and exactly those parameter types, or null.</summary>
		public MethodRef GetMethod(string name, Type[] parTypes)
		{
			lock (fMethods)
			{
				foreach (MethodRef m in fMethods)
				{
					if (m.Name() == name && SameTypes(m.GetParTypes(), parTypes))
					{
						return m;
					}
				}
			}
			return null;
		}

		public FieldRef AddField(string name, Type fType)
		{
			FieldRef f = new FieldRef(this, name, fType);
			lock (fFields)
			{
				fFields.Add(f);
			}
			return f;
		}

		public FieldRef GetField(string name)
		{
			lock (fFields)
			{
				foreach (FieldRef f in fFields)
				{
					if (f.Name() == name)
					{
						return f;
					}
				}
			}
			return null;
		}

		private static bool SameTypes(Type[] a, Type[] b)
		{
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i] && !(a[i] is Class && b[i] is Class && ((Class)a[i]).TypeName() == ((Class)b[i]).TypeName()))
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// A built-in type of the system library named as a class ("System.Int32"); signatures write it
	/// as its primitive element type.
	/// </summary>
	public class SystemClass : ClassRef
	{
		internal readonly PrimitiveType fPrimitive;

		internal SystemClass(ResolutionScope scope, PrimitiveType prim) : base(scope, "System", prim.GetName())
		{
			fPrimitive = prim;
			if (prim.IsValue())
			{
				MakeValueClass();
			}
		}
	}

	/// <summary>
	/// A class defined in the assembly being read; backed by its Mono.Cecil definition when it was
	/// read from a file.
	/// </summary>
	public partial class ClassDef : ClassDesc
	{
		private readonly ResolutionScope fScope;
		internal readonly PEFile fFile;
		internal readonly Mono.Cecil.TypeDefinition fDef;
		private MethodDef[] fMethods;
		private TypeAttr fAttributes;
		private Class fSuperType;
		private bool fSuperTypeChanged;
		internal readonly ArrayList fAddedAttributes = new ArrayList();

		internal ClassDef(ResolutionScope scope, string nsName, string name) : base(nsName, name)
		{
			fScope = scope;
		}

		internal ClassDef(PEFile file, ResolutionScope scope, Mono.Cecil.TypeDefinition def) : base(def.IsNested ? "" : def.Namespace, def.Name)
		{
			fScope = scope;
			fFile = file;
			fDef = def;
			fCecil = def;
			fAttributes = (TypeAttr)def.Attributes;
			// a value class is one that derives directly from System.ValueType (what ModeledClass checks)
			if (def.FullName == "System.ValueType" || (def.BaseType != null && def.BaseType.FullName == "System.ValueType"))
			{
				MakeValueClass();
			}
		}

		public override ResolutionScope GetScope()
		{
			return fScope;
		}

		public override bool isDef()
		{
			return true;
		}

		public TypeAttr GetAttributes()
		{
			return fAttributes;
		}

		/// <summary>The direct base class, null for interfaces and &lt;Module&gt;; a new one is written
		/// back with the assembly.</summary>
		public Class SuperType
		{
			get
			{
				if (fSuperType == null && fDef != null && fDef.BaseType != null)
				{
					// System.Object reads as a primitive type; as a base type it is mscorlib's class
					fSuperType = fFile.FromCecil(fDef.BaseType) as Class ?? MSCorLib.mscorlib.GetClass(fDef.BaseType.Namespace, fDef.BaseType.Name);
				}
				return fSuperType;
			}
			set
			{
				fSuperType = value;
				fSuperTypeChanged = true;
			}
		}

		internal bool SuperTypeChanged()
		{
			return fSuperTypeChanged;
		}

		public MethodDef[] GetMethods()
		{
			if (fMethods == null)
			{
				ArrayList list = new ArrayList();
				if (fDef != null)
				{
					foreach (Mono.Cecil.MethodDefinition md in fDef.Methods)
					{
						list.Add(fFile.GetMethodDef(md));
					}
				}
				fMethods = (MethodDef[])list.ToArray(typeof(MethodDef));
			}
			return fMethods;
		}

		public Class[] GetInterfaces()
		{
			ArrayList list = new ArrayList();
			if (fDef != null)
			{
				foreach (Mono.Cecil.InterfaceImplementation i in fDef.Interfaces)
				{
					list.Add(fFile.FromCecil(i.InterfaceType));
				}
			}
			return (Class[])list.ToArray(typeof(Class));
		}

		public CustomAttribute[] GetCustomAttributes()
		{
			return fFile == null ? (CustomAttribute[])fAddedAttributes.ToArray(typeof(CustomAttribute)) : fFile.GetCustomAttributes(fDef, fAddedAttributes);
		}

		/// <summary>Adds an attribute made by that constructor with that value blob.</summary>
		public void AddCustomAttribute(Method ctorMeth, byte[] val)
		{
			fAddedAttributes.Add(new CustomAttribute(ctorMeth, val));
		}

		/// <summary>This class made nested in parent, keeping its name and scope.</summary>
		public NestedClassDef MakeNestedClass(ClassDef parent)
		{
			NestedClassDef nested = new NestedClassDef(fScope, parent, fNameSpace, fName);
			nested.Row = Row;
			nested.fAttributes = fAttributes;
			nested.fTypeIndex = fTypeIndex;
			return nested;
		}

		public override uint Token()
		{
			return fDef != null ? fDef.MetadataToken.ToUInt32() : base.Token();
		}

		internal override uint TableId()
		{
			return (uint)MDTable.TypeDef;
		}
	}

	/// <summary>
	/// A class defined inside another; its name is "Outer+Inner" in the namespace of the outermost.
	/// </summary>
	public class NestedClassDef : ClassDef
	{
		private readonly ClassDef fParent;

		internal NestedClassDef(ResolutionScope scope, ClassDef parent, string nsName, string name) : base(scope, nsName, name)
		{
			fParent = parent;
		}

		internal NestedClassDef(PEFile file, ResolutionScope scope, ClassDef parent, Mono.Cecil.TypeDefinition def) : base(file, scope, def)
		{
			fParent = parent;
		}

		public ClassDef GetParentClass()
		{
			return fParent;
		}

		public override string NameSpace()
		{
			return fParent.NameSpace();
		}

		public override string TypeName()
		{
			return fParent.TypeName() + "+" + fName;
		}

		public override IClassName GetClassName()
		{
			ResolutionScope scope = GetScope();
			IContainerName container = scope == null ? null : AssemblyName.getAssemblyNameFromSimpleName(scope.Name());
			string outer = fParent.TypeName();
			string ns = fParent.NameSpace();
			string relative = ns.Length == 0 ? outer : outer.Substring(ns.Length + 1);
			return DotNetClassName.getStandardClassName(container, ns, relative + "+" + fName);
		}
	}

	/// <summary>
	/// A generic class with its type arguments.
	/// </summary>
	public class ClassSpec : ConstructedTypeSpec
	{
		private readonly Class fGenClass;
		private readonly Type[] fGenericArgs;

		public ClassSpec(Class genClass, Type[] args) : base(genClass.NameSpace(), genClass.Name())
		{
			fGenClass = genClass;
			fGenericArgs = args;
		}

		public Class GetGenericClass()
		{
			return fGenClass;
		}

		public Type[] GetGenericArgs()
		{
			return fGenericArgs;
		}

		public override ResolutionScope GetScope()
		{
			return fGenClass.GetScope();
		}

		public override IClassName GetClassName()
		{
			return fGenClass.GetClassName();
		}
	}

	/// <summary>
	/// A generic parameter of a class or of a method, by its position.
	/// </summary>
	public partial class GenericParam : Type
	{
		private readonly string fName;
		private readonly object fParent;
		private readonly int fIndex;

		public GenericParam(string name, Class parent, int index) : base(0x13)
		{
			fName = name;
			fParent = parent;
			fIndex = index;
		}

		public GenericParam(string name, Method parent, int index) : base(0x1E)
		{
			fName = name;
			fParent = parent;
			fIndex = index;
		}

		public int Index()
		{
			return fIndex;
		}

		public bool IsMethodParam()
		{
			return fTypeIndex == 0x1E;
		}

		public override IClassName GetClassName()
		{
			return IsMethodParam() ? GenericClassName.getGenericMethodParameter(fIndex) : GenericClassName.getGenericTypeParameter(fIndex);
		}
	}

	/// <summary>
	/// A single-dimensional array with lower bound 0.
	/// </summary>
	public class ZeroBasedArray : Type
	{
		internal readonly Type fElemType;

		public ZeroBasedArray(Type elementType) : base(0x1D)
		{
			fElemType = elementType;
		}

		public Type ElemType()
		{
			return fElemType;
		}

		public override IClassName GetClassName()
		{
			return ArrayClassName.getArrayClassName(fElemType.GetClassName(), 1, null, null);
		}
	}

	/// <summary>
	/// A managed (by-reference) pointer, "T&amp;".
	/// </summary>
	public class ManagedPointer : Type
	{
		internal readonly Type fBaseType;

		public ManagedPointer(Type baseType) : base(0x10)
		{
			fBaseType = baseType;
		}

		public Type GetBaseType()
		{
			return fBaseType;
		}

		public override IClassName GetClassName()
		{
			return ModifiedClassName.getReferenceType(fBaseType.GetClassName());
		}
	}

	/// <summary>
	/// An unmanaged pointer, "T*".
	/// </summary>
	public class UnmanagedPointer : Type
	{
		internal readonly Type fBaseType;

		public UnmanagedPointer(Type baseType) : base(0x0F)
		{
			fBaseType = baseType;
		}

		public override IClassName GetClassName()
		{
			return ModifiedClassName.getPointerType(fBaseType.GetClassName());
		}
	}

	/// <summary>
	/// A type of the assembly that this model does not describe further (function pointers,
	/// modified or multi-dimensional types); it is written back as it was read.
	/// </summary>
	internal class OpaqueType : Type
	{
		internal OpaqueType(Mono.Cecil.TypeReference cecil) : base((byte)cecil.MetadataType)
		{
			fCecil = cecil;
		}

		public override IClassName GetClassName()
		{
			return DotNetClassName.getClassName(NameOf(fCecil));
		}

		/// <summary>
		/// The type's name as the project's parser reads it: Cecil names a dimension of a
		/// multi-dimensional array "lo..." when only its lower bound is known, which the parser does not
		/// read; such a dimension is named empty, one with both bounds "lo...hi".
		/// </summary>
		private static string NameOf(Mono.Cecil.TypeReference t)
		{
			Mono.Cecil.ArrayType array = t as Mono.Cecil.ArrayType;
			if (array == null)
			{
				return t.FullName.Replace('/', '+');
			}
			string[] dimensions = new string[array.Rank];
			for (int i = 0; i < dimensions.Length; i++)
			{
				dimensions[i] = array.Dimensions[i].UpperBound.HasValue ? array.Dimensions[i].ToString() : "";
			}
			return NameOf(array.ElementType) + "[" + string.Join(",", dimensions) + "]";
		}
	}

	/// <summary>
	/// A custom attribute: the constructor that makes it and its value blob.
	/// </summary>
	public class CustomAttribute : MetaDataElement
	{
		private readonly Method fType;
		private readonly byte[] fValue;
		private MetaDataElement fParent;

		public CustomAttribute(MetaDataElement paren, Method constrType, byte[] val) : this(constrType, val)
		{
			fParent = paren;
		}

		public CustomAttribute(Method constrType, byte[] val)
		{
			fType = constrType;
			fValue = val;
		}

		/// <summary>The attribute's constructor; its parent class is the attribute class.</summary>
		public Method GetMethodType()
		{
			return fType;
		}

		public byte[] GetValue()
		{
			return fValue;
		}
	}
}
