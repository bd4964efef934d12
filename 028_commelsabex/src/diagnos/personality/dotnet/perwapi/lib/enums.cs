using System;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{

// ====================================================================================
// The main Types memebers of the library.
// ====================================================================================

	/// <summary>
	/// Semantics for a given method
	/// </summary>
	public enum MethodType
	{
		/// <summary>
		/// Each value is a separate bit, so values can be combined with bitwise OR.
		/// </summary>
		Setter = 1,
		Getter = 2,
		Other = 4,
		AddOn = 8,
		RemoveOn = 16,
		Fire = 32
		}


	/// <summary>
	/// Native type codes used for marshalling
	/// </summary>
	internal enum NativeTypeIx
	{
		/// <summary>
		/// The numbering skips 39 and 41, which have no member.
		/// </summary>
		Void = 1,
		Boolean = 2,
		I1 = 3,
		U1 = 4,
		I2 = 5,
		U2 = 6,
		I4 = 7,
		U4 = 8,
		I8 = 9,
		U8 = 10,
		R4 = 11,
		R8 = 12,
		SysChar = 13,
		Variant = 14,
		Currency = 15,
		Ptr = 16,
		Decimal = 17,
		Date = 18,
		BStr = 19,
		LPStr = 20,
		LPWStr = 21,
		LPTStr = 22,
		FixedSysString = 23,
		ObjectRef = 24,
		IUnknown = 25,
		IDispatch = 26,
		Struct = 27,
		Intf = 28,
		SafeArray = 29,
		FixedArray = 30,
		Int = 31,
		UInt = 32,
		NestedStruct = 33,
		ByValStr = 34,
		AnsiBStr  = 35,
		TBStr  = 36,
		VariantBool  = 37,
		Func = 38,
		AsAny = 40,
		Array = 42,
		LPStruct =	43,
		CustomMarshaller = 44,
		Error = 45,
		}


	/// <summary>
	/// CIL attributes for native code blocks
	/// </summary>
	[Flags]
	public enum PInvokeAttr
	{
		ansi = 0x0002,
		unicode = 0x0004,
		/// <summary>
		/// Equals 0x0006, the ansi and unicode bits together.
		/// </summary>
		autochar = ansi | unicode,
		lasterr = 0x0040,
		winapi = 0x0100,
		cdecl	= 0x0200,
		/// <summary>
		/// Calling conventions share bits: stdcall 0x0300 is winapi 0x0100 plus cdecl 0x0200, so
		/// stdcall.HasFlag(cdecl) is true. Compare the masked value for equality instead.
		/// </summary>
		stdcall	= 0x0300,
		thiscall	= 0x0400,
		fastcall	= 0x0500,
		}


	[Flags]
	public enum ParamAttr
	{
		/// <summary>
		/// Default is zero, so HasFlag(Default) is always true. Test for it with equality.
		/// </summary>
		Default = 0x0000,
		In = 0x0001,
		Out = 0x0002,
		Opt = 0x0004,
		}

	
	/// <summary>
	/// Declarative security actions
	/// </summary>
	public enum SecurityAction
	{
		// Actions applied directly by the runtime:
		Request					= 1,
		Demand						= 2,
		Assert						= 3,
		Deny							= 4,
		PermitOnly				= 5,
		// Actions applied implicitly during the jit compile process:
		LinkDemand				= 6,
		InheritanceDemand		= 7,
		// Special verbs for co-existence with old CAS model
		RequestMinimum			= 8,
		RequestOptional			= 9,
		RequestRefuse			= 10,
		// Special verbs for pre-JIT access checks
		PreJITGrant				= 11,
		PreJITDeny				= 12,
		// Policy specification only: runtime will ignore CAS permissions
		NonCASDemand			= 13,
		NonCASLinkDemand		= 14,
		NonCASInheritanceDemand	= 15,
		}


	/// <summary>
	/// Available subsystems that execute an assembly
	/// </summary>
	public enum SubSystem
	{
		Native = 1,
		Windows_GUI = 2,
		Windows_CUI = 3,
		OS2_CUI = 5,
		POSIX_CUI = 7,
		Native_Windows = 8,
		Windows_CE_GUI = 9,
		}
	
	
	/// <summary>
	/// .NET version parameters
	/// </summary>
	public enum NetVersion
	{
		/// <summary>
		/// Everett is zero, so it is the value of any uninitialized NetVersion field.
		/// </summary>
		Everett = 0,
		Whidbey40 = 1,
		Whidbey41 = 2
		}

	/// <summary>
	/// .NET Safe array types
	/// </summary>
	public enum SafeArrayType
	{
		/// <summary>
		/// Numbers 15, 20 and 21 have no member.
		/// </summary>
		int16 = 2,
		int32 = 3,
		float32 = 4,
		float64 = 5,
		currency = 6,
		date = 7,
		bstr = 8,
		dispatch = 9,
		error = 10,
		boolean = 11,
		variant = 12,
		unknown = 13,
		Decimal = 14,
		int8 = 16,
		uint8 = 17,
		uint16 = 18,
		uint32 = 19,
		Int = 22,
		UInt = 23
		}
	
	
	public enum SpecialOp
	{
		/// <summary>
		/// These are one-byte opcode values written in decimal, unlike TypeOp, which uses hex. For
		/// example, ldstr is 114, or 0x72.
		/// </summary>
		ldc_i8 = 33,
		ldc_r4 = 34,
		ldc_r8 = 35,
		calli = 41,
		Switch = 69,
		ldstr = 114,
		}
	
	public enum TypeOp
	{
		cpobj =  0x70,
		ldobj = 0x71,
		castclass = 0x74,
		isinst = 0x75,
		unbox = 0x79,
		stobj = 0x81,
		box = 0x8c,
		newarr = 0x8d,
		ldelema = 0x8f,
		ldelem_any = 0xa3,
		stelem_any = 0xa4,
		unbox_any = 0xa5,
		refanyval = 0xc2,
		mkrefany = 0xc6,
		ldtoken = 0xd0,
		
		// NOTE: These are actually two byte opcodes
		initobj = 0xfe15,
		constrained = 0xfe16,
		sizeOf = 0xfe1c
		}
}
