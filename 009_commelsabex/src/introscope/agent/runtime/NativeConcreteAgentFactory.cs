/*
 * Static factory that returns a new DotNet11EnterpriseAgent for the given feedback channel and
 * main class name; no other agent type is produced here.
 */
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.runtime.dotnet.enterprise;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.runtime
{
	public abstract class NativeConcreteAgentFactory
	{
		protected NativeConcreteAgentFactory()
		{
		}
		public static EnterpriseAgent newConcreteAgent(AApplicationFeedbackChannel feedback, string mainClassName)
		{
			return new DotNet11EnterpriseAgent(feedback, mainClassName);
		}
	}
}
