/*
 * Declares read and write access to a .NET module's metadata. Reads cover heap sizes, string, blob
 * and GUID lookups by index, table row and column access, and token lookups. Writes add local
 * signatures, user strings, type and method references and custom attributes, and each returns a
 * uint. The reference-adding methods identify the external assembly by name, token bytes and four
 * version parts.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.personality.dotnet.common
{
    public interface IMetaDataInquisitor
    {
        object getModuleID();

        bool forceLargeIndices();

        byte[] getMethodSignatureBytes();

        /// <summary>
        /// Returns signed bytes, unlike the unsigned byte arrays elsewhere in this interface, and
        /// takes the needed size as a uint.
        /// </summary>
        sbyte[] getMoreMethodBytes(uint neededBytesSize);

        ushort getMethodFlags();

        string getUserString(uint stringIx);

        uint findTypeDefTokenByName(string namespaceName, string typeName);

        uint getTypeTokenForMethod(uint rowIx);

        uint getTypeTokenForField(uint rowIx);

        uint getGenericClassParameterCount();

        uint getGenericMethodParameterCount();

        uint getStringHeapSize();
        uint getBlobHeapSize();
        uint getGuidHeapSize();

        uint getTableRowCount(uint tableIx);

        uint getTableColumnCount(uint tableIx);

        byte[] getTableRow(uint tableIx, uint rowIx);

        uint getColumn(uint tableIx, uint colIx, uint rowIx);

        /// <summary>
        /// Fills the caller's column array through a ref parameter, so an implementation may
        /// replace the array itself, and also returns a uint.
        /// </summary>
        uint getTableColumnData(uint tableIx, uint rowIx, ref uint[] cols);

        string getString(uint stringIx);

        byte[] getBlob(uint blobIx);

        byte[] getGuid(uint guidIx);

        uint addLocalSignature(byte[] signature);

        uint addUserString(string str);

        uint addTypeRef(string assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion,
            ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, string className);

        uint addMethodRef(string assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion,
            ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, string className,
            string methodName, byte[] signature);

        uint addCustomAttribute(string assemblyName, byte[] assemblyToken, ushort assemblyMajorVersion,
            ushort assemblyMinorVersion, ushort assemblyBuildNumber, ushort assemblyRevisionNumber, string className,
            string methodName, byte[] signature, byte[] attributeData);
    }
}
