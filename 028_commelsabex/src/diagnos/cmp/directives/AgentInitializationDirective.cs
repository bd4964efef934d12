using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.transform.builder;

/*
*
*  AgentInitializationDirective
*
*  This is an implementation of a directive which inserts the Introscope agent.  
*  This implementation is an subclass of ADirective.
*
*/
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class AgentInitializationDirective : ADirective
	{


		public AgentInitializationDirective(string source, int lineNumber)
			: base(source, lineNumber)
		{
		}

		/// <summary>
		/// Creates a new transformation builder on every call, so applying this directive twice
		/// adds the step twice.
		/// </summary>
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.addTransformation(new AgentInitializationTransformationBuilder());
		}

	}
}
