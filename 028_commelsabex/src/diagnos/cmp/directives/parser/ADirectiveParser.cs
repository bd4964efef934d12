/*
 * Common base for single-directive parsers. The interface entry point first checks the argument
 * count against getArgumentCount whenever the parser declares fixed syntax. It then delegates to
 * the subclass's parseDirective, so subclasses with fixed syntax may index arguments without
 * bounds checks. Help-message queries are forwarded to overridable members. Integer helpers turn
 * bad numeric text into DGParserException with localizable messages.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.classfile;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public abstract class ADirectiveParser : ISingleDirectiveParser {
        private const String kWrongNumberOfArgumentsMessage = "Directive has the wrong number of arguments";
        private const String kIntegerValueExpected = "An integer value was expected";
        private const String kNonNegativeIntegerValueExpected = "A non-negative integer value was expected";

        public abstract int getArgumentCount();

        public abstract ILocalizableMessage getHelpMessage(String keyword);

        public abstract IDirective parseDirective(IClassSchemaPolicy schemaPolicy, String keyword, String[] arguments,
            String source, int lineNumber);

        /// <summary>
        /// Defaults to true; subclasses without help text override this to false.
        /// </summary>
        protected internal virtual bool hasHelpMessage() {
            return true;
        }

        public abstract String[] ISingleDirectiveParser_getDirectiveKeywords();

        public bool ISingleDirectiveParser_hasHelpMessage() {
            return hasHelpMessage();
        }

        public ILocalizableMessage ISingleDirectiveParser_getHelpMessage(String keyword) {
            return getHelpMessage(keyword);
        }

        /// <summary>
        /// Validation must run before parseDirective; skipping it would let subclasses read
        /// argument indexes that are not there.
        /// </summary>
        public virtual IDirective ISingleDirectiveParser_parseDirective(IClassSchemaPolicy schemaPolicy,
            String keyword, String[] arguments,
            String source, int lineNumber) {
            doSimpleValidation(keyword, arguments);
            return parseDirective(schemaPolicy, keyword, arguments, source, lineNumber);
        }

        /// <summary>
        /// Returning false from an override disables the count check entirely, leaving the subclass
        /// to handle any argument count.
        /// </summary>
        protected internal virtual bool hasFixedSyntax() {
            return true;
        }

        /// <summary>
        /// The arguments array must be non-null when the count check runs, since its Length is
        /// read. For example, 3 arguments against an expected 8 produce the internal message
        /// "(found 3, expected 8)". The plural key is used, with 8 then 3 as its values.
        /// </summary>
        private void doSimpleValidation(String keyword, String[] arguments) {
            if (hasFixedSyntax()) {
                int providedArgCount = arguments.Length;
                int expectedArgCount = getArgumentCount();

                if (providedArgCount != expectedArgCount) {
                    String message = kWrongNumberOfArgumentsMessage
                                     + " (found "
                                     + providedArgCount
                                     + ", expected "
                                     + expectedArgCount
                                     + ")";

                    // The singular key is chosen only when exactly one argument is expected; every
                    // other expected count, including zero, uses the plural key.
                    String key = expectedArgCount == 1
                                     ? "Diagnos_Exception_Parsing_Wrong_Number_Of_Arguments_Singular"
                                     : "Diagnos_Exception_Parsing_Wrong_Number_Of_Arguments_Plural";

                    throw new DGParserException(message, new FormattedLocalizableMessage(key,
                        Convert.ToString(expectedArgCount),
                        Convert.ToString(providedArgCount)));
                }
            }
        }

        /// <summary>
        /// Only FormatException is translated into a parser error; any other exception from the
        /// parse call passes through unchanged. The internal message appends the raw argument
        /// directly after the constant text.
        /// </summary>
        protected internal int integerArgument(String arg) {
            try {
                return IntegerGlue.parseInt(arg);
            } catch (FormatException) {
                throw new DGParserException(kIntegerValueExpected + arg,
                    new FormattedLocalizableMessage("Diagnos_Parsing_Integer_Value_Expected_Key",
                    arg, false));
            }
        }

        /// <summary>
        /// Zero is accepted; for example, "-1" parses to −1 and is rejected. Non-numeric text fails
        /// earlier, inside integerArgument.
        /// </summary>
        protected internal int nonNegativeIntegerArgument(String arg) {
            int result = integerArgument(arg);

            if (result < 0) {
                throw new DGParserException(kNonNegativeIntegerValueExpected + arg,
                    new FormattedLocalizableMessage("Diagnos_Parsing_Non_Negative_Integer_Value_Expected_Key",
                    arg, false));
            }

            return result;
        }
    }
}
