/*
 * Gives a string representation of the object that implements it.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
   public interface IStringRepresentable
	{
		string getStringRepresentation();
	}
}
