/*
 * Extends ABizObject with the business process and transaction names, an incarnation id, an
 * enabled flag, and creation and last modified dates, all stored in the inherited fields map.
 * Equals and GetHashCode go by id alone. For two transactions with the same id, hasChanged first
 * runs the base comparison of ID params and description and then compares these values. The stream
 * holds the base part followed by one version int.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{

    public class BusinessTransaction : ABizObject
    {

        /// <summary>
        /// Written after the base data and replaced on read.
        /// </summary>
        private int btVersion = 1;

        public BusinessTransaction()
        {
        }

        public virtual string getBusinessProcessName()
        {
            return (string) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameBusinessProcessName);
        }
        public virtual void setBusinessProcessName(string businessProcessName)
        {
            fields.put(IBizDefinitionConstants_Fields.kFieldNameBusinessProcessName, businessProcessName);
        }

        public virtual string getBusinessTransactionName()
        {
            return (string) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionName);
        }
        public virtual void setBusinessTransactionName(string businessTransactionName)
        {
            fields.put(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionName, businessTransactionName);
        }

        public virtual LongGlue getIncarnationId()
        {
            // Cast to LongGlue; hasChanged calls longValue on it, so both transactions need an
            // incarnation id set.
            return (LongGlue) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameIncarnationId);
        }
        public virtual void setIncarnationId(LongGlue incarnationId)
        {
            fields.put(IBizDefinitionConstants_Fields.kFieldNameIncarnationId, incarnationId);
        }

        public virtual BooleanGlue getEnabled()
        {
            return (BooleanGlue) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionEnabled);
        }
        public virtual void setEnabled(BooleanGlue enabled)
        {
            fields.put(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionEnabled, enabled);
        }

        public virtual DateTime getCreationDate()
        {
            // Unboxing cast: a value stored under this key that isn't a DateTime makes it throw.
            return (DateTime) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionCreationDate);
        }
        public virtual void setCreationDate(ref DateTime creationDate)
        {
            // DateTime is a value type, so the map keeps a boxed copy; the ref parameter is only
            // read, and later changes to the caller's variable don't reach the map.
            fields.put(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionCreationDate, creationDate);
        }

        public virtual DateTime getLastModifiedDate()
        {
            return (DateTime) fields.getValue(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionLastModifiedDate);
        }
        public virtual void setLastModifiedDate(ref DateTime lastModifiedDate)
        {
            fields.put(IBizDefinitionConstants_Fields.kFieldNameBusinessTransactionLastModifiedDate, lastModifiedDate);
        }

        public override bool Equals(object o)
        {
            if (o == this)
            {
                return true;
            }
            if (o == null || !(o is BusinessTransaction))
            {
                return false;
            }
            var bt = (BusinessTransaction) o;
            // Ids are compared through longValue, so both need an id; names and dates don't count.
            // A BusinessProcess with the same id is not equal, since the type check fails first.
            return (bt.getId().longValue() == getId().longValue());
        }

        public override int GetHashCode()
        {
            int result = 437;
            // Hash from the id only, in step with Equals.
            long f = getId().longValue();
            result += (int)(f ^ SupportClass.URShift(f, 32));
            return result;
        }

        public virtual bool hasChanged(BusinessTransaction other)
        {
            // Throws when the ids differ, so callers match transactions by id before asking.
            if (!Equals(other))
            {
                throw new Exception("Unequal objects cannot be compared this.id : other.id " + getId() + ":" + other.getId());
            }
            if (base.hasChanged(other))
            {
                return true;
            }
            // The enabled flags are compared by value. The date getters
            // unbox the stored value, so both transactions need both dates set.
            return !areObjectsEqual(other.getBusinessProcessName(), getBusinessProcessName()) || !areObjectsEqual(other.getBusinessTransactionName(), getBusinessTransactionName()) || !areObjectsEqual(other.getEnabled(), getEnabled()) || other.getIncarnationId().longValue() != getIncarnationId().longValue() || !areObjectsEqual(other.getLastModifiedDate(), getLastModifiedDate()) || !areObjectsEqual(other.getCreationDate(), getCreationDate());
        }

        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            // Base part first, then the version; readExternal must match writeExternal.
            base.readExternal(in_Renamed);
            btVersion = in_Renamed.readInt();
        }

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            base.writeExternal(out_Renamed);
            out_Renamed.writeInt(btVersion);
        }
    }

}
