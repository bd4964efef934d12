/*
 * Contract for one parsed directive that reports its source and line and applies itself to a
 * settings builder.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	using com.melsabex.diagnos.cmp.directives.builder;

	public interface IDirective
	{
	  string IDirective_getSource();
	  int IDirective_getLineNumber();
	  void IDirective_applyToSettings(CompilerSettingsBuilder builder);
	}
}
