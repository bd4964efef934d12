using com.melsabex.introscope.agent.blame;
namespace com.melsabex.introscope.agent.trace
{
using System;
	
	/// <summary>
	/// Fills a transaction trace's parameter map with one invocation's return value and call
	/// arguments, each as its string form.
	/// </summary>
	public class ParameterDumper:IComponentParameterCallback
	{
		private readonly IAgent agent;
		private readonly InvocationData data;

		private com.melsabex.dotnetglue.java.util.MapGlue parameters;
		
		/// <summary> Creates a new ParameterDumper instance.
		/// 
		/// 
		/// </summary>
		/// <param name="agent">the IAgent instance that created this ParameterDumper
		/// </param>
		/// <param name="data">the data supplied by the probing code
		/// </param>
		public ParameterDumper(IAgent agent, InvocationData data)
		{
			this.agent = agent;
			this.data = data;
		}
		
		/// <summary> Adds the return value and the method call parameters of the invocation to the given
		/// transaction parameters.
		/// 
		/// </summary>
		/// <param name="transactionParameters">the place where additional parameters can be placed to be sent to
		/// Introscope
		/// </param>
		public virtual void IComponentParameterCallback_addParameters(com.melsabex.dotnetglue.java.util.MapGlue transactionParameters)
		{
			// Kept in a field so addParam can write to it; each call to this method points it at
			// the map being filled.
			parameters = transactionParameters;
			// A return value is only added when a result exists and the call did not throw, so a
			// failed call never reports a stale or default value.
			if (data.hasMethodResultAvailable() && !data.hasInvocationThrownException())
			{
				addParam("Return Value", data.getInvocationReturnValueAsObject());
			}
			for (int i = 0; i < data.getInvocationParameterCount(); i++)
			{
				// Keys are numbered from zero in call order, for example "Method Call Parameter 0"
				// and "Method Call Parameter 1" for two arguments.
				addParam("Method Call Parameter " + i, data.getInvocationParameterAsObject(i));
			}
		}
		
		private void  addParam(System.String key, System.Object o)
		{
			// Null values are skipped entirely, so a null argument leaves a gap in the numbered
			// keys rather than an entry.
			if (o == null)
			{
				return ;
			}
			// ToString runs application code and may throw; a failure is logged verbosely and the
			// remaining parameters are still added.
			try
			{
				parameters.put(key, InvocationData.limitSize(o.ToString()));
			}
			catch (System.Exception e)
			{
				System.String s = agent.IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Transaction_Trace_Error_Accessing_Parameters");
				agent.IAgent_getModuleFeedback().verbose(s);
				agent.IAgent_getModuleFeedback().verbose(e);
			}
		}
	}
}
