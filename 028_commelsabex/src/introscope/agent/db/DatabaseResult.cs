/*
 * Carries the outcome of a dynamic instrumentation request, adding to the base status a map from
 * group name to a list of instrumentation infos, a collection of method calls and a recoverable
 * flag. The map is created lazily on the first add, so getIntrumentationInfo returns null until
 * then.
 */
using System;

using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.agent.db
{
    public class DatabaseResult : DynamicInstrumentationResult, System.ICloneable
    {
        private const long serialVersionUID = 1L;
        MapGlue instrumentationInfo;
        CollectionGlue methodCalls;
        private bool isRecoverable_Renamed_Field;

        public DatabaseResult(int status) : base(status) { }
        public DatabaseResult() { }

        private System.Object writeReplace()
        {
            // Produces its replacement object through Clone, which defers entirely to the base
            // class.
            return Clone();
        }

        public override Object Clone()
        {
            return base.Clone();
        }

        /// <summary>
        /// Groups each element under its own group name; an element that is not an
        /// AbstractInstrumentationInfo makes the cast throw partway through the list.
        /// </summary>
        public virtual DynamicInstrumentationResult addIntrumentationInfo(ListGlue infos)
        {
            IteratorGlue e = infos.iterator();
            while (e.hasNext())
            {
                InstrumentationInfo info = (InstrumentationInfo)e.next();
                addInstrumentationInfo(((AbstractInstrumentationInfo)info).getGroupName(), info);
            }
            return this;
        }

        public virtual DynamicInstrumentationResult addInstrumentationInfo(System.String groupName, InstrumentationInfo info)
        {
            if (instrumentationInfo == null)
            {
                instrumentationInfo = new HashMapGlue();
            }

            // Example: adding A and then B under "g" gives g→[A, B]; a null info for a new group
            // creates the group with an empty list, while a null for an existing group is appended
            // as-is.
            if (instrumentationInfo.containsKey(groupName))
            {
                ((ListGlue)instrumentationInfo.getValue(groupName)).add(info);
            }
            else
            {
                ListGlue informationValues = new ArrayListGlue();
                if (info != null)
                {
                    informationValues.add(info);
                }
                instrumentationInfo.put(groupName, informationValues);
            }
            return this;
        }

        private void  setInstrumentationInfo(MapGlue instrumentationInfoInput)
        {
            instrumentationInfo = instrumentationInfoInput;
        }


        public virtual MapGlue getIntrumentationInfo()
        {
            return instrumentationInfo;
        }

        /// <summary>
        /// Empties the map but keeps it, so afterwards the getter returns an empty map rather than
        /// null.
        /// </summary>
        public virtual void  clearIntrumentationInfo()
        {
            if (instrumentationInfo != null)
            {
                instrumentationInfo.clear();
            }
        }

        public virtual DynamicInstrumentationResult setMethodCalls(CollectionGlue calls)
        {
            methodCalls = calls;
            return this;
        }

        public virtual void  setRecoverable(bool b)
        {
            isRecoverable_Renamed_Field = b;
        }

        public virtual bool isRecoverable()
        {
            return isRecoverable_Renamed_Field;
        }
    }
}
