/*
 * Extends the Melsabex transaction element with two extra repositories, one for CPU user time and
 * one for CPU system time. They are stored at construction and returned unchanged by the two
 * getters. All other arguments, including the filter enabler bit, go to the base constructor in
 * the same order.
 */
using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.agent;

namespace com.melsabex.introscope.agent.trace.hc2
{
	public class CpuTimingTransactionElement:MelsabexTransactionElement
	{
		
		public CpuTimingTransactionElement(System.Object key, System.String componentName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, MapGlue agentMetrics, IRepository timerDataStructure, IRepository perIntervalDataStructure, IRepository concurrentInvocationDataStructure, IRepository errorsDataStructure, IRepository stallsDataStructure, ProbeInformation info, bool isSubscribedForDownstreamErrors, bool isSubscribedForDownstreamStalls, long filterEnablerBit, IRepository cpuUserTimerDataStructure, IRepository cpuSystemTimerDataStructure):base(key, componentName, blameStatus, isStartTrace, parent, previous, start, agentMetrics, timerDataStructure, perIntervalDataStructure, concurrentInvocationDataStructure, errorsDataStructure, stallsDataStructure, info, isSubscribedForDownstreamErrors, isSubscribedForDownstreamStalls, filterEnablerBit)
		{
			fCpuUserTimerDataStructure = cpuUserTimerDataStructure;
			fCpuSystemTimerDataStructure = cpuSystemTimerDataStructure;
		}
		
		/// <summary>
		/// Returns exactly what the constructor received, null included; nothing in this class
		/// writes to either repository.
		/// </summary>
		public IRepository getCPUUserTimerRepository()
		{
			return fCpuUserTimerDataStructure;
		}

		public IRepository getCPUSystemTimerRepository()
		{
			return fCpuSystemTimerDataStructure;
		}
		
		private IRepository fCpuUserTimerDataStructure;
		private IRepository fCpuSystemTimerDataStructure;
	}
}
