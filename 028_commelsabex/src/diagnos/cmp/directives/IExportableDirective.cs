/*
 * Directive that can hand its contents to an export callback.
 */
namespace com.melsabex.diagnos.cmp.directives
{

	public interface IExportableDirective : IDirective
	{
	  void IExportableDirective_export(IExportDirectiveCallback callback);
	}
}
