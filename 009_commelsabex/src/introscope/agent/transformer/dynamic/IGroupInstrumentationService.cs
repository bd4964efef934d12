/*
 * Exposes the static instrumentation groups as a MapGlue through one getter.
 */
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.introscope.agent.transformer.dynamic
{
	public interface IGroupInstrumentationService
	{
		MapGlue getStaticGroups();
	}
}
