/*
 * Builds an IdentifyAnnotatedClassDirective from a class name and a flag name. It accepts either
 * of two keywords, which DirectiveParser registers separately but maps to this one instance.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	public sealed class IdentifyAnnotatedClassDirectiveParser : AAliasedDirectiveParser
	{
        /// <summary>
        /// parseDirective reads arguments[0] as the class and arguments[1] as the flag.
        /// </summary>
        public override int getArgumentCount()
        {
            return 2;
        }

        /// <summary>
        /// Both spellings produce the same directive, and each is stored lowercased in
        /// DirectiveParser's table.
        /// </summary>
        public override string[] getDirectiveKeywords()
        {
            return new string[] { "IdentifyAnnotatedClassAs:", "IdentifyAttributeMarkedClassAs:" };
        }

        /// <summary>
        /// Echoes the keyword as the user typed it, so the help names whichever alias appeared in
        /// the directive.
        /// </summary>
        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", keyword));
        }

        /// <summary>
        /// Parse the tokens and generates a IdentifyAnnotatedClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The class name is resolved by the schema policy, while the flag is built directly
            // from its token.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            FlagName flag = FlagName.getFlagName(arguments[1]);

            return new IdentifyAnnotatedClassDirective(source, lineNumber, className, flag);
        }
    }
}
