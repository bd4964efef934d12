/*
 * Wraps a .NET assembly prefix string as an IContainerPrefix, with equality and hashing on that
 * string. getAssemblyPrefix creates a new instance on every call, and interning makes equal
 * prefixes share one string.
 */
using System;

namespace com.melsabex.util.classfile.dotnet
{
	public sealed class AssemblyPrefix : IContainerPrefix
	{
		private AssemblyPrefix(string prefix)
		{
			this.fPrefix = string.Intern(prefix);
		}
		public string getPrefixString()
		{
			return this.fPrefix;
		}
		public override string ToString()
		{
			return this.getPrefixString();
		}
		public override bool Equals(object obj)
		{
			if (obj is AssemblyPrefix)
			{
				AssemblyPrefix assemblyPrefix = (AssemblyPrefix)obj;
				return this.fPrefix.Equals(assemblyPrefix.fPrefix);
			}
			return false;
		}
		public override int GetHashCode()
		{
			return this.fPrefix.GetHashCode();
		}
		public static AssemblyPrefix getAssemblyPrefix(string prefix)
		{
			return new AssemblyPrefix(prefix);
		}
		private string fPrefix;
	}
}
