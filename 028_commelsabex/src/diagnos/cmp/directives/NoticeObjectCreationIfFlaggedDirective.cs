/*
 * Stores a flag, a class to notify and an optional scope flag. On apply, it switches the flag's
 * tracer group to name matching only and adds a NoticeObjectCreationTransformationBuilder built
 * from them.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class NoticeObjectCreationIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private IClassName fEventNoticingClass;
		private FlagName fScopeFlagName;
		/// <summary>
		/// Chains to the five-argument constructor with a null scope flag, so this form never names
		/// a scope group.
		/// </summary>
		public NoticeObjectCreationIfFlaggedDirective(string source, int lineNumber, FlagName flagName, IClassName eventNoticingClass) : this(source, lineNumber, flagName, eventNoticingClass, null)
		{
		}
		public NoticeObjectCreationIfFlaggedDirective(string source, int lineNumber, FlagName flagName, IClassName eventNoticingClass, FlagName scopeFlagName) : base(source, lineNumber)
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
			// When no scope flag was given, null is passed straight on instead of looking up a
			// group, so the transformation receives no scope builder.
			TracerGroupBuilder scopeTracerGroupBuilder = (getScopeFlagName() == null) ? null : builder.getTracerGroupBuilder(getScopeFlagName());
			builder.addTransformation(new NoticeObjectCreationTransformationBuilder(tracerGroupBuilder, getEventNoticingClass(), scopeTracerGroupBuilder));
		}
	}
}
