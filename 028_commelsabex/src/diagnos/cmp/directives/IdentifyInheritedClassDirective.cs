/*
 * Directive that fetches the tracer group builder for its flag name and adds a
 * DGInheritedClassMatcher built from its class name. It differs from the exact and deep inherited
 * class directives only in which matcher type it adds.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IdentifyInheritedClassDirective : ADirective
	{
		private IClassName fClassName;
		private FlagName fFlagName;
		public IdentifyInheritedClassDirective(string source, int lineNumber, IClassName className, FlagName flagName)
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
			tracer_group.addClassMatcher(new DGInheritedClassMatcher(getClassName()));
		}
	}
}
