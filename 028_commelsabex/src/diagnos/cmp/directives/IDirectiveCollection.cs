/*
 * Named group of directives, given as an iterator, with its text as a list.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	using com.melsabex.dotnetglue.java.util;

	public interface IDirectiveCollection
	{
	  IteratorGlue getDirectives();

	  string getName();
	  ListGlue getText();
	}
}
