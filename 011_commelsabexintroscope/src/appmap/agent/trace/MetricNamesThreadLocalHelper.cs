/*
 * Keeps, per thread, a stack of metric-name maps, each paired with the unique candidate of the
 * component being traced. pushActiveMetricNameMap opens a fresh map, and addMetricName records
 * name and metric pairs into the top map. evaluateMetrixUniquenes asks a decision bean which of
 * those metrics are unique, and popMetricNamesMap discards the map. Calls must nest push before
 * pop on the same thread. The shared wrapper kStaticMap is treated as a placeholder: additions to
 * it are refused and reads return null.
 */
namespace com.melsabex.introscope.appmap.agent.trace
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using IMetricNameFormatListener = com.melsabex.introscope.agent.trace.IMetricNameFormatListener;
	using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
	using ProbeIdentification = com.melsabex.introscope.agent.trace.ProbeIdentification;
	using IAppMapDecisionSupportBean = com.melsabex.introscope.spec.agent.beans.appmap.IAppMapDecisionSupportBean;
	using IUniqueCandidate = com.melsabex.introscope.spec.agent.beans.appmap.IUniqueCandidate;
	using Module = com.melsabex.util.feedback.Module;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using WeakWeakIdentityHashMap = com.melsabex.util.adt.WeakWeakIdentityHashMap;
	using ThreadLocalGlue = com.melsabex.dotnetglue.java.lang.ThreadLocalGlue;
	using ReferenceGlue = com.melsabex.dotnetglue.java.lang.reference.ReferenceGlue;
	using WeakReferenceGlue = com.melsabex.dotnetglue.java.lang.reference.WeakReferenceGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using MapEntryGlue = com.melsabex.dotnetglue.java.util.MapEntryGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using StackGlue = com.melsabex.dotnetglue.java.util.StackGlue;

	/// <summary>
	/// This class help manage the metric Names per component
	/// </summary>
	public class MetricNamesThreadLocalHelper
	{

		private static readonly Module kModule = new Module("MetricNamesThreadLocalHelper");
		/// <summary>
		/// Created on first access per thread, so stacks are not shared across threads.
		/// </summary>
		private static ThreadLocalGlue fCurrentComponentMetricNames = new AnonymousClassThreadLocal();
		private static MetricNameMapWrapper kStaticMap = new MetricNameMapWrapper(new WeakWeakIdentityHashMap(), null);

		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{

				return new StackGlue();
			}
		}

		/// <summary>
		/// Pairs the collected names with the candidate they were collected for; the candidate may
		/// be null, as in kStaticMap.
		/// </summary>
		private class MetricNameMapWrapper
		{
			internal  MetricNameMapWrapper (WeakWeakIdentityHashMap map, IUniqueCandidate candidate)
			{
			  newComponentMetricNames = map;
			  this.candidate = candidate;
			}
			internal WeakWeakIdentityHashMap newComponentMetricNames;
			internal IUniqueCandidate candidate;
		}

		public static void pushActiveMetricNameMap(IUniqueCandidate candidate)
		{
			// Each push gets a new empty map, so names added under an outer component are not
			// visible while an inner one is on top.
			WeakWeakIdentityHashMap map = new WeakWeakIdentityHashMap();
			StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
			stack.push(new MetricNameMapWrapper(map, candidate));
		}

		public static void popMetricNamesMap()
		{
			StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
			// Removes only the top map; the enclosing component's map becomes active again.
			stack.pop();
		}

		public static void addMetricName(string nameParameter, string result, IModuleFeedbackChannel feedback)
		{
			bool traceEnabled = feedback.isTraceEnabled(kModule);
			if (traceEnabled)
			{
				feedback.trace(kModule, "Tring to add metric " + nameParameter + ";" + result);
			}
			// A null name or metric is dropped apart from the trace message. With an empty stack
			// the pair is also dropped, since no component is there to hold it.
			if ((result != null) && (nameParameter != null))
			{
				StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
				if (!stack.empty())
				{

					MetricNameMapWrapper activeMap = (MetricNameMapWrapper) stack.peek();
					// A null top entry or the placeholder stores nothing; only a trace line is
					// written.
					if (activeMap != null && activeMap != kStaticMap)
					{
					  activeMap.newComponentMetricNames.put(nameParameter, result);
					}
					else if (traceEnabled)
					{
					  feedback.trace(kModule, "not added for dummy map metric " + nameParameter + ";" + result);
					}
					return;
				}
				else if (traceEnabled)
				{
				  feedback.trace(kModule, "not added for stack empty metric " + nameParameter + ";" + result);
				}
			}
		}

		private static MapGlue getActiveMetricNameMap()
		{
			StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
			if (!stack.empty())
			{
				MetricNameMapWrapper myMap = (MetricNameMapWrapper) stack.peek();
				if (myMap != kStaticMap)
				{
				  MapGlue myMetrics = new com.melsabex.dotnetglue.java.util.HashMapGlue();
				  if (myMap != null)
				  {
					extractEntriesInMap(myMap, myMetrics);
				  }
				  return myMetrics;
				}
			}
			return null;
		}

		private static void extractEntriesInMap(MetricNameMapWrapper myMap, MapGlue myMetrics)
		{
			// Values come back as WeakReferenceGlue. Entries whose target has been collected are
			// skipped, so the HashMapGlue copy holds only live metric strings.
			IteratorGlue it = myMap.newComponentMetricNames.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue mapEntry = (MapEntryGlue) it.next();
				WeakReferenceGlue weakReference = (WeakReferenceGlue) mapEntry.getValue();
				object o = weakReference.getTarget();
				if (o != null)
				{
					myMetrics.put(mapEntry.getKey(), o);
				}
			}
		}

		private static IUniqueCandidate getActiveMapUniqueCandidate()
		{
			StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
			if (!stack.empty())
			{
				MetricNameMapWrapper myMap = (MetricNameMapWrapper) stack.peek();
				if (myMap != kStaticMap)
				{
					return myMap.candidate;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null, not an empty map, in several cases: the stack is empty, the top is null or
		/// the placeholder, the candidate is null, no live entries remain, or the bean accepts
		/// none.
		/// </summary>
		public static MapGlue evaluateMetrixUniquenes(IAppMapDecisionSupportBean oracle)
		{
			MapGlue filtered = null;
			StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
			if (!stack.empty())
			{
				 MetricNameMapWrapper myMap = (MetricNameMapWrapper) stack.peek();
				if (myMap != kStaticMap && myMap != null)
				{
					MapGlue myMetrics = new com.melsabex.dotnetglue.java.util.HashMapGlue();
					extractEntriesInMap(myMap, myMetrics);
					IUniqueCandidate candidate = myMap.candidate;
					if (myMetrics != null && (candidate != null) && myMetrics.size() > 0)
					{
						IteratorGlue it = myMetrics.entrySet().iterator();
						while (it.hasNext())
						{
							MapEntryGlue entry = (MapEntryGlue) it.next();
							string metric = (string) entry.getValue();
							// Example: candidate {A, B} with entries n1→"m1" and n2→"m2" yields
							// {"m1", A, B} and {"m2", A, B}. If only the first is judged unique,
							// the result maps n1 to that candidate.
							IUniqueCandidate uniqueCandidate = candidate.getMetricEnabledCandidateFromCandidate(metric);
							if (oracle.evaluateNodeMetricUniquenes(uniqueCandidate))
							{
								if (filtered == null)
								{
									filtered = new com.melsabex.dotnetglue.java.util.HashMapGlue();
								}
								filtered.put(entry.getKey(), uniqueCandidate);
							}
						}
					}
				}
			}
			return filtered;
		}

		public static void reset()
		{
			StackGlue stack = (StackGlue) fCurrentComponentMetricNames.getValue();
			// Clears only the calling thread's stack, dropping all open maps at once.
			stack.clear();
		}

	}
}
