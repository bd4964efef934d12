/*
 * Builds an IdentifyDeepInheritedAnnotatedClassDirective from a class name followed by a flag
 * name. Either of its two keyword spellings leads here, because DirectiveParser stores both,
 * lowercased, against this single instance.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	public class IdentifyDeepInheritedAnnotatedClassDirectiveParser : AAliasedDirectiveParser
	{
        /// <summary>
        /// Two arguments: arguments[0] is the class and arguments[1] is the flag.
        /// </summary>
        public override int getArgumentCount()
        {
            return 2;
        }

        /// <summary>
        /// The two aliases differ only in wording; neither changes how the arguments are read.
        /// </summary>
        public override string[] getDirectiveKeywords()
        {
            return new string[] { "IdentifyDeepInheritedAnnotatedClassAs:", "IdentifyDeepInheritedAttributeMarkedClassAs:" };
        }

        /// <summary>
        /// Passes along the keyword the user actually wrote, so the help text repeats the alias
        /// that was used.
        /// </summary>
        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", keyword));
        }

        /// <summary>
        /// Parse the tokens and generates a IdentifyDeepInheritedAnnotatedClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // Only the class name goes through the schema policy; the flag is built from its raw
            // token by FlagName.getFlagName.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            FlagName flag = FlagName.getFlagName(arguments[1]);

            return new IdentifyDeepInheritedAnnotatedClassDirective(source, lineNumber, className, flag);
        }
    }
}
