using System;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>
	/// This interface provides access methods for CLR's MetaData APIs.  
	/// </summary>
	internal interface IProfilerMetaDataManipulator
	{
		/// <summary>
		/// Sets the reference to the manipulator object in the profiler.  This is done so that the profiler (unmanaged code)
		///	can callback into the managed code.  The managed code object is wrapped by a unmanaged object.  Since the profiler
		/// (an inproc com server) can only set/get proxy interfaces a special class had to be created.  The object passed in
		/// is actually an instance of AutoProbeProfilerCallbackManaged cast as an IUnknown.  AutoProbeProfilerCallbackManaged's
		///	implements the managed code that the profiler calls into.
		/// </summary>
		/// <param name="profilerObject"></param>
		void setProfiler(IntPtr profilerObject);
		/// <summary>
		/// Sets of the references to the ICorProfilerInfo interface and the various interfaces dealing with metadata.
		/// This allows the manipulator to based it's operations on CLR versions
		/// </summary>
		/// <param name="metaDataImport">Reference to IMetaDataImport instance</param>
		/// <param name="metaDataTables">Reference to IMetaDataTables instance</param>
		/// <param name="metaDataAssemblyImport">Reference to IMetaDataAssemblyImport instance</param>
		/// <param name="metaDataEmit">Refrence to IMetaDataEmit instance</param>
		/// <param name="metaDataAssemblyEmit">Refrence to IMetaDataAssemblyEmit instance</param>
		/// <param name="isVersion2">True if we have CLR version 2, false if we have something else</param>
		void setMetaDataIntfs(IntPtr metaDataImport, IntPtr metaDataTables, IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr metaDataAssemblyEmit, bool isVersion2);
		/// <summary>
		/// Lets the Manipulator enable generic signature processing on methods if it is supported
		/// </summary>
		void setSupportsGenerics();
		/// <summary>
		/// Lets the manipulator know that a shutdown is about to take place.  Manipulator should cleanup any resources it may be holding
		/// such as references to the unmanaged interfaces (clsim, coriprofileinfo, metadata interfaces)
		/// </summary>
		void shutdown();

		/// <summary>
		/// Sets up any structures and storage types needed for processing a single each method
		/// </summary>
		void methodStart();
		/// <summary>
		/// Cleans up any structures and storage types needed during the processing of each method
		/// </summary>
		void methodComplete();

		/// <summary>
		/// Get the name of the assembly the module belongs to.
		/// </summary>
		/// <param name="moduleID">IntPtr to the module's ID</param>
		/// <returns></returns>
		String getAssemblyName(IntPtr moduleID);
		/// <summary>
		/// Get the class name for the class that the method belongs to.
		/// </summary>
		/// <param name="moduleID">IntPtr to the module's ID</param>
		/// <param name="classToken">Metadata token for the class the method belongs to</param>
		/// <returns></returns>
		String getClassName(IntPtr moduleID, UInt32 classToken);
		/// <summary>
		/// Gets the method's name via the metadata api
		/// </summary>
		/// <param name="moduleID">IntPtr to the module's ID</param>
		/// <param name="methodToken">Metadata token for the method</param>
		/// <returns></returns>
		String getMethodName(IntPtr moduleID, UInt32 methodToken);
		/// <summary>
		/// Gets the method signature via the metadata api
		/// </summary>
		/// <param name="moduleID">IntPtr to the module's ID</param>
		/// <param name="methodToken">Metadata token for the method</param>
		/// <returns></returns>
		Byte[] getMethodSignature(IntPtr moduleID, UInt32 methodToken);
		/// <summary>
		/// Gets the remaining IL byte from the profiler for the method.
		/// </summary>
		/// <param name="moduleID">IntPtr to the module's ID</param>
		/// <param name="methodToken">Metadata token for the method</param>
		/// <param name="neededBytesSize">Number of bytes needed from the rest of the method</param>
		/// <returns></returns>
		SByte[] getMoreMethodBytes(IntPtr moduleID, UInt32 methodToken, UInt32 neededBytesSize);
		/// <summary>
		/// UInt16 here, while the native getMethodFlags yields a uint.
		/// </summary>
		UInt16 getMethodFlags(IntPtr moduleID, UInt32 methodToken);
		/// <summary>
		/// Takes a class token that may be either a TypeDef or a TypeRef, as the parameter name
		/// indicates.
		/// </summary>
		String getAssemblyNameFromClass(IntPtr moduleID, UInt32 classDefOrRefToken);
		Boolean implementsInterface(IntPtr moduleID, UInt32 classToken, String assemblyName, String interfaceName);
		Boolean hasClassAttribute(IntPtr moduleID, UInt32 classToken, String attributeName);
		Boolean hasMethodAttribute(IntPtr moduleID, UInt32 methodToken, String attributeName);
		String getUserString(IntPtr moduleID, UInt32 stringIx);
		UInt32 findTypeDefTokenByName(IntPtr moduleID, String namespaceQualifiedName);
		UInt32 getTypeTokenForMethod(IntPtr moduleID, UInt32 rowIx);
		UInt32 getTypeTokenForField(IntPtr moduleID, UInt32 rowIx);
		/// <summary>
		/// The class and method variants both correspond to the single native
		/// getGenericParameterCount, which accepts either token kind.
		/// </summary>
		UInt32 getGenericClassParameterCount(IntPtr moduleID, UInt32 classToken);
		UInt32 getGenericMethodParameterCount(IntPtr moduleID, UInt32 methodToken);
		UInt32 getStringHeapSize(IntPtr moduleID);
		UInt32 getBlobHeapSize(IntPtr moduleID);
		UInt32 getGuidHeapSize(IntPtr moduleID);
		UInt32 getTableRowCount(IntPtr moduleID, UInt32 tableIx);
		UInt32 getTableColumnCount(IntPtr moduleID, UInt32 tableIx);
		/// <summary>
		/// Raw bytes of one row. The caller needs the table's column layout to interpret them.
		/// </summary>
		Byte[] getTableRow(IntPtr moduleID, UInt32 tableIx, UInt32 rowIx);
		UInt32 getColumn(IntPtr moduleID, UInt32 tableIx, UInt32 colIx, UInt32 rowIx);
		/// <summary>
		/// Fills cols through ref, so the array may be replaced, and the returned value is the
		/// column count.
		/// </summary>
		UInt32 getTableColumnData(IntPtr moduleID, UInt32 tableIx, UInt32 rowIx, ref UInt32[] cols);
		String getString(IntPtr moduleID, UInt32 stringIx);
		Byte[] getBlob(IntPtr moduleID, UInt32 blobIx);
		Byte[] getGuid(IntPtr moduleID, UInt32 guidIx);
		/// <summary>
		/// The signature size is taken from the array rather than passed, unlike the native call.
		/// madeModification reports whether metadata was changed.
		/// </summary>
		UInt32 addLocalSignature(IntPtr moduleID, Byte[] signature, out Boolean madeModification);
		UInt32 addUserString(IntPtr moduleID, String str, out Boolean madeModification);
		/// <summary>
		/// Same argument order as the native addTypeRef, minus the explicit size of assemblyToken.
		/// Version parts are major, minor, build, revision.
		/// </summary>
		UInt32 addTypeRef(IntPtr moduleID, String assemblyName, Byte[] assemblyToken, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, out Boolean madeModification);
		/// <summary>
		/// Like addTypeRef, plus a method name and its signature blob, again without explicit
		/// sizes.
		/// </summary>
		UInt32 addMethodRef(IntPtr moduleID, String assemblyName, Byte[] assemblyToken, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, Byte[] signature, out Boolean madeModification);
		/// <summary>
		/// methodToken names the method that receives the attribute. The className, methodName and
		/// signature arguments identify the attribute's constructor, and attributeData holds its
		/// encoded value.
		/// </summary>
		UInt32 addCustomAttribute(IntPtr moduleID, UInt32 methodToken, String assemblyName, Byte[] assemblyToken, UInt16 assemblyMajorVersion, UInt16 assemblyMinorVersion, UInt16 assemblyBuildNumber, UInt16 assemblyRevisionNumber, String className, String methodName, Byte[] signature, Byte[] attributeData, out Boolean madeModification);
	}

	/// <summary>
	/// This interface provides access methods for CLR's MetaData APIs.  Inteded to be 
	/// used for API's that should return large amounts of data in an array (i.e. heaps).
	/// </summary>
	internal interface IProfilerMetaDataBatchingManipulator : IProfilerMetaDataManipulator
	{
		/// <summary>
		/// Returns whole arrays in one call instead of one value per call. The two arrays are
		/// filled for the same classToken.
		/// </summary>
		void getImplementedInterfaces(IntPtr moduleID, UInt32 classToken, out String[] assemblyNames, out String[] classNames);
	}
}
