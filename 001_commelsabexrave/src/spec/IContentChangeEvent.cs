/*
 * Declares a detected change to a named resource in a data source instance, exposing its
 * timestamps, its kind, its content and a summary form.
 */
using com.melsabex.util.persistence.perst;

namespace com.melsabex.rave.spec
{
    public interface IContentChangeEvent : IAutoPersist
    {
        long getDetectionTimestamp();
        long getChangeTimestamp();
        bool isChangeTimestampAvailable();
        IContentChangeEventSummary getContentChangeEventSummary();
        /// <summary>
        /// The caller supplies the earlier content that this change is compared against.
        /// </summary>
        IContentChange getChange(IContent priorContent);
        string getResourceName();
        System.Type getResourceType();
        IDataSourceInstance getDataSourceInstance();
        IContent getContent();
        bool isDeletionEvent();
        bool isModificationEvent();
        bool isAdditionEvent();
    }
}
