using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.classmatcher;
namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Directive that fetches the tracer group builder for its flag name from the settings builder
	/// and adds a DGCorbaClassMatcher. It takes no class name, only the flag plus source and line
	/// for ADirective.
	/// </summary>
	public sealed class IdentifyCorbaClassDirective : ADirective
	{
		private FlagName fFlagName;
		public IdentifyCorbaClassDirective(string source, int lineNumber, FlagName flagName)
			: base(source, lineNumber)
		{
			fFlagName = flagName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracer_group = builder.getTracerGroupBuilder(getFlagName());
			tracer_group.addClassMatcher(new DGCorbaClassMatcher());
		}
	}
}
