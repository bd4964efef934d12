/*
 * Declares an empty class with only a public parameterless constructor.
 */
namespace com.melsabex.introscope.agent.metric.calculator
{
	public class OperationDeserializer
	{
		public OperationDeserializer()
		{}
	}
}
