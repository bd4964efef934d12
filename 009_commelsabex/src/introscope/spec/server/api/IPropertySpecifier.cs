/*
 * Tests whether a property name, given as CharSequenceGlue, matches this specifier.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.spec.server.api
{
	public interface IPropertySpecifier
	{
		bool matches(CharSequenceGlue propertyName);
	}
}
