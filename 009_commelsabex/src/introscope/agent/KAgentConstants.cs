namespace com.melsabex.introscope.agent
{
	/// <summary>
	/// Names the agent's tracers share: tracer parameters and keys of the values they leave in an
	/// invocation's data for each other.
	/// </summary>
	public sealed class KAgentConstants
	{
		/// <summary>
		/// Tracer parameter: the class names for which the tracer only runs on .NET 5 and later.
		/// </summary>
		public const string TR_classNamesOnlyForNet5_key = "classNamesOnlyForNet5";

		/// <summary>
		/// Invocation data key: "True" when the MVC action being traced is asynchronous.
		/// </summary>
		public const string MVCActionAsyncKey = "MVCActionAsync";

		private KAgentConstants()
		{
		}
	}
}
