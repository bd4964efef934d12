/*
 * Ties a class-name skip to one flag instead of the filter builder.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipClassForFlagDirective : ADirective
	{
		private IClassName fClassName;
		private FlagName fFlagName;
		public SkipClassForFlagDirective(string source, int lineNumber, IClassName className, FlagName flagName) : base(source, lineNumber)
		{
			fClassName = className;
			fFlagName = flagName;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The flag's tracer group builder is looked up only now, and the class name is
			// registered on it with skipInstrumentationInClass.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			tracerGroupBuilder.skipInstrumentationInClass(getClassName());
		}
	}
}
