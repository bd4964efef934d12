/*
 * Declares a lighter form of a change event that holds a content summary instead of full content,
 * and adds the resource owner.
 */
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
    public interface IContentChangeEventSummary : IAutoPersist
    {
        long getDetectionTimestamp();
        long getChangeTimestamp();
        bool isChangeTimestampAvailable();
        IContentSummary getContentSummary();
        string getResourceName();
        System.Type getResourceType();
        IDataSourceInstance getDataSourceInstance();
        bool isDeletionEvent();
        bool isModificationEvent();
        bool isAdditionEvent();
        string getResourceOwner();
        /// <summary>
        /// Tests the event against a change type given as an integer code.
        /// </summary>
        bool changeTypeMatches(int changeType);
    }
}
