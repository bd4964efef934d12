/*
 * This works like SubstituteClassDirective but is tied to a flag. Applying it gets the flag's
 * tracer group builder and passes it, with both class names, to a new
 * SubstituteClassTransformationBuilder, which is added to the settings builder.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Replaces every use of the source class by the replacement class, in the classes of the flag's tracer group.
	/// </summary>
	public sealed class SubstituteClassIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private IClassName fSourceClass;
		private IClassName fReplacementClass;
		public SubstituteClassIfFlaggedDirective(string source, int lineNumber, FlagName flagName, IClassName sourceClass, IClassName replacementClass) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fSourceClass = sourceClass;
			fReplacementClass = replacementClass;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		private IClassName getSourceClass()
		{
			return fSourceClass;
		}
		private IClassName getReplacementClass()
		{
			return fReplacementClass;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The group builder must be fetched first because it is an argument to the
			// transformation builder. The transformation itself is added to the settings builder,
			// not to the group.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			builder.addTransformation(new SubstituteClassTransformationBuilder(tracerGroupBuilder, getSourceClass(), getReplacementClass()));
		}
	}
}
