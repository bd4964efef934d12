/*
 * One class's answers that hold across all its methods: whether a tracer matches the class and
 * whether a tracer group skips it, both looked up by tracer index, plus a commit step.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.directives.apply;
	using com.melsabex.diagnos.cmp.tracer;

	public interface IMethodSpanningCacheLine
	{
	  bool doesTracerMatchClass(MethodTracer t, int tracerIndex);
	  bool shouldSkipClassForTracerGroup(TracerGroup group, MethodSettingsApplier applier, int tracerIndex);
	  bool needsCommit();
	  IMethodSpanningCacheLine commit();
	}
}
