/*
 * Contract that resolves placeholder names to strings, with dedicated resolvers for JVM and app
 * server values.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	public interface IPlaceHolderResolver
	{
	  string resolveJVMCompatibility(string name);
	  string resolveJVMVersion();
	  string resolveAppServerType();
	  string resolvePlaceHolder(string name);
	}
}
