/*
 * Replaces a JVM-compatibility placeholder inside a name with a single Java major-version digit
 * taken from the running "java.version" property. resolvePlaceHolder(string) asks
 * getPlaceHolderType which placeholder the name holds. Only for the compatibility type does it
 * swap the first occurrence for the value from resolveJVMCompatibility, which picks a
 * socket-specific or general mapping by whether the name contains "socket" in any letter case. The
 * socket result is kept in a static field, so it is computed once and shared by every instance.
 */
using com.melsabex.dotnetglue.java.lang;
using System.Text;

namespace com.melsabex.diagnos.cmp.directives
{
	public class APlaceHolderResolver : IPlaceHolderResolver
	{
		private static APlaceHolderResolver kInstance = new APlaceHolderResolver();
		/// <summary>
		/// Set by the first socket lookup and returned unchanged on later calls, whatever version
		/// string is passed then.
		/// </summary>
		private static string fCachedJVMCompatibleVersionForSocket = null;

		public static APlaceHolderResolver getInstance()
		{
			return kInstance;
		}

		public virtual int getPlaceHolderType(string name)
		{
			// The compatibility placeholder is checked first, so a name holding both placeholders
			// is classified as the compatibility type; -1 means neither was found.
			if (name.IndexOf(IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER) != -1)
			{
				return IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER_TYPE;
			}
			if (name.IndexOf(IPlaceHolderResolver_Fields.KJVM_VERSION_PLACEHOLDER) != -1)
			{
				return IPlaceHolderResolver_Fields.KJVM_VERSION_PLACEHOLDER_TYPE;
			}
			return -1;
		}

		public virtual string resolveJVMCompatibility(string name)
		{
			bool isSocketClass = name.ToLower().IndexOf("socket") != -1;
			string javaVersion = SystemGlue.getProperty("java.version");
			if (isSocketClass)
			{
				return resolveJVMCompatibiltyForSocket(javaVersion);
			}
			return _resolveJVMCompatibilty(javaVersion);
		}

		/// <summary>
		/// Maps by prefix: "1.7" gives "7", "1.6" gives "6", "1.5" gives "5", and anything else,
		/// such as "1.8.0", falls back to "6".
		/// </summary>
		private string _resolveJVMCompatibilty(string javaVersion)
		{
			if (javaVersion.StartsWith("1.7"))
			{
				return "7";
			}
			else if (javaVersion.StartsWith("1.6"))
			{
				return "6";
			}
			else if (javaVersion.StartsWith("1.5"))
			{
				return "5";
			}
			else
			{
				return "6";
			}
		}

		/// <summary>
		/// Unlike the general mapping this has no "1.5" branch, so "1.5.0" gives "6" here but "5"
		/// there.
		/// </summary>
		private string resolveJVMCompatibiltyForSocket(string javaVersion)
		{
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
			StringBuilder resolvedName = new StringBuilder(name);
			// We only support one place holder at the momemt, and should only check for that first
			// One day this may change, and this will need to be refactored into a more sophisticated
			// parse, 
			if (IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER_TYPE == type)
			{
				int placeholderIndex = name.IndexOf(IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER);
				// The substring length argument reduces to the placeholder length, so only the
				// span starting at the first match is replaced and later occurrences stay
				// untouched.
				resolvedName.Replace(resolvedName.ToString
				(placeholderIndex, placeholderIndex + IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER.Length - placeholderIndex),
				 resolveJVMCompatibility(name),
				 placeholderIndex, placeholderIndex + IPlaceHolderResolver_Fields.KJVM_COMPATIBILTY_PLACEHOLDER.Length - placeholderIndex);
				return resolvedName.ToString();
			}
			// A name holding only the version placeholder, or none, comes back unchanged.
			return name;
		}
	}
}
