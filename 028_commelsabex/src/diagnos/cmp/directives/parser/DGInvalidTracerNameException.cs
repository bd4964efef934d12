/*
 * Parser exception for a rejected tracer name, built only from a localizable message with the name
 * as its argument.
 */
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public class DGInvalidTracerNameException : DGParserException {
        private const long serialVersionUID = -3331488528766355405L;

        public DGInvalidTracerNameException(string tracerName) : base(
            new FormattedLocalizableMessage("Diagnos_Parsing_Invalid_Tracer_Name_Key", tracerName)) {
        }
    }
}
