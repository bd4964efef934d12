/*
 * Builds an IdentifyTwoFlagUnionAsAggregateFlagDirective from three flag names: two input flags
 * and an aggregate flag for their union. All three tokens go through FlagName.getFlagName, so the
 * schema policy plays no part.
 */
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{

    public sealed class IdentifyTwoFlagUnionAsAggregateFlagDirectiveParser : ASingleDirectiveParser
    {

        /// <summary>
        /// parseDirective reads arguments[0], arguments[1] and arguments[2] in that order.
        /// </summary>
        public override int getArgumentCount()
        {
            return 3;
        }


        public override string getDirectiveKeyword()
        {
            return "IdentifyTwoFlagUnionAsAggregateFlag:";
        }

        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            // The same syntax key as the intersection parser, filled with the canonical keyword
            // rather than the typed spelling.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_2Flags_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a FlagFlagDirective.
        /// </summary>
        public override IDirective parseDirective(com.melsabex.util.classfile.IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // Order is significant: in A B C, the first two tokens are combined and the third
            // names the aggregate flag.
            FlagName flagA = FlagName.getFlagName(arguments[0]);
            FlagName flagB = FlagName.getFlagName(arguments[1]);
            FlagName aggregateFlag = FlagName.getFlagName(arguments[2]);
            return new IdentifyTwoFlagUnionAsAggregateFlagDirective(source, lineNumber, flagA, flagB, aggregateFlag);
        }
    }
}
