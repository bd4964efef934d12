/*
 * Contract for handling one method: given the modeled class and method, a settings cache and the
 * method's bytes, it returns bytes, and it exposes its settings and log.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.log;
	using com.melsabex.util.classfile;

	public interface IMethodCompiler
	{
	  DGCompilerSettings getSettings();

	  ICompilerLog getLog();
	  sbyte[] compileOneMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, MethodCompilerSettingsCache cache, sbyte[] methodBytes);
	}
}
