/*
 * Base for parsers that offer no help text. It reports having no help message and treats any
 * request for one as an assertion failure, returning null if the assertion call returns.
 */
using System;
using com.melsabex.wilyassert;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public abstract class AInternalDirectiveParser : ASingleDirectiveParser {
        protected internal override bool hasHelpMessage() {
            return false;
        }

        public override ILocalizableMessage getHelpMessage(String keyword) {
            Assertion.melsabexFail("should not request help message from a directive parser that does not have one");
            return null;
        }
    }
}
