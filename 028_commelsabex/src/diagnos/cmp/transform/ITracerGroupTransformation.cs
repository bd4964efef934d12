/*
 * Transformation tied to a tracer group, which it exposes.
 */
namespace com.melsabex.diagnos.cmp.transform
{
	using com.melsabex.diagnos.cmp.directives;

	public interface ITracerGroupTransformation : ITransformation
	{
	  TracerGroup getTracerGroup();
	}
}
