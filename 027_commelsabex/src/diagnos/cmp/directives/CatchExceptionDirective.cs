/*
 * Directive that adds one new catch-exception transformation builder to the compiler settings each
 * time it is applied. It keeps no state beyond its source and line.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.utility;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.container;


namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class CatchExceptionDirective : ADirective
	{
		public CatchExceptionDirective(string source, int lineNumber) : base(source, lineNumber)
		{
		}

		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.addTransformation(new CatchExceptionTransformationBuilder());
		}
	}
}
