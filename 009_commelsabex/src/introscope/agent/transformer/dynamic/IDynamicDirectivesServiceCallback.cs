/*
 * Gathers directive locations or file names into a collection that callers can then fetch.
 */
using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
    public interface IDynamicDirectivesServiceCallback
    {
        void addToCollection(System.String directiveLocationOrFile);

        CollectionGlue getCollection();
    }
}
