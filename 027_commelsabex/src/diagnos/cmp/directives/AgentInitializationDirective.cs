/*
 * Directive that adds one new agent initialization transformation builder to the compiler settings
 * each time it is applied. It keeps no state beyond its source and line.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;


namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class AgentInitializationDirective : ADirective
	{
		public AgentInitializationDirective(string source, int lineNumber) : base(source, lineNumber)
		{
		}

		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.addTransformation(new AgentInitializationTransformationBuilder());
		}
	}
}
