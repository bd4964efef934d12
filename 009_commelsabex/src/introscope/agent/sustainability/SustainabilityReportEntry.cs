/*
 * One row of a sustainability report, holding probe information, total traced time, time spent in
 * tracers and an overhead percentage, all filled in through setters. Entries order by percentage
 * in descending order, so sorting puts the highest overhead first.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.sustainability
{
    public class SustainabilityReportEntry : IComparable
    {
        private ProbeInformation info;
        private long total;
        private long inTracers;
        private IntegerGlue percentage;

        /// <summary>
        /// Multiplying by -1 reverses the percentage order. This entry's percentage must be set and
        /// o must be a SustainabilityReportEntry, or the call throws.
        /// </summary>
        public virtual int CompareTo(Object o)
        {
            return -1 * getPercentage().CompareTo(((SustainabilityReportEntry)o).getPercentage());
        }

        public virtual void setInfo(ProbeInformation info)
        {
            this.info = info;
        }

        public virtual ProbeInformation getInfo()
        {
            return info;
        }

        public virtual void setTotal(long total)
        {
            this.total = total;
        }

        public virtual long getTotal()
        {
            return total;
        }

        public virtual void setInTracers(long inTracers)
        {
            this.inTracers = inTracers;
        }

        public virtual long getInTracers()
        {
            return inTracers;
        }

        public virtual void setPercentage(IntegerGlue percentage)
        {
            this.percentage = percentage;
        }

        public virtual IntegerGlue getPercentage()
        {
            return percentage;
        }
    }
}
