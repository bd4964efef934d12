/*
 * Builds an IdentifyInheritedAnnotatedClassDirective from a class name and a flag name. It is
 * reachable under two keyword spellings, which DirectiveParser registers separately, each
 * lowercased, against this one parser object.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	public class IdentifyInheritedAnnotatedClassDirectiveParser : AAliasedDirectiveParser
	{
        /// <summary>
        /// parseDirective reads the class from arguments[0] and the flag from arguments[1].
        /// </summary>
        public override int getArgumentCount()
        {
            return 2;
        }

        /// <summary>
        /// Each alias becomes its own lowercased entry in DirectiveParser's table, pointing back
        /// here.
        /// </summary>
        public override string[] getDirectiveKeywords()
        {
            return new string[] { "IdentifyInheritedAnnotatedClassAs:", "IdentifyInheritedAttributeMarkedClassAs:" };
        }

        /// <summary>
        /// Uses the keyword as typed, so the help echoes the alias found in the directive.
        /// </summary>
        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", keyword));
        }

        /// <summary>
        /// Parse the tokens and generates a IdentifyInheritedAnnotatedClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The class name is resolved through the schema policy; the flag is taken from its
            // token directly.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            FlagName flag = FlagName.getFlagName(arguments[1]);

            return new IdentifyInheritedAnnotatedClassDirective(source, lineNumber, className, flag);
        }
    }
}
