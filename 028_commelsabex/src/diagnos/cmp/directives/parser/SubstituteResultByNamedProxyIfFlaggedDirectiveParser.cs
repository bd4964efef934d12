/*
 * Supplies the keyword "SubstituteResultByNamedProxyIfFlagged:" and a fixed count of three
 * arguments for a parser built on AInternalDirectiveParser instead of ASingleDirectiveParser,
 * without overriding getHelpMessage.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;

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
