/*
 * Supplies the .NET form of IClassSchemaPolicy as one shared instance, turning name and signature
 * strings into this package's assembly, namespace, class, field and method name objects. Most
 * methods hand the text straight to the matching factory. The fully qualified field and method
 * builders split the text at its last dot into a class name, resolved through
 * ClassName.getClassName, and a member name.
 */
using System;
using com.melsabex.util.text;

namespace com.melsabex.util.classfile.dotnet
{
	public class DotNetClassSchemaPolicy : IClassSchemaPolicy
	{
		/// <summary>
		/// The constructor is private so that the instance returned by getDotNetClassSchemaPolicy
		/// is the only one.
		/// </summary>
		private DotNetClassSchemaPolicy()
		{
		}
		public static IClassSchemaPolicy getDotNetClassSchemaPolicy()
		{
			return DotNetClassSchemaPolicy.sSingleton;
		}
		public IContainerName getContainerName(string containerName)
		{
			return AssemblyName.getAssemblyName(containerName);
		}
		public IContainerPrefix getContainerPrefix(string prefix)
		{
			return AssemblyPrefix.getAssemblyPrefix(prefix);
		}
		public IClassName getClassName(string className)
		{
			return ClassName.getClassName(className);
		}
		public IPackageName getPackageName(string packageName)
		{
			return NamespaceName.getNamespaceName(packageName);
		}
		public IPackageName getNonDefaultPackageName(string packageName)
		{
			return NamespaceName.getNonDefaultNamespaceName(packageName);
		}
		public IPackagePrefix getPackagePrefix(string prefix)
		{
			return NamespacePrefix.getNamespacePrefix(prefix);
		}
		public ISlotSignature getVoidSlotSignature()
		{
			return SlotSignature.getVoidSignature();
		}
		public ISlotSignature getSlotSignature(string descriptor)
		{
			return SlotSignature.getSlotSignatureFromPossiblyQualifiedClassNameString(descriptor);
		}
		public IMethodSignature getMethodSignature()
		{
			return new MethodSignature();
		}
		public IMethodSignature getMethodSignature(string methodDescriptor)
		{
			return new MethodSignature(methodDescriptor);
		}
		public IMethodName getMethodName(string name)
		{
			return MethodName.getMethodName(name);
		}
		public IMethodName getMethodNameWithDescriptor(string name)
		{
			return MethodName.getMethodNameWithDescriptor(name);
		}
		public FullyQualifiedFieldName getFullyQualifiedFieldName(string name)
		{
			com.melsabex.wilyassert.Assertion.unimplemented();
			return null;
		}
		public FullyQualifiedFieldName getFullyQualifiedFieldNameWithDescriptor(string name, ISlotSignature signature)
		{
			string fullName = name;
			string packageName = "";
			string fieldNameString = fullName;
			// Split at the last dot, so "Ns.Type.count" gives class "Ns.Type" and field "count". A
			// dotless name leaves the class text empty and uses the whole input as the field name.
			int lastDot = fullName.LastIndexOf('.');
			if (lastDot != -1)
			{
				packageName = fullName.Substring(0, lastDot);
				fieldNameString = fullName.Substring(lastDot + 1);
			}
			IClassName containerAndPackageAndClassName = ClassName.getClassName(packageName);
			IFieldName fieldName = FieldName.getFieldName(fieldNameString, signature);
			return new FullyQualifiedFieldName(containerAndPackageAndClassName, fieldName);
		}
		public FullyQualifiedMethodName getFullyQualifiedMethodName(string name)
		{
			com.melsabex.wilyassert.Assertion.unimplemented();
			return null;
		}
		public FullyQualifiedMethodName getFullyQualifiedMethodNameWithDescriptor(string input)
		{
			// The first ';' separates the dotted method name from its descriptor, which
			// MethodSignature parses. Input without a ';' is rejected with
			// InvalidMethodNameException, with the input used as both the message and the name.
			int separator = input.IndexOf(";");
			if (separator == -1)
			{
				throw new InvalidMethodNameException(new SimpleLocalizableMessage(input), input);
			}
			string inputStringName = input.Substring(0, separator);
			string methodDescriptor = input.Substring(separator + 1);
			IMethodSignature signature = new MethodSignature(methodDescriptor);
			string packageName = "";
			string name = inputStringName;
			// The same last-dot split as for fields: "Ns.Type.Run" gives class "Ns.Type" and
			// method "Run".
			int lastDot = inputStringName.LastIndexOf('.');
			if (lastDot != -1)
			{
				packageName = inputStringName.Substring(0, lastDot);
				name = inputStringName.Substring(lastDot + 1);
			}
			IClassName containerAndPackageAndClassName = ClassName.getClassName(packageName);
			IMethodName methodName = MethodName.getMethodName(name, signature);
			return new FullyQualifiedMethodName(containerAndPackageAndClassName, methodName);
		}
		public string getPatternMatchingFriendlyName(string name)
		{
			// Names not already starting with '[' get "[*]" put in front, so "Ns.Type" becomes
			// "[*]Ns.Type"; bracketed names pass through unchanged.
			if (!name.StartsWith("["))
			{
				return name.Insert(0, "[*]");
			}
			return name;
		}
		private static readonly IClassSchemaPolicy sSingleton = new DotNetClassSchemaPolicy();
	}
}
