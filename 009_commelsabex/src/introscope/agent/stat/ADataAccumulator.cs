/*
 * Base for accumulators that pair an agent metric with the gatherer holding its data. Both are set
 * once in the constructor. The accessors and interface methods hand them out unchanged, and
 * hasNewData and forceMetricToExist pass straight to the gatherer. The shut-off and removed flags
 * are volatile, so a change made on one thread is seen by the others.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using System;

namespace com.melsabex.introscope.agent.stat
{

    public abstract class ADataAccumulator : IDataAccumulator
    {
        private AgentMetric fAttribute;
        private IGatherer fGatherer;
        private volatile bool fIsShutOff;
        private volatile bool fIsRemoved;

        public ADataAccumulator(AgentMetric attribute, IGatherer gatherer)
        {
            fAttribute = attribute;
            fGatherer = gatherer;
            fIsShutOff = false;
        }

        protected internal AgentMetric getAgentMetric()
        {
            return fAttribute;
        }

        protected internal IGatherer getGatherer()
        {
            return fGatherer;
        }

        public AgentMetric IDataAccumulator_getMetric()
        {
            return getAgentMetric();
        }
        public IGatherer IDataAccumulator_getGatherer()
        {
            return getGatherer();
        }

        public virtual bool IDataAccumulator_isConstant()
        {
            return false;
        }
        public virtual bool IDataAccumulator_isShutOff()
        {
            return fIsShutOff;
        }
        public virtual void IDataAccumulator_setShutOff(bool isShutOff)
        {
            fIsShutOff = isShutOff;
        }

        /// <summary>
        /// Hash and equality use only the metric, so two accumulators for the same metric are equal
        /// whatever their gatherer or subclass; any change must keep the two methods in step.
        /// </summary>
        public override int GetHashCode()
        {
            return fAttribute.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ADataAccumulator)
            {
                ADataAccumulator other = (ADataAccumulator)obj;
                return fAttribute.Equals(other.fAttribute);
            }
            return false;
        }

        public virtual void forceMetricToExist(BlameStackSnapshot blameStack)
        {
            getGatherer().forceToExist(blameStack);
        }

        /// <summary>
        /// Asks the current gatherer, so a subclass that overrides IDataAccumulator_getGatherer
        /// changes what this checks.
        /// </summary>
        public virtual bool IDataAccumulator_hasNewData(int timeslices)
        {
            return IDataAccumulator_getGatherer().IGatherer_hasNewData(timeslices);
        }


        public virtual bool isRemoved()
        {
            return fIsRemoved;
        }

        /// <summary>
        /// Removal only goes one way: nothing in this class sets the flag back to false.
        /// </summary>
        public virtual void setRemoval()
        {
            fIsRemoved = true;
        }
    }
}
