/*
 * Declares a summary of a resource's content: its name, owner, change time, source instance and
 * optional metadata items.
 */
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
    public interface IContentSummary : IAutoPersist
    {
        string getResourceName();
        bool hasMetadata();
        IContentMetadataItem[] getMetadata();
        IDataSourceInstance getDataSourceInstance();
        long getChangeTimestamp();
        string getResourceOwner();
    }
}
