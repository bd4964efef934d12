/*
 * Adds a business process name, kept in the inherited fields map, to ABizObject. Identity goes by
 * id, and the class writes its own version int after the base data in the stream.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{

    public class BusinessProcess : ABizObject
    {

        private int bpVersion = 1;

        public BusinessProcess() : base()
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

        public virtual bool hasChanged(BusinessProcess other)
        {
            // hasChanged is only for two processes with the same id; different ids throw before
            // any comparison.
            if (!Equals(other))
            {
                throw new Exception("Unequal objects cannot be compared this.id : other.id " + getId() + ":" + other.getId());
            }
            if (base.hasChanged(other))
            {
                return true;
            }
            return !areObjectsEqual(other.getBusinessProcessName(), getBusinessProcessName());
        }

        public override bool Equals(object o)
        {
            if (o == this)
            {
                return true;
            }
            if (o == null || !(o is BusinessProcess))
            {
                return false;
            }
            var bp = (BusinessProcess) o;
            // Identity is the id alone, read through longValue, so both processes need an id set;
            // the description and name play no part.
            return (bp.getId().longValue() == getId().longValue());
        }

        public override int GetHashCode()
        {
            // The hash uses only the id, so processes that are Equals hash alike.
            int result = 437;
            long f = getId().longValue();
            result += (int)(f ^ SupportClass.URShift(f, 32));
            return result;
        }

        public override void readExternal(ObjectInputGlue in_Renamed)
        {
            // Base data first, then this class's version; readExternal and writeExternal must keep
            // this order.
            base.readExternal(in_Renamed);
            bpVersion = in_Renamed.readInt();
        }

        public override void writeExternal(ObjectOutputGlue out_Renamed)
        {
            base.writeExternal(out_Renamed);
            out_Renamed.writeInt(bpVersion);
        }

    }

}
