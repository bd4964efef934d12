/*
 * Every IAutoProbeProfilerCallback call goes through getCallback, which returns the one
 * AutoProbeProfilerCallbackImpl held in fCallback. Each method hands over its arguments in
 * declaration order, ref and out parameters included, so results and replaced arrays reach the
 * native caller just as the implementation sets them. The shim adds no checks, defaults or
 * conversions of its own. It enforces no call order either: whichever method runs first creates
 * the implementation, and every later call reuses it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>
	/// Managed holder of the native profiler's callback object. The COM object is created on the
	/// first call (normally setProfiler), so building the shim needs no native profiler; every
	/// call is then passed on to it unchanged.
	/// </summary>
	class AutoProbeProfilerCallbackShim : IAutoProbeProfilerCallback
	{
		/// <summary>
		/// Null until the first forwarded call; after that it holds the single implementation for
		/// the shim's lifetime, since nothing here clears it.
		/// </summary>
		private IAutoProbeProfilerCallback fCallback;

		private IAutoProbeProfilerCallback getCallback()
		{
			// The null check means the second and later calls reuse the same instance, so the
			// pointers given to setProfiler and setMetaDataIntfs reach the same object that later
			// answers the queries.
			if (fCallback == null)
			{
				fCallback = new AutoProbeProfilerCallbackImpl();
			}
			return fCallback;
		}

		/// <summary>
		/// The raw profiler pointer is passed as is; the shim neither reads it nor releases it.
		/// </summary>
		public void setProfiler(IntPtr profilerObject)
		{
			getCallback().setProfiler(profilerObject);
		}

		/// <summary>
		/// The five metadata interface pointers and isVersion2 go through in the order they arrive.
		/// </summary>
		public void setMetaDataIntfs(IntPtr metaDataImportObject, IntPtr metaDataTablesObject, IntPtr metaDataAssemblyImportObject, IntPtr metaDataEmitObject, IntPtr metaDataAssemblyEmitObject, bool isVersion2)
		{
			getCallback().setMetaDataIntfs(metaDataImportObject, metaDataTablesObject, metaDataAssemblyImportObject, metaDataEmitObject, metaDataAssemblyEmitObject, isVersion2);
		}

		/// <summary>
		/// Shutdown also goes through getCallback, so calling it before any other method first
		/// creates the implementation and then shuts it down.
		/// </summary>
		public void shutdown()
		{
			getCallback().shutdown();
		}

		/// <summary>
		/// The name queries share one pattern: the caller's StringBuilder, marshalled as a
		/// wide-character string in both directions, goes to the implementation to write into,
		/// bufferSize passes as given, and actualSize comes back as the implementation sets it.
		/// </summary>
		public void getAssemblyName(System.IntPtr moduleID, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder assemblyName, uint bufferSize, out uint actualSize)
		{
			getCallback().getAssemblyName(moduleID, assemblyName, bufferSize, out actualSize);
		}

		public void getClassName(System.IntPtr moduleID, uint classToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder className, uint bufferSize, out uint actualSize)
		{
			getCallback().getClassName(moduleID, classToken, className, bufferSize, out actualSize);
		}

		public void getMethodName(System.IntPtr moduleID, uint methodToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder methodName, uint bufferSize, out uint actualSize)
		{
			getCallback().getMethodName(moduleID, methodToken, methodName, bufferSize, out actualSize);
		}

		/// <summary>
		/// A ref array is forwarded by reference, so if the implementation assigns a new array, the
		/// caller gets that array back rather than the one it passed.
		/// </summary>
		public void getMethodSignature(System.IntPtr moduleID, uint methodToken, ref byte[] result, uint bufferSize, out uint actualSize)
		{
			getCallback().getMethodSignature(moduleID, methodToken, ref result, bufferSize, out actualSize);
		}

		public void getMoreMethodBytes(System.IntPtr moduleID, uint methodToken, uint neededBytesSize, ref sbyte[] result)
		{
			getCallback().getMoreMethodBytes(moduleID, methodToken, neededBytesSize, ref result);
		}

		public void getMethodFlags(System.IntPtr moduleID, uint methodToken, out uint result)
		{
			getCallback().getMethodFlags(moduleID, methodToken, out result);
		}

		public void getAssemblyNameFromClass(IntPtr moduleID, uint classToken, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder assemblyName, uint bufferSize, out uint actualSize)
		{
			getCallback().getAssemblyNameFromClass(moduleID, classToken, assemblyName, bufferSize, out actualSize);
		}

		/// <summary>
		/// UnmanagedType.Bool gives the out result the four-byte Win32 BOOL layout rather than a
		/// one-byte value; the other attribute queries use the same form.
		/// </summary>
		public void implementsInterface(IntPtr moduleID, uint classToken, string assemblyName, string interfaceName, [MarshalAs(UnmanagedType.Bool)] out bool result)
		{
			getCallback().implementsInterface(moduleID, classToken, assemblyName, interfaceName, out result);
		}

		public void hasClassAttribute(IntPtr moduleID, uint classToken, string attributeName, [MarshalAs(UnmanagedType.Bool)] out bool result)
		{
			getCallback().hasClassAttribute(moduleID, classToken, attributeName, out result);
		}

		public void hasMethodAttribute(IntPtr moduleID, uint methodToken, string attributeName, [MarshalAs(UnmanagedType.Bool)] out bool result)
		{
			getCallback().hasMethodAttribute(moduleID, methodToken, attributeName, out result);
		}

		public void getUserString(IntPtr moduleID, uint stringIx, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder userString, uint bufferSize, out uint actualSize)
		{
			getCallback().getUserString(moduleID, stringIx, userString, bufferSize, out actualSize);
		}

		public void findTypeDefTokenByName(IntPtr moduleID, String namespaceQualifiedName, out uint result)
		{
			getCallback().findTypeDefTokenByName(moduleID, namespaceQualifiedName, out result);
		}

		public void getTypeTokenForMethod(IntPtr moduleID, uint rowIx, out uint result)
		{
			getCallback().getTypeTokenForMethod(moduleID, rowIx, out result);
		}

		public void getTypeTokenForField(IntPtr moduleID, uint rowIx, out uint result)
		{
			getCallback().getTypeTokenForField(moduleID, rowIx, out result);
		}

		public void getGenericParameterCount(IntPtr moduleID, uint classOrMethodToken, out uint result)
		{
			getCallback().getGenericParameterCount(moduleID, classOrMethodToken, out result);
		}

		/// <summary>
		/// The heap and table getters report only through out parameters, and the shim supplies no
		/// fallback, so each value is whatever the implementation assigns.
		/// </summary>
		public void getStringHeapSize(IntPtr moduleID, out uint result)
		{
			getCallback().getStringHeapSize(moduleID, out result);
		}

		public void getBlobHeapSize(IntPtr moduleID, out uint result)
		{
			getCallback().getBlobHeapSize(moduleID, out result);
		}

		public void getGuidHeapSize(IntPtr moduleID, out uint result)
		{
			getCallback().getGuidHeapSize(moduleID, out result);
		}

		public void getTableRowCount(IntPtr moduleID, uint tableIx, out uint result)
		{
			getCallback().getTableRowCount(moduleID, tableIx, out result);
		}

		public void getTableColumnCount(IntPtr moduleID, uint tableIx, out uint result)
		{
			getCallback().getTableColumnCount(moduleID, tableIx, out result);
		}

		/// <summary>
		/// Row bytes come back in the ref array, with bufferSize passed in and actualSize passed
		/// out, as in getBlob and getMethodSignature.
		/// </summary>
		public void getTableRow(IntPtr moduleID, uint tableIx, uint rowIx, ref byte[] result, uint bufferSize, out uint actualSize)
		{
			getCallback().getTableRow(moduleID, tableIx, rowIx, ref result, bufferSize, out actualSize);
		}

		public void getColumn(IntPtr moduleID, uint tableIx, uint colIx, uint rowIx, out uint result)
		{
			getCallback().getColumn(moduleID, tableIx, colIx, rowIx, out result);
		}

		/// <summary>
		/// numCols and cols come back together; because cols is passed by reference, a replacement
		/// array reaches the caller along with its count.
		/// </summary>
		public void getTableColumnData(IntPtr moduleID, uint tableIx, uint rowIx, out uint numCols, ref uint[] cols)
		{
			getCallback().getTableColumnData(moduleID, tableIx, rowIx, out numCols, ref cols);
		}

		public void getString(IntPtr moduleID, uint stringIx, [MarshalAs(UnmanagedType.LPWStr), In, Out] StringBuilder result, uint bufferSize, out uint actualSize)
		{
			getCallback().getString(moduleID, stringIx, result, bufferSize, out actualSize);
		}

		public void getBlob(IntPtr moduleID, uint blobIx, ref byte[] result, uint bufferSize, out uint actualSize)
		{
			getCallback().getBlob(moduleID, blobIx, ref result, bufferSize, out actualSize);
		}

		/// <summary>
		/// Unlike getBlob, this has no actualSize out parameter; only the array and bufferSize pass
		/// through.
		/// </summary>
		public void getGuid(IntPtr moduleID, uint guidIx, ref byte[] result, uint bufferSize)
		{
			getCallback().getGuid(moduleID, guidIx, ref result, bufferSize);
		}

		public void getImplementedInterfaceCount(IntPtr moduleID, uint classToken, out uint interfaceCount)
		{
			getCallback().getImplementedInterfaceCount(moduleID, classToken, out interfaceCount);
		}

		/// <summary>
		/// assemblyNames and classNames are raw pointers rather than marshalled strings, so they go
		/// through without conversion, alongside interfaceCount and stringSize.
		/// </summary>
		public void getImplementedInterfaces(IntPtr moduleID, uint classToken, uint interfaceCount, IntPtr assemblyNames, IntPtr classNames, uint stringSize, out uint actualStringSize)
		{
			getCallback().getImplementedInterfaces(moduleID, classToken, interfaceCount, assemblyNames, classNames, stringSize, out actualStringSize);
		}

		/// <summary>
		/// LPArray marshals the signature as a pointer to its first byte; the add methods return
		/// the new index or row and madeModification through their out parameters.
		/// </summary>
		public void addLocalSignature(IntPtr moduleID, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, out uint index, out bool madeModification)
		{
			getCallback().addLocalSignature(moduleID, signature, signatureSize, out index, out madeModification);
		}

		public void addUserString(IntPtr moduleID, String str, out uint index, out bool madeModification)
		{
			getCallback().addUserString(moduleID, str, out index, out madeModification);
		}

		/// <summary>
		/// The four UInt16 values are the assembly version parts, forwarded in major, minor, build,
		/// revision order.
		/// </summary>
		public void addTypeRef(IntPtr moduleID, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, out uint row, out bool madeModification)
		{
			getCallback().addTypeRef(moduleID, assemblyName, assemblyToken, assemblyTokenSize, assemblyMajorVersion, assemblyMinorVersion, assemblyBuildNumber, assemblyRevisionNumber, className, out row, out madeModification);
		}

		public void addMethodRef(IntPtr moduleID, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, out uint row, out bool madeModification)
		{
			getCallback().addMethodRef(moduleID, assemblyName, assemblyToken, assemblyTokenSize, assemblyMajorVersion, assemblyMinorVersion, assemblyBuildNumber, assemblyRevisionNumber, className, methodName, signature, signatureSize, out row, out madeModification);
		}

		/// <summary>
		/// This is the longest forward, with seventeen arguments in declaration order. Swapping two
		/// arguments of the same type would still compile, so the order must match the interface
		/// exactly.
		/// </summary>
		public void addCustomAttribute(IntPtr moduleID, uint methodToken, String assemblyName, [MarshalAs(UnmanagedType.LPArray)] byte[] assemblyToken, uint assemblyTokenSize, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, [MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureSize, [MarshalAs(UnmanagedType.LPArray)] byte[] attributeData, uint attributeDataSize, out uint row, out bool madeModification)
		{
			getCallback().addCustomAttribute(moduleID, methodToken, assemblyName, assemblyToken, assemblyTokenSize, assemblyMajorVersion, assemblyMinorVersion, assemblyBuildNumber, assemblyRevisionNumber, className, methodName, signature, signatureSize, attributeData, attributeDataSize, out row, out madeModification);
		}
	}
}
