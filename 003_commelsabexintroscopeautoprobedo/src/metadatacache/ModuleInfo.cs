/*
 * Caches the metadata of one loaded module, identified by a module ID, using the manipulator that
 * the owning ModuleCache supplies. The constructor resolves the assembly name once and builds
 * class, method and table caches. Each holds this instance as its owner, so they reach the same
 * manipulator and module ID through it. Heap sizes, strings and blobs are fetched on first request
 * and kept. invalidateModule forgets the heap sizes and every cached table, while strings, blobs
 * and the class and method caches survive.
 */
using System;
using System.Collections;
using com.melsabex.util.classfile.dotnet;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {

    // This class is not thread-safe.
    internal class ModuleInfo {

        private readonly ModuleCache fOwner;
        private readonly IntPtr fModuleID;
        private readonly String fAssemblyNameString;
        private readonly AssemblyName fAssemblyName;
        private readonly ClassCache fClassCache;
        private readonly MethodCache fMethodCache;
        private readonly Hashtable fStringCache;
        private readonly Hashtable fBlobCache;
        private readonly TableCache fTableCache;

        private uint fStringHeapSize;
        private uint fBlobHeapSize;
        private uint fGuidHeapSize;

        private bool fStringHeapSizeIsValid;
        private bool fBlobHeapSizeIsValid;
        private bool fGuidHeapSizeIsValid;

        public ModuleInfo (ModuleCache owner, IntPtr moduleID) {
            fOwner = owner;
            fModuleID = moduleID;
            // fOwner must already be assigned here, because getManipulator reads it. The name is
            // read once and is not refreshed, even by invalidateModule.
            fAssemblyNameString = getManipulator ().getAssemblyName (fModuleID);
            fAssemblyName = (AssemblyName) AssemblyName.getAssemblyName (fAssemblyNameString);
            fClassCache = new ClassCache (this);
            fMethodCache = new MethodCache (this);
            fTableCache = new TableCache (this);
            fStringCache = new Hashtable ();
            fBlobCache = new Hashtable ();
            // Marks all three heap sizes as not yet fetched, so the first call to each getter
            // queries the manipulator.
            localInvalidate ();
        }

        public ModuleCache getOwningModuleCache () {
            return fOwner;
        }

        public IProfilerMetaDataBatchingManipulator getManipulator () {
            return fOwner.getManipulator ();
        }

        // For invalidation of backing data
        public void invalidateModule () {
            // Clears the heap-size flags, then drops every TableInfo. Each table's row count and
            // rows are then fetched again on next use.
            localInvalidate ();
            fTableCache.invalidateAllTables ();
        }

        // Invalidate local cached data
        private void localInvalidate () {
            fStringHeapSizeIsValid = false;
            fBlobHeapSizeIsValid = false;
            fGuidHeapSizeIsValid = false;
        }

        public IntPtr getModuleID () {
            return fModuleID;
        }

        public String getAssemblyNameString () {
            return fAssemblyNameString;
        }

        public AssemblyName getAssemblyName () {
            return fAssemblyName;
        }

        public ClassCache getClassCache () {
            return fClassCache;
        }

        public MethodCache getMethodCache () {
            return fMethodCache;
        }

        public TableCache getTableCache () {
            return fTableCache;
        }

        public uint getStringHeapSize () {
            // The flag, not a sentinel value, records whether fStringHeapSize holds data, so a
            // heap size of 0 is still cached.
            if (!fStringHeapSizeIsValid) {
                fStringHeapSize = getManipulator ().getStringHeapSize (fModuleID);
                fStringHeapSizeIsValid = true;
            }
            return fStringHeapSize;
        }

        public uint getBlobHeapSize () {
            if (!fBlobHeapSizeIsValid) {
                fBlobHeapSize = getManipulator ().getBlobHeapSize (fModuleID);
                fBlobHeapSizeIsValid = true;
            }
            return fBlobHeapSize;
        }

        public uint getGuidHeapSize () {
            if (!fGuidHeapSizeIsValid) {
                fGuidHeapSize = getManipulator ().getGuidHeapSize (fModuleID);
                fGuidHeapSizeIsValid = true;
            }
            return fGuidHeapSize;
        }

        public String getString (uint stringIx) {
            // Keys are boxed uint indexes. A null result from the manipulator is stored but reads
            // back as a miss, so it is requested again on every call.
            String res = fStringCache [stringIx] as String;
            if (res == null) {
                res = getManipulator ().getString (fModuleID, stringIx);
                fStringCache [stringIx] = res;
            }
            return res;
        }

        public byte[] getBlob (uint blobIx) {
            byte[] res = fBlobCache [blobIx] as byte[];
            if (res == null) {
                res = getManipulator ().getBlob (fModuleID, blobIx);
                // Unlike strings, a fetched blob is asserted to be non-null before it is cached.
                com.melsabex.wilyassert.Assertion.melsabexAssert (res != null);
                fBlobCache [blobIx] = res;
            }
            return res;
        }
    }
}
