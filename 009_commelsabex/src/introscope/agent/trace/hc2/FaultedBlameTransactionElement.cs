/*
 * Extends the Melsabex transaction element with a faults repository and an IFaultSubscriber that
 * exposes it. Each constructor stores the repository and then builds a subscriber that holds the
 * downstream-faults flag and a reference back to this element. The subscriber's
 * getLocalFaultRepository reads the element's field on every call and keeps no value of its own.
 * The shortest constructor chains to the overload that takes no filter enabler bit and passes
 * false for all three subscription flags. The two longer constructors differ only in whether a
 * filter enabler bit reaches the base and in which nested subscriber class they create, and the
 * two nested classes have identical code.
 */
using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.agent;

namespace com.melsabex.introscope.agent.trace.hc2
{
	public class FaultedBlameTransactionElement:MelsabexTransactionElement
	{
		/// <summary>
		/// Returns the same field that the subscriber reads, so both always agree.
		/// </summary>
		public virtual IRepository getFaultsRepository()
		{
			return fFaultsDataStructure;
		}
		/// <summary>
		/// Both nested subscriber classes read this field through Enclosing_Instance, so
		/// reassigning it after construction also changes what getLocalFaultRepository returns.
		/// </summary>
		internal IRepository fFaultsDataStructure;
		internal IFaultSubscriber fFaultSubscriber;
		
		/// <summary>
		/// The eighteen arguments match the overload without filterEnablerBit, so this path never
		/// passes a filter bit to the base, and it subscribes to no downstream errors, stalls or
		/// faults.
		/// </summary>
		public FaultedBlameTransactionElement(System.Object key, System.String componentName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, MapGlue agentMetrics, IRepository timerDataStructure, IRepository perIntervalDataStructure, IRepository concurrentInvocationDataStructure, IRepository errorsDataStructure, IRepository stallsDataStructure, IRepository faultsDataStructure, ProbeInformation info):this(key, componentName, blameStatus, isStartTrace, parent, previous, start, agentMetrics, timerDataStructure, perIntervalDataStructure, concurrentInvocationDataStructure, errorsDataStructure, stallsDataStructure, faultsDataStructure, info, false, false, false)
		{
		}
		
		public FaultedBlameTransactionElement(System.Object key, System.String componentName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, MapGlue agentMetrics, IRepository timerDataStructure, IRepository perIntervalDataStructure, IRepository concurrentInvocationDataStructure, IRepository errorsDataStructure, IRepository stallsDataStructure, IRepository faultsDataStructure, ProbeInformation info, bool subscribeToDownstreamErrors, bool subscribeToDownstreamStalls, bool isSubscribedForDownstreamFaults, long filterEnablerBit):base(key, componentName, blameStatus, isStartTrace, parent, previous, start, agentMetrics, timerDataStructure, perIntervalDataStructure, concurrentInvocationDataStructure, errorsDataStructure, stallsDataStructure, info, subscribeToDownstreamErrors, subscribeToDownstreamStalls, filterEnablerBit)
		{
			fFaultsDataStructure = faultsDataStructure;
			// The subscriber keeps only the flag and this element, and it looks up the repository
			// when it is called.
			fFaultSubscriber = new AnonymousClassIFaultSubscriber(isSubscribedForDownstreamFaults, this);
		}
		
		/// <summary>
		/// Same as the overload above, except that the base constructor receives no filter enabler
		/// bit.
		/// </summary>
		public FaultedBlameTransactionElement(System.Object key, System.String componentName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, MapGlue agentMetrics, IRepository timerDataStructure, IRepository perIntervalDataStructure, IRepository concurrentInvocationDataStructure, IRepository errorsDataStructure, IRepository stallsDataStructure, IRepository faultsDataStructure, ProbeInformation info, bool subscribeToDownstreamErrors, bool subscribeToDownstreamStalls, bool isSubscribedForDownstreamFaults):base(key, componentName, blameStatus, isStartTrace, parent, previous, start, agentMetrics, timerDataStructure, perIntervalDataStructure, concurrentInvocationDataStructure, errorsDataStructure, stallsDataStructure, info, subscribeToDownstreamErrors, subscribeToDownstreamStalls)
		{
			fFaultsDataStructure = faultsDataStructure;
			fFaultSubscriber = new AnonymousClassIFaultSubscriber1(isSubscribedForDownstreamFaults, this);
		}
		
		/// <summary>
		/// Overrides the base so that callers get the subscriber built at construction, which never
		/// changes afterward.
		/// </summary>
		public override IFaultSubscriber getFaultSubscriber()
		{
			return fFaultSubscriber;
		}

		
		
		/// <summary>
		/// Used only by the constructor that passes a filter enabler bit.
		/// </summary>
		private class AnonymousClassIFaultSubscriber:IFaultSubscriber
		{
			private bool isSubscribedForDownstreamFaults;
			private FaultedBlameTransactionElement enclosingInstance;
			public AnonymousClassIFaultSubscriber(bool isSubscribedForDownstreamFaults, FaultedBlameTransactionElement enclosingInstance)
			{
				InitBlock(isSubscribedForDownstreamFaults, enclosingInstance);
			}
			private void  InitBlock(bool isSubscribedForDownstreamFaults, FaultedBlameTransactionElement enclosingInstance)
			{
				this.isSubscribedForDownstreamFaults = isSubscribedForDownstreamFaults;
				this.enclosingInstance = enclosingInstance;
			}
			public FaultedBlameTransactionElement Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Returns the flag captured at construction, which never changes.
			/// </summary>
			public virtual bool subscribeToDownstreamFaults()
				{
					return isSubscribedForDownstreamFaults;
				}
			public virtual IRepository getLocalFaultRepository()
				{
					return Enclosing_Instance.fFaultsDataStructure;
				}

		}

		
		
		/// <summary>
		/// Used only by the constructor without a filter bit, which the shortest constructor also
		/// reaches.
		/// </summary>
		private class AnonymousClassIFaultSubscriber1:IFaultSubscriber
		{
			private bool isSubscribedForDownstreamFaults;
			private FaultedBlameTransactionElement enclosingInstance;
			public AnonymousClassIFaultSubscriber1(bool isSubscribedForDownstreamFaults, FaultedBlameTransactionElement enclosingInstance)
			{
				InitBlock(isSubscribedForDownstreamFaults, enclosingInstance);
			}
			private void  InitBlock(bool isSubscribedForDownstreamFaults, FaultedBlameTransactionElement enclosingInstance)
			{
				this.isSubscribedForDownstreamFaults = isSubscribedForDownstreamFaults;
				this.enclosingInstance = enclosingInstance;
			}
			public FaultedBlameTransactionElement Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual bool subscribeToDownstreamFaults()
				{
					return isSubscribedForDownstreamFaults;
				}
			public virtual IRepository getLocalFaultRepository()
				{
					return Enclosing_Instance.fFaultsDataStructure;
				}

		}
	}
}
