/*
 * Base exception for directive parsing. Its three constructors forward to ALocalizableException:
 * with a user message only, with an internal message added, or with an internal message, a cause
 * and a user message.
 */
using System;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public class DGParserException : ALocalizableException {
        private const long serialVersionUID = 9140022465494421641L;

        public DGParserException(ILocalizableMessage userMessage) : base(userMessage) {
        }

        public DGParserException(string internalMessage, ILocalizableMessage userMessage) : base(internalMessage,
            userMessage) {
        }

        public DGParserException(String internalMessage, Exception cause, ILocalizableMessage userMessage) : base(
            internalMessage, cause, userMessage) {
        }
    }
}
