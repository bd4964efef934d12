/*
 * Holds a tracer group builder and a notification method name, and generateTransformation turns
 * them into a NoticeConstructorCompletionTransformation. The tracer group builder is optional:
 * when it is null, the transformation gets a null group; otherwise lookupTracerGroup finds the
 * group in the name-to-group map passed in. The instrumentation class argument is not used.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.diagnos.cmp.transform.builder
{
	public sealed class NoticeConstructorCompletionTransformationBuilder : ITransformationBuilder
	{
		private TracerGroupBuilder fTracerGroup;
		private FullyQualifiedMethodName fNotificationMethod;

		public NoticeConstructorCompletionTransformationBuilder(FullyQualifiedMethodName notificationMethod) : this(null, notificationMethod)
		{
		}

		public NoticeConstructorCompletionTransformationBuilder(TracerGroupBuilder flag, FullyQualifiedMethodName notificationMethod)
		{
			fTracerGroup = flag;
			fNotificationMethod = notificationMethod;
		}

		public TracerGroupBuilder getTracerGroupBuilder()
		{
			return fTracerGroup;
		}

		public FullyQualifiedMethodName getNotificationMethod()
		{
			return fNotificationMethod;
		}

		public ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups)
		{
			// The null check keeps the single-argument constructor usable, since that constructor
			// stores a null builder.
			return new NoticeConstructorCompletionTransformation(log,
				getTracerGroupBuilder() == null ? null : getTracerGroupBuilder().lookupTracerGroup(tracerGroups), getNotificationMethod());
		}
	}
}
