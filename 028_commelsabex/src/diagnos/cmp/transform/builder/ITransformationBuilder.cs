/*
 * Builds a transformation from a log, an instrumentation class name and a map of tracer groups.
 */
namespace com.melsabex.diagnos.cmp.transform.builder
{
	using com.melsabex.diagnos.cmp.log;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.util.classfile;

	public interface ITransformationBuilder
	{
	  ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups);
	}
}
