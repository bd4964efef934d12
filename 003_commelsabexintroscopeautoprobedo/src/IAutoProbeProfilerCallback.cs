/*
 * Declares a COM interface over IUnknown whose methods read and extend a loaded module's CLR
 * metadata, and a ComImport class through which COM creates the native object behind it. Nearly
 * every call takes a module ID plus a metadata token, table number or heap index. Text comes back
 * in caller-sized buffers with a size reported separately. Arrays travel either as SAFEARRAYs or
 * as raw C arrays with an explicit length. The add methods return a new index or row together with
 * a change flag. setProfiler, setMetaDataIntfs and shutdown take no module ID and act on the
 * native object as a whole.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using com.melsabex.introscope.agent.trace;
using System.Runtime.CompilerServices;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>
	/// The interface derives only from IUnknown, so COM dispatches by vtable slot in declaration
	/// order; inserting, removing or reordering members shifts every later slot and routes calls to
	/// the wrong native method.
	/// </summary>
	[ComImport]
	[Guid("65A1173F-AA92-4342-96D0-49608BD79B93")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeLibType(TypeLibTypeFlags.FLicensed)]
	public interface IAutoProbeProfilerCallback
	{
		/// <summary>
		/// IntPtr crosses unchanged, so marshaling takes no COM reference on this pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void setProfiler(IntPtr profilerObject);
		/// <summary>
		/// isVersion2 has no MarshalAs, so in a COM interface it travels as a 2-byte VARIANT_BOOL,
		/// unlike the explicit 4-byte BOOL results further down.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void setMetaDataIntfs(IntPtr metaDataImportObject, IntPtr metaDataTablesObject, IntPtr metaDataAssemblyImportObject, IntPtr metaDataEmitObject, IntPtr metaDataAssemblyEmitObject, bool isVersion2);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void shutdown();
		/// <summary>
		/// Buffer pattern shared by the name and string getters: the StringBuilder goes out as a
		/// UTF-16 LPWStr buffer and is copied back. Its capacity must be at least bufferSize,
		/// because the marshaled buffer is sized from the capacity, not from bufferSize. actualSize
		/// returns the size the native side reports, so a caller that passes 256 can check whether
		/// a larger value came back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getAssemblyName(System.IntPtr moduleID, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder assemblyName, uint bufferSize, out uint actualSize);
		/// <summary>
		/// Class tokens follow ECMA-335: the high byte is the table (0x02 TypeDef, 0x01 TypeRef)
		/// and the low three bytes the 1-based row, so 0x02000003 is TypeDef row 3.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getClassName(System.IntPtr moduleID, uint classToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder className, uint bufferSize, out uint actualSize);
		/// <summary>
		/// Method tokens use table 0x06, so 0x06000001 is the first MethodDef row.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getMethodName(System.IntPtr moduleID, uint methodToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder methodName, uint bufferSize, out uint actualSize);
		/// <summary>
		/// ref byte[] has no MarshalAs, so COM interop passes it as a SAFEARRAY by reference and
		/// the native side may replace the array. bufferSize and actualSize follow the string
		/// getters' pattern.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getMethodSignature(System.IntPtr moduleID, uint methodToken, ref byte[] result, uint bufferSize, out uint actualSize);
		/// <summary>
		/// No capacity is sent here; neededBytesSize is the only count. Signed bytes match the IL
		/// buffers of IAutoProbeBridge.transformMethod.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getMoreMethodBytes(System.IntPtr moduleID, uint methodToken, uint neededBytesSize, ref sbyte[] result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getMethodFlags(System.IntPtr moduleID, uint methodToken, out uint result);
		/// <summary>
		/// Same buffer pattern as getAssemblyName, but keyed by a class token within the module.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getAssemblyNameFromClass(IntPtr moduleID, uint classToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder assemblyName, uint bufferSize, out uint actualSize);
		/// <summary>
		/// The plain string arguments go in as BSTRs, the COM-interface default. The result is an
		/// explicit 4-byte Win32 BOOL, so the native side must write that width.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void implementsInterface(IntPtr moduleID, uint classToken, string assemblyName, string interfaceName, [MarshalAs(UnmanagedType.Bool)] out bool result);
		/// <summary>
		/// Class and method attribute checks share one shape and differ only in the token kind they
		/// take.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void hasClassAttribute(IntPtr moduleID, uint classToken, string attributeName, [MarshalAs(UnmanagedType.Bool)] out bool result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void hasMethodAttribute(IntPtr moduleID, uint methodToken, string attributeName, [MarshalAs(UnmanagedType.Bool)] out bool result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getUserString(IntPtr moduleID, uint stringIx, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder userString, uint bufferSize, out uint actualSize);
		/// <summary>
		/// Namespace and type name travel together in one string rather than as two arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void findTypeDefTokenByName(IntPtr moduleID, String namespaceQualifiedName, out uint result);
		/// <summary>
		/// These take a row index, not a full token, so the table is fixed by the method rather
		/// than passed in.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getTypeTokenForMethod(IntPtr moduleID, uint rowIx, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getTypeTokenForField(IntPtr moduleID, uint rowIx, out uint result);
		/// <summary>
		/// One entry point serves classes and methods, and the token's table byte separates them:
		/// 0x02000005 names a type, 0x06000005 a method.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getGenericParameterCount(IntPtr moduleID, uint classOrMethodToken, out uint result);
		/// <summary>
		/// Heap sizes bound the offsets that are valid for the matching heap readers further down.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getStringHeapSize(IntPtr moduleID, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getBlobHeapSize(IntPtr moduleID, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getGuidHeapSize(IntPtr moduleID, out uint result);
		/// <summary>
		/// tableIx is the ECMA-335 table number, for example 0x02 for TypeDef or 0x06 for
		/// MethodDef.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getTableRowCount(IntPtr moduleID, uint tableIx, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getTableColumnCount(IntPtr moduleID, uint tableIx, out uint result);
		/// <summary>
		/// Raw row bytes come back in a SAFEARRAY. Per ECMA-335, column widths inside a row are 2
		/// or 4 bytes depending on heap and table sizes, so byte offsets are not fixed across
		/// modules.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getTableRow(IntPtr moduleID, uint tableIx, uint rowIx, ref byte[] result, uint bufferSize, out uint actualSize);
		/// <summary>
		/// The column arrives already widened to a uint, which spares the caller that 2-or-4-byte
		/// width question.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getColumn(IntPtr moduleID, uint tableIx, uint colIx, uint rowIx, out uint result);
		/// <summary>
		/// numCols reports how many entries of cols are meaningful. The array is passed by
		/// reference, so the native side may supply its own.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getTableColumnData(IntPtr moduleID, uint tableIx, uint rowIx, out uint numCols, ref uint[] cols);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getString(IntPtr moduleID, uint stringIx, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder result, uint bufferSize, out uint actualSize);
		/// <summary>
		/// Blobs such as signatures vary in length, hence actualSize. getGuid has no size out
		/// because a GUID is always 16 bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getBlob(IntPtr moduleID, uint blobIx, ref byte[] result, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getGuid(IntPtr moduleID, uint guidIx, ref byte[] result, uint bufferSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getImplementedInterfaceCount(IntPtr moduleID, uint classToken, out uint interfaceCount);
		/// <summary>
		/// assemblyNames and classNames are bare IntPtrs with no marshaling, so the caller
		/// allocates and frees that native memory itself. interfaceCount, such as the value from
		/// getImplementedInterfaceCount, and stringSize describe it, and actualStringSize reports a
		/// size back.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void getImplementedInterfaces(IntPtr moduleID, uint classToken, uint interfaceCount, IntPtr assemblyNames, IntPtr classNames, uint stringSize, out uint actualStringSize);
		/// <summary>
		/// LPArray sends the byte[] as a plain C pointer with no length of its own, so
		/// signatureSize must not exceed signature.Length. madeModification has no MarshalAs and
		/// travels as a VARIANT_BOOL.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void addLocalSignature(IntPtr moduleID, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, out uint index, out bool madeModification);
		/// <summary>
		/// str goes in as a BSTR. index and the VARIANT_BOOL change flag come back as in the other
		/// add methods.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void addUserString(IntPtr moduleID, String str, out uint index, out bool madeModification);
		/// <summary>
		/// The four UInt16 version parts mirror the four 2-byte version columns of an ECMA-335
		/// AssemblyRef row. assemblyToken and assemblyTokenSize follow the same LPArray length rule
		/// as signatures.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void addTypeRef(IntPtr moduleID, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, out uint row, out bool madeModification);
		/// <summary>
		/// Adds methodName and a signature blob to addTypeRef's arguments. signatureSize follows
		/// the LPArray length rule.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void addMethodRef(IntPtr moduleID, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, out uint row, out bool madeModification);
		/// <summary>
		/// Adds a methodToken and an attributeData blob to addMethodRef's arguments. In ECMA-335 a
		/// custom attribute blob starts with the 2-byte prolog 0x0001, so valid attributeData holds
		/// at least two bytes, with attributeDataSize under the LPArray rule.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		void addCustomAttribute(IntPtr moduleID, uint methodToken, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, [MarshalAs(UnmanagedType.LPArray)] byte[] attributeData, uint attributeDataSize, out uint row, out bool madeModification);
	};

	/// <summary>
	/// ComImport makes this class's Guid its CLSID, so constructing it asks COM for the registered
	/// native object, and the class has no managed bodies. ClassInterfaceType.None generates no
	/// class interface, so callers reach it only through IAutoProbeProfilerCallback.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[Guid("262B7462-6F21-4c6f-A731-989FADB2DE49")]
	[ComImport]
	public class AutoProbeProfilerCallbackImpl : IAutoProbeProfilerCallback
	{
		/// <summary>
		/// ComImport class members must be extern with InternalCall. Calls are forwarded to the COM
		/// object through the interface, so each signature here must match its interface
		/// counterpart exactly, including MarshalAs attributes.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.setProfiler(IntPtr profilerObject);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.setMetaDataIntfs(IntPtr metaDataImportObject, IntPtr metaDataTablesObject, IntPtr metaDataAssemblyImportObject, IntPtr metaDataEmitObject, IntPtr metaDataAssemblyEmitObject, bool isVersion2);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.shutdown();
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getAssemblyName(System.IntPtr moduleID, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder assemblyName, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getClassName(System.IntPtr moduleID, uint classToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder className, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getMethodName(System.IntPtr moduleID, uint methodToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder methodName, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getMethodSignature(System.IntPtr moduleID, uint methodToken, ref byte[] result, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getMoreMethodBytes(System.IntPtr moduleID, uint methodToken, uint neededBytesSize, ref sbyte[] result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getMethodFlags(System.IntPtr moduleID, uint methodToken, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getAssemblyNameFromClass(IntPtr moduleID, uint classToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder assemblyName, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.implementsInterface(IntPtr moduleID, uint classToken, string assemblyName, string interfaceName, [MarshalAs(UnmanagedType.Bool)] out bool result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.hasClassAttribute(IntPtr moduleID, uint classToken, string attributeName, [MarshalAs(UnmanagedType.Bool)] out bool result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.hasMethodAttribute(IntPtr moduleID, uint methodToken, string attributeName, [MarshalAs(UnmanagedType.Bool)] out bool result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getUserString(IntPtr moduleID, uint stringIx, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder userString, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.findTypeDefTokenByName(IntPtr moduleID, String namespaceQualifiedName, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getTypeTokenForMethod(IntPtr moduleID, uint rowIx, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getTypeTokenForField(IntPtr moduleID, uint rowIx, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getGenericParameterCount(IntPtr moduleID, uint classOrMethodToken, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getStringHeapSize(IntPtr moduleID, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getBlobHeapSize(IntPtr moduleID, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getGuidHeapSize(IntPtr moduleID, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getTableRowCount(IntPtr moduleID, uint tableIx, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getTableColumnCount(IntPtr moduleID, uint tableIx, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getTableRow(IntPtr moduleID, uint tableIx, uint rowIx, ref byte[] result, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getColumn(IntPtr moduleID, uint tableIx, uint colIx, uint rowID, out uint result);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getTableColumnData(IntPtr moduleID, uint tableIx, uint rowID, out uint numCols, ref uint[] cols);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getString(IntPtr moduleID, uint stringIx, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder result, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getBlob(IntPtr moduleID, uint blobIx, ref byte[] result, uint bufferSize, out uint actualSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getGuid(IntPtr moduleID, uint guidIx, ref byte[] result, uint bufferSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getImplementedInterfaceCount(IntPtr moduleID, uint classToken, out uint interfaceCount);
		/// <summary>
		/// As in the interface, the two name areas stay raw pointers that the caller manages.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.getImplementedInterfaces(IntPtr moduleID, uint classToken, uint interfaceCount, IntPtr assemblyNames, IntPtr classNames, uint stringSize, out uint actualStringSize);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.addLocalSignature(IntPtr moduleID, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, out uint index, out bool madeModification);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.addUserString(IntPtr moduleID, String str, out uint index, out bool madeModification);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.addTypeRef(IntPtr moduleID, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, out uint row, out bool madeModification);
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.addMethodRef(IntPtr moduleID, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, out uint row, out bool madeModification);
		/// <summary>
		/// Last vtable slot: new methods belong after it in both the interface and this class, so
		/// earlier slots stay stable.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		extern void IAutoProbeProfilerCallback.addCustomAttribute(IntPtr moduleID, uint methodToken, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, [MarshalAs(UnmanagedType.LPArray)] byte[] attributeData, uint attributeDataSize, out uint row, out bool madeModification);
	}
}
