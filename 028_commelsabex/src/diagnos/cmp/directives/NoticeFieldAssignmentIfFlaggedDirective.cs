/*
 * Holds a flag, a class to notify and an optional scope flag, and on apply adds a
 * NoticeFieldAssignmentTransformationBuilder for them. Before adding it, the flag's tracer group
 * is set to name matching only.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class NoticeFieldAssignmentIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private IClassName fEventNoticingClass;
		private FlagName fScopeFlagName;
		/// <summary>
		/// Chains to the full constructor with null as the scope flag, which later makes
		/// applyToSettings pass a null scope group.
		/// </summary>
		public NoticeFieldAssignmentIfFlaggedDirective(string source, int lineNumber, FlagName flagName, IClassName eventNoticingClass) : this(source, lineNumber, flagName, eventNoticingClass, null)
		{
		}
		public NoticeFieldAssignmentIfFlaggedDirective(string source, int lineNumber, FlagName flagName, IClassName eventNoticingClass, FlagName scopeFlagName) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fEventNoticingClass = eventNoticingClass;
			fScopeFlagName = scopeFlagName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		private IClassName getEventNoticingClass()
		{
			return fEventNoticingClass;
		}
		private FlagName getScopeFlagName()
		{
			return fScopeFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			tracerGroupBuilder.setNameMatchingOnly();
			// A null scope flag gives a null builder rather than a lookup, so no tracer group is
			// fetched or created for it.
			TracerGroupBuilder scopeTracerGroupBuilder = (getScopeFlagName() == null) ? null : builder.getTracerGroupBuilder(getScopeFlagName());
			builder.addTransformation(new NoticeFieldAssignmentTransformationBuilder(tracerGroupBuilder, getEventNoticingClass(), scopeTracerGroupBuilder));
		}
	}
}
