using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.cas;

namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Formatter that builds blame keys from a name pattern.
    /// </summary>
    public interface IBlameKeyNameFormatter : INameFormatter
	{
		/// <summary>Format a name out of components
		/// </summary>
		/// <param name="name">pattern that contains the components
		/// </param>
		/// <param name="data">components to replace pattern, possibly null
		/// </param>
		IBlameComponent getKey(IModuleFeedbackChannel feedback, string name, InvocationData data);
	}
}
