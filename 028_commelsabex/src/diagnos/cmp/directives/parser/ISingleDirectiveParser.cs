/*
 * Parser for the directives named by its keywords: it turns a keyword and its arguments into a
 * directive under a class schema policy, keeping the source and line number, and can give a help
 * message per keyword when it has one.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.util.classfile;
	using com.melsabex.util.text;

	public interface ISingleDirectiveParser
	{
	  bool ISingleDirectiveParser_hasHelpMessage();
	  ILocalizableMessage ISingleDirectiveParser_getHelpMessage(string keyword);
	  string[] ISingleDirectiveParser_getDirectiveKeywords();
	  IDirective ISingleDirectiveParser_parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber);
	}
}
