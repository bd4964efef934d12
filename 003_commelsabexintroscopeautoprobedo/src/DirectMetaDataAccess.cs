/*
 * Gives managed code read and write access to .NET module metadata (names, signatures, table rows,
 * heaps, blobs, GUIDs, interfaces, attributes) by forwarding every request to one profiler
 * callback shim. Each public read or add call first checks that setProfiler has been called, so
 * setProfiler must run before any metadata access. setMetaDataIntfs and shutdown skip that check.
 * Variable-length strings and byte arrays are read with a two-try protocol: the small fetcher
 * classes bind their module, token or index, and fetchString or fetchBuffer asks the callback to
 * fill a buffer, growing it when the callback reports a larger size. Interface lists are exchanged
 * through unmanaged arrays of string buffers that are always freed after conversion.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace com.melsabex.introscope.autoprobe.dotnet
{
    /// <summary>
    /// Owns one callback shim for its whole life and tracks whether the profiler object has been
    /// handed to it. Every getter and adder is a thin adapter: it checks the profiler flag, calls
    /// the matching callback method, and turns its out parameters into a return value.
    /// </summary>
    class DirectMetaDataAccess : IProfilerMetaDataBatchingManipulator
    {
        /// <summary>
        /// The shim is created at once, but metadata calls stay blocked by throwIfNoProfiler until
        /// setProfiler is called.
        /// </summary>
        public DirectMetaDataAccess()
        {
            fCallback = new AutoProbeProfilerCallbackShim();
            fSetProfiler = false;
        }

        /// <summary>
        /// Only the first call forwards the pointer to the shim and sets the flag. Later calls are
        /// ignored even if they pass a different profiler object.
        /// </summary>
        public void setProfiler(IntPtr profilerObject)
        {
            if (!fSetProfiler)
            {
                fCallback.setProfiler(profilerObject);
                fSetProfiler = true;
            }
        }

        /// <summary>
        /// Forwarded to the shim on every call and not guarded by throwIfNoProfiler, so the
        /// interfaces can be supplied before or after setProfiler.
        /// </summary>
        public void setMetaDataIntfs(IntPtr metaDataImport, 
                                     IntPtr metaDataTables,
                                     IntPtr metaDataAssemblyImport, 
                                     IntPtr metaDataEmit, 
                                     IntPtr metaDataAssemblyEmit, 
                                     bool isVersion2)
        {
            fCallback.setMetaDataIntfs(metaDataImport, 
                                       metaDataTables,
                                       metaDataAssemblyImport, 
                                       metaDataEmit, 
                                       metaDataAssemblyEmit,
                                       isVersion2);

        }
        public void methodStart()
        {
        }
        
        public void methodComplete()
        {
        }
        public void setSupportsGenerics()
        {
        }
        /// <summary>
        /// Guard called at the top of every metadata getter and adder. It throws
        /// InvalidOperationException while fSetProfiler is still false.
        /// </summary>
        private void throwIfNoProfiler()
        {

            if (!fSetProfiler)
            {
                throw new InvalidOperationException("must call setProfiler before accessing the other metadata");
            }
        }

        /// <summary>
        /// Forwarded to the shim without the profiler check, so shutdown can be called even if
        /// setProfiler never ran.
        /// </summary>
        public void shutdown()
        {
            fCallback.shutdown();
        }

        /// <summary>
        /// Contract used by fetchString: write at most suppliedSize characters into the buffer and
        /// report the size the full string needs in actualSize, which may be larger than
        /// suppliedSize.
        /// </summary>
        private interface IStringFetcher
        {
            void fetch(IAutoProbeProfilerCallback callback,
                       StringBuilder buffer,
                       uint suppliedSize,
                       out uint actualSize);
        }

        /// <summary>
        /// Like IStringFetcher but for bytes. The array is passed by ref, so the callee may fill it
        /// in place or hand back a different array.
        /// </summary>
        private interface IBufferFetcher
        {
            void fetch(IAutoProbeProfilerCallback callback,
                       ref byte[] buffer,
                       uint suppliedSize,
                       out uint actualSize);
        }

        /// <summary>
        /// Two-try read. It first asks for up to initialSize characters. If the callback reports a
        /// larger real size, it grows the builder and fetches once more with that size. For
        /// example, with 256 supplied and 300 reported, the second call supplies 300. The builder's
        /// final contents are returned.
        /// </summary>
        private string fetchString(IStringFetcher f, uint initialSize)
        {
            uint realSize = 0;
            StringBuilder theString = new StringBuilder((int)initialSize);
            f.fetch(fCallback,
                    theString,
                    initialSize,
                    out realSize);
            // A reported size at or below initialSize means the first fetch already holds the
            // whole string, so no second call is made.
            if (realSize > initialSize)
            {
                uint temp;
                theString.EnsureCapacity((int)realSize);
                f.fetch(fCallback,
                        theString,
                        realSize,
                        out temp);
                realSize = temp;
            }
            // Interning makes repeated lookups of the same name return one shared string instance
            // rather than many equal copies.
            return string.Intern(theString.ToString()); 
        }

        /// <summary>
        /// Same two-try protocol as fetchString, for byte data. It starts with an initialSize
        /// array, reallocates to the reported size and refetches if more is needed, then trims the
        /// result to the reported size. An example: 256 supplied and 40 reported gives a 40-byte
        /// result. A reported size of 0 gives an empty array.
        /// </summary>
        private byte[] fetchBuffer(IBufferFetcher f, uint initialSize)
        {
            uint realSize = 0;
            byte[] theBuffer = new byte[initialSize];
            f.fetch(fCallback,
                    ref theBuffer,
                    initialSize,
                    out realSize);
            // A fresh array of exactly realSize bytes replaces the first one, and the fetch is
            // repeated with that size.
            if (realSize > initialSize)
            {
                uint temp;
                theBuffer = new byte[realSize];
                f.fetch(fCallback,
                        ref theBuffer,
                        realSize,
                        out temp);
                realSize = temp;
            }

            // Clean up the buffer:
            if (theBuffer.Length != realSize)
            {
                // Copies only the first realSize bytes, so callers never see trailing unused bytes
                // from a first-try buffer that was larger than needed.
                byte[] tightlySizedBuffer = new byte[realSize];
                Array.Copy(theBuffer, tightlySizedBuffer, realSize);
                theBuffer = tightlySizedBuffer;
            }
            // Returned as a new array owned by the caller.
            return theBuffer;
        }

        /// <summary>
        /// Base for string lookups keyed only by module. It stores the module ID so that fetch can
        /// be called by fetchString without extra arguments, and subclasses choose which callback
        /// method to call.
        /// </summary>
        private abstract class AModuleStringFetcher : IStringFetcher
        {
            private IntPtr fModuleID;
            public AModuleStringFetcher(IntPtr moduleID)
            {
                fModuleID = moduleID;
            }
            public abstract void doFetch(IAutoProbeProfilerCallback callback, 
                                         IntPtr moduleID, 
                                         StringBuilder buffer, 
                                         uint suppliedSize, 
                                         out uint actualSize);
            public void fetch(IAutoProbeProfilerCallback callback,
                              StringBuilder buffer,
                              uint suppliedSize,
                              out uint actualSize)
            {
                doFetch(callback, fModuleID, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Base for string lookups keyed by module and metadata token. The constructor binds both,
        /// and fetch passes them to doFetch on each try.
        /// </summary>
        private abstract class ATokenStringFetcher : IStringFetcher
        {
            private IntPtr fModuleID;
            private uint fToken;
            public ATokenStringFetcher(IntPtr moduleID, uint token)
            {
                fModuleID = moduleID;
                fToken = token;
            }
            public abstract void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint token,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize);
            public void fetch(IAutoProbeProfilerCallback callback,
                              StringBuilder buffer,
                              uint suppliedSize,
                              out uint actualSize)
            {
                doFetch(callback, fModuleID, fToken, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Base for string lookups keyed by module and a heap index rather than a token. It holds
        /// both and passes them on each fetch.
        /// </summary>
        private abstract class AIndexStringFetcher : IStringFetcher
        {
            private IntPtr fModuleID;
            private uint fIndex;
            public AIndexStringFetcher(IntPtr moduleID, uint index)
            {
                fModuleID = moduleID;
                fIndex = index;
            }
            public abstract void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint index,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize);
            public void fetch(IAutoProbeProfilerCallback callback,
                              StringBuilder buffer,
                              uint suppliedSize,
                              out uint actualSize)
            {
                doFetch(callback, fModuleID, fIndex, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Binds a module ID to the callback's getAssemblyName.
        /// </summary>
        private class AssemblyNameFetcher : AModuleStringFetcher
        {
            public AssemblyNameFetcher(IntPtr moduleID) : base(moduleID)
            {
            }
            public override void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr  moduleID,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize)
            {
                callback.getAssemblyName(moduleID, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Reads the assembly name for a module, starting with a 256-character buffer and retrying
        /// once if the callback asks for more.
        /// </summary>
        public string getAssemblyName(IntPtr moduleID)
        {
            throwIfNoProfiler();
            AssemblyNameFetcher theFetcher = new AssemblyNameFetcher(moduleID);
            return fetchString(theFetcher, kReasonableFirstTryStringSize); 
        }

        /// <summary>
        /// Binds module and class token to the callback's getClassName.
        /// </summary>
        private class ClassNameFetcher : ATokenStringFetcher
        {
            public ClassNameFetcher(IntPtr moduleID, uint classToken) : base(moduleID, classToken)
            {
            }
            public override void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint token,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize)
            {
                callback.getClassName(moduleID, token, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Reads the class name for a class token with the two-try string protocol.
        /// </summary>
        public string getClassName(IntPtr moduleID, uint classToken)
        {
            throwIfNoProfiler();
            ClassNameFetcher theFetcher = new ClassNameFetcher(moduleID, classToken);
            return fetchString(theFetcher, kReasonableFirstTryStringSize); 
        }

        /// <summary>
        /// Binds module and method token to the callback's getMethodName.
        /// </summary>
        private class MethodNameFetcher : ATokenStringFetcher
        {
            public MethodNameFetcher(IntPtr moduleID, uint token) : base(moduleID, token)
            {
            }
            public override void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint token,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize)
            {
                callback.getMethodName(moduleID, token, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Reads the method name for a method token with the two-try string protocol.
        /// </summary>
        public string getMethodName(IntPtr moduleID, uint methodToken)
        {
            throwIfNoProfiler();
            MethodNameFetcher theFetcher = new MethodNameFetcher(moduleID, methodToken);
            return fetchString(theFetcher, kReasonableFirstTryStringSize); 
        }

        /// <summary>
        /// Binds module and method token to the callback's getMethodSignature, for use with
        /// fetchBuffer.
        /// </summary>
        private class MethodSignatureBufferFetcher : IBufferFetcher
        {
            private readonly IntPtr fModuleID;
            private readonly uint fToken;
            public MethodSignatureBufferFetcher(IntPtr moduleID, uint token)
            {
                fModuleID = moduleID;
                fToken = token;
            }
            public void fetch(IAutoProbeProfilerCallback callback, 
                              ref byte[] buffer, 
                              uint suppliedSize, 
                              out uint actualSize)
            {
                callback.getMethodSignature(fModuleID,
                                            fToken,
                                            ref buffer,
                                            suppliedSize,
                                            out actualSize);
            }
        }

        /// <summary>
        /// Returns the raw signature bytes for a method, trimmed to the size the callback reports.
        /// The first try uses 256 bytes.
        /// </summary>
        public byte[] getMethodSignature(IntPtr moduleID, uint methodToken)
        {
            throwIfNoProfiler();
            MethodSignatureBufferFetcher theFetcher = new MethodSignatureBufferFetcher(moduleID, methodToken);
            return fetchBuffer(theFetcher, kReasonableFirstTryMethodSignatureSize);
        }

        /// <summary>
        /// Passes a 4-element array by ref together with neededBytesSize. It returns whatever array
        /// the callback leaves in tBytes, whether filled in place or replaced, and does not use the
        /// two-try protocol.
        /// </summary>
        public sbyte[] getMoreMethodBytes(IntPtr moduleID, uint methodToken, uint neededBytesSize)
        {
            throwIfNoProfiler();
            sbyte[] tBytes = new sbyte[4];
            fCallback.getMoreMethodBytes(moduleID, methodToken, neededBytesSize, ref tBytes);
            return tBytes;
        }
        
        /// <summary>
        /// The callback returns the flags as a 32-bit value, and this method narrows it to 16 bits.
        /// For example, 0x0086 is returned unchanged, while 0x10000 or more raises
        /// OverflowException rather than being silently truncated.
        /// </summary>
        public ushort getMethodFlags(IntPtr moduleID, uint methodToken)
        {
            throwIfNoProfiler();
            uint bigFlags = 0;
            fCallback.getMethodFlags(moduleID, methodToken, out bigFlags);
            if (bigFlags > ushort.MaxValue)
            {
                // This shouldn't happen...
                throw new System.OverflowException("Expected only a two-byte value for the method flags");
            }
            return (ushort) bigFlags;
        }

        /// <summary>
        /// Binds module and class token to the callback's getAssemblyNameFromClass.
        /// </summary>
        private class AssemblyNameFromClassFetcher : ATokenStringFetcher
        {
            public AssemblyNameFromClassFetcher(IntPtr moduleID, uint classToken) : base(moduleID, classToken)
            {
            }
            public override void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint token,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize)
            {
                callback.getAssemblyNameFromClass(moduleID, token, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Reads the name of the assembly that the given class token belongs to, using the two-try
        /// string protocol.
        /// </summary>
        public string getAssemblyNameFromClass(IntPtr moduleID, uint classToken)
        {
            throwIfNoProfiler();
            AssemblyNameFromClassFetcher theFetcher = new AssemblyNameFromClassFetcher(moduleID, classToken);
            return fetchString(theFetcher, kReasonableFirstTryStringSize); 
        }

        /// <summary>
        /// The result starts as false and is then whatever the callback writes. The interface is
        /// named by assembly and interface name rather than by token.
        /// </summary>
        public bool implementsInterface(IntPtr moduleID, uint classToken,
                string assemblyName, string interfaceName)
        {
            throwIfNoProfiler();
            bool retVal = false;
            fCallback.implementsInterface(moduleID, classToken, assemblyName, interfaceName, out retVal);
            return retVal;
        }

        /// <summary>
        /// Tests for a custom attribute by name on a class token. The callback's out value is
        /// returned as is.
        /// </summary>
        public bool hasClassAttribute(IntPtr moduleID, uint classToken,
                string attributeName)
        {
            throwIfNoProfiler();
            bool retVal = false;
            fCallback.hasClassAttribute(moduleID, classToken, attributeName, out retVal);
            return retVal;
        }
        
        /// <summary>
        /// Tests for a custom attribute by name on a method token. The callback's out value is
        /// returned as is.
        /// </summary>
        public bool hasMethodAttribute(IntPtr moduleID, uint methodToken,
                string attributeName)
        {
            throwIfNoProfiler();
            bool retVal = false;
            fCallback.hasMethodAttribute(moduleID, methodToken, attributeName, out retVal);
            return retVal;
        }

        /// <summary>
        /// Binds module and index to the callback's getUserString.
        /// </summary>
        private class UserStringFetcher : AIndexStringFetcher
        {
            public UserStringFetcher(IntPtr moduleID, uint index) : base(moduleID, index)
            {
            }
            public override void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint index,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize)
            {
                callback.getUserString(moduleID, index, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Reads an entry from the module's user-string storage by index with the two-try string
        /// protocol.
        /// </summary>
        public string getUserString(IntPtr moduleID, uint stringIx)
        {
            throwIfNoProfiler();
            UserStringFetcher theFetcher = new UserStringFetcher(moduleID, stringIx);
            return fetchString(theFetcher, kReasonableFirstTryStringSize); 
        }

        /// <summary>
        /// Looks up a type definition by its namespace-qualified name. The token value is whatever
        /// the callback writes.
        /// </summary>
        public uint findTypeDefTokenByName(IntPtr moduleID, string namespaceQualifiedName)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.findTypeDefTokenByName(moduleID, namespaceQualifiedName, out retVal);
            return retVal;
        }

        /// <summary>
        /// Maps a method table row index to a type token through the callback.
        /// </summary>
        public uint getTypeTokenForMethod(IntPtr moduleID, uint rowIx)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getTypeTokenForMethod(moduleID, rowIx, out retVal);
            return retVal;
        }

        /// <summary>
        /// Maps a field table row index to a type token through the callback.
        /// </summary>
        public uint getTypeTokenForField(IntPtr moduleID, uint rowIx)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getTypeTokenForField(moduleID, rowIx, out retVal);
            return retVal;
        }

        /// <summary>
        /// Class and method variants both call the same callback method, getGenericParameterCount.
        /// Only the kind of token passed in differs.
        /// </summary>
        public uint getGenericClassParameterCount(IntPtr moduleID, uint classToken)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getGenericParameterCount(moduleID, classToken, out retVal);
            return retVal;
        }
        
        public uint getGenericMethodParameterCount(IntPtr moduleID, uint methodToken)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getGenericParameterCount(moduleID, methodToken, out retVal);
            return retVal;
        }

        /// <summary>
        /// Heap size queries share one shape: check the profiler, then return the callback's out
        /// value for the given module.
        /// </summary>
        public uint getStringHeapSize(IntPtr moduleID)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getStringHeapSize(moduleID, out retVal);
            return retVal;
        }

        public uint getBlobHeapSize(IntPtr moduleID)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getBlobHeapSize(moduleID, out retVal);
            return retVal;
        }

        public uint getGuidHeapSize(IntPtr moduleID)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getGuidHeapSize(moduleID, out retVal);
            return retVal;
        }

        /// <summary>
        /// Row and column counts are per table, selected by tableIx. Both are returned from the
        /// callback unchanged.
        /// </summary>
        public uint getTableRowCount(IntPtr moduleID, uint tableIx)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getTableRowCount(moduleID, tableIx, out retVal);
            return retVal;
        }

        public uint getTableColumnCount(IntPtr moduleID, uint tableIx)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getTableColumnCount(moduleID, tableIx, out retVal);
            return retVal;
        }

        /// <summary>
        /// Reads a single cell addressed by table, column and row.
        /// </summary>
        public uint getColumn(IntPtr moduleID, uint tableIx, uint colIx, uint rowIx)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getColumn(moduleID, tableIx, colIx, rowIx, out retVal);
            return retVal;
        }

        /// <summary>
        /// Reads all columns of one row into cols, which is passed by ref so the callback can fill
        /// or replace it. The separate out value from the callback is the return value.
        /// </summary>
        public uint getTableColumnData(IntPtr moduleID, uint tableIx, uint rowIx, ref uint[] cols)
        {
            throwIfNoProfiler();
            uint retVal;
            fCallback.getTableColumnData(moduleID, tableIx, rowIx, out retVal, ref cols);
            return retVal;
        }

        /// <summary>
        /// Binds module, table and row to the callback's getTableRow, for use with fetchBuffer.
        /// </summary>
        private class TableRowBufferFetcher : IBufferFetcher
        {
            private readonly IntPtr fModuleID;
            private readonly uint fTableIx;
            private readonly uint fRowIx;
            public TableRowBufferFetcher(IntPtr moduleID, uint tableIx, uint rowIx)
            {
                fModuleID = moduleID;
                fTableIx = tableIx;
                fRowIx = rowIx;
            }
            public void fetch(IAutoProbeProfilerCallback callback,
                              ref byte[] buffer,
                              uint suppliedSize,
                              out uint actualSize)
            {
                callback.getTableRow(fModuleID, fTableIx, fRowIx, ref buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Returns one table row as raw bytes, trimmed to the reported size. The first try uses 256
        /// bytes.
        /// </summary>
        public byte[] getTableRow(IntPtr moduleID, uint tableIx, uint rowIx)
        {
            throwIfNoProfiler();
            TableRowBufferFetcher theFetcher = new TableRowBufferFetcher(moduleID, tableIx, rowIx);
            return fetchBuffer(theFetcher, kReasonableFirstTryTableRowSize);
        }

        /// <summary>
        /// Binds module and index to the callback's getString, which is separate from the
        /// user-string lookup.
        /// </summary>
        private class StringFetcher : AIndexStringFetcher
        {
            public StringFetcher(IntPtr moduleID, uint index) : base(moduleID, index)
            {
            }
            public override void doFetch(IAutoProbeProfilerCallback callback,
                                         IntPtr moduleID,
                                         uint index,
                                         StringBuilder buffer,
                                         uint suppliedSize,
                                         out uint actualSize)
            {
                callback.getString(moduleID, index, buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Reads a string-heap entry by index with the two-try string protocol.
        /// </summary>
        public string getString(IntPtr moduleID, uint stringIx)
        {
            throwIfNoProfiler();
            StringFetcher theFetcher = new StringFetcher(moduleID, stringIx);
            return fetchString(theFetcher, kReasonableFirstTryStringSize); 
        }

        /// <summary>
        /// Binds module and blob index to the callback's getBlob, for use with fetchBuffer.
        /// </summary>
        private class BlobBufferFetcher : IBufferFetcher
        {
            private readonly IntPtr fModuleID;
            private readonly uint fBlobIx;
            public BlobBufferFetcher(IntPtr moduleID, uint blobIx)
            {
                fModuleID = moduleID;
                fBlobIx = blobIx;
            }
            public void fetch(IAutoProbeProfilerCallback callback,
                              ref byte[] buffer,
                              uint suppliedSize,
                              out uint actualSize)
            {
                callback.getBlob(fModuleID, fBlobIx, ref buffer, suppliedSize, out actualSize);
            }
        }

        /// <summary>
        /// Returns a blob as a byte array of exactly the reported size. The first try uses 256
        /// bytes.
        /// </summary>
        public byte[] getBlob(IntPtr moduleID, uint blobIx)
        {
            throwIfNoProfiler();
            BlobBufferFetcher theFetcher = new BlobBufferFetcher(moduleID, blobIx);
            return fetchBuffer(theFetcher, kReasonableFirstTryBlobSize);
        }

        /// <summary>
        /// Passes a 16-byte array and its length by ref. The callback may replace the array, so the
        /// length is checked afterward and anything other than 16 bytes raises
        /// InvalidOperationException.
        /// </summary>
        public byte[] getGuid(IntPtr moduleID, uint guidIx)
        {
            throwIfNoProfiler();
            byte[] theGuid = new byte[16];
            fCallback.getGuid(moduleID, guidIx, ref theGuid, (uint)theGuid.Length);
            if (theGuid.Length != 16)
            {
                // Should never happen.
                throw new System.InvalidOperationException("GUIDs must be exactly 16 bytes");
            }
            return theGuid;
        }

        /// <summary>
        /// The signature must be non-null because its length is read before the call. Returns the
        /// token the callback reports, with madeModification set by the callback.
        /// </summary>
        public uint addLocalSignature(IntPtr moduleID, byte[] signature, out bool madeModification)
        {
            throwIfNoProfiler();
            uint token = 0;
            fCallback.addLocalSignature(moduleID, signature, (uint)signature.Length, out token, out madeModification);
            return token;
        }

        /// <summary>
        /// Returns the token for the user string as reported by the callback, and madeModification
        /// as set by the callback.
        /// </summary>
        public uint addUserString(IntPtr moduleID, string str, out bool madeModification)
        {
            throwIfNoProfiler();
            uint token = 0;
            fCallback.addUserString(moduleID, str, out token, out madeModification);
            return token;
        }

        public uint addTypeRef(IntPtr moduleID, string assemblyName,
                               byte[] assemblyToken,
                               ushort assemblyMajorVersion,
                               ushort assemblyMinorVersion,
                               ushort assemblyBuildNumber,
                               ushort assemblyRevisionNumber,
                               string className,
                               out bool madeModification)
        {
            throwIfNoProfiler();
            uint token = 0;
            // A null assemblyToken is allowed and is passed with length 0. The four version parts
            // and the class name are forwarded unchanged, and the resulting token is returned.
            fCallback.addTypeRef(moduleID,
                                 assemblyName,
                                 assemblyToken,
                                 (uint)(assemblyToken == null ? 0 : assemblyToken.Length),
                                 assemblyMajorVersion,
                                 assemblyMinorVersion,
                                 assemblyBuildNumber,
                                 assemblyRevisionNumber,
                                 className,
                                 out token,
                                 out madeModification);
            return token;
        }

        public uint addMethodRef(IntPtr moduleID, string assemblyName,
                                 byte[] assemblyToken,
                                 ushort assemblyMajorVersion,
                                 ushort assemblyMinorVersion,
                                 ushort assemblyBuildNumber,
                                 ushort assemblyRevisionNumber,
                                 string className,
                                 string methodName,
                                 byte[] signature,
                                 out bool madeModification)
        {
            throwIfNoProfiler();
            uint token = 0;
            // assemblyToken may be null and is then sent with length 0, but signature must be
            // non-null because its Length is read.
            fCallback.addMethodRef(moduleID,
                                   assemblyName,
                                   assemblyToken,
                                   (uint)(assemblyToken == null ? 0 : assemblyToken.Length),
                                   assemblyMajorVersion,
                                   assemblyMinorVersion,
                                   assemblyBuildNumber,
                                   assemblyRevisionNumber,
                                   className,
                                   methodName,
                                   signature,
                                   (uint)signature.Length,
                                   out token,
                                   out madeModification);
            return token;
        }

        public uint addCustomAttribute(IntPtr moduleID, uint methodToken,
                                       string assemblyName,
                                       byte[] assemblyToken,
                                       ushort assemblyMajorVersion,
                                       ushort assemblyMinorVersion,
                                       ushort assemblyBuildNumber,
                                       ushort assemblyRevisionNumber,
                                       string className,
                                       string methodName,
                                       byte[] constructorSignature,
                                       byte[] attributeData,
                                       out bool madeModification)
        {
            throwIfNoProfiler();
            uint token = 0;
            // assemblyToken and attributeData may each be null and are then passed with length 0.
            // constructorSignature must be non-null because its Length is read.
            fCallback.addCustomAttribute(moduleID, 
                                         methodToken,
                                         assemblyName,
                                         assemblyToken,
                                         (uint)(assemblyToken == null ? 0 : assemblyToken.Length),
                                         assemblyMajorVersion,
                                         assemblyMinorVersion,
                                         assemblyBuildNumber,
                                         assemblyRevisionNumber,
                                         className,
                                         methodName,
                                         constructorSignature,
                                         (uint)constructorSignature.Length,
                                         attributeData,
                                         (uint)(attributeData == null ? 0 : attributeData.Length),
                                         out token,
                                         out madeModification);
            return token;
        }

        /// <summary>
        /// One attempt at reading the interface list: allocates two unmanaged arrays of
        /// interfaceCount buffers, each holding stringSize characters, lets the callback fill them,
        /// and converts them to managed strings. actualStringSize reports the per-string size the
        /// callback needed.
        /// </summary>
        private void getImplementedInterfacesHelper(IntPtr moduleID, uint classToken, uint interfaceCount, 
                                         out string[] assemblyNames, out string[] classNames, 
                                         uint stringSize, out uint actualStringSize)
        {
            UnmanagedStringArray assemblyNamesArray = null;
            UnmanagedStringArray classNamesArray = null;
            // Either array's constructor or the callback may throw. The finally block frees
            // whichever arrays were created.
            try
            {
                assemblyNamesArray = new UnmanagedStringArray(interfaceCount, stringSize);
                classNamesArray = new UnmanagedStringArray(interfaceCount, stringSize);
                fCallback.getImplementedInterfaces(moduleID, classToken, interfaceCount,
                            assemblyNamesArray.getUnmanagedStringArray(),
                            classNamesArray.getUnmanagedStringArray(),
                            stringSize,
                            out actualStringSize);
                // Conversion copies the strings into managed memory before the finally block frees
                // the unmanaged buffers, so the returned arrays stay valid.
                assemblyNames = assemblyNamesArray.convertToManaged();
                classNames = classNamesArray.convertToManaged();
            }
            finally
            {
                // Null checks cover the case where the first or second constructor threw before
                // its variable was assigned.
                if (assemblyNamesArray != null)
                {
                    assemblyNamesArray.dispose();
                }
                if (classNamesArray != null)
                {
                    classNamesArray.dispose();
                }
            }
        }

        /// <summary>
        /// Shared, read-only empty result handed out for classes with no interfaces, instead of
        /// allocating new empty arrays.
        /// </summary>
        private static readonly string[] kZeroLengthStringArray = new string[0];

        /// <summary>
        /// Gets the interface count first, then reads names with a retry loop. If the count is 0,
        /// both outputs are the shared empty array and no unmanaged memory is allocated.
        /// </summary>
        public void getImplementedInterfaces(IntPtr moduleID, uint classToken,
                                             out string[] assemblyNames, out string[] classNames)
        {
            throwIfNoProfiler();
            // Starts each string buffer at 512 characters, twice the usual first-try size, because
            // interface names carry assembly and namespace parts.
            uint initialStringLength = kReasonableFirstTryStringSize * 2; // heuristic

            uint stringLength = initialStringLength;

            uint interfaceCount;
            fCallback.getImplementedInterfaceCount(moduleID, classToken, out interfaceCount);
            if (interfaceCount > 0)
            {
                // Each pass uses the size the previous pass reported. For example, 512 supplied
                // and 700 reported leads to a pass at 700. The loop stops once the reported size
                // is not larger than the supplied size, and the last pass's arrays are the result.
                do
                {
                    stringLength = initialStringLength;
                    getImplementedInterfacesHelper(moduleID, classToken, interfaceCount,
                                out assemblyNames, out classNames, 
                                stringLength,
                                out initialStringLength);
                } while (initialStringLength > stringLength);
            }
            else
            {
                // Both outputs point at the same shared array, which is safe only because it has
                // no elements to change.
                assemblyNames = kZeroLengthStringArray;
                classNames = kZeroLengthStringArray;
            }
        }

        /// <summary>
        /// Holds an unmanaged array of pointers, each to a separate string buffer, laid out for a
        /// native callee to fill. It must be released with dispose, and the pointer from
        /// getUnmanagedStringArray is valid only until then.
        /// </summary>
        private class UnmanagedStringArray
        {
            private uint fStringCount;
            private uint fPerStringCharCount;
            private IntPtr fBuffer;

            /// <summary>
            /// Allocates the pointer array, then one buffer per string. If any allocation throws,
            /// the finally block releases whatever was allocated so far.
            /// </summary>
            public UnmanagedStringArray(uint stringCount, uint charCount)
            {
                bool havePointers = false;
                try
                {
                    fStringCount = stringCount;
                    fPerStringCharCount = charCount;
                    int ptrSize = Marshal.SizeOf(typeof(IntPtr)); // returns 8 on 64-bit platforms
                    int charSize = Marshal.SizeOf(typeof(char));

                    // allocate the top level array:
                    int topLevelSize = (int)stringCount * ptrSize;
                    fBuffer = Marshal.AllocCoTaskMem(topLevelSize);
                    // Setting every slot to zero first means that, after a failure partway
                    // through, cautiousDispose frees only slots that hold real buffers.
                    for (int i = 0; i < fStringCount; ++i)
                    {
                        Marshal.WriteIntPtr(fBuffer, i * ptrSize, IntPtr.Zero);
                    }

                    // Now allocate the lower level string:
                    for (int i = 0; i < fStringCount; ++i)
                    {
                        // One extra character per buffer leaves room for a terminator after
                        // charCount characters.
                        IntPtr lowLevelBuffer = Marshal.AllocCoTaskMem(((int)charCount + 1) * charSize);
                        Marshal.WriteIntPtr(fBuffer, i * ptrSize, lowLevelBuffer);
                    }
                    // Set only after every buffer is allocated, so a normally completed
                    // constructor keeps its memory.
                    havePointers = true;
                }
                finally
                {
                    // If allocation of the pointer array itself failed, fBuffer is still zero and
                    // cautiousDispose does nothing.
                    if (!havePointers)
                    {
                        cautiousDispose();  // could have two frees,hence cautiousDispose
                    }
                }
            }
            /// <summary>
            /// Returns the raw pointer-array address for the callback. Ownership stays with this
            /// object.
            /// </summary>
            public IntPtr getUnmanagedStringArray()
            {
                return fBuffer;
            }

            /// <summary>
            /// Reads each slot's buffer as a null-terminated UTF-16 string. The result therefore
            /// depends on the callee having terminated every string it wrote.
            /// </summary>
            public string[] convertToManaged()
            {
                string[] retVal = new string[fStringCount];
                int ptrSize = Marshal.SizeOf(typeof(IntPtr)); // returns 8 on 64-bit platforms
                for (int i = 0; i < fStringCount; ++i)
                {
                    IntPtr lowLevelBuffer = Marshal.ReadIntPtr(fBuffer, i * ptrSize);
                    String theString = Marshal.PtrToStringUni(lowLevelBuffer);
                    // Interned so that repeated assembly and interface names share one instance.
                    retVal[i] = string.Intern(theString);
                }
                return retVal;
            }

            public void dispose()
            {
                cautiousDispose();
            }

            /// <summary>
            /// Frees each non-zero string buffer, then the pointer array. A zero fBuffer means
            /// nothing was allocated.
            /// </summary>
            private void cautiousDispose()
            {
                if (fBuffer != IntPtr.Zero)
                {
                    int ptrSize = Marshal.SizeOf(typeof(IntPtr)); // returns 8 on 64-bit platforms
                    for (int i = 0; i < fStringCount; ++i)
                    {
                        IntPtr lowLevelBuffer = Marshal.ReadIntPtr(fBuffer, i * ptrSize);
                        if (lowLevelBuffer != IntPtr.Zero)
                        {
                            Marshal.FreeCoTaskMem(lowLevelBuffer);
                        }
                    }
                    Marshal.FreeCoTaskMem(fBuffer);
                }
            }
        }

        /// <summary>
        /// The single shim that every operation forwards to. It is set in the constructor and never
        /// replaced.
        /// </summary>
        private IAutoProbeProfilerCallback fCallback;
        /// <summary>
        /// False until the first setProfiler call, and never reset afterward.
        /// </summary>
        private bool fSetProfiler;
        /// <summary>
        /// First-try sizes for the two-try fetches, in characters for strings and in bytes for
        /// signatures, rows and blobs. Interface names use twice the string size.
        /// </summary>
        private const int kReasonableFirstTryStringSize = 256;
        private const int kReasonableFirstTryMethodSignatureSize = 256;
        private const int kReasonableFirstTryTableRowSize = 256;
        private const int kReasonableFirstTryBlobSize = 256;
        private const int kMaxRefetchMethodBytesSize = 4;

    }
}
