/*
 * Answers meta-data queries for the profiler from a ModuleCache where it can, and forwards
 * everything else, including all writes, to a batching manipulator. Cached queries go through
 * getModuleInfo to the module's class, method or table entries. Those entries fetch their data
 * once, when first built, and later queries for the same token are answered from memory until the
 * module's cache is invalidated. Queries with no cache entry, such as user strings, GUIDs and
 * column reads, go straight to the backing manipulator. Each add method hands its madeModification
 * result to a flush step that invalidates the whole module, so later reads see the emitted change.
 */
namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache  {
using System;
using EmergencyLog = com.melsabex.dotnetglue.java.io.EmergencyLog;

/// <summary>
/// This <code>IProfilerMetaDataManipulator</code> is the front
/// part of a pipeline of manipulators, which can be used to
/// cache and/or perform other more specialized manipulations of
/// the meta-data.
/// </summary>
internal class CachingManipulator : IProfilerMetaDataManipulator {
    /// <summary>
    /// Receives every call the caches cannot answer, including all writes; the madeModification
    /// values it reports decide whether a module's cache is dropped.
    /// </summary>
    readonly IProfilerMetaDataBatchingManipulator fBackingManipulator;

    readonly EmergencyLog fLog;

    /// <summary>
    /// Raised by bottleneck for every counted call, whether the answer came from the cache or from
    /// the backend.
    /// </summary>
    int fCallCount = 0;

    int fCount = 0;

    /// <summary>
    /// The root of the cache tree, passed in by the caller rather than built here.
    /// </summary>
    readonly ModuleCache fModuleCache;

    public CachingManipulator(IProfilerMetaDataBatchingManipulator backingManipulator, ModuleCache cache, EmergencyLog log)  {
        fBackingManipulator = backingManipulator;
        fModuleCache = cache;
        fLog = log;
    }

    /// <summary>
    /// Only sets a flag on the ModuleCache and is not forwarded. MethodInfo and ClassDefInfo read
    /// the flag when they are built, so entries created before this call keep a generic parameter
    /// count of zero.
    /// </summary>
    public void setSupportsGenerics() {
        fModuleCache.setSupportsGenerics();
    }

    /// <summary>
    /// The bracketing calls are forwarded without being counted.
    /// </summary>
    public void methodStart()  {
        fBackingManipulator.methodStart();
    }

    public void methodComplete()  {
        fBackingManipulator.methodComplete();
    }

    /// <summary>
    /// The shared tally point: cachedBottleneck and uncachedBottleneck both add to the same
    /// counter, so fCallCount holds the total of all counted calls.
    /// </summary>
    void bottleneck()  {
        fCallCount++;
    }

    /// <summary>
    /// Marks a call answered from the cache tree, while uncachedBottleneck marks a call forwarded
    /// to the backend.
    /// </summary>
    void cachedBottleneck()  {
        bottleneck();
    }

    void uncachedBottleneck()  {
        bottleneck();
    }

    /// <summary>
    /// Drops all of the module's cached data whenever the backend reports a change, however small.
    /// For example, an addUserString that sets madeModification to true clears the module, and one
    /// that sets it to false leaves the module's cache intact.
    /// </summary>
    void veryConservativeConditionalCacheFlush(bool madeModification, IntPtr moduleID)  {
        if (madeModification) {
        fModuleCache.invalidateModule(moduleID);
        }
    }

    /// <summary>
    /// ModuleCache.getModuleInfo creates and stores a ModuleInfo on first use, so a module ID that
    /// has not been seen before still gets an entry here.
    /// </summary>
    private ModuleInfo getModuleInfo(IntPtr moduleID) {
        return fModuleCache.getModuleInfo(moduleID);
    }

    /// <summary>
    /// Goes through ClassCache.getClassInfo, which chooses the def cache or the ref cache from the
    /// top byte of the token.
    /// </summary>
    private ClassInfo getClassInfo(IntPtr moduleID, uint classToken) {
        return getModuleInfo(moduleID).getClassCache().getClassInfo(classToken);
    }

    /// <summary>
    /// Always uses the def cache, so callers must pass a TypeDef token; ClassDefInfo's constructor
    /// asserts this.
    /// </summary>
    private ClassDefInfo getClassDefInfo(IntPtr moduleID, uint classToken) {
        return getModuleInfo(moduleID).getClassCache().getClassDefInfo(classToken);
    }

    private MethodInfo getMethodInfo(IntPtr moduleID, uint methodToken) {
        return getModuleInfo(moduleID).getMethodCache().getMethodInfo(methodToken);
    }

/*** IProfilerMetaDataManipulator methods ***********************************/

    public void setProfiler(IntPtr profilerObject)  {
        // Setup and teardown calls have nothing to cache and go straight to the backend.
        uncachedBottleneck();
        fBackingManipulator.setProfiler(profilerObject);
    }

    public void setMetaDataIntfs(IntPtr metaDataImport, IntPtr metaDataTables, IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr metaDataAssemblyEmit, bool isVersion2)  {
        uncachedBottleneck();
        fBackingManipulator.setMetaDataIntfs(metaDataImport, metaDataTables, metaDataAssemblyImport, metaDataEmit, metaDataAssemblyEmit, isVersion2);
    }

    public void shutdown()  {
        uncachedBottleneck();
        fBackingManipulator.shutdown();
    }

    public String getAssemblyName(IntPtr moduleID)  {
        cachedBottleneck();
        return getModuleInfo(moduleID).getAssemblyNameString();
    }

    public String getClassName(IntPtr moduleID, uint classToken)  {
        cachedBottleneck();
        // For a TypeRef token, the ClassInfo asks the backend for the assembly name through
        // getAssemblyNameFromClass when it is built. For a TypeDef token, it takes the module's
        // own assembly name.
        return getClassInfo(moduleID, classToken).getClassNameString();
    }

    public String getMethodName(IntPtr moduleID, uint methodToken)  {
        cachedBottleneck();
        // The first lookup of a token builds a MethodInfo that fetches the name, signature and
        // flags together, plus the generic count when generics are on. Because of that, the
        // sibling method getters below are answered from memory.
        return getMethodInfo(moduleID, methodToken).getName();
    }

    public byte[] getMethodSignature(IntPtr moduleID, uint methodToken)  {
        cachedBottleneck();
        return getMethodInfo(moduleID, methodToken).getSignature();
    }

    public sbyte[] getMoreMethodBytes(IntPtr moduleID, uint methodToken, uint neededBytesSize)  {
        cachedBottleneck();
        // Method body bytes are not cached, so each request goes to the backend.
        return fBackingManipulator.getMoreMethodBytes(moduleID, methodToken, neededBytesSize);
    }

    public UInt16 getMethodFlags(IntPtr moduleID, uint methodToken)  {
        cachedBottleneck();
        return getMethodInfo(moduleID, methodToken).getFlags();
    }

    public String getAssemblyNameFromClass(IntPtr moduleID, uint classToken)  {
        cachedBottleneck();
        return getClassInfo(moduleID, classToken).getAssemblyNameString();
    }

    public bool implementsInterface(IntPtr moduleID, uint classToken, String assemblyName, String interfaceName)  {
        cachedBottleneck();
        // Answered from the interface lists that ClassDefInfo fetched once in its constructor; a
        // null assemblyName matches an interface from any assembly.
        return getClassDefInfo(moduleID, classToken).implementsInterface(assemblyName, interfaceName);
    }

    public bool hasClassAttribute(IntPtr moduleID, uint classToken, String attributeName)  {
        // Class attributes have no cache entry, unlike method attributes, so every check here
        // reaches the backend.
        uncachedBottleneck();
        return fBackingManipulator.hasClassAttribute(moduleID, classToken, attributeName);
    }

    public bool hasMethodAttribute(IntPtr moduleID, uint methodToken, String attributeName)  {
        cachedBottleneck();
        // MethodInfo remembers the answer for each attribute name, so only the first check for a
        // given name reaches the backend.
        return getMethodInfo(moduleID, methodToken).hasAttribute(attributeName);
    }

    public String getUserString(IntPtr moduleID, uint stringIx)  {
        // User strings, type-def lookups by name and row-to-type token lookups are all forwarded
        // without caching.
        uncachedBottleneck();
        return fBackingManipulator.getUserString(moduleID, stringIx);
    }

    public uint findTypeDefTokenByName(IntPtr moduleID, String namespaceQualifiedName)  {
        uncachedBottleneck();
        return fBackingManipulator.findTypeDefTokenByName(moduleID, namespaceQualifiedName);
    }

    public uint getTypeTokenForMethod(IntPtr moduleID, uint rowIx)  {
        uncachedBottleneck();
        return fBackingManipulator.getTypeTokenForMethod(moduleID, rowIx);
    }

    public uint getTypeTokenForField(IntPtr moduleID, uint rowIx)  {
        uncachedBottleneck();
        return fBackingManipulator.getTypeTokenForField(moduleID, rowIx);
    }

    public uint getGenericClassParameterCount(IntPtr moduleID, uint classToken)  {
        cachedBottleneck();
        // The result is zero if generics support was not set before the ClassDefInfo was built, or
        // if the class name does not look generic.
        return getClassDefInfo(moduleID, classToken).getGenericParameterCount();
    }

    public uint getGenericMethodParameterCount(IntPtr moduleID, uint methodToken)  {
        cachedBottleneck();
        return getMethodInfo(moduleID, methodToken).getGenericParameterCount();
    }

    public uint getStringHeapSize(IntPtr moduleID)  {
        cachedBottleneck();
        return getModuleInfo(moduleID).getStringHeapSize();
    }

    public uint getBlobHeapSize(IntPtr moduleID)  {
        cachedBottleneck();
        return getModuleInfo(moduleID).getBlobHeapSize();
    }

    public uint getGuidHeapSize(IntPtr moduleID)  {
        cachedBottleneck();
        return getModuleInfo(moduleID).getGuidHeapSize();
    }

    public uint getTableRowCount(IntPtr moduleID, uint tableIx)  {
        cachedBottleneck();
        // Row counts and rows come from per-table entries kept under the module's table cache.
        return getModuleInfo(moduleID).getTableCache().getTableInfo(tableIx).getRowCount();
    }

    public uint getTableColumnCount(IntPtr moduleID, uint tableIx)  {
        // Forwarded directly and not counted by bottleneck.
        return fBackingManipulator.getTableColumnCount(moduleID, tableIx);
    }

    public byte[] getTableRow(IntPtr moduleID, uint tableIx, uint rowIx)  {
        cachedBottleneck();
        return getModuleInfo(moduleID).getTableCache().getTableInfo(tableIx).getRow(rowIx);
    }

    public uint getColumn(IntPtr moduleID, uint tableIx, uint colIx, uint rowIx)  {
        return fBackingManipulator.getColumn(moduleID, tableIx, colIx, rowIx);
    }

    public uint getTableColumnData(IntPtr moduleID, uint tableIx, uint rowIx,  ref uint[] cols) {
        // cols is passed by reference, so the backend may fill the caller's array or replace it.
        return fBackingManipulator.getTableColumnData(moduleID, tableIx, rowIx, ref cols);
    }

    public String getString(IntPtr moduleID, uint stringIx)  {
        cachedBottleneck();
        // String heap reads and blob heap reads are served by the module's ModuleInfo.
        return getModuleInfo(moduleID).getString(stringIx);
    }

    public byte[] getBlob(IntPtr moduleID, uint blobIx)  {
        cachedBottleneck();
        return getModuleInfo(moduleID).getBlob(blobIx);
    }

    public byte[] getGuid(IntPtr moduleID, uint guidIx)  {
        uncachedBottleneck();
        // GUID reads are forwarded without caching.
        return fBackingManipulator.getGuid(moduleID, guidIx);
    }

    public uint addLocalSignature(IntPtr moduleID, byte[] signature, out bool madeModification)  {
        uncachedBottleneck();
        // The backend call has to finish before the flush, because it is what sets
        // madeModification; the returned token is held until after the invalidation.
        uint retval = fBackingManipulator.addLocalSignature(moduleID, signature, out madeModification);
        veryConservativeConditionalCacheFlush(madeModification, moduleID);
        return retval;
    }

    public uint addUserString(IntPtr moduleID, String str, out bool madeModification)  {
        uncachedBottleneck();
        uint retval = fBackingManipulator.addUserString(moduleID, str, out madeModification);
        veryConservativeConditionalCacheFlush(madeModification, moduleID);
        return retval;
    }

    public uint addTypeRef(IntPtr moduleID, String assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion, ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, String className, out bool madeModification)  {
        uncachedBottleneck();
        uint retval = fBackingManipulator.addTypeRef(moduleID,
                                    assemblyName, assemblyToken, assemblyMajorVersion,
                                    assemblyMinorVersion, assemblyBuildNumber,
                                    assemblyRevisionNumber, className, out madeModification);
        veryConservativeConditionalCacheFlush(madeModification, moduleID);
        return retval;
    }

    public uint addMethodRef(IntPtr moduleID, String assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion, ushort assemblyMinorVersion, ushort  assemblyBuildNumber, ushort  assemblyRevisionNumber, String className, String methodName, byte[] signature, out bool madeModification)  {
        uncachedBottleneck();
        uint retval = fBackingManipulator.addMethodRef(moduleID,
                                    assemblyName, assemblyToken, assemblyMajorVersion,
                                    assemblyMinorVersion, assemblyBuildNumber,
                                    assemblyRevisionNumber, className, methodName,
                                    signature, out madeModification);
        veryConservativeConditionalCacheFlush(madeModification, moduleID);
        return retval;
    }

    public uint addCustomAttribute(IntPtr moduleID, uint methodToken, String assemblyName, byte[]  assemblyToken, ushort assemblyMajorVersion, ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, String className, String methodName, byte[] signature, byte[] attributeData, out bool madeModification)  {
        // Not counted, but it still flushes the module when the backend reports a change.
        uint retval = fBackingManipulator.addCustomAttribute(moduleID, methodToken,
                                    assemblyName, assemblyToken, assemblyMajorVersion,
                                    assemblyMinorVersion, assemblyBuildNumber,
                                    assemblyRevisionNumber, className, methodName,
                                    signature, attributeData, out madeModification);
        veryConservativeConditionalCacheFlush(madeModification, moduleID);
        return retval;
    }
}
}
