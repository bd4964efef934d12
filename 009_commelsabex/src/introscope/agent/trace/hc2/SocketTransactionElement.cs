/*
 * Models a backend socket call as a leaf node of the transaction tree: it reports itself as
 * backend, has no children, and every goToChild variant returns null, so traversal stops here. The
 * short constructor builds a dummy with no blame parent, no frontend, an empty metric holder and
 * no-op repositories. The long constructor links it to a blame parent and a frontend, and
 * substitutes a no-op repository for any null one passed in. Metric additions go to the inner
 * ABlameMetricHolder, while blame, validity and touch-time questions are answered by walking up to
 * the parent.
 */
using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server;

namespace com.melsabex.introscope.agent.trace.hc2
{
	public class SocketTransactionElement : IBlameTransactionElement, ITransactionElement, IMetricHolder, ISharedMetricHolder
	{
		/// <summary>
		/// Builds a dummy element: it has no blame parent or frontend, so the blame lookups return
		/// null or false, and isNotDummy returns false.
		/// </summary>
		public SocketTransactionElement(System.String componentName, ITransactionElement parent)
		{
			socketName = componentName;
			fParent = parent;
			fBlameParent = null;
			fFrontend = null;
			fTimerDataStructure = new NullTimerDataStructure(this);
			fPerIntervalDataStructure = new NullPerIntervalDataStructure(this);
			metricHolder = new ABlameMetricHolder((MapGlue) null);
			fIsDummy = true;
			// Holds the index of the last metric separator in the name. It is -1 when the name has
			// no separator and 0 when the name is null; getResourceName treats both as having no
			// resource prefix.
			fPosition = (componentName == null ? 0 : (componentName.LastIndexOf(KESESpecifierConstants.kMetricSeparatorString)));
			// The depth is fixed here from the parent and is not recomputed if the tree changes.
			fDepth = MelsabexTransactionStructure.getDepth(fParent);
		}

		/// <summary>
		/// The parent serves as both the tree parent and the blame parent. The no-op repositories
		/// keep callers from needing null checks on the repository getters.
		/// </summary>
		public SocketTransactionElement(System.String componentName, IBlameTransactionElement parent, IBlameTransactionElement frontend, MapGlue agentMetrics, IRepository timerSds, IRepository perIntervalSds)
		{
			socketName = componentName;
			fParent = parent;
			fBlameParent = parent;
			fFrontend = frontend;
			fTimerDataStructure = timerSds == null ? new NullTimerDataStructure(this) : timerSds;
			fPerIntervalDataStructure = perIntervalSds == null ? new NullPerIntervalDataStructure(this) : perIntervalSds;
			metricHolder = new ABlameMetricHolder(agentMetrics);
			fIsDummy = false;
			fPosition = (componentName == null ? 0 : (componentName.LastIndexOf(KESESpecifierConstants.kMetricSeparatorString)));
			fDepth = MelsabexTransactionStructure.getDepth(fParent);
		}

		private System.String socketName;
		private int fPosition;
		/// <summary>
		/// Starts at -1 so that the first needToSendAppMapAgain call with any other counter returns
		/// true.
		/// </summary>
		private volatile int fAppMapAgingStamp = - 1;
		private short fDepth;

		private ITransactionElement fParent;
		private IBlameTransactionElement fBlameParent;
		private IBlameTransactionElement fFrontend;

		private bool fIsDummy;
		private IMetricHolder metricHolder;

		/// <summary> this is an aggregating sds of a desired dimension.</summary>
		internal IRepository fTimerDataStructure;
		internal IRepository fPerIntervalDataStructure;

		#region IBlameTransactionElement Members

		/// <summary>
		/// Returns the frontend given at construction, which is null for a dummy.
		/// </summary>
		public virtual IBlameTransactionElement getPreviousBlamePoint()
		{
			return fFrontend;
		}

		/// <summary>
		/// Has no start point of its own and asks the blame parent chain instead; a dummy returns
		/// null.
		/// </summary>
		public virtual IBlameTransactionElement getStartTraceBlamePoint()
		{
			if (fBlameParent == null)
			{
				return null;
			}
			else
			{
				return fBlameParent.getStartTraceBlamePoint();
			}
		}

		public virtual bool isBackend()
		{
			return true;
		}

