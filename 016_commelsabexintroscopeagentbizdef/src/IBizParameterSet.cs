/*
 * Looks up the parameter of a set that has a given parameter type.
 */
namespace com.melsabex.introscope.agent.bizdef
{
	public interface IBizParameterSet
	{
		IBizParameter get_Renamed(IBizParameterType fType);
	}
}
