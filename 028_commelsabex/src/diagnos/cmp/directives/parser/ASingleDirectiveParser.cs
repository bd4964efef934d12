/*
 * Base for one-keyword parsers; each query returns a new one-element array holding that keyword.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
    public abstract class ASingleDirectiveParser : ADirectiveParser
    {
        public override string[] ISingleDirectiveParser_getDirectiveKeywords() {
            return new[] {getDirectiveKeyword()};
        }
        public abstract string getDirectiveKeyword();
    }
}