		public virtual bool isFrontend()
		{
			return false;
		}
		public virtual bool isFragment()
		{
			return false;
		}
		public virtual bool isFrontendFragment()
		{
			return false;
		}
		public virtual bool isFrontendFragmentHasBeackend()
		{
			return false;
		}
		public virtual bool hasFragmentInStack()
		{
			return false;
		}
		public virtual void SetFrontendFragment(bool frontendFragment)
		{
			// do nothing
		}
		#endregion

		#region ITransactionElement Members

		/// <summary>
		/// A socket element is always a leaf, so the child count, child iteration and every
		/// goToChild variant below report nothing.
		/// </summary>
		public virtual int countChildren()
		{
			return 0;
		}

		public virtual ITransactionElement getParent()
		{
			return this.fParent;
		}

		public virtual ITransactionElement goToChild(System.Object key, ITransactionElementProvider provider)
		{
			return null;
		}

		public virtual ITransactionElement goToChild(System.Object keyToNextStep, IStackElement currentData, ITransactionElementProvider elementProvider)
		{
			return null;
		}

		public virtual ITransactionElement goToChildEndTransaction(System.Object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return null;
		}

		public virtual ITransactionElement goToChildStartTransaction(System.Object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return null;
		}

		public virtual bool hasChildren()
		{
			return false;
		}

		public virtual bool isLastInTransaction()
		{
			return false;
		}

		public virtual IteratorGlue iterateChildren()
		{
			return null;
		}

		public virtual void  terminateTransaction(System.String endKey)
		{
			//Noop
		}
		#endregion

		#region IMetricHolder Members

		/// <summary>
		/// Both overloads forward to the inner holder through its ISharedMetricHolder view and pass
		/// the target repository along unchanged.
		/// </summary>
		public virtual void  addMetric(AgentMetric[] addedMetric, IRepository structure)
		{
			((ISharedMetricHolder) metricHolder).addMetric(addedMetric, structure);
		}

		public virtual void  addMetric(AgentMetric addedMetric, IRepository structure)
		{
			((ISharedMetricHolder) metricHolder).addMetric(addedMetric, structure);
		}

		public virtual IteratorGlue getMetrics()
		{
			return metricHolder.getMetrics();
		}
		#endregion

		public virtual IRepository getPerIntervalRepository()
		{
			return fPerIntervalDataStructure;
		}

		public virtual IRepository getTimerRepository()
		{
			return fTimerDataStructure;
		}

		public virtual System.String getSocketDescription()
		{
			return socketName;
		}

		public virtual IErrorSubscriber getErrorSubscriber()
		{
			return null;
		}

		public virtual IStallSubscriber getStallSubscriber()
		{
			return null;
		}

		public virtual IFaultSubscriber getFaultSubscriber()
		{
			return null;
		}

		/// <summary>
		/// The timed touch keeps the cursor on this element, but the untimed touch below moves it
		/// back to the parent.
		/// </summary>
		public virtual ITransactionElement touch(long now)
		{
			return this;
		}

		public virtual ITransactionElement touch()
		{
			return getParent();
		}

		public virtual void  markReadTime(long readTime)
		{
			// do nothing
		}

		/// <summary>
		/// Always reports a touch, so read-time checks never skip this element; markReadTime
		/// records nothing.
		/// </summary>
		public virtual bool wasTouchedSinceLastReadTime()
		{
			return true;
		}

		public virtual ITransactionElement getNextOnEndTransaction()
		{
			return getParent();
		}

		public virtual long getFilterEnablerBit()
		{
			return 0;
		}

		/// <summary>
		/// Has no timestamp of its own and reports the parent's.
		/// </summary>
		public virtual long lastTouched()
		{
			return fParent.lastTouched();
		}

		public virtual void  notifyPublished()
		{
			//do nothing
		}

		public virtual void  notifyRemoved()
		{
			//do nothing
		}

		/// <summary>
		/// Answers from the blame parent rather than from its own isBackend, and returns false when
		/// there is no blame parent.
		/// </summary>
		public virtual bool hasBackendInStack()
		{
			if (fBlameParent == null)
			{
				return false;
			}
			else
			{
				return fBlameParent.hasBackendInStack();
			}
		}

		public virtual System.String getComponentName()
		{
			return this.socketName;
		}

		public virtual bool isNotDummy()
		{
			return (!fIsDummy);
		}

		/// <summary>
		/// Validity follows the parent, so the element turns invalid when its parent does.
		/// </summary>
		public virtual bool isNotValid()
		{
			return (getParent().isNotValid());
		}

