/*
 * Receives method-compilation callbacks from a native profiler, gives the agent's probe builder a
 * model of the method together with its original IL, and returns the rewritten IL, or an empty
 * buffer when there is no rewrite. AutoProbeBridge performs one-time setup on the first call: it
 * hands over the profiler and metadata interfaces and looks up the agent assembly. Every later
 * call only refreshes the interfaces before building the models. AutoProbeClass and
 * AutoProbeMethod answer the agent's questions through a MetaDataWrapper. The wrapper's
 * MetaDataInquisitor pins the module, class and method tokens and forwards each query to the
 * shared manipulator. Modules that were rewritten, or that needed a new heap, go into a
 * process-wide static table, and this table changes how later methods in those modules are
 * handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using com.melsabex.diagnos.personality.dotnet.common;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.autoprobe.dotnet.metadatacache;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.exception;
using com.melsabex.wilyassert;
using AssemblyName = System.Reflection.AssemblyName;

namespace com.melsabex.introscope.autoprobe.dotnet {
	[Guid("00D2552C-496E-4990-B08E-19859C894BBF")]
	public class AutoProbeBridge : IAutoProbeBridge {
		/// <summary>
		/// Reads the logging switches and the startup delay once. It then builds the module cache
		/// and the manipulator over a single DirectMetaDataAccess, so both read metadata through
		/// the same object, and registers a shutdown handler chosen by the runtime version.
		/// </summary>
		public AutoProbeBridge() {
			fLog = loadLog("com.melsabex.introscope.autoprobe.managed.log");
			fLogMethodBytes = hasProperty("com.melsabex.introscope.autoprobe.log.all.method.bytes");
			fLogChangedMethodBytes = hasProperty("com.melsabex.introscope.autoprobe.log.changed.method.bytes");
			fLogRawBytes = hasProperty("com.melsabex.introscope.autoprobe.log.raw.bytes");
			fLogMetadataAccess = hasProperty("com.melsabex.introscope.autoprobe.log.metadata.access");
			// A missing or unparsable value leaves the delay at 0, and 0 means no sleep in
			// safeTransformMethod.
			fStartupDelayInMillis = getOptionalIntegerProperty("com.melsabex.introscope.autoprobe.startupDelayInMillis", 0);

			fLog.log("Before allocating callback");
			DirectMetaDataAccess directAccess = new DirectMetaDataAccess();
			fModuleCache = new ModuleCache(directAccess);
			fManipulator = CacheFactory.createCachingMetaDataManipulator(directAccess, fModuleCache, fLog, fLogMetadataAccess);
			
			fLog.log("After allocating callback");
			String envVersion = Environment.Version.ToString();
			
			// A runtime whose version string starts with "1." gets the handler that only logs. Any
			// other version, such as 2.0, gets OnShutdown, which also shuts the manipulator down.
			if (envVersion.StartsWith(kCLRv1VersionPrefix)) {
				AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnShutdownCLRv1);
			} else {
				AppDomain.CurrentDomain.ProcessExit += new EventHandler(OnShutdown);
			}
		}

		/// <summary>
		/// Any failure while creating the log is swallowed, and null is returned in its place.
		/// </summary>
		private EmergencyLog loadLog(String propertyName) {
			try {
				return EmergencyLog.createLogFromProperty(propertyName, "[AutoProbeBridge]");
			} catch (Exception) {
				// We don't want exceptions while trying to see if we can log.
			}
			return null;
		}
		
		/// <summary>
		/// Only the presence of the property matters: a property set to any value, even an empty
		/// one, counts as on, and a failed lookup counts as off.
		/// </summary>
		private bool hasProperty(String propertyName) {
			try {
				return SystemGlue.getProperty(propertyName) != null;
			} catch (Exception) {
				// We don't want exceptions while trying to see if we can log.
			}
			return false;
		}
		
		/// <summary>
		/// Returns the default when the property is missing or its value does not parse as a uint.
		/// For example, "abc", "-1" or a number above uint.MaxValue all give the default, because
		/// Parse throws and the exception is swallowed.
		/// </summary>
		private uint getOptionalIntegerProperty(String propertyName, uint defaultValue) {
			try {
				String stringValue = SystemGlue.getProperty(propertyName);
				if (stringValue != null) {
					return uint.Parse(stringValue);
				}
			} catch (Exception) {
				// We don't want exceptions while trying to see if we can log.
			}
			return defaultValue;
		}



		/// <summary>
		/// Entry point for each method the profiler passes in, and no exception leaves it. An
		/// AutoProbeFailedException logs only its message, while any other exception logs both its
		/// message and the exception itself. Both cases still assign the out buffer, as C# requires
		/// on every path.
		/// </summary>
		public void transformMethod(IntPtr metaDataImport, IntPtr metaDataTables, IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr metaDataAssemblyEmit, bool isVersion2,
									IntPtr profilerObject, IntPtr functionID, IntPtr moduleID, uint classToken, uint superClassToken, uint methodToken,
									sbyte[] origILBuffer, out sbyte[] newILBuffer) {
			try {
				safeTransformMethod(metaDataImport, metaDataTables, metaDataAssemblyImport, metaDataEmit, metaDataAssemblyEmit, isVersion2, profilerObject, functionID,
									moduleID, classToken, superClassToken, methodToken, origILBuffer, out newILBuffer);
			} catch (AutoProbeFailedException apfe) {
				fLog.log(apfe.Message);
				// A zero-length buffer is the same "no rewrite" value that safeTransformMethod
				// produces when the agent returns null.
				newILBuffer = new sbyte[0];
			} catch (Exception e) {
				fLog.log("Caught error: " + e.Message);
				fLog.log(e);
				newILBuffer = new sbyte[0];
			}
		}

		/// <summary>
		/// Forwards each loaded assembly to the agent's transformAssembly. Null or empty names are
		/// skipped, as are names ending in any of the three listed suffixes. A failure is logged
		/// and not rethrown, so the profiler callback always returns normally.
		/// </summary>
		public void assemblyLoaded(IntPtr assemblyID, String assemblyName) {
			if (assemblyName != null && assemblyName.Length != 0 && !assemblyName.EndsWith("melsabex.agent.dll") && !assemblyName.EndsWith("system.web.dll") && !assemblyName.EndsWith("mscorlib.dll")) {
				try {
					// The agent takes the ID as an int and only names it in messages, so on a 64-bit
					// process it is cut to its low 32 bits rather than refused.
					AgentShim.ProbeBuilderEntryPoint_transformAssembly(unchecked((int) assemblyID.ToInt64()), assemblyName);
				} catch (Exception e) {
					fLog.log("Caught error: " + e.Message);
					fLog.log(e);
				}
			}
		}

		/// <summary>
		/// methodStart is called before anything else, and methodComplete runs in the finally
		/// block, so every start is paired with a completion even when a step throws. After setup,
		/// the method resolves the module and class from the cache and reads the names. It then
		/// builds the inquisitor, wrapper and models, calls the agent, turns a null result into an
		/// empty buffer, logs if asked, and marks the module when the result is non-empty.
		/// </summary>
		private void safeTransformMethod(IntPtr metaDataImport, IntPtr metaDataTables, IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr metaDataAssemblyEmit, bool isVersion2,
									IntPtr profilerObject, IntPtr functionID, IntPtr moduleID, uint classToken, uint superClassToken, uint methodToken,
									sbyte[] origILBuffer, out sbyte[] newILBuffer) {
			String assemblyName = null;
			String className = null;
			String methodName = null;
			IModeledClass clazz = null;
			IModeledMethod method = null;
			sbyte[] tempNewILBuffer = null;
			MetaDataWrapper wrapper = null;
			bool hasInitializedMetadata = false;

			fManipulator.methodStart();
			try {
				// fFirstTime is cleared only after faultInAgentInformation returns. If any earlier
				// step throws, the next call repeats the whole first-time setup.
				if (fFirstTime) {
					fManipulator.setProfiler(profilerObject);
					fManipulator.setMetaDataIntfs(metaDataImport, metaDataTables, metaDataAssemblyImport, metaDataEmit, metaDataAssemblyEmit, isVersion2);
					hasInitializedMetadata = true;
					
					// These flags are static on MetaDataInquisitor and are only ever set to true.
					// Once a version-2 call has been seen, they hold for every later method in
					// every module.
					if (isVersion2) {
						MetaDataInquisitor.setCanForceLargeIndices();
						MetaDataInquisitor.setSupportsGenerics();
						fManipulator.setSupportsGenerics();
					}

					faultInAgentInformation();
					fFirstTime = false;
				}
				
				// On the first call the interfaces were already set above, so this flag keeps them
				// from being set twice. Every later call sets them again from the pointers passed
				// in for that call.
				if (!hasInitializedMetadata) {
					fManipulator.setMetaDataIntfs(metaDataImport, metaDataTables, metaDataAssemblyImport, metaDataEmit,
												  metaDataAssemblyEmit, isVersion2);
					fLog.log("after setting all metadata intfs ");
				}

				// The sleep runs on every call that reaches this point, not just the first. With a
				// value of 500, each method waits half a second before it is processed.
				if (fStartupDelayInMillis > 0) {
					fLog.log("Beginning startup delay of " + fStartupDelayInMillis + " milliseconds");
					Thread.Sleep(TimeSpan.FromMilliseconds(fStartupDelayInMillis));
					fLog.log("Finished startup delay of " + fStartupDelayInMillis + " milliseconds");
				}
				
				ModuleInfo moduleInfo = fModuleCache.getModuleInfo(moduleID);
				ClassDefInfo classDefInfo = moduleInfo.getClassCache().getClassDefInfo(classToken, superClassToken);
				
				assemblyName = moduleInfo.getAssemblyNameString();
				className = classDefInfo.getClassNameString();
				classDefInfo.getSuperClassNameString();
				classDefInfo.getSuperClassAssemblyNameString();
				methodName = fManipulator.getMethodName(moduleID, methodToken);

				fLog.log("Processing [" + assemblyName + "]" + className + "::" + methodName);

				moduleInfo.getAssemblyName();
				IClassName clsName = classDefInfo.getClassName();
				IClassName superClsName = classDefInfo.getSuperClassName();
				IMethodName mtdName = MethodName.getMethodName(methodName);
				MetaDataInquisitor inquisitor = new MetaDataInquisitor(fManipulator, moduleID, classToken, methodToken);
				// Both values come from faultInAgentInformation. The loaded name stays null when
				// no assembly in the AppDomain matched the sought name.
				AgentInjectionInfo agentInfo = new AgentInjectionInfo(fSoughtAgentAssemblyNameString, fLoadedAgentAssemblyName);
				// The class model and the method model share this one wrapper, so every metadata
				// query the agent makes through either one goes to the same module, class token
				// and method token.
				wrapper = new MetaDataWrapper(inquisitor, agentInfo);
				clazz = new AutoProbeClass(wrapper, clsName, superClsName, classDefInfo.isValueType());
				method = new AutoProbeMethod(wrapper, clazz, mtdName);
				tempNewILBuffer = AgentShim.ProbeBuilderEntryPoint_transformMethod(clazz, method, origILBuffer, wrapper);
                        
				if (tempNewILBuffer == null) { // new code should return ILBuffer with first byte 0 if unusable, but just in case
					newILBuffer = new sbyte[0];
				} else {
					newILBuffer = tempNewILBuffer;
				}

				// With fLogMethodBytes set, both buffers are logged for every method. Otherwise
				// they are logged only when the change-only switch is on and bytesChanged reports
				// a non-empty buffer that differs from the original. fLogRawBytes is passed
				// through to ILLogger.
				if (fLogMethodBytes || 
				    (fLogChangedMethodBytes && bytesChanged(origILBuffer, newILBuffer))) {
					ILLogger.logMethod(fLog, "original buffer", origILBuffer, fLogRawBytes);
					ILLogger.logMethod(fLog, "modified buffer", newILBuffer, fLogRawBytes);
				}
				
				// Marking puts this module ID in the static table. After version-2 setup,
				// forceLargeIndices then returns true for every later method in the same module.
				if (newILBuffer.Length > 0) {
					wrapper.markAsModified();
				}
			} finally {
				fManipulator.methodComplete();
			}
		}
		
		/// <summary>
		/// Loads the agent first so its assembly is present in the AppDomain. It then scans the
		/// loaded assemblies for one whose simple name equals the sought name, using case-sensitive
		/// String.Equals, and keeps the first match. If nothing matches, the loaded name is left
		/// unset.
		/// </summary>
		private void faultInAgentInformation() {
			// We are preloading the Agent.dll because we need the name of the actual agent assembly, which
			// seems to be nonoptimal at best--Java gets that info from the Agent class's definition.
			AgentShim.getAgentShim().IAgentShim_getAgent();

			fSoughtAgentAssemblyNameString = findAgentAssemblyName();
			Assembly[] assems = AppDomain.CurrentDomain.GetAssemblies();
			for (int ix = 0; ix < assems.Length; ix++) {
				if (fSoughtAgentAssemblyNameString.Equals(assems[ix].GetName().Name)) {
					fLoadedAgentAssemblyName = assems[ix].GetName();
					return;
				}
			}
		}
		
		/// <summary>
		/// The environment variable overrides the default name only when it is set and non-empty.
		/// An empty value falls back to the default, just as a missing one does.
		/// </summary>
		private String findAgentAssemblyName() {
			String agentAssemName = Environment.GetEnvironmentVariable("INTROSCOPE_PROBEBUILDER_AGENT_ASSEMBLY_NAME");
			if (agentAssemName != null && agentAssemName.Length > 0) {
				fLog.log(string.Format("Using Agent assembly name [{0}]", agentAssemName));
				return agentAssemName;
			}
			return "melsabex.Agent";
		}

		/// <summary>
		/// An empty new buffer always counts as unchanged, because it means no rewrite. For
		/// example, a 12-byte original with a 0-byte result gives false, while two 12-byte buffers
		/// that differ in one byte give true.
		/// </summary>
		private bool bytesChanged(sbyte[] oldBytes, sbyte[] newBytes) {
			return (newBytes.Length > 0) && 
				!equalBuffers(oldBytes, newBytes);
		}

		/// <summary>
		/// Lengths are compared first, so the loop never indexes past the shorter buffer. Equal
		/// lengths are then compared element by element, and the method returns at the first
		/// mismatch.
		/// </summary>
		private bool equalBuffers(sbyte[] buffer1, sbyte[] buffer2) {
			if (buffer1.Length != buffer2.Length) {
				return false;
			}
			for (int ix = 0; ix < buffer1.Length; ix++) {
				if (buffer1[ix] != buffer2[ix]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Registered only for version-1 runtimes. It logs and leaves the manipulator running.
		/// </summary>
		private void OnShutdownCLRv1(object sender, EventArgs e) {
			fLog.log("Process is shutting down");
		}

		/// <summary>
		/// Shuts the manipulator down at process exit, after the log line is written.
		/// </summary>
		private void OnShutdown(object sender, EventArgs e) {
			fLog.log("Process is shutting down");
			fManipulator.shutdown();
		}

		/// <summary>
		/// Compared with StartsWith against Environment.Version. A version such as "10.0" does not
		/// match, because its second character is '0' and not '.'.
		/// </summary>
		private static readonly String kCLRv1VersionPrefix = "1.";

		private readonly IProfilerMetaDataManipulator fManipulator;
		private readonly ModuleCache fModuleCache;
		private readonly EmergencyLog fLog;
		private readonly bool fLogMethodBytes;
		private readonly bool fLogChangedMethodBytes;
		private readonly bool fLogRawBytes;
		private readonly bool fLogMetadataAccess;
		private readonly uint fStartupDelayInMillis;
		/// <summary>
		/// True until the first-call setup in safeTransformMethod completes without throwing.
		/// </summary>
		private bool fFirstTime = true;
		/// <summary>
		/// Both agent fields are written only by faultInAgentInformation and are read into each new
		/// AgentInjectionInfo.
		/// </summary>
		private String fSoughtAgentAssemblyNameString;
		private AssemblyName fLoadedAgentAssemblyName;
	}
	
	/// <summary>
	/// Gives the agent two views of a single inquisitor, one as IMetaDataInquisitor and one as
	/// IRuntimeInfo. Marking goes to the inquisitor's static module table.
	/// </summary>
	class MetaDataWrapper : IMetaDataWrapper {
		public MetaDataWrapper(MetaDataInquisitor inquisitor, AgentInjectionInfo agentInfo) {
			fInquisitor = inquisitor;
			fAgentInfo = agentInfo;
		}
		
		public IMetaDataInquisitor getInquisitor() {
			return fInquisitor;
		}

		public IAgentInjectionInfo getAgentInjectionInfo() {
			return fAgentInfo;
		}

		public IRuntimeInfo getRuntimeInfo() {
			return fInquisitor;
		}
		
		public void markAsModified() {
			fInquisitor.markAsModified();
		}

		private readonly MetaDataInquisitor fInquisitor;
		private readonly AgentInjectionInfo fAgentInfo;
	}

	/// <summary>
	/// Each instance pins one module ID, class token and method token, and forwards every query to
	/// the manipulator with them. Callers therefore pass only table, row, column and heap indexes.
	/// The static flags and the module table are shared across all instances.
	/// </summary>
	class MetaDataInquisitor : IMetaDataInquisitor, IRuntimeInfo {
		/// <summary>
		/// Shared by every instance and keyed by module ID, so a module stays marked for the life
		/// of the process. Hashtable is only safe for one writer at a time, so writes are done
		/// under a lock on the table.
		/// </summary>
		private static readonly IDictionary sModifiedModules = new Hashtable();
		/// <summary>
		/// Set only by setCanForceLargeIndices during version-2 setup. forceLargeIndices combines
		/// it with membership of the module in the table.
		/// </summary>
		private static bool sCanForceLargeIndices = false;
		private static bool sSupportsGenerics = false;

		public MetaDataInquisitor(IProfilerMetaDataManipulator metaDataManipulator, IntPtr moduleID, uint classToken, uint methodToken) {
			fManipulator = metaDataManipulator;
			fModuleID = moduleID;
			fClassToken = classToken;
			fMethodToken = methodToken;
		}
		
		public Object getModuleID() {
			return fModuleID;
		}

		public static void setCanForceLargeIndices() {
			sCanForceLargeIndices = true;
		}
		
		public static void setSupportsGenerics() {
			sSupportsGenerics = true;
		}
		
		private static bool supportsGenerics() {
			return sSupportsGenerics;
		}
		
		/// <summary>
		/// The lock covers both the check and the add, so two threads marking the same module
		/// cannot both reach Add, which would throw on the duplicate key.
		/// </summary>
		private static void addModifiedModule(IntPtr moduleID) {
			lock (sModifiedModules.SyncRoot) {
				if (!sModifiedModules.Contains(moduleID)) {
					sModifiedModules.Add(moduleID, true);
				}
			}
		}
		
		/// <summary>
		/// Reads without taking the lock. Entries are never removed, so once this returns true for
		/// a module it keeps returning true.
		/// </summary>
		private static bool hasModifiedModule(IntPtr moduleID) {
			return sModifiedModules.Contains(moduleID);
		}

		public void markAsModified() {
			addModifiedModule(fModuleID);
		}
		
		/// <summary>
		/// When the name has no container part, null is passed as the container name.
		/// </summary>
		public bool implementsInterface(IClassName interfaceName) {
			String containerName = interfaceName.hasContainerName() ? interfaceName.getContainerName().getNameString() : null;
			return fManipulator.implementsInterface(fModuleID, fClassToken, containerName, interfaceName.getPackageAndNameString());
		}

		public bool hasClassAttribute(IClassName attributeName) {
			return fManipulator.hasClassAttribute(fModuleID, fClassToken, attributeName.getPackageAndNameString());
		}
		
		public bool hasMethodAttribute(IClassName attributeName) {
			return fManipulator.hasMethodAttribute(fModuleID, fMethodToken, attributeName.getPackageAndNameString());
		}
		
		/// <summary>
		/// True only after version-2 setup, and only once this module has been marked, either by a
		/// non-empty rewrite or by one of the add methods creating a heap.
		/// </summary>
		public bool forceLargeIndices() {
			return sCanForceLargeIndices && hasModifiedModule(fModuleID);
		}
		
		public byte[] getMethodSignatureBytes() {
			return fManipulator.getMethodSignature(fModuleID, fMethodToken);
		}
		
		public sbyte[] getMoreMethodBytes(uint neededBytesSize) {
			return fManipulator.getMoreMethodBytes(fModuleID, fMethodToken, neededBytesSize);
		}
		
		public ushort getMethodFlags() {
			return fManipulator.getMethodFlags(fModuleID, fMethodToken);
		}
		
		public String getUserString(uint stringIx) {
			return fManipulator.getUserString(fModuleID, stringIx);
		}
		
		public uint findTypeDefTokenByName(String namespaceName, String typeName) {
			// Joins the namespace and the type with a dot before parsing; for example, "A.B" and
			// "C" become "A.B.C". The manipulator receives the parsed name's package-and-name
			// string.
			IClassName className = ClassName.getClassName(namespaceName + "." + typeName);
			return fManipulator.findTypeDefTokenByName(fModuleID, className.getPackageAndNameString());
		}
		
		public uint getTypeTokenForMethod(uint rowIx) {
			return fManipulator.getTypeTokenForMethod(fModuleID, rowIx);
		}
		
		public uint getTypeTokenForField(uint rowIx) {
			return fManipulator.getTypeTokenForField(fModuleID, rowIx);
		}
		
		/// <summary>
		/// Until version-2 setup has run, both generic counts report 0 without asking the
		/// manipulator.
		/// </summary>
		public uint getGenericClassParameterCount() {
			return supportsGenerics() ? fManipulator.getGenericClassParameterCount(fModuleID, fClassToken) : 0;
		}
		
		public uint getGenericMethodParameterCount() {
			return supportsGenerics() ? fManipulator.getGenericMethodParameterCount(fModuleID, fMethodToken) : 0;
		}
		
		public uint getStringHeapSize() {
			return fManipulator.getStringHeapSize(fModuleID);
		}
		
		public uint getBlobHeapSize() {
			return fManipulator.getBlobHeapSize(fModuleID);
		}
		
		public uint getGuidHeapSize() {
			return fManipulator.getGuidHeapSize(fModuleID);
		}
		
		public uint getTableRowCount(uint tableIx) {
			return fManipulator.getTableRowCount(fModuleID, tableIx);
		}
		
		public uint getTableColumnCount(uint tableIx) {
			return fManipulator.getTableColumnCount(fModuleID, tableIx);
		}
		
		public byte[] getTableRow(uint tableIx, uint rowIx) {
			return fManipulator.getTableRow(fModuleID, tableIx, rowIx);
		}
		
		public uint getColumn(uint tableIx, uint colIx, uint rowIx) {
			return fManipulator.getColumn(fModuleID, tableIx, colIx, rowIx);
		}
		
		public uint getTableColumnData(uint tableIx, uint rowIx, /*OUT*/ref uint[] cols) {
			return fManipulator.getTableColumnData(fModuleID, tableIx, rowIx, ref cols);
		}
		
		public String getString(uint stringIx) {
			return fManipulator.getString(fModuleID, stringIx);
		}
		
		public byte[] getBlob(uint blobIx) {
			return fManipulator.getBlob(fModuleID, blobIx);
		}
		
		public byte[] getGuid(uint guidIx) {
			return fManipulator.getGuid(fModuleID, guidIx);
		}
		
		/// <summary>
		/// Like the other add methods, this records the module as modified when the manipulator
		/// reports that it had to create a heap. Later methods in that module then get large
		/// indices.
		/// </summary>
		public uint addLocalSignature(byte[] signature) {
			bool hadToCreateHeap;
			uint result = fManipulator.addLocalSignature(fModuleID, signature, out hadToCreateHeap);
			if (hadToCreateHeap) {
				addModifiedModule(fModuleID);
			}
			return result;
		}
		
		public uint addUserString(String str) {
			bool hadToCreateHeap;
			uint result = fManipulator.addUserString(fModuleID, str, out hadToCreateHeap);
			if (hadToCreateHeap) {
				addModifiedModule(fModuleID);
			}
			return result;
		}
		
		public uint addTypeRef(String assemblyName, byte[] assemblyToken, /*ASSEMBLYMETADATA subset*/
					 ushort assemblyMajorVersion, ushort assemblyMinorVersion,
					 ushort assemblyBuildNumber, ushort assemblyRevisionNumber,
					 String className) {
			bool hadToCreateHeap;
			uint result = fManipulator.addTypeRef(fModuleID, assemblyName, assemblyToken, assemblyMajorVersion, assemblyMinorVersion,
				assemblyBuildNumber, assemblyRevisionNumber, className, out hadToCreateHeap);
			if (hadToCreateHeap) {
				addModifiedModule(fModuleID);
			}
			return result;
		}	
		
		public uint addMethodRef(String assemblyName, byte[] assemblyToken, /*ASSEMBLYMETADATA subset*/
							ushort assemblyMajorVersion, ushort assemblyMinorVersion,
							ushort assemblyBuildNumber, ushort assemblyRevisionNumber,
							String className, String methodName,
							byte[] signature) {
			bool hadToCreateHeap;
			uint result = fManipulator.addMethodRef(fModuleID, assemblyName, assemblyToken, assemblyMajorVersion, assemblyMinorVersion,
				assemblyBuildNumber, assemblyRevisionNumber, className, methodName, signature, out hadToCreateHeap);
			if (hadToCreateHeap) {
				addModifiedModule(fModuleID);
			}
			return result;
		}	
		
		public uint addCustomAttribute(String assemblyName, byte[] assemblyToken, /*ASSEMBLYMETADATA subset*/
							ushort assemblyMajorVersion, ushort assemblyMinorVersion,
							ushort assemblyBuildNumber, ushort assemblyRevisionNumber,
							String className, String methodName,
							byte[] signature, byte[] attributeData) {
			bool hadToCreateHeap;
			// Unlike the other add methods, this one also passes the method token, so the
			// attribute is tied to the current method.
			uint result = fManipulator.addCustomAttribute(fModuleID, fMethodToken, assemblyName, assemblyToken, assemblyMajorVersion, assemblyMinorVersion,
				assemblyBuildNumber, assemblyRevisionNumber, className, methodName, signature, attributeData, out hadToCreateHeap);
			if (hadToCreateHeap) {
				addModifiedModule(fModuleID);
			}
			return result;
		}
		
		private readonly IProfilerMetaDataManipulator fManipulator;
		private readonly IntPtr fModuleID;
		private readonly uint fClassToken;
		private readonly uint fMethodToken;
	}
	
	/// <summary>
	/// Holds the configured agent name and the loaded agent assembly name exactly as they were
	/// passed in. The loaded name may be null.
	/// </summary>
	class AgentInjectionInfo : IAgentInjectionInfo {
		public AgentInjectionInfo(String configuredAgentName, AssemblyName loadedAgentAssemblyName) {
			fConfiguredAgentName = configuredAgentName;
			fLoadedAgentAssemblyName = loadedAgentAssemblyName;
		}
		
		public String getConfiguredAgentName() {
			return fConfiguredAgentName;
		}
		
		public AssemblyName getLoadedAgentAssemblyName() {
			return fLoadedAgentAssemblyName;
		}
		
		private readonly String fConfiguredAgentName;
		private readonly AssemblyName fLoadedAgentAssemblyName;
	}
	
	/// <summary>
	/// Models the class being probed from the names and the value-type flag it receives. Interface
	/// and attribute questions go to the runtime info, using the class token. For every argument,
	/// isInterface returns false, referencesClass returns true and isInstanceOf returns false.
	/// </summary>
	class AutoProbeClass : IModeledClass {
		public AutoProbeClass(IMetaDataWrapper wrapper, IClassName className, IClassName superClassName, bool isValueType) {
			fWrapper = wrapper;
			fClassName = className;
			fSuperClassName = superClassName;
			fIsValueType = isValueType;
		}
		
		public IClassName getClassName() {
			return fClassName;
		}
		
		public bool hasSuperClass() {
			return fSuperClassName != null;
		}
		
		public IClassName getSuperClassName() {
			return fSuperClassName;
		}

		public bool isInterface() {
			return false;
		}
		
		public bool isValueType() {
			return fIsValueType;
		}

		public bool inheritsDirectlyFromInterface(IClassName interfaceName) {
			return fWrapper.getRuntimeInfo().implementsInterface(interfaceName);
		}
		
		public IteratorGlue getAllDeclaredMethods() {
			Assertion.unimplemented();
			return null;
		}
		
		public bool containsAnnotation(IClassName annotationName) {
			return fWrapper.getRuntimeInfo().hasClassAttribute(annotationName);
		}
		
		public bool referencesClass(IClassName referencedName) {
			return true;
		}
		
		/// <summary>
		/// Equality and hashing use only the class name. Two models built for the same class in
		/// different calls compare equal and hash alike, even when their wrappers or super classes
		/// differ.
		/// </summary>
		public override bool Equals(object o) {
			if (this == o) {
				return true;
			} 
			return (o is AutoProbeClass) ? fClassName.Equals(((AutoProbeClass)o).fClassName) : false;
		}
      
		public override int GetHashCode() {
			return fClassName.GetHashCode();
		}
		
		public bool isInstanceOf(IClassName interfaceName) {
			return false;
		}

		public void debugDump(PrintWriterGlue log) {
		}

		private readonly IMetaDataWrapper fWrapper;
		private readonly IClassName fClassName;
		private readonly IClassName fSuperClassName;
		private readonly bool fIsValueType;
	}
	
	/// <summary>
	/// Models the method being probed by its name and owning class. Attribute checks go to the
	/// runtime info, using the method token.
	/// </summary>
	class AutoProbeMethod : IModeledMethod {
		public AutoProbeMethod(IMetaDataWrapper wrapper, IModeledClass modeledClass, IMethodName methodName) {
			fWrapper = wrapper;
			fModeledClass = modeledClass;
			fMethodName = methodName;
		}
		
		public IModeledClass getModeledClass() {
			return fModeledClass;
		}
		  
		public IMethodName getMethodName() {
			return fMethodName;
		}
		
		public IMethodSignature getSignature() {
			Assertion.unimplemented();
			return null;
		}
		
		public bool isInstanceConstructor() {
			Assertion.unimplemented();
			return false;
		}
		
		public bool isClassConstructor() {
			Assertion.unimplemented();
			return false;
		}
		
		public bool isStatic() {
			Assertion.unimplemented();
			return false;
		}
		
		public bool containsAnnotation(IClassName annotationName) {
			return fWrapper.getRuntimeInfo().hasMethodAttribute(annotationName);
		}
		
		public bool isEntryPoint() {
			Assertion.unimplemented();
			return false;
		}
		
		public bool hasBytecode() {
			Assertion.unimplemented();
			return false;
		}
		
		public bool isComplex() {
			Assertion.unimplemented();
			return false;
		}
		
		public bool isComplex(bool includeRestricted) {
			Assertion.unimplemented();
			return false;
		}
		
		public bool isRemote() {
			Assertion.unimplemented();
			return false;
		}
		
		private readonly IMetaDataWrapper fWrapper;
		private readonly IModeledClass fModeledClass;
		private readonly IMethodName fMethodName;
	}
	
	/// <summary>
	/// transformMethod catches this type separately and logs only its Message, not the exception,
	/// so the message is the only detail that reaches the log.
	/// </summary>
	public class AutoProbeFailedException : AChainingException {
		public AutoProbeFailedException() : base() {
		}
		
		public AutoProbeFailedException(String message): base(message) {
		}
		
		public AutoProbeFailedException(Exception cause) : base("", cause) {
		}
		
		public AutoProbeFailedException(String message, Exception cause) : base(message, cause) {
		}
	}
}
