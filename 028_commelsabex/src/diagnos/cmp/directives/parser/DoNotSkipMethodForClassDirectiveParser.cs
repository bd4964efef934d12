/*
 * Builds a DoNotSkipMethodForClassDirective from the keyword DoNotSkipMethodForClass: followed by
 * a class name and a method name, both resolved through the class schema policy that
 * DirectiveParser takes from the compiler personality.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	public sealed class DoNotSkipMethodForClassDirectiveParser : ASingleDirectiveParser
	{
        /// <summary>
        /// parseDirective reads exactly this many entries, arguments[0] and arguments[1].
        /// </summary>
        public override int getArgumentCount()
        {
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "DoNotSkipMethodForClass:";
        }

        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            // Help text is keyed to the canonical keyword from getDirectiveKeyword, not to the
            // casing the user typed.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Argument_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a DoNotSkipMethodForClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);

            // Source file and line pass into the directive as given; they are null and -1 when
            // DirectiveParser.parse was called without a location.
            return new DoNotSkipMethodForClassDirective(source, lineNumber, className, methodName);
        }
    }
}
