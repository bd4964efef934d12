/*
 * Base for tracers that record one metric per probe, choosing per call between two paths. When
 * blame is enabled or caching is unavailable, each start and finish is handed to the transaction
 * structure with this object as the element provider. The element methods then wrap a new metric
 * holder in a BlameTransactionElement, and the element overloads of doOnStartTrace and
 * doOnEndTrace unwrap it. Otherwise one holder is created lazily, stored in fPrivateMetrics and
 * passed straight to the abstract holder overloads. Subclasses supply getRepository, which fills a
 * holder, and the two holder-based trace callbacks.
 */
using System;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.agent;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;
using com.melsabex.compat;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.hc2
{
	public abstract class ASingleMetricTracerFactory : ASingleInstanceTracerFactoryHC, ITransactionElementProvider
	{
		
		/// <summary>
		/// Parameter name read once in the constructor to set fHighConcurrency, which defaults to
		/// false when absent.
		/// </summary>
		private const string kHighConcurrency = "highconcurrency";
		private ReentrancyLevel fReentrancyLevel;
		protected internal bool fHighConcurrency;
		private bool fUseBlame;
		/// <summary>
		/// Holder cached for the non-blame path; it stays null until the first such start trace and
		/// is set at most once, by compareAndSet.
		/// </summary>
		private AtomicReference fPrivateMetrics = new AtomicReference(null);

		public ASingleMetricTracerFactory(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{

			// Reentrancy, blame and high concurrency are read once here, so later getters return
			// these cached values.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
			fUseBlame = calculateUseBlame(false);
			fHighConcurrency = calculateBooleanParameter(kHighConcurrency, false);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// finishTrace tests the same condition, so a start and its finish take the same path
			// as long as useBlame and canUseCaching give the same answers for both calls.
			if (useBlame() || !canUseCaching())
			{
				// The current thread is recorded only if the invocation has none yet, so an
				// existing value is kept.
				if (data.getMyThread() == null)
				{
					data.setMyThread(ThreadGlue.currentThread());
				}
				submitToTransactionStructureOnStartTrace(tracerIndex, data, this);
			}
			else
			{
				ASingleSharedMetricHolder sm = (ASingleSharedMetricHolder) fPrivateMetrics.get_Renamed();
				// Two threads can both see null here and each build and fill a holder; only the
				// first compareAndSet stores it. The other thread still passes its own holder for
				// this call, and later calls read the stored one.
				if (sm == null)
				{
					sm = (fShouldUseSharedMetrics) ? new ASingleSharedMetricHolder(this) : new ASinglePrivateMetricHolder(this);
					getRepository(data, sm);
					bool firstTime = fPrivateMetrics.compareAndSet(null, sm);
					// Only a private holder is added to privateMetricHolder, and only by the
					// thread whose compareAndSet succeeded, so it is added at most once.
					if (!fShouldUseSharedMetrics & firstTime)
					{
						getMelsabexTransactionStructureInstance().privateMetricHolder.add(sm);
					}
				}
				doOnStartTrace(tracerIndex, data, (ISingleMetricHolder) sm);
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (useBlame() || !canUseCaching())
			{
				submitToTransactionStructureOnEndTrace(tracerIndex, data, this);
			}
			else
			{
				// Reads the cached holder stored by a start trace on the same path; nothing is
				// created here.
				doOnEndTrace(tracerIndex, data, (ISingleMetricHolder) fPrivateMetrics.get_Renamed());
			}
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

		public override bool ITracerFactory_isShutoff()
		{
			// Shut-off is reported only when a cached holder exists and has a repository; before
			// the first cached start trace this returns false.
			ASingleSharedMetricHolder sm = (ASingleSharedMetricHolder) fPrivateMetrics.get_Renamed();
			if (sm != null)
			{
				IRepository mRep = sm.getRepository();
				if (mRep != null)
				{
					return mRep.isShutOff();
				}
			}
			return false;
		}

		protected internal bool useBlame()
		{
			return fUseBlame;
		}



		/// <summary>
		/// Passes tracer index 0 and a null stack element; null is not InvocationData, so the call
		/// ends in TransactionTransitionException.
		/// </summary>
		public virtual ITransactionElement getElement(System.Object key, ITransactionElement parent)
		{
			return getElementOnStartTrace(key, 0, null, parent);
		}

		/// <summary>
		/// Unlike the cached path, each call builds and fills a new holder. In the shared case the
		/// element gets the holder's corresponding IMetricHolder rather than the holder itself.
		/// </summary>
		public virtual ITransactionElement getElementOnStartTrace(System.Object key, int tracerIndex, IStackElement stackElement, ITransactionElement parent)
		{
			if (stackElement is InvocationData)
			{
				InvocationData data = (InvocationData) stackElement;
				BlameTransactionElement tx = null;
				if (fShouldUseSharedMetrics)
				{
					ASingleSharedMetricHolder sm = new ASingleSharedMetricHolder(this);
					getRepository(data, sm);
					IMetricHolder ms = sm.getCorrespondingMetricHolder();
					tx = new BlameTransactionElement(getComponentName(data), true, 0, parent, null, null, ms);
				}
				else
				{
					IMetricHolder sm = new ASinglePrivateMetricHolder(this);
					getRepository(data, sm);
					tx = new BlameTransactionElement(getComponentName(data), true, 0, parent, null, null, sm);
				}
				// The start element is stored under tracerIndex so getElementOnEndTrace can fetch
				// it for the matching finish.
				data.setStartCursorAt(tx, tracerIndex);
				return tx;
			}
			else
			{
				throw new TransactionTransitionException("Element is not a invocation data");
			}
		}

		public virtual ITransactionElement getElementOnEndTrace(System.Object key, int tracerIndex, IStackElement data, ITransactionElement parent)
		{
			// The end element reuses the start element's component name and metric holder and
			// links back to it, so both ends report into the same metric.
			BlameTransactionElement start = (BlameTransactionElement) data.getStartCursorAt(tracerIndex);
			BlameTransactionElement end = new BlameTransactionElement(start.getComponentName(), false, 0, parent, null, start, start.getMetricHolder());
			return end;
		}

		/// <summary>
		/// Records the element as the start cursor, then casts its holder to ISingleMetricHolder;
		/// the element must be a BlameTransactionElement whose holder implements that interface.
		/// </summary>
		public override void doOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement element)
		{
			((InvocationData) data).setStartCursorAt(element, tracerIndex);
			doOnStartTrace(tracerIndex, data, (ISingleMetricHolder) ((BlameTransactionElement) element).getMetricHolder());
		}

		public override void doOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement element)
		{
			doOnEndTrace(tracerIndex, data, (ISingleMetricHolder) ((BlameTransactionElement) element).getMetricHolder());
		}

		/// <summary>
		/// New instance elements are forwarded to the base only when blame is on; otherwise they
		/// are ignored.
		/// </summary>
		public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			if (useBlame())
			{
				base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
			}
		}

		public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			if (useBlame())
			{
				base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
			}
		}

		protected internal override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement data)
		{
		}

		/// <summary>
		/// Minimal view the subclass callbacks get: the one metric and the repository it was
		/// registered with.
		/// </summary>
		public interface ISingleMetricHolder
		{
			AgentMetric getSingleMetric();
			IRepository getRepository();
		}

		/// <summary>
		/// Copies the seed's single metric and repository at construction; getMetrics iterates an
		/// empty map, so it yields no entries.
		/// </summary>
		internal class ASingleSharedMetricMetricHolder : ASingleSharedMetricHolder, IMetricHolder, ISharedMetricHolder
		{
			private ASingleMetricTracerFactory enclosingInstance;

			private void InitBlock(ASingleMetricTracerFactory enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			public ASingleMetricTracerFactory Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			internal ASingleSharedMetricMetricHolder(ASingleMetricTracerFactory enclosingInstance, ASingleSharedMetricHolder seed) : base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
				addMetric(seed.getSingleMetric(), seed.rep);
			}

			public virtual IteratorGlue getMetrics()
			{
				return CollectionsGlue.EMPTY_MAP.entrySet().iterator();
			}
		}

		/// <summary>
		/// Holds one metric array and its repository; both stay null until addMetric is called,
		/// which getSingleMetric and getRepository reflect.
		/// </summary>
		internal class ASingleSharedMetricHolder : ISharedMetricHolder, ISingleMetricHolder
		{
			private ASingleMetricTracerFactory enclosingInstance;
			public ASingleMetricTracerFactory Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			internal AAgentMetricArray metric;
			internal IRepository rep;

			public ASingleSharedMetricHolder(ASingleMetricTracerFactory enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}

			private void InitBlock(ASingleMetricTracerFactory enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public virtual AgentMetric getSingleMetric()
			{
				if (this.metric == null)
				{
					return null;
				}
				// Only the first array element is returned, whichever addMetric overload filled
				// the array.
				return (AgentMetric) this.metric.getMetrics()[0];
			}

			public virtual void addMetric(AgentMetric addedMetric, IRepository structure)
			{
				rep = structure;
				// Each addMetric call replaces the previous array and repository instead of adding
				// to them.
				this.metric = AAgentMetricArray.getInstance(addedMetric);
			}

			public virtual void addMetric(AgentMetric[] addedMetric, IRepository structure)
			{
				rep = structure;
				this.metric = AAgentMetricArray.getInstance(addedMetric);
			}

			public virtual IRepository getRepository()
			{
				return rep;
			}

			public virtual IMetricHolder getCorrespondingMetricHolder()
			{
				return new ASingleSharedMetricMetricHolder(enclosingInstance, this);
			}
		}

		/// <summary>
		/// Iterator over at most one entry, whose key is the holder's repository and whose value is
		/// its metric array. It yields nothing while the metric is null.
		/// </summary>
		internal class ASinglePrivateMetricHolderIterator : IteratorGlue
		{
			internal ASinglePrivateMetricHolder holder;
			internal bool hasNext_Renamed_Field = true;

			internal ASinglePrivateMetricHolderIterator(ASinglePrivateMetricHolder hol)
			{
				holder = hol;
			}

			public virtual bool hasNext()
			{
				if (holder.metric == null)
				{
					return false;
				}
				return hasNext_Renamed_Field;
			}

			public virtual System.Object next()
			{
				if (holder.metric == null)
				{
					return null;
				}
				// Clearing the flag after the first next makes hasNext false, so the single entry
				// is returned once.
				hasNext_Renamed_Field = false;
				return new AnonymousClassEntry(this);
			}

            public virtual void remove()
            {
                // do nothing
            }

            private class AnonymousClassEntry : MapEntryGlue
			{
				public AnonymousClassEntry(ASinglePrivateMetricHolderIterator enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}
				private void  InitBlock(ASinglePrivateMetricHolderIterator enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				private ASinglePrivateMetricHolderIterator enclosingInstance;
				public ASinglePrivateMetricHolderIterator Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				public virtual System.Object getKey()
				{
					return Enclosing_Instance.holder.rep;
				}
				
				public virtual System.Object getValue()
				{
					return Enclosing_Instance.holder.metric.getMetrics();
				}
				
				/// <summary>
				/// Nothing is stored; the current metric array is returned unchanged.
				/// </summary>
				public virtual System.Object setValue(System.Object value_Renamed)
				{
					return Enclosing_Instance.holder.metric.getMetrics();
				}
			}
		}

		/// <summary>
		/// Private variant whose getMetrics exposes its one repository-to-metrics entry through
		/// ASinglePrivateMetricHolderIterator.
		/// </summary>
		internal class ASinglePrivateMetricHolder : ASingleSharedMetricHolder, IMetricHolder, ISharedMetricHolder
		{
			private ASingleMetricTracerFactory enclosingInstance;
			public ASingleMetricTracerFactory Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			public ASinglePrivateMetricHolder(ASingleMetricTracerFactory enclosingInstance) : base(enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(ASingleMetricTracerFactory enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public virtual IteratorGlue getMetrics()
			{
				return new ASinglePrivateMetricHolderIterator(this);
			}
		}

		/// <summary>
		/// Called with a new holder before it is used on either path; the implementation has to
		/// populate the holder, as the holder is used after this call and the returned repository
		/// is not kept.
		/// </summary>
		protected internal abstract IRepository getRepository(InvocationData data, ISharedMetricHolder holder);

		protected internal abstract void doOnStartTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh);

		protected internal abstract void doOnEndTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh);

	}
}
