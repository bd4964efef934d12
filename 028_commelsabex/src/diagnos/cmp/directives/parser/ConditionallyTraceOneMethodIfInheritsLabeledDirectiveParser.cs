/*
 * Parser for the ConditionallyTraceOneMethodWithLabelIfInherits: directive, with exactly eight
 * arguments. Its argument handling matches the exact-class parser. The result is a directive whose
 * target class is matched by inheritance rather than exactly. Help text reuses the shared class,
 * method and tracer syntax message with this keyword.
 */
using com.melsabex.diagnos.cmp;
using com.melsabex.util.text;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser {
    public sealed class ConditionallyTraceOneMethodIfInheritsLabeledDirectiveParser : ASingleDirectiveParser {
        public override int getArgumentCount() {
            return 8;
        }

        public override string getDirectiveKeyword() {
            return "ConditionallyTraceOneMethodWithLabelIfInherits:";
        }

        public override ILocalizableMessage getHelpMessage(string keyword) {
            return new FormattedLocalizableMessage(
                "Diagnos_Parsing_Expected_Syntax_Help_Message",
                new FormattedLocalizableMessage(
                    "Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key",
                    getDirectiveKeyword()));
        }

        /// <summary>
        /// Argument count is enforced by the base class before this runs, so all eight indexes
        /// exist. Index 2 (condition) and index 5 (name parameter) stay raw strings. The others are
        /// converted in written order, class and method before tracer (index 4) and then flag
        /// (index 3); the first conversion that throws decides which error the user sees.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments,
            string source, int lineNumber) {
            var className = schemaPolicy.getClassName(arguments[0]);
            var methodName = schemaPolicy.getMethodName(arguments[1]);
            var tracerName = TracerName.getTracerName(arguments[4]);
            var nameParameter = arguments[5];
            var condition = arguments[2];
            var flagName = FlagName.getFlagName(arguments[3]);
            var condClassName = schemaPolicy.getClassName(arguments[6]);
            var condMethodName = schemaPolicy.getMethodName(arguments[7]);

            return new ConditionallyTraceOneMethodIfInheritsLabeledDirective(source, lineNumber, className, methodName,
                tracerName, nameParameter, condition, flagName, condClassName, condMethodName);
        }
    }
}
