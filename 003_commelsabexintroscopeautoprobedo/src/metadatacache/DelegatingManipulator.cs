/*
 * Forwards every IProfilerMetaDataManipulator call unchanged to another manipulator of the same
 * interface, counting most calls in fCallCount on the way. Unlike CachingManipulator, it holds no
 * cache and takes no action on the madeModification results of the add methods, which reach its
 * caller exactly as the backend set them. The backing type is the plain interface rather than the
 * batching one, so it can wrap any manipulator, including a CachingManipulator.
 */
using System;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {
/// <summary>
/// Implements an IProfilerMetaDataManipulator by deligating to another manipulator.
/// </summary>
internal class DelegatingManipulator : IProfilerMetaDataManipulator  {
    /// <summary>
    /// The target of every call; it is set once in the constructor and never replaced.
    /// </summary>
    readonly IProfilerMetaDataManipulator fBackingManipulator;

    /// <summary>
    /// Raised by bottleneck; addMethodRef and addCustomAttribute pass through without changing it.
    /// </summary>
    private int fCallCount = 0;

    public DelegatingManipulator(IProfilerMetaDataManipulator backingManipulator)  {
        fBackingManipulator = backingManipulator;
    }

    /// <summary>
    /// The single tally point shared by all the counted methods.
    /// </summary>
    void bottleneck() {
        fCallCount++;
    }

    /// <summary>
    /// The bracketing calls are forwarded without being counted.
    /// </summary>
    public void methodStart() {
        fBackingManipulator.methodStart();
    }

    public void methodComplete() {
        fBackingManipulator.methodComplete();
    }

/*** IProfilerMetaDataManipulator methods ***********************************/

    public void setProfiler(IntPtr profilerObject)  {
        bottleneck();
        fBackingManipulator.setProfiler(profilerObject);
    }

    public void setMetaDataIntfs(IntPtr metaDataImport, IntPtr metaDataTables, IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr metaDataAssemblyEmit, bool isVersion2)  {
        bottleneck();
        fBackingManipulator.setMetaDataIntfs(metaDataImport, metaDataTables, metaDataAssemblyImport, metaDataEmit, metaDataAssemblyEmit, isVersion2);
    }

    /// <summary>
    /// Forwarded to the next layer, unlike CachingManipulator, which keeps this flag in its own
    /// ModuleCache.
    /// </summary>
    public void setSupportsGenerics() {
        bottleneck();
        fBackingManipulator.setSupportsGenerics();
    }

    public void shutdown()  {
        bottleneck();
        fBackingManipulator.shutdown();
    }

    /// <summary>
    /// Name and token queries are plain forwards; any caching happens in the backing manipulator.
    /// </summary>
    public String getAssemblyName(IntPtr moduleID)  {
        bottleneck();
        return fBackingManipulator.getAssemblyName(moduleID);
    }

    public String getClassName(IntPtr moduleID, uint classToken)  {
        bottleneck();
        return fBackingManipulator.getClassName(moduleID, classToken);
    }

    public String getMethodName(IntPtr moduleID, uint methodToken)  {
        bottleneck();
        return fBackingManipulator.getMethodName(moduleID, methodToken);
    }

    public byte[] getMethodSignature(IntPtr moduleID, uint methodToken)  {
        bottleneck();
        return fBackingManipulator.getMethodSignature(moduleID, methodToken);
    }

    /// <summary>
    /// Returns the backend's array as it is; this layer makes no copy.
    /// </summary>
    public sbyte[] getMoreMethodBytes(IntPtr moduleID, uint methodToken, uint neededBytesSize)  {
        bottleneck();
        return fBackingManipulator.getMoreMethodBytes(moduleID, methodToken, neededBytesSize);
    }

    public ushort getMethodFlags(IntPtr moduleID, uint methodToken)  {
        bottleneck();
        return fBackingManipulator.getMethodFlags(moduleID, methodToken);
    }

    public String getAssemblyNameFromClass(IntPtr moduleID, uint classToken)  {
        bottleneck();
        return fBackingManipulator.getAssemblyNameFromClass(moduleID, classToken);
    }

    /// <summary>
    /// A null assemblyName is passed on as it is, and the backing manipulator decides what it
    /// means.
    /// </summary>
    public bool implementsInterface(IntPtr moduleID, uint classToken, String assemblyName, String interfaceName)  {
        bottleneck();
        return fBackingManipulator.implementsInterface(moduleID, classToken, assemblyName, interfaceName);
    }

    public bool hasClassAttribute(IntPtr moduleID, uint classToken, String attributeName)  {
        bottleneck();
        return fBackingManipulator.hasClassAttribute(moduleID, classToken, attributeName);
    }

    public bool hasMethodAttribute(IntPtr moduleID, uint methodToken, String attributeName)  {
        bottleneck();
        return fBackingManipulator.hasMethodAttribute(moduleID, methodToken, attributeName);
    }

    public String getUserString(IntPtr moduleID, uint stringIx)  {
        bottleneck();
        return fBackingManipulator.getUserString(moduleID, stringIx);
    }

    public uint findTypeDefTokenByName(IntPtr moduleID, String namespaceQualifiedName)  {
        bottleneck();
        return fBackingManipulator.findTypeDefTokenByName(moduleID, namespaceQualifiedName);
    }


    public uint getTypeTokenForMethod(IntPtr moduleID, uint rowIx)  {
        bottleneck();
        return fBackingManipulator.getTypeTokenForMethod(moduleID, rowIx);
    }


    public uint getTypeTokenForField(IntPtr moduleID, uint rowIx)  {
        bottleneck();
        return fBackingManipulator.getTypeTokenForField(moduleID, rowIx);
    }


    public uint getGenericClassParameterCount(IntPtr moduleID, uint classToken)  {
        bottleneck();
        return fBackingManipulator.getGenericClassParameterCount(moduleID, classToken);
    }

    public uint getGenericMethodParameterCount(IntPtr moduleID, uint methodToken)  {
        bottleneck();
        return fBackingManipulator.getGenericMethodParameterCount(moduleID, methodToken);
    }

    /// <summary>
    /// Heap sizes and table reads are forwarded in the same way, each counted once.
    /// </summary>
    public uint getStringHeapSize(IntPtr moduleID)  {
        bottleneck();
        return fBackingManipulator.getStringHeapSize(moduleID);
    }

    public uint getBlobHeapSize(IntPtr moduleID)  {
        bottleneck();
        return fBackingManipulator.getBlobHeapSize(moduleID);
    }

    public uint getGuidHeapSize(IntPtr moduleID)  {
        bottleneck();
        return fBackingManipulator.getGuidHeapSize(moduleID);
    }

    public uint getTableRowCount(IntPtr moduleID, uint tableIx)  {
        bottleneck();
        return fBackingManipulator.getTableRowCount(moduleID, tableIx);
    }

    public uint getTableColumnCount(IntPtr moduleID, uint tableIx)  {
        bottleneck();
        return fBackingManipulator.getTableColumnCount(moduleID, tableIx);
    }

    public byte[] getTableRow(IntPtr moduleID, uint tableIx, uint rowIx)  {
        bottleneck();
        return fBackingManipulator.getTableRow(moduleID, tableIx, rowIx);
    }

    public uint getColumn(IntPtr moduleID, uint tableIx, uint colIx, uint rowIx)  {
        bottleneck();
        return fBackingManipulator.getColumn(moduleID, tableIx, colIx, rowIx);
    }

    /// <summary>
    /// The ref array goes to the backend unchanged, so any array the backend assigns reaches the
    /// caller.
    /// </summary>
    public uint getTableColumnData(IntPtr moduleID, uint tableIx, uint rowIx, ref uint[] cols) {
        bottleneck();
        return fBackingManipulator.getTableColumnData(moduleID, tableIx, rowIx, ref cols);
    }

    public String getString(IntPtr moduleID, uint stringIx)  {
        bottleneck();
        return fBackingManipulator.getString(moduleID, stringIx);
    }

    public byte[] getBlob(IntPtr moduleID, uint blobIx)  {
        bottleneck();
        return fBackingManipulator.getBlob(moduleID, blobIx);
    }

    public byte[] getGuid(IntPtr moduleID, uint guidIx)  {
        bottleneck();
        return fBackingManipulator.getGuid(moduleID, guidIx);
    }

    public uint addLocalSignature(IntPtr moduleID, byte[] signature, out bool madeModification)  {
        bottleneck();
        // madeModification is filled in by the backend and handed back untouched; no invalidation
        // happens at this layer.
        return fBackingManipulator.addLocalSignature(moduleID, signature, out madeModification);
    }

    public uint addUserString(IntPtr moduleID, String str, out bool madeModification)  {
        bottleneck();
        return fBackingManipulator.addUserString(moduleID, str, out madeModification);
    }

    public uint addTypeRef(IntPtr moduleID, String assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion, ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, String className, out bool madeModification)  {
        bottleneck();
        return fBackingManipulator.addTypeRef(moduleID,
                                    assemblyName, assemblyToken, assemblyMajorVersion,
                                    assemblyMinorVersion, assemblyBuildNumber,
                                    assemblyRevisionNumber, className, out madeModification);
    }

    public uint addMethodRef(IntPtr moduleID, String assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion, ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, String className, String methodName, byte[] signature, out bool madeModification)  {
        // Forwarded without being counted, as is addCustomAttribute below.
        return fBackingManipulator.addMethodRef(moduleID,
                                    assemblyName, assemblyToken, assemblyMajorVersion,
                                    assemblyMinorVersion, assemblyBuildNumber,
                                    assemblyRevisionNumber, className, methodName,
                                    signature, out madeModification);
    }

    public uint addCustomAttribute(IntPtr moduleID, uint methodToken, String assemblyName, byte[]  assemblyToken, ushort assemblyMajorVersion, ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, String className, String methodName, byte[] signature, byte[] attributeData, out bool madeModification)  {
        return fBackingManipulator.addCustomAttribute(moduleID, methodToken,
                                    assemblyName, assemblyToken, assemblyMajorVersion,
                                    assemblyMinorVersion, assemblyBuildNumber,
                                    assemblyRevisionNumber, className, methodName,
                                    signature, attributeData, out madeModification);
    }
}
}
