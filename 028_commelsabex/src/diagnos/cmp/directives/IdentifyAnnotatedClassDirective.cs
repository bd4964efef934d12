/*
 * Directive that fetches the tracer group builder for its flag name and adds a
 * DGAnnotationClassMatcher for its class name. The class and flag names are only read in
 * applyToSettings, and source and line number stay with ADirective.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IdentifyAnnotatedClassDirective : ADirective
	{
		private IClassName fClassName;
		private FlagName fFlagName;
		public IdentifyAnnotatedClassDirective(string source, int lineNumber, IClassName className, FlagName flagName)
			: base(source, lineNumber)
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
			TracerGroupBuilder tracer_group = builder.getTracerGroupBuilder(getFlagName());
			tracer_group.addClassMatcher(new DGAnnotationClassMatcher(getClassName()));
		}
	}
}
