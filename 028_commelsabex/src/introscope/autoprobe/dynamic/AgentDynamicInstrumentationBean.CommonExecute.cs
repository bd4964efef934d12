namespace com.melsabex.introscope.autoprobe.dynamic
{
	public partial class AgentDynamicInstrumentationBean
	{
		/// <summary>
		/// The common type of the bean's request bodies (ExecuteInstrumentation,
		/// ExecuteInstrumentationWithCallback, ExecuteInstrumentationWithClassNames), which the bean
		/// runs through its availability checks.
		/// </summary>
		private interface CommonExecute
		{
		}
	}
}
