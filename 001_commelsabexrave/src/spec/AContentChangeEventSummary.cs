/*
 * Records one detected change to a named resource as its detection time, name, type, owner, data
 * source instance and content summary. Three nested subclasses mark it as an addition,
 * modification or deletion. writeExternal and readExternal move the fields one by one in the same
 * order, and a string marker after the type tells the reader whether an owner follows. Deletions
 * carry no content summary, so the timestamp accessors check the kind before using it.
 */
using System;
using com.melsabex.rave.utils;
using com.melsabex.util.persistence.perst;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.rave.spec {

    [Serializable]
    abstract class AContentChangeEventSummary : IContentChangeEventSummary, IAutoPersist, ExternalizableGlue, SerializableGlue {

        private const long serialVersionUID = 1L;
        private long changeDetectionTime;
        private string resourceName;
        private System.Type resourceType;
        private IDataSourceInstance dataSourceInstance;
        /// <summary>
        /// Null for deletions, which pass no summary to the base constructor.
        /// </summary>
        private IContentSummary contentSummary;
        /// <summary>
        /// Set to an empty string when reading data written without the marker.
        /// </summary>
        private string resourceOwner;

        /// <summary>
        /// Leaves every field unset so that readExternal can fill them.
        /// </summary>
        public AContentChangeEventSummary() {
        }
        
        internal AContentChangeEventSummary(long changeDetectionTime, string resourceName, System.Type resourceType, string resourceOwner, IDataSourceInstance dataSourceInstance, IContentSummary contentSummary) {
            this.changeDetectionTime = changeDetectionTime;
            this.resourceName = resourceName;
            this.resourceType = resourceType;
            this.resourceOwner = resourceOwner;
            this.dataSourceInstance = dataSourceInstance;
            this.contentSummary = contentSummary;
        }
        
        /// <summary>
        /// Writes the summary to the given output
        /// </summary>
        /// <param name="oo">target output</param>
        public virtual void writeExternal(ObjectOutputGlue oo) {
            // The order here must match readExternal; the marker comes fourth, right after the
            // type, so the reader can tell the two layouts apart at that position.
            oo.writeLong(changeDetectionTime);
            oo.writeUTF(resourceName);
            oo.writeObject(resourceType);
            // Marker denoting data that carries the resource owner
            oo.writeObject("AContentChangeEventSummary_8.0");
            oo.writeObject(resourceOwner);
            oo.writeObject(dataSourceInstance);
            oo.writeObject(contentSummary);
        }

        public virtual void readExternal(ObjectInputGlue oi) {
            changeDetectionTime = oi.readLong();
            resourceName = oi.readUTF();
            resourceType = (System.Type) oi.readObject();
            // This fourth value is either the marker string or, in the older layout, the data
            // source instance itself.
            System.Object next = oi.readObject();
            // Without the marker string the data is of the old version
            if (next is string) {
                // Any string counts as the marker, since its text is not checked; the owner and
                // then the data source follow it.
                resourceOwner = (string) oi.readObject();
                dataSourceInstance = (IDataSourceInstance) oi.readObject();
            } else {
                // Older layout: no owner was written, so the owner becomes empty and the value
                // already read is the data source.
                resourceOwner = "";
                dataSourceInstance = (IDataSourceInstance) next;
            }
            // The content summary comes last in both layouts.
            contentSummary = (IContentSummary) oi.readObject();
        }

        public virtual long getDetectionTimestamp() {
            return changeDetectionTime;
        }

        public virtual bool isChangeTimestampAvailable() {
            // Deletions have no content summary, so they never report a change timestamp.
            if (isDeletionEvent()) {
                return false;
            }
            // A value of -1 from the summary means no change timestamp is known.
            return contentSummary.getChangeTimestamp() != -1;
        }
        
        /// <summary>
        /// Falls back to the detection time for deletions or when the summary returns -1; e.g. a
        /// summary time of -1 and a detection time of 1000 yields 1000.
        /// </summary>
        public virtual long getChangeTimestamp() {
            if (!isDeletionEvent()) {
                long changeTimestamp = contentSummary.getChangeTimestamp();
                if (changeTimestamp != -1)
                    return changeTimestamp;
            }
            return changeDetectionTime;
        }

        public virtual IContentSummary getContentSummary() {
            return contentSummary;
        }
        
        public virtual string getResourceName() {
            return resourceName;
        }
        
        public virtual System.Type getResourceType() {
            return resourceType;
        }
        
        public virtual string getResourceOwner() {
            return resourceOwner;
        }
        
        public virtual IDataSourceInstance getDataSourceInstance() {
            return dataSourceInstance;
        }

        public override bool Equals(System.Object other) {
            if (other != null && other.GetType() == GetType()) {
                var otherImpl = (AContentChangeEventSummary)other;
                if (otherImpl.resourceName.Equals(resourceName) && otherImpl.changeDetectionTime == changeDetectionTime && otherImpl.dataSourceInstance.Equals(dataSourceInstance)) {
                    // The summaries match when they are the same reference, which includes both
                    // being null for deletions, or when Equals says they are equal.
                    if ((otherImpl.contentSummary == contentSummary) || (otherImpl.contentSummary != null && otherImpl.contentSummary.Equals(contentSummary))) {
                        return true;
                    }
                }
            }
            return false;
        }

        public override int GetHashCode() {
            // Combines the name, data source, type and detection time in that order through
            // HashCodeUtils.
            int hash = HashCodeUtils.accumulateHashCode(resourceName.GetHashCode(), dataSourceInstance);
            hash = HashCodeUtils.accumulateHashCode(hash, resourceType.GetHashCode());
            hash = HashCodeUtils.accumulateHashCode(hash, changeDetectionTime);
            return hash;
        }

        public abstract override string ToString();

        /// <summary>
        /// Tests the subclass's own bit in a change-type mask; e.g. a mask with both the addition
        /// and deletion bits matches events of those two kinds.
        /// </summary>
        public abstract bool changeTypeMatches(int changeType);

        private void  readObject(ObjectInputStreamGlue in_Renamed) {
            in_Renamed.defaultReadObject();
        }
        
        /// <summary>
        /// The base returns false for all three kinds; each nested subclass overrides exactly one
        /// of them to return true.
        /// </summary>
        public virtual bool isDeletionEvent() {
            return false;
        }

        public virtual bool isModificationEvent() {
            return false;
        }

        public virtual bool isAdditionEvent() {
            return false;
        }

        [Serializable]
        internal class ContentAddEventSummary : AContentChangeEventSummary {
            private const long serialVersionUID = 1L;

            public ContentAddEventSummary() {
            }

            internal ContentAddEventSummary(long changeDetectionTime, string resourceName, System.Type resourceType, string resourceOwner, IDataSourceInstance dataSourceInstance, IContentSummary contentSummary) : base(changeDetectionTime, resourceName, resourceType, resourceOwner, dataSourceInstance, contentSummary) {
            }
            
            public override bool isAdditionEvent() {
                return true;
            }
            
            public override string ToString() {
                return "Addition of resource " + resourceName + " / " + dataSourceInstance + " at " + changeDetectionTime;
            }
            
            public override bool changeTypeMatches(int changeType) {
                // Any nonzero overlap with the kAddition bit matches, so masks that combine
                // several kinds work.
                return (changeType & IContentChangeEventSummary_Fields.kAddition) > 0;
            }
        }

        [Serializable]
        internal class ContentModifyEventSummary : AContentChangeEventSummary {
            private const long serialVersionUID = 1L;

            public ContentModifyEventSummary() {
            }

            internal ContentModifyEventSummary(long changeDetectionTime, string resourceName, System.Type resourceType, string resourceOwner, IDataSourceInstance dataSourceInstance, IContentSummary contentSummary) : base(changeDetectionTime, resourceName, resourceType, resourceOwner, dataSourceInstance, contentSummary) {
            }
            
            public override bool isModificationEvent() {
                return true;
            }
            
            public override string ToString() {
                return "Modification of resource " + resourceName + " / " + dataSourceInstance + " at " + changeDetectionTime;
            }
            
            public override bool changeTypeMatches(int changeType) {
                return (changeType & IContentChangeEventSummary_Fields.kModification) > 0;
            }
        }

        [Serializable]
        internal class ContentDeleteEventSummary : AContentChangeEventSummary {
            private const long serialVersionUID = 1L;

            public ContentDeleteEventSummary() {
            }

            /// <summary>
            /// Passes null as the content summary; the timestamp methods rely on isDeletionEvent so
            /// they do not use it.
            /// </summary>
            internal ContentDeleteEventSummary(long changeDetectionTime, string resourceName, System.Type resourceType, string resourceOwner, IDataSourceInstance dataSourceInstance) : base(changeDetectionTime, resourceName, resourceType, resourceOwner, dataSourceInstance, null) {
            }
            
            public override bool isDeletionEvent() {
                return true;
            }
            
            public override string ToString() {
                return "Deletion of resource " + resourceName + " / " + dataSourceInstance + " at " + changeDetectionTime;
            }
            
            public override bool changeTypeMatches(int changeType) {
                return (changeType & IContentChangeEventSummary_Fields.kDeletion) > 0;
            }
        }
    }
}
