/*
 * Wraps a metadata manipulator and forwards calls to it, keeping a scoreboard of how often each
 * operation, named by a verb string, is invoked. Counting runs through bottleneck, which bumps a
 * lifetime total, a per-method total and the matching VerbScoreboard. methodStart forwards and
 * then zeroes the per-method counters. methodComplete forwards and then writes both totals and one
 * line per verb to the EmergencyLog, so calls are expected to be bracketed by that pair. The
 * batching-only operation goes to a second reference, which the constructors set from the same
 * backing object.
 */
using System;
using System.Collections;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.autoprobe.dotnet.metadatacache {

    /// <summary>
    /// Implements both interfaces so it can stand in for either. Most methods go to
    /// fBackingManipulator, while getImplementedInterfaces goes to fBackingBatchingManipulator.
    /// </summary>
    internal class ScoreboardingManipulator : IProfilerMetaDataBatchingManipulator, IProfilerMetaDataManipulator {

        /// <summary>
        /// Per-verb counters. The method count is zeroed at each methodStart, while the total keeps
        /// growing for the life of the wrapper.
        /// </summary>
        private class VerbScoreboard {
            private readonly String fVerb;
            private int fMethodCount;
            private int fTotalCount;
            public VerbScoreboard (String verb) {
                fVerb = verb;
            }
            /// <summary>
            /// Both counters rise together and only the method count is ever reset, so the total is
            /// never smaller than the method count.
            /// </summary>
            public void count () {
                fMethodCount ++;
                fTotalCount ++;
            }
            /// <summary>
            /// Called only from methodStart; the total is left unchanged.
            /// </summary>
            public void resetMethodCount () {
                fMethodCount = 0;
            }
            public String getName () {
                return fVerb;
            }
            public int getMethodCount () {
                return fMethodCount;
            }
            public int getTotalCount () {
                return fTotalCount;
            }
        }

        /// <summary>
        /// Label written into each scoreboard log line.
        /// </summary>
        private readonly String fName;
        private readonly IProfilerMetaDataManipulator fBackingManipulator;
        /// <summary>
        /// Null when the first constructor is given a backing that does not also implement the
        /// batching interface, because the as cast in that constructor yields null.
        /// </summary>
        private readonly IProfilerMetaDataBatchingManipulator fBackingBatchingManipulator;
        /// <summary>
        /// Calls counted since construction; never reset.
        /// </summary>
        private int fTotalCallCount;
        /// <summary>
        /// Calls counted since the last methodStart. Before any methodStart, it equals the lifetime
        /// total.
        /// </summary>
        private int fMethodCallCount;
        /// <summary>
        /// Maps each verb string to its VerbScoreboard. Entries are added on first use and never
        /// removed, so the log lists only verbs called at least once.
        /// </summary>
        private readonly Hashtable fVerbs;
        /// <summary>
        /// Receives the report written by methodComplete; nothing else in this class writes to it.
        /// </summary>
        private readonly EmergencyLog fLog;

        /// <summary>
        /// The overload is chosen by the static type of the backing argument. Here, the batching
        /// reference is taken by a runtime as cast.
        /// </summary>
        public ScoreboardingManipulator (String name,
                                         IProfilerMetaDataManipulator backingManipulator,
                                         EmergencyLog log) {
            fName = name;
            fBackingManipulator = backingManipulator;
            fBackingBatchingManipulator = backingManipulator as IProfilerMetaDataBatchingManipulator;
            fLog = log;
            fVerbs = new Hashtable ();
        }

        /// <summary>
        /// This constructor always sets the batching backing; the other one sets it only when
        /// the backing it is given also supports batching.
        /// </summary>
        public ScoreboardingManipulator (String name,
                                         IProfilerMetaDataBatchingManipulator backingManipulator,
                                         EmergencyLog log) {
            fName = name;
            fBackingManipulator = backingManipulator;
            fBackingBatchingManipulator = backingManipulator;
            fLog = log;
            fVerbs = new Hashtable ();
        }

        /// <summary>
        /// Example: after methodStart, calls to getString, getString and getBlob leave
        /// fMethodCallCount at 3. The getString entry's method count is 2 and the getBlob entry's
        /// is 1, and the lifetime figures rise by the same amounts.
        /// </summary>
        private void bottleneck (String verb) {
            fTotalCallCount ++;
            fMethodCallCount ++;
            // The as cast returns null for a verb not seen yet, which triggers creation of its
            // scoreboard.
            VerbScoreboard b = fVerbs [verb] as VerbScoreboard;
            if (b == null) {
                b = new VerbScoreboard (verb);
                fVerbs [verb] = b;
            }
            b.count ();
        }

        public void methodStart () {
            // The backing is told first, so if it throws, the counters keep their old values.
            fBackingManipulator.methodStart ();
            fMethodCallCount = 0;
            // Values are read from the live table, so a verb added later starts from zero at its
            // first count.
            ICollection values = fVerbs.Values;
            // Zeroes every known verb, including ones not called in the coming method, so their
            // method figures read 0 at methodComplete.
            foreach (VerbScoreboard b in values) {
                b.resetMethodCount ();
            }
        }

        public void methodComplete () {
            // Forwards before logging. The counters are not reset here, so without a following
            // methodStart the next calls keep adding to the same per-method figures.
            fBackingManipulator.methodComplete ();
            // String.Concat over an object array turns each element into text, so the int count
            // prints as decimal digits, for example "scoreboard: NAME lifetime total: 42".
            object[] args = new object[4];
            args [0] = "scoreboard: ";
            args [1] = fName;
            args [2] = " lifetime total: ";
            args [3] = fTotalCallCount;
            fLog.log (String.Concat (args));
            object[] args2 = new object[4];
            args2 [0] = "scoreboard: ";
            args2 [1] = fName;
            args2 [2] = " method total: ";
            args2 [3] = fMethodCallCount;
            fLog.log (String.Concat (args2));
            // Header line before the per-verb lines. With no verbs counted yet, it is followed
            // directly by the blank line.
            fLog.log ("verbs:");
            ICollection values = fVerbs.Values;
            // Hashtable enumeration order is unspecified, so verb lines can appear in any order
            // and may differ between reports.
            foreach (VerbScoreboard b in values) {
                object[] args3 = new object[6];
                args3 [0] = "    verb: ";
                args3 [1] = b.getName ();
                args3 [2] = " lifetime: ";
                args3 [3] = b.getTotalCount ();
                args3 [4] = " method: ";
                args3 [5] = b.getMethodCount ();
                fLog.log (string.Concat (args3));
            }
            // A blank line separates one method's report from the next.
            fLog.log ("");
        }

        public void setProfiler (IntPtr profilerObject) {
            // This method and the forwarding methods below that call bottleneck count before
            // delegating, so a call that throws in the backing is still counted.
            bottleneck ("setProfiler");
            fBackingManipulator.setProfiler (profilerObject);
        }

        public void setMetaDataIntfs (IntPtr metaDataImport, IntPtr metaDataTables,
                    IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr
                    metaDataAssemblyEmit, bool isVersion2) {
            // Here, as in the other forwarding methods that call bottleneck, the verb is the
            // method's own name, so each log line maps directly to one interface operation.
            bottleneck ("setMetaDataIntfs");
            fBackingManipulator.setMetaDataIntfs (metaDataImport, metaDataTables,
                    metaDataAssemblyImport, metaDataEmit, metaDataAssemblyEmit,
                    isVersion2);
        }

        public void setSupportsGenerics () {
            bottleneck ("setSupportsGenerics");
            fBackingManipulator.setSupportsGenerics ();
        }

        public void shutdown () {
            // Shutdown is counted like any other verb. Only methodComplete writes counts out, so a
            // shutdown after the last methodComplete does not appear in any report.
            bottleneck ("shutdown");
            fBackingManipulator.shutdown ();
        }

        /// <summary>
        /// Module-scoped queries take the module ID and pass it on unchanged.
        /// </summary>
        public String getAssemblyName (IntPtr moduleID) {
            bottleneck ("getAssemblyName");
            return fBackingManipulator.getAssemblyName (moduleID);
        }

        public String getClassName (IntPtr moduleID, uint classToken) {
            bottleneck ("getClassName");
            return fBackingManipulator.getClassName (moduleID, classToken);
        }

        public String getMethodName (IntPtr moduleID, uint methodToken) {
            bottleneck ("getMethodName");
            return fBackingManipulator.getMethodName (moduleID, methodToken);
        }

        public byte[] getMethodSignature (IntPtr moduleID, uint methodToken) {
            bottleneck ("getMethodSignature");
            return fBackingManipulator.getMethodSignature (moduleID, methodToken);
        }

        /// <summary>
        /// neededBytesSize is forwarded as given; the size of the returned sbyte array is left to
        /// the backing.
        /// </summary>
        public sbyte[] getMoreMethodBytes (IntPtr moduleID, uint methodToken,
                                           uint neededBytesSize) {
            bottleneck ("getMoreMethodBytes");
            return fBackingManipulator.getMoreMethodBytes (moduleID, methodToken,
                                                           neededBytesSize);
        }

        public ushort getMethodFlags (IntPtr moduleID, uint methodToken) {
            bottleneck ("getMethodFlags");
            return fBackingManipulator.getMethodFlags (moduleID, methodToken);
        }

        public String getAssemblyNameFromClass (IntPtr moduleID,
                                                uint classToken) {
            bottleneck ("getAssemblyNameFromClass");
            return fBackingManipulator.getAssemblyNameFromClass (moduleID,
                                                                 classToken);
        }

        public bool implementsInterface (IntPtr moduleID, uint classToken,
                                         String assemblyName,
                                         String interfaceName) {
            bottleneck ("implementsInterface");
            return fBackingManipulator.implementsInterface (moduleID, classToken,
                                                            assemblyName,
                                                            interfaceName);
        }

        public bool hasClassAttribute (IntPtr moduleID, uint classToken,
                                       String attributeName) {
            bottleneck ("hasClassAttribute");
            return fBackingManipulator.hasClassAttribute (moduleID, classToken,
                                                          attributeName);
        }

        public bool hasMethodAttribute (IntPtr moduleID, uint methodToken,
                                        String attributeName) {
            bottleneck ("hasMethodAttribute");
            return fBackingManipulator.hasMethodAttribute (moduleID, methodToken,
                                                           attributeName);
        }

        public String getUserString (IntPtr moduleID, uint stringIx) {
            bottleneck ("getUserString");
            return fBackingManipulator.getUserString (moduleID, stringIx);
        }

        public uint findTypeDefTokenByName (IntPtr moduleID,
                                            String namespaceQualifiedName) {
            bottleneck ("findTypeDefTokenByName");
            return fBackingManipulator.findTypeDefTokenByName (moduleID,
                                                               namespaceQualifiedName);
        }

        /// <summary>
        /// rowIx is passed through as is; any mapping to a token happens in the backing.
        /// </summary>
        public uint getTypeTokenForMethod (IntPtr moduleID, uint rowIx) {
            bottleneck ("getTypeTokenForMethod");
            return fBackingManipulator.getTypeTokenForMethod (moduleID, rowIx);
        }

        public uint getTypeTokenForField (IntPtr moduleID, uint rowIx) {
            bottleneck ("getTypeTokenForField");
            return fBackingManipulator.getTypeTokenForField (moduleID, rowIx);
        }

        public uint getGenericClassParameterCount (IntPtr moduleID,
                                                   uint classToken) {
            bottleneck ("getGenericClassParameterCount");
            return fBackingManipulator.getGenericClassParameterCount (moduleID,
                   classToken);
        }

        public uint getGenericMethodParameterCount (IntPtr moduleID,
                                                    uint methodToken) {
            bottleneck ("getGenericMethodParameterCount");
            return fBackingManipulator.getGenericMethodParameterCount (moduleID,
                   methodToken);
        }

        public uint getStringHeapSize (IntPtr moduleID) {
            bottleneck ("getStringHeapSize");
            return fBackingManipulator.getStringHeapSize (moduleID);
        }

        public uint getBlobHeapSize (IntPtr moduleID) {
            bottleneck ("getBlobHeapSize");
            return fBackingManipulator.getBlobHeapSize (moduleID);
        }

        public uint getGuidHeapSize (IntPtr moduleID) {
            bottleneck ("getGuidHeapSize");
            return fBackingManipulator.getGuidHeapSize (moduleID);
        }

        /// <summary>
        /// Table queries are counted per call, so code that reads many rows raises the getTableRow
        /// and getColumn counts quickly, which the per-method figures show.
        /// </summary>
        public uint getTableRowCount (IntPtr moduleID, uint tableIx) {
            bottleneck ("getTableRowCount");
            return fBackingManipulator.getTableRowCount (moduleID, tableIx);
        }

        public uint getTableColumnCount (IntPtr moduleID, uint tableIx) {
            bottleneck ("getTableColumnCount");
            return fBackingManipulator.getTableColumnCount (moduleID, tableIx);
        }

        public byte[] getTableRow (IntPtr moduleID, uint tableIx, uint rowIx) {
            bottleneck ("getTableRow");
            return fBackingManipulator.getTableRow (moduleID, tableIx, rowIx);
        }

        public uint getColumn (IntPtr moduleID, uint tableIx, uint colIx,
                               uint rowIx) {
            bottleneck ("getColumn");
            return fBackingManipulator.getColumn (moduleID, tableIx, colIx, rowIx);
        }

        /// <summary>
        /// cols is passed by ref straight through, so the caller afterwards sees whatever array the
        /// backing leaves in it. The wrapper does not inspect it.
        /// </summary>
        public uint getTableColumnData (IntPtr moduleID, uint tableIx,
                                        uint rowIx, ref uint[] cols) {
            bottleneck ("getTableColumnData");
            return fBackingManipulator.getTableColumnData (moduleID, tableIx,
                                                           rowIx, ref cols);
        }

        /// <summary>
        /// Counts every request that reaches this wrapper. Under a caching layer such as
        /// ModuleInfo's string cache, only the calls that miss that cache would be counted.
        /// </summary>
        public String getString (IntPtr moduleID, uint stringIx) {
            bottleneck ("getString");
            return fBackingManipulator.getString (moduleID, stringIx);
        }

        public byte[] getBlob (IntPtr moduleID, uint blobIx) {
            bottleneck ("getBlob");
            return fBackingManipulator.getBlob (moduleID, blobIx);
        }

        public byte[] getGuid (IntPtr moduleID, uint guidIx) {
            bottleneck ("getGuid");
            return fBackingManipulator.getGuid (moduleID, guidIx);
        }

        /// <summary>
        /// The out flag is set by the backing and handed back unchanged; the wrapper adds no logic
        /// of its own around modifications.
        /// </summary>
        public uint addLocalSignature (IntPtr moduleID, byte[] signature,
                                       out bool madeModification) {
            bottleneck ("addLocalSignature");
            return fBackingManipulator.addLocalSignature (moduleID, signature,
                                                          out madeModification);
        }

        public uint addUserString (IntPtr moduleID, String str,
                                   out bool madeModification) {
            bottleneck ("addUserString");
            return fBackingManipulator.addUserString (moduleID, str,
                                                      out madeModification);
        }

        /// <summary>
        /// All assembly identity parts are passed through in the same order, with no checks here.
        /// </summary>
        public uint addTypeRef (IntPtr moduleID, String assemblyName,
                                byte[] assemblyToken,
                                ushort assemblyMajorVersion,
                                ushort assemblyMinorVersion,
                                ushort assemblyBuildNumber,
                                ushort assemblyRevisionNumber, String className,
                                out bool madeModification) {
            bottleneck ("addTypeRef");
            return fBackingManipulator.addTypeRef (moduleID, assemblyName,
                                                  assemblyToken,
                                                  assemblyMajorVersion,
                                                  assemblyMinorVersion,
                                                  assemblyBuildNumber,
                                                  assemblyRevisionNumber,
                                                  className, out madeModification);
        }

        /// <summary>
        /// Same pass-through as addTypeRef, with the method name and signature added.
        /// </summary>
        public uint addMethodRef (IntPtr moduleID, String assemblyName,
                                  byte[] assemblyToken,
                                  ushort assemblyMajorVersion,
                                  ushort assemblyMinorVersion,
                                  ushort assemblyBuildNumber,
                                  ushort assemblyRevisionNumber, String className,
                                  String methodName, byte[] signature,
                                  out bool madeModification) {
            bottleneck ("addMethodRef");
            return fBackingManipulator.addMethodRef (moduleID, assemblyName,
                                                    assemblyToken,
                                                    assemblyMajorVersion,
                                                    assemblyMinorVersion,
                                                    assemblyBuildNumber,
                                                    assemblyRevisionNumber,
                                                    className, methodName,
                                                    signature, out madeModification);
        }

        public uint addCustomAttribute (IntPtr moduleID, uint methodToken,
                                        String assemblyName,
                                        byte[] assemblyToken,
                                        ushort assemblyMajorVersion,
                                        ushort assemblyMinorVersion,
                                        ushort assemblyBuildNumber,
                                        ushort assemblyRevisionNumber,
                                        String className, String methodName,
                                        byte[] signature, byte[] attributeData,
                                        out bool madeModification) {
            return fBackingManipulator.addCustomAttribute (moduleID, methodToken,
                                                          assemblyName,
                                                          assemblyToken,
                                                          assemblyMajorVersion,
                                                          assemblyMinorVersion,
                                                          assemblyBuildNumber,
                                                          assemblyRevisionNumber,
                                                          className, methodName,
                                                          signature, attributeData,
                                                          out madeModification);
        }

        /// <summary>
        /// Counted like the other calls, but delegated through the batching reference rather than
        /// fBackingManipulator.
        /// </summary>
        public void getImplementedInterfaces (IntPtr moduleID,
                                              uint classToken,
                                              out String[] assemblyNames,
                                              out String[] classNames) {
            bottleneck ("getImplementedInterfaces");
            // Needs a backing that supports batching.
            fBackingBatchingManipulator.getImplementedInterfaces (moduleID,
                    classToken, out assemblyNames, out classNames);
        }
    }
}
