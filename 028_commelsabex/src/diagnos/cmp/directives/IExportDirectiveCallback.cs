/*
 * Receiver for the fields of one exported directive, all passed in a single call, including the
 * names of the calling class and method.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	using com.melsabex.util.classfile;

	public interface IExportDirectiveCallback
	{
	  void export(string source, FlagName flagName, IClassName className, IMethodName methodName, TracerName tracerName, string nameParameter, string label, bool isActive, IClassName callingClassName, IMethodName callingMethodName);
	}
}
