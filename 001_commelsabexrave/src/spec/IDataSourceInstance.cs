/*
 * Declares a data source instance with its names, type, agent, a key object and whether it
 * supports deletions.
 */
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
    public interface IDataSourceInstance : IAutoPersist
    {
        string getName();
        string getDisplayName();
        string getType();
        string getAgentName();
        bool deletionSupport();
        object getKey();
    }
}
