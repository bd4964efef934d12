/*
 * Parser exception signalling that parameters ran out. It has a fixed internal message and a
 * simple localizable message keyed by a single resource key, with no arguments.
 */
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public class DGNoMoreParametersException : DGParserException {
        private const long serialVersionUID = -479634773327552191L;
        private const string kInternalMessage = "There are no more parameters";


        public DGNoMoreParametersException() : base(kInternalMessage,
            new SimpleLocalizableMessage("Diagnos_Parsing_No_More_Parameters_Key")) {
        }
    }
}
