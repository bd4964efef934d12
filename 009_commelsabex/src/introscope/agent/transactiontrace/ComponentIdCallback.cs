/*
 * Copies an invocation's "Component ID" value into the parameter map under the same key; a null
 * value is not put, so the map is left unchanged.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.transactiontrace
{
	
	/// <summary>
	/// ComponentId callback used by TrimInvocationDataVisitor
	/// </summary>
	public class ComponentIdCallback : IInvocationDataParameterCallback
	{
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
		{
			System.Object componentId = data.get_Renamed("Component ID");
			if (componentId != null)
			{
				parameters.put("Component ID", componentId);
			}
		}
	}
}
