/*
 * Reports that it has no fixed syntax and fails an assertion if asked for its argument count or
 * keyword. Every parseDirective call becomes a DGParserException that names the keyword it was
 * given.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using Assertion = com.melsabex.wilyassert.Assertion;
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// UnknownDirectiveParser always throws an exception when
	/// asked to <c>parseDirective</c>.
	/// </summary>
	public sealed class UnknownDirectiveParser : AInternalDirectiveParser
	{

		private const string kExceptionParsingUnrecognizedDirectiveMessage = "Syntax Error - Unknown directive: ";

		protected internal override bool hasFixedSyntax()
		{
			return false;
		}

		public override int getArgumentCount()
		{
			// The -1 below is returned only if melsabexFail returns instead of throwing.
			Assertion.melsabexFail("should not request argument count when directive does not have a fixed syntax");
			return (-1);
		}

		public override string getDirectiveKeyword()
		{
			Assertion.melsabexFail("should not request directive keyword when directive does not have a fixed syntax");
			return (null);
		}
		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// The plain message is the constant followed by the keyword, so keyword "Foo:" gives
			// "Syntax Error - Unknown directive: Foo:". The localizable form receives the same
			// keyword as its argument.
			throw new DGParserException(kExceptionParsingUnrecognizedDirectiveMessage + keyword, new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Unrecognized_Directive", keyword, false));
		}
	}
}
