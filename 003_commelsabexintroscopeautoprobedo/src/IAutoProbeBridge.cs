/*
 * Declares a managed contract, fixed by a COM GUID, that receives metadata interface pointers,
 * tokens and a method's original IL, returns replacement IL through newILBuffer, and learns of
 * loaded assemblies.
 */
using System;
using System.Runtime.InteropServices;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	[Guid("8E0C68F7-9D6D-44c4-B799-3F0857241A6D")]
	public interface IAutoProbeBridge
	{
		void transformMethod(IntPtr metaDataImport, IntPtr metaDataTables, IntPtr metaDataAssemblyImport, IntPtr metaDataEmit, IntPtr metaDataAssemblyEmit, bool isVersion2, IntPtr profilerObject, IntPtr functionID, IntPtr moduleID, uint classToken, uint superClassToken, uint methodToken, sbyte[] origILBuffer, out sbyte[] newILBuffer);
		void assemblyLoaded(IntPtr assemblyID, String assemblyName);
	}
}
