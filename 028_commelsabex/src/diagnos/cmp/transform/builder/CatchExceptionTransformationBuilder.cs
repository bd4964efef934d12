/*
 * Creates a CatchExceptionTransformation from the given log and instrumentation class. The builder
 * holds no state, and the tracer group map argument is ignored.
 */
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.diagnos.cmp.transform.builder
{
	public sealed class CatchExceptionTransformationBuilder : ITransformationBuilder
	{
		public CatchExceptionTransformationBuilder()
		{
		}

		public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups)
		{
			return new CatchExceptionTransformation(log, instrumentationClass);
		}
	}
}
