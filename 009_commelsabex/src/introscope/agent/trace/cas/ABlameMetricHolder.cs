/*
 * Keeps, per repository, the agent metrics to be blamed, as a list of key/value entries held in an
 * atomic reference. The map constructor copies every map entry into the list. Each addMetric
 * copies the current list, puts metrics in front of the matching repository's array or appends a
 * new entry, and publishes the copy with compare-and-set, retrying if another thread published
 * first. Readers iterate whichever list is current, so a published list is not changed in place.
 * With the parameterless constructor the reference stays null, so both addMetric overloads do
 * nothing and the getters return null.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.introscope.agent.trace.hc2;
	using com.melsabex.introscope.spec.metric;

	/// <summary> Contains information regarding which {@linkplain com.melsabex.introscope.spec.metric.AgentMetric}s will be
	/// blamed for this transaction.
	/// </summary>
	public class ABlameMetricHolder : IMetricHolder,ISharedMetricHolder
	{
        /// <summary>
        /// Holds a list of MyEntry objects keyed by IRepository with AgentMetric[] values; null
        /// until the map constructor runs.
        /// </summary>
        private AtomicReference metrics = new AtomicReference();

		public ABlameMetricHolder()
		{
		}

		/// <summary>
		/// A null map still yields an empty, non-null list, so addMetric works afterwards.
		/// </summary>
		public ABlameMetricHolder(MapGlue map)
		{
			ArrayListGlue temp = new ArrayListGlue(5);
	        if (map != null)
	        {
	            IteratorGlue oIt = map.entrySet().iterator();
	            while (oIt.hasNext())
	            {
	                MapEntryGlue entry = (MapEntryGlue) oIt.next();
	                temp.add(new MyEntry(entry.getKey(), entry.getValue()));
	            }
	        }
	        temp.trimToSize();
	        metrics.set_Renamed(temp);
		}

		public virtual void addMetric(AgentMetric addedMetric, IRepository structure)
		{
			// A holder built without a map never accepts metrics.
			if (metrics.get_Renamed() == null)
			{
				return ;
			}

            ListGlue temp;
            ArrayListGlue changing;

	        do
	        {
				// temp is the snapshot that compareAndSet compares against; if another thread
				// replaced the list meanwhile, the loop starts over from the newer list so that
				// thread's addition is kept.
				temp = (ListGlue) metrics.get_Renamed();
				changing = new ArrayListGlue();
				changing.addAll(temp);
				bool found = false;
				IteratorGlue i = changing.iterator();
	            
				while (i.hasNext())
				{
					MyEntry entry = (MyEntry) i.next();
					IRepository rep = (IRepository) entry.getKey();
					if (rep != null && rep.Equals(structure))
					{
						AgentMetric[] oldMetrics = (AgentMetric[]) entry.getValue();
						// The new metric goes first: adding M to [A, B] gives [M, A, B]. A new
						// array is built so the array already published is not altered.
						AgentMetric[] newMetrics = new AgentMetric[1 + oldMetrics.Length];
						newMetrics[0] = addedMetric;

						for (int k = 1; k < 1 + oldMetrics.Length; k++)
						{
							newMetrics[k] = oldMetrics[k - 1];
						}
						MyEntry replacement = new MyEntry(entry.getKey(), newMetrics);
			            
						// The old entry is removed and the replacement appended, so the matched
						// repository moves to the end of the list.
						i.@remove();
						changing.add(replacement);
						found = true;
						break;
					}
				}

				// No entry matched the repository, so a fresh entry with just this metric is
				// added.
				if (!found)
				{
					object value = new MyEntry(structure, new AgentMetric[]{addedMetric});
					changing.add(value);
				}
				// Trimmed before publishing, so no reader sees the list change.
				changing.trimToSize();
	        }
	        while (!metrics.compareAndSet(temp, changing));
		}

        public virtual void addMetric(AgentMetric[] addedMetric, IRepository structure)
        {
        	if (metrics.get_Renamed() == null)
			{
				return ;
			}

            ListGlue temp;
            ArrayListGlue changing;

	        do
	        {
	        	temp = (ListGlue) metrics.get_Renamed();
				changing = new ArrayListGlue();
				changing.addAll(temp);
				bool found = false;
				IteratorGlue i = changing.iterator();
				while (i.hasNext())
				{
					MyEntry entry = (MyEntry) i.next();
					IRepository rep = (IRepository) entry.getKey();
					if (rep != null && rep.Equals(structure))
					{
						AgentMetric[] oldMetrics = (AgentMetric[]) entry.getValue();
						// Added metrics keep their order ahead of the old ones: [X, Y] added to
						// [A] gives [X, Y, A].
						AgentMetric[] newMetrics = new AgentMetric[addedMetric.Length + oldMetrics.Length];

						for (int k = 0; k < addedMetric.Length; k++)
						{
							newMetrics[k] = addedMetric[k];
						}

						for (int k = addedMetric.Length; k < addedMetric.Length + oldMetrics.Length; k++)
						{
							newMetrics[k] = oldMetrics[k - addedMetric.Length];
						}
						MyEntry replacement = new MyEntry(entry.getKey(), newMetrics);
			            
						i.@remove();
						changing.add(replacement);
						found = true;
						break;
					}
				}

				if (!found)
				{
					// The caller's array becomes the entry value itself and is not copied.
					object value = new MyEntry(structure, addedMetric);
					changing.add(value);
				}
				changing.trimToSize();
	        } 
	        while (!metrics.compareAndSet(temp, changing));
        }

        /// <summary> Returns the important metrics and their repository. An entry is kept for each
        /// repository, so there may potentially be more than one entry for each metric name.
        /// The point is to allow the agent to blame the correct custom/default metric based on the config
        /// for that app.
        /// 
        /// </summary>
        /// <returns> iterator over entries with key {@linkplain IRepository} and value {@linkplain AgentMetric}[], or null if there are none.
        /// </returns>
        public virtual IteratorGlue getMetrics()
        {
            ListGlue curMetrics = (ListGlue) metrics.get_Renamed();
            // An empty list is reported as null, the same as a holder that has no list.
            if (curMetrics == null || curMetrics.isEmpty())
            {
                return null;
            }

            return curMetrics.iterator();
        }

        /// <summary>
        /// Returns the repository of the first entry, in list order, that holds a metric whose
        /// attribute name ends with the per-interval suffix; getTimerRepository does the same for
        /// the average response time suffix.
        /// </summary>
        public virtual IRepository getPerIntervalRepository()
        {
            if (metrics.get_Renamed() == null)
            {
                return null;
            }

            IteratorGlue it = ((ListGlue) metrics.get_Renamed()).iterator();
            while (it.hasNext())
            {
                MapEntryGlue entry = (MapEntryGlue) it.next();
                AgentMetric[] strings = (AgentMetric[]) entry.getValue();
                for (int i = 0; i < strings.Length; i++)
                {
                    AgentMetric metric = strings[i];
                    if (metric.getAttributeName().EndsWith("Responses Per Interval"))
                        return (IRepository) entry.getKey();
                }
            }
			
            return null;
        }
        
        public virtual IRepository getTimerRepository()
        {
            if (metrics.get_Renamed() == null)
            {
                return null;
            }

            IteratorGlue it = ((ListGlue) metrics.get_Renamed()).iterator();
            while (it.hasNext())
            {
                MapEntryGlue entry = (MapEntryGlue) it.next();
                AgentMetric[] strings = (AgentMetric[]) entry.getValue();
                for (int i = 0; i < strings.Length; i++)
                {
                    AgentMetric metric = strings[i];
                    if (metric.getAttributeName().EndsWith("Average Response Time (ms)"))
                        return (IRepository) entry.getKey();
                }
            }
			
            return null;
        }

        /// <summary>
        /// Plain key/value pair stored in the published lists; addMetric builds a new entry rather
        /// than changing an existing one.
        /// </summary>
        public class MyEntry : MapEntryGlue
        {
			virtual public object getKey()
			{
				return fKey;
			}

			virtual public object getValue()
			{
				return fValue;
			}

			virtual public object setValue(object value)
			{
				return fValue;
			}
			public object fKey;
			public object fValue;

			public MyEntry(object key,object value)
			{
				fKey = key;
				fValue = value;

			}

        }

	}
}
