using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using KESESpecifierConstants = com.melsabex.introscope.spec.server.KESESpecifierConstants;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// A blamed component in the transaction structure: the start or the end of one traced call
	/// of a component, with the metric holder its metrics are gathered in. The blame status says
	/// what the component is in the transaction: 0 a plain blame point, 1 a frontend, 2 a backend,
	/// 3 a fragment. An end element points at its start element; every element points at the
	/// blame point before it (previous), so the elements of a transaction form a blame stack.
	/// </summary>
	public class BlameTransactionElement : AMixedTransactionElement, IBlameTransactionElement, IMetricHolder
	{
		public const int kBlamePoint = 0;
		public const int kFrontend = 1;
		public const int kBackend = 2;
		public const int kFragment = 3;

		/// <summary>Cleared by the first request that asks for it after the agent started.</summary>
		private static volatile bool sFirstRequestAfterAgentStartup = true;

		protected internal string fComponentName;
		private readonly int fBlameStatus;
		private readonly IBlameTransactionElement fPrevious;
		private readonly IBlameTransactionElement fStart;
		private readonly IMetricHolder fMetricHolder;
		private volatile bool fFrontendFragment;
		private volatile bool fFrontendFragmentHasBackend;
		private volatile bool fMarkedForDiscoveryTrace;

		/// <summary>An element whose metrics are kept by name (agentMetrics, may be null: none).</summary>
		public BlameTransactionElement(string componentName, bool isStartTrace, int blameStatus, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, MapGlue agentMetrics) : this(componentName, isStartTrace, blameStatus, parent, previous, start, agentMetrics == null ? (IMetricHolder) null : new ABlameMetricHolder(agentMetrics))
		{
		}

		/// <summary>An element that reports into metricHolder (shared with its start element).</summary>
		public BlameTransactionElement(string componentName, bool isStartTrace, int blameStatus, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, IMetricHolder metricHolder) : base(parent, isStartTrace)
		{
			fComponentName = componentName;
			fBlameStatus = blameStatus;
			fPrevious = previous;
			fStart = start;
			fMetricHolder = metricHolder;
		}

		public static bool isFirstRequestAfterAgentStartup()
		{
			return sFirstRequestAfterAgentStartup;
		}

		public static void clearFirstRequestFlag()
		{
			sFirstRequestAfterAgentStartup = false;
		}

		public virtual string getComponentName()
		{
			return fComponentName;
		}

		/// <summary>Renames the component (an async call that turned out to be a fragment).</summary>
		public virtual void setUpdatedComponentName(string componentName)
		{
			fComponentName = componentName;
		}

		/// <summary>The component name without its metric, e.g. "Frontends|Apps|Shop" of "Frontends|Apps|Shop:Average Response Time (ms)".</summary>
		public virtual string getResourceName()
		{
			int position = fComponentName == null ? 0 : fComponentName.LastIndexOf(KESESpecifierConstants.kMetricSeparatorString);
			return position > 0 ? fComponentName.Substring(0, position) : fComponentName;
		}

		public virtual int getBlameStatus()
		{
			return fBlameStatus;
		}

		public virtual bool isFrontend()
		{
			return fBlameStatus == kFrontend;
		}

		public virtual bool isBackend()
		{
			return fBlameStatus == kBackend;
		}

		public virtual bool isFragment()
		{
			return fBlameStatus == kFragment;
		}

		public virtual bool isFrontendFragment()
		{
			return fFrontendFragment;
		}

		public virtual void SetFrontendFragment(bool frontendFragment)
		{
			fFrontendFragment = frontendFragment;
		}

		public virtual bool isFrontendFragmentHasBeackend()
		{
			return fFrontendFragmentHasBackend;
		}

		public virtual void SetFrontendFragmentHasBackend(bool frontendFragmentHasBackend)
		{
			fFrontendFragmentHasBackend = frontendFragmentHasBackend;
		}

		/// <summary>The start element of this call: itself for a start, the matching start for an end.</summary>
		public virtual IBlameTransactionElement getStartTraceBlamePoint()
		{
			return isStartTrace() ? this : fStart;
		}

		public virtual IBlameTransactionElement getPreviousBlamePoint()
		{
			return fPrevious;
		}

		public virtual bool hasBackendInStack()
		{
			return isBackend() || (fPrevious != null && fPrevious.hasBackendInStack());
		}

		public virtual bool hasFragmentInStack()
		{
			return isFragment() || (fPrevious != null && fPrevious.hasFragmentInStack());
		}

		/// <summary>True once after markElementForDiscoveryTrace: the element then goes into a discovery trace.</summary>
		public virtual bool evaluateAndUpdateForDiscoveryTrace()
		{
			bool marked = fMarkedForDiscoveryTrace;
			fMarkedForDiscoveryTrace = false;
			return marked;
		}

		public virtual void markElementForDiscoveryTrace()
		{
			fMarkedForDiscoveryTrace = true;
		}

		//--
		// Metrics
		//--

		public virtual IMetricHolder getMetricHolder()
		{
			return fMetricHolder;
		}

		/// <summary>The metrics of the holder (repository to its metrics), null when the element has no holder.</summary>
		public virtual IteratorGlue getMetrics()
		{
			return fMetricHolder == null ? null : fMetricHolder.getMetrics();
		}

		public virtual void addMetric(AgentMetric addedMetric, IRepository structure)
		{
			fMetricHolder.addMetric(addedMetric, structure);
		}

		public virtual void addMetric(AgentMetric[] addedMetric, IRepository structure)
		{
			fMetricHolder.addMetric(addedMetric, structure);
		}

		public override string ToString()
		{
			return "(BTE" + (isStartTrace() ? "-S)" : "-E)") + fComponentName;
		}
	}
}
