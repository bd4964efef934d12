/*
 * Turns the single argument of an InstrumentPoint: directive into one of three directive objects,
 * chosen by a case-insensitive match against ThrowException, CatchException or
 * AgentInitialization. Any other value stops parsing with a DGParserException that carries both a
 * plain message and a localizable one naming the bad value.
 */
using System;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    public sealed class InstrumentPointDirectiveParser : ASingleDirectiveParser
    {
        private const string kExceptionParsingInvalidInstrumentationPointMessage =
            "Syntax Error - Invalid instrumentation point: ";

        public override int getArgumentCount()
        {
            return 1;
        }

        public override string getDirectiveKeyword()
        {
            return "InstrumentPoint:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_InstrumentPoint_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // Both sides are lowercased before comparing, so "throwexception" and "THROWEXCEPTION"
            // both yield a ThrowExceptionDirective.
            string argument = arguments[0].ToLower();

            if ( argument.Equals("ThrowException".ToLower()) )
            {
                return new ThrowExceptionDirective( source, lineNumber );
            }
            else if ( argument.Equals("CatchException".ToLower()) )
            {
                return new CatchExceptionDirective( source, lineNumber );
            }
            else if ( argument.Equals("AgentInitialization".ToLower()) )
            {
                return new AgentInitializationDirective( source, lineNumber );
            }
            else
            {
                // The message uses arguments[0] rather than the lowercased copy, so the user sees
                // their own spelling, e.g. "Syntax Error - Invalid instrumentation point: Foo".
                throw new DGParserException( kExceptionParsingInvalidInstrumentationPointMessage + arguments[0],
					new FormattedLocalizableMessage( "Diagnos_Exception_Parsing_Invalid_Instrumentation_Point", arguments[0] ) );
            }
        }
    }
}
