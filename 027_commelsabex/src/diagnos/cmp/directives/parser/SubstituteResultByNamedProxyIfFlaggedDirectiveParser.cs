/*
 * Declares a directive parser for the keyword "SubstituteResultByNamedProxyIfFlagged:", which
 * takes three arguments. Its parse method hands back null whatever keyword, arguments, source or
 * line it receives.
 */
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	public sealed class SubstituteResultByNamedProxyIfFlaggedDirectiveParser : AInternalDirectiveParser
	{
		
		public override int getArgumentCount()
		{
			return 3;
		}
		
		public override string getDirectiveKeyword()
		{
			return "SubstituteResultByNamedProxyIfFlagged:";
		}
		
		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			return null;
		}
	}
}
