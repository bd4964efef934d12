/*
 * Base for parsers with several keywords; the interface keyword query forwards to the subclass's
 * list.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
    public abstract class AAliasedDirectiveParser : ADirectiveParser
    {
        public override string[] ISingleDirectiveParser_getDirectiveKeywords() {
            return getDirectiveKeywords();
        }

        public abstract string[] getDirectiveKeywords();
    }
}