		/// <summary>
		/// Cuts the name at its last separator. For a name whose last separator is at index 7, the
		/// result is the first 7 characters. With no separator (-1) or a separator at index 0, the
		/// whole name is returned.
		/// </summary>
		public virtual System.String getResourceName()
		{
			if (socketName != null && fPosition > 0)
				return socketName.Substring(0, (fPosition) - (0));
			else
				return socketName;
		}

		public virtual short getDepth()
		{
			return this.fDepth;
		}

		public virtual int getAgentFeatureIndicant()
		{
			return 0;
		}

		public virtual void setAgentFeatureIndicant(int agentFeatureIndicant)
		{
		}

		public virtual void resetAppMapStamp()
		{
		}
		/// <summary>
		/// Returns true once for each new counter value and records it. Starting from -1, counter 5
		/// gives true, a second 5 gives false, and 6 gives true again.
		/// </summary>
		public virtual bool needToSendAppMapAgain(int currentCounter)
		{
			int temp = this.fAppMapAgingStamp;
			bool result = false;
			if (temp != currentCounter)
			{
				fAppMapAgingStamp = currentCounter;
				result = true;
			}
			return result;
		}
		#region internal classes

		/// <summary>
		/// A no-op per-interval repository: updates and offers are dropped, every read returns
		/// null, hasNotChanged is true and shouldBeHarvested is false, so harvesting passes it by.
		/// </summary>
		private sealed class NullPerIntervalDataStructure : IRepository
		{
			public NullPerIntervalDataStructure(SocketTransactionElement enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(SocketTransactionElement enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private SocketTransactionElement enclosingInstance;
			public SocketTransactionElement Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			#region IRepository Members

			public ISharedElement get_Renamed()
			{
				return null;
			}

			public void offer(ISharedElement offered)
			{
				// do nothing
			}

			public ISharedElement read()
			{
				return null;
			}

			public void reset()
			{
				// do nothing
			}

			public void update(IUpdater updater, long value_Renamed, long startTime, long endTime)
			{
				// do nothing
			}

			public bool hasNotChanged()
			{
				return true;
			}

			public bool shouldBeHarvested()
			{
				return false;
			}

			public void update(IUpdater updater, long value_Renamed, long startTime, long endTime, int hashcode)
			{
				// do nothing
			}

			public ISharedElement read(ISharedElement readTarget)
			{
				return null;
			}

			public ISharedElement read(IRepositorySustainabilityCallback callback)
			{
				return null;
			}

			public void update(IUpdater updater, long value_Renamed, long startTime, int hashcode)
			{
				// do nothing
			}

			public void cleanup(bool offerBack)
			{
				// do nothing
			}

			public void setShutOff(bool shutOff)
			{
				// do nothing
			}

			public bool isShutOff()
			{
				return false;
			}


			#endregion
		}

		/// <summary>
		/// The timer counterpart of the no-op repository above, with the same empty behaviour for
		/// every member.
		/// </summary>
		private sealed class NullTimerDataStructure : IRepository
		{
			public NullTimerDataStructure(SocketTransactionElement enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(SocketTransactionElement enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private SocketTransactionElement enclosingInstance;
			public SocketTransactionElement Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			#region IRepository Members

			public ISharedElement get_Renamed()
			{
				return null;
			}

			public void offer(ISharedElement offered)
			{
				// do nothing
			}

			public ISharedElement read()
			{
				return null;
			}

			public void reset()
			{
				// do nothing
			}

			public void update(IUpdater updater, long value_Renamed, long startTime, long endTime)
			{
				// do nothing
			}

			public bool hasNotChanged()
			{
				return true;
			}

			public bool shouldBeHarvested()
			{
				return false;
			}

			public void update(IUpdater updater, long value_Renamed, long startTime, long endTime, int hashcode)
			{
				// do nothing
			}

			public ISharedElement read(ISharedElement readTarget)
			{
				return null;
			}

			public ISharedElement read(IRepositorySustainabilityCallback callback)
			{
				return null;
			}

			public void update(IUpdater updater, long value_Renamed, long startTime, int hashcode)
			{
				// do nothing
			}

			public void cleanup(bool offerBack)
			{
				// do nothing
			}

			public void setShutOff(bool shutOff)
			{
				// do nothing
			}

			public bool isShutOff()
			{
				return false;
			}

			#endregion
		}

		#endregion
		/// <summary>
		/// This element never takes part in discovery traces, and marking it has no effect.
		/// </summary>
		public virtual bool evaluateAndUpdateForDiscoveryTrace()
		{
			return false;
		}

		public virtual void markElementForDiscoveryTrace()
		{
		}
	}
}
