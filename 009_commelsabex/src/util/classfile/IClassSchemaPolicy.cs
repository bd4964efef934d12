/*
 * Declares a factory that turns strings into the classfile name and signature types: container,
 * class, package, method and field names, their prefixes, and slot and method signatures.
 */
namespace com.melsabex.util.classfile
{
    public interface IClassSchemaPolicy 
    {
        IContainerName getContainerName(string containerName);

        IContainerPrefix getContainerPrefix(string prefix);

        IClassName getClassName(string className);

        IPackageName getPackageName(string packageName);

        IPackageName getNonDefaultPackageName(string packageName);

        IPackagePrefix getPackagePrefix(string prefix);

        ISlotSignature getVoidSlotSignature();

        ISlotSignature getSlotSignature(string descriptor);

        IMethodSignature getMethodSignature();

        IMethodSignature getMethodSignature(string methodDescriptor);

        IMethodName getMethodName(string name);

        IMethodName getMethodNameWithDescriptor(string name);

        FullyQualifiedFieldName getFullyQualifiedFieldName(string name);

        /// <summary>
        /// Builds a field name from an ISlotSignature passed directly, instead of parsing a
        /// descriptor string.
        /// </summary>
        FullyQualifiedFieldName getFullyQualifiedFieldNameWithDescriptor(string name, ISlotSignature descriptor);

        FullyQualifiedMethodName getFullyQualifiedMethodName(string name);

        FullyQualifiedMethodName getFullyQualifiedMethodNameWithDescriptor(string name);

        /// <summary>
        /// Returns a string form of a name for pattern matching.
        /// </summary>
        string getPatternMatchingFriendlyName(string name);
    }
}
