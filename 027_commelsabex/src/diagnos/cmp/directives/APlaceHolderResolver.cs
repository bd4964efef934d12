/*
 * Finds placeholder markers in a name and replaces the JVM-compatibility marker with a major
 * version digit taken from the java.version system property. A shared instance is exposed through
 * getInstance, and a static field caches the socket variant after its first computation. The app
 * server, JVM version and typed placeholder resolvers return null.
 */
using System;
using System.Text;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.diagnos.cmp.directives
{
	public class APlaceHolderResolver : IPlaceHolderResolver
	{
		private static string fCachedJVMCompatibleVersionForSocket = null;

		public static APlaceHolderResolver getInstance()
		{
			return kInstance;
		}

		public virtual int getPlaceHolderType(string name)
		{
			// The compatibility marker is checked first, so a name with both markers counts as
			// compatibility. A result of -1 means the name has no marker.
			if (name.IndexOf(IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER) != -1)
				return IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER_TYPE;

			if (name.IndexOf(IPlaceHolderResolver_Fields.KJVM_VERSION_PLACEHOLDER) != -1)
				return IPlaceHolderResolver_Fields.KJVM_VERSION_PLACEHOLDER_TYPE;

			return -1;
		}

		public virtual string resolveJVMCompatibility(string name)
		{
			// Case-insensitive: any name containing socket takes the cached socket path.
			bool isSocket = ! (name.ToLower().IndexOf("socket") == (- 1));

			string javaVersion = SystemGlue.getProperty("java.version");

			if (isSocket)
				{
					return resolveJVMCompatibiltyForSocket(javaVersion);
				}

			return _resolveJVMCompatibilty(javaVersion);
		}

		private string _resolveJVMCompatibilty(string javaVersion)
		{
			// For example, 1.7.0_80 gives 7, while 1.8.0 or any other unlisted version falls
			// through to 6.
			if (javaVersion.StartsWith("1.7"))
				{
					return "7";
				}

			if (javaVersion.StartsWith("1.6"))
				{
					return "6";
				}

			if (javaVersion.StartsWith("1.5"))
				{
					return "5";
				}

			return "6";
		}

		private string resolveJVMCompatibiltyForSocket(string javaVersion)
		{
			// Once cached, the value is returned without rereading the version, so later changes
			// to java.version are ignored. Here 1.5 yields 6, not 5.
			if (fCachedJVMCompatibleVersionForSocket != null)
				{
					return fCachedJVMCompatibleVersionForSocket;
				}

			if (javaVersion.StartsWith("1.7"))
				{
					fCachedJVMCompatibleVersionForSocket = "7";
				}
			else if (javaVersion.StartsWith("1.6"))
				{
					fCachedJVMCompatibleVersionForSocket = "6";
				}
			else
				{
					fCachedJVMCompatibleVersionForSocket = "6";
				}

			return fCachedJVMCompatibleVersionForSocket;
		}

		public virtual string resolveAppServerType()
		{
			return null;
		}

		public virtual string resolveJVMVersion()
		{
			return null;
		}

		public virtual string resolvePlaceHolder(int type)
		{
			return null;
		}

		public virtual string resolvePlaceHolder(string name)
		{
			int type = getPlaceHolderType(name);

			StringBuilder sb = new StringBuilder(name);

			if (IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER_TYPE == type)
				{
					int index = name.IndexOf(IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER);
					// Only the first occurrence is replaced: the range starts at the marker's
					// index and spans the marker's length. Names with only the version marker come
					// back unchanged.
					sb.Replace(sb.ToString(index, index + IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER.Length - index), resolveJVMCompatibility(name), index, index + IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER.Length - index);
					return sb.ToString();
				}

			return name;
		}

		private static APlaceHolderResolver kInstance = new APlaceHolderResolver();
	}
}
