/*
 * Represents a .NET function pointer type as a method signature, written as the signature text
 * inside braces. It is built either from "{descriptor}" text or from return and parameter types.
 * It has no assembly or namespace, and every name accessor returns the same braced string.
 */
using System;

namespace com.melsabex.util.classfile.dotnet
{
	public class FunctionPointerClassName : IClassName
	{
		public static bool isFunctionPointer(string className)
		{
			return className.StartsWith("{");
		}
		public static IClassName getFunctionPointerClassName(string className)
		{
			if (!className.StartsWith("{"))
			{
				throw new InvalidClassNameException(className);
			}
			if (!className.EndsWith("}"))
			{
				throw new InvalidClassNameException(className);
			}
			// Only the text between the outer braces is the descriptor, so "{x}" passes "x" to
			// MethodSignature.
			string methodDescriptor = className.Substring("{".Length, className.Length - "{".Length - "}".Length);
			IMethodSignature methodSignature = new MethodSignature(methodDescriptor);
			return new FunctionPointerClassName(methodSignature);
		}
		public static IClassName getFunctionPointerClassName(IClassName returnType, IClassName[] parameterTypes)
		{
			return new FunctionPointerClassName(new MethodSignature(returnType, parameterTypes));
		}
		private FunctionPointerClassName(IMethodSignature methodSignature)
		{
			this.fMethodSignature = methodSignature;
		}
		public bool hasContainerName()
		{
			// This reports no container, even though getContainerName still returns the assembly
			// name object for null.
			return false;
		}
		public IContainerName getContainerName()
		{
			return AssemblyName.getAssemblyName(null);
		}
		public IPackageName getPackageName()
		{
			return NamespaceName.getNamespaceName(null);
		}
		public string getNameString()
		{
			// The name is rebuilt from the signature text on every call, not cached.
			MelsabexStringBuilder nameBuilder = new MelsabexStringBuilder("{");
			nameBuilder.append(this.fMethodSignature.getSignatureString());
			nameBuilder.append('}');
			return nameBuilder.ToString();
		}
		public string getPackageAndNameString()
		{
			return this.getNameString();
		}
		public string getContainerAndPackageAndNameString()
		{
			return this.getNameString();
		}
		public string getReflectionFriendlyQualifiedNameString()
		{
			return this.getNameString();
		}
		public bool looselyMatches(IClassName candidate)
		{
			// Only another function pointer can match, and the two signatures are compared through
			// ClassFileUtilities.looselyMatches.
			return candidate is FunctionPointerClassName && ClassFileUtilities.looselyMatches(this.fMethodSignature, ((FunctionPointerClassName)candidate).fMethodSignature);
		}
		private readonly IMethodSignature fMethodSignature;
	}
}
