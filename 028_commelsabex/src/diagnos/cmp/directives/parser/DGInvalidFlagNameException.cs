/*
 * Parser exception for a rejected flag name. The internal message is the fixed prefix followed by
 * the name, and the localizable message carries the name as its argument.
 */
using System;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public class DGInvalidFlagNameException : DGParserException {
        private const String kInvalidFlagName = "Invalid flag name: ";
        private const long serialVersionUID = 2867320404537163212L;

        public DGInvalidFlagNameException(string flagName) : base(kInvalidFlagName + flagName,
            new FormattedLocalizableMessage("Diagnos_Parsing_Invalid_Flag_Name_Key", flagName)) {
        }
    }
}
