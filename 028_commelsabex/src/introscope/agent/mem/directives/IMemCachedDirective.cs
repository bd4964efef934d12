/*
 * Adds getters to IDirective for a directive's text, either whole or as lines, and its label.
 */
using com.melsabex.diagnos.cmp.directives;

using ListGlue  = com.melsabex.dotnetglue.java.util.ListGlue;
namespace com.melsabex.introscope.agent.mem.directives
{
	public interface IMemCachedDirective : IDirective
	{
		string getText();
		ListGlue getTextLines();
		string getLabel();
	}
}
