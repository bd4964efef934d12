/*
 * Runs registered calculator sets over each timeslice of agent metric data and returns the input
 * bindings plus the derived ones. processTimeslice copies the bindings into a name-to-value map
 * and lets every CalculatorSet compute. The operations inside the sets call back into
 * getInputMetric, putOutputMetric and addRemovedMetric, which work on maps that exist only for the
 * length of that call. createOutputBindings then drops inputs marked as removed and appends one
 * binding per output name. A separate cache records when each calculated metric was last produced,
 * so computeDeadMetrics can report metrics idle for more than 15 seconds.
 */
using System;
using System.Collections.Generic;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.gatherer;
using System.Text;
using com.melsabex.introscope.agent.service;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class CalculatorService : IAgentService, IAgentMetricCalculatorService, IConfigurationListener
	{
		private IAgent fAgent;
		private IModuleFeedbackChannel fFeedback;
		private static readonly Module kModule = new Module("AgentMetricCalculator");
		/// <summary>
		/// Registered CalculatorSet instances; every access below locks on this object.
		/// CalculatorSet equality is by name only, so sets are identified here by their name.
		/// </summary>
		private SetGlue calculators = new HashSetGlue();
		public string calculatorPropertyKey = "com.melsabex.instroscope.agent.metric.calculators.";
		public static readonly string metricCalculatorServiceEnableKey = "introscope.agent.metric.calculator.service.enabled";

		/// Map is of form {<Metric> -> Value}
		private Dictionary<string, IMetricDataValue> inputMetrics;					// inputs
		/// <summary>
		/// Both maps, and removedMetrics, are created at the start of processTimeslice and set back
		/// to null in its finally block, so the accessor methods below only work while a timeslice
		/// is being calculated.
		/// </summary>
		private Dictionary<string, IMetricDataValue> outputMetrics;					// outputs

		/// <summary>
		/// Names of input metrics that createOutputBindings leaves out of the result; filled
		/// through addRemovedMetric.
		/// </summary>
		private SetGlue removedMetrics;
		
		// associates the last seen time that each metric was touched. Measured in ms
		private Dictionary<AgentMetric, long> lastSeenMetricCache;

		SustainabilityMetrics sustainability;

		public CalculatorService() {}

		/// <summary>
		/// Sets up the same state as IAgentService_startService but does not register the service
		/// with the agent or as a configuration listener.
		/// </summary>
		public CalculatorService(IAgent agent)
		{
			this.fAgent = agent;
			this.fFeedback = agent.IAgent_getModuleFeedback();
			this.sustainability = new SustainabilityMetrics(agent);
			this.lastSeenMetricCache = new Dictionary<AgentMetric, long>();
			this.fFeedback.info(kModule, "Calculator Service starting");
		}

		public int IAgentService_getServiceVersion()
		{
			return 2;
		}

		/// <summary>
		/// Creates the sustainability reporter and the last-seen cache, and registers this instance
		/// as the agent's calculator service; it must run before any timeslice is processed.
		/// </summary>
		public void IAgentService_startService(IAgent agent, MapGlue parameters)
		{
			this.fAgent = agent;
			this.fFeedback = agent.IAgent_getModuleFeedback();
			this.fFeedback.info(kModule, "Calculator Service starting");
			this.sustainability = new SustainabilityMetrics(agent);
			this.lastSeenMetricCache = new Dictionary<AgentMetric, long>();
			
			this.fAgent.IAgent_setAgentCalculatorService(this);
			agent.addConfigurationListener(this); // for loading calculator files
		}

		public void addCalculatorSet(CalculatorSet calcSet)
		{
			this.addCalculatorSet(calcSet, null);
		}

		/// <summary>
		/// Removal uses CalculatorSet.Equals, which compares names only, so any set with the same
		/// name removes the registered one. A message is logged only when something was removed.
		/// </summary>
		public bool removeCalculatorSet(CalculatorSet calcSet)
		{
			bool removed = false;
			lock (this.calculators)
			{
				removed = this.calculators.remove(calcSet);
			}
			if (removed)
			{
				this.fFeedback.info(kModule, "Successfully removed calculator set: " + calcSet.getName());
			}
			return removed;
		}

		/// <summary>
		/// Attaches the service to the set and to each of its calculators before adding it, so
		/// their operations can reach the timeslice maps. The set's calculator list must be
		/// non-null for that step.
		/// </summary>
		private void addCalculatorSet(CalculatorSet calcSet, string loadedFromFile)
		{
			if (loadedFromFile != null)
			{
				calcSet.setLoadedFromFile(loadedFromFile);
			}
			calcSet.setService(this);
			lock (this.calculators)
			{
				this.calculators.add(calcSet);
			}
			this.fFeedback.info(kModule, "Successfully added calculator set: " + calcSet.getName());
		}

		/// <summary>
		/// Returns the input array unchanged when it is null or empty, when no sets are registered,
		/// or when calculation fails. Failures are logged at info level and swallowed.
		/// </summary>
		public AgentMetricData[] processTimeslice(AgentMetricData[] bindings)
		{
			if (bindings == null || bindings.Length == 0)
			{
				return bindings;
			}
			lock (this.calculators)
			{
				if (this.calculators.size() == 0)
				{
					return bindings;
				}
			}
			AgentMetricData[] outBindings = null;
			try
			{
				// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds.
				long startTime = DateTime.Now.Ticks / 10000;
				// Every output binding gets the frequency of the first input binding.
				Frequency frequency = bindings[0].getFrequency();

				inputMetrics = new Dictionary<string,IMetricDataValue>(bindings.Length);
				outputMetrics = new Dictionary<string,IMetricDataValue>();
				removedMetrics = new HashSetGlue();

				StringBuilder metricNamesBuilder = new StringBuilder(256);
				// Duplicate names overwrite, so the last binding with a given name wins in the
				// input map; the original array is still what createOutputBindings walks.
				foreach (AgentMetricData binding in bindings)
				{
					string metricName = binding.getAgentMetric().ToString(metricNamesBuilder);
					IMetricDataValue value = binding.getDataValue();
					if (this.inputMetrics.ContainsKey(metricName))
					{
						this.inputMetrics[metricName] = value;
					}
					else
					{
						this.inputMetrics.Add(metricName, value);
					}
				}

				int numCalcs = 0;
				lock (this.calculators)
				{
					// Sets run while the lock is held, so adding or removing a set waits until the
					// whole pass finishes. numCalcs sums the calculators of all sets for
					// reporting.
					IteratorGlue iter = this.calculators.iterator();
					while (iter.hasNext())
					{
						CalculatorSet set = (CalculatorSet)iter.next();
						set.calculate(this.inputMetrics);
						numCalcs += set.getCalculators().Count;
					}
				}

				outBindings = this.createOutputBindings(frequency, bindings);

				long endTime = DateTime.Now.Ticks / 10000;
				// Reports elapsed ms, number of sets, total calculators and number of distinct
				// output names.
				this.sustainability.reportTotalMetrics((int) (endTime - startTime), this.calculators.size(), numCalcs, this.outputMetrics.Count);
			}
			catch (System.Exception e)
			{
				this.fFeedback.info(kModule, "Exception in processTimeslice: " + e.Message);
			}
			finally
			{
				// Cleared even on failure, so data from one timeslice never remains visible
				// through the accessors afterwards.
				this.inputMetrics = null;
				this.outputMetrics = null;
				this.removedMetrics = null;
			}

			if (outBindings == null)
			{
				return bindings;
			}
			else
			{
				return outBindings;
			}
		}


		/// <summary>
		/// Called from Operation.recordResult each time a result is stored. Null metrics, which
		/// come from names that failed to parse, are ignored.
		/// </summary>
		public void updateLastSeenMetricCache(AgentMetric m)
		{
			if (m != null)
			{
				long metricTimeInMs = DateTime.Now.Ticks / 10000;
				
				if (lastSeenMetricCache.ContainsKey(m))
				{
					lastSeenMetricCache[m] = metricTimeInMs;
				}
				else
				{
					lastSeenMetricCache.Add(m, metricTimeInMs);
				}
			}
		}


		/// <summary>
		/// Returns metrics whose last recorded time is more than 15000 ms ago and deletes them from
		/// the cache, so each is reported once until recorded again. Example: last seen at
		/// 1,000,000 ms with now at 1,016,000 ms gives 16000 &gt; 15000, so it is returned. Removal
		/// happens in a second loop because changing a Dictionary while enumerating it throws
		/// InvalidOperationException.
		/// </summary>
		public AgentMetric[] computeDeadMetrics()
		{
			List<AgentMetric> aDead = new List<AgentMetric>();
			
			foreach (AgentMetric m in lastSeenMetricCache.Keys)
			{
				long metricProbeTime = 0;
				if (lastSeenMetricCache.ContainsKey(m)) // paranoia
				{
					metricProbeTime = lastSeenMetricCache[m];
				}
				
				if (metricProbeTime > 0) // probably a good assumption as you cannot go back in time
				{
					// if the probe hasn't reported its just-touched timestamp after a control 
					// time period then lets add it to the results because it might just be dead!
					if (DateTime.Now.Ticks / 10000 - metricProbeTime > 15000)
					{
						aDead.Add(m);
					}
				}
			}
			
			foreach (AgentMetric m in aDead)
			{
				if (m != null)
				{
					lastSeenMetricCache.Remove(m);
				}
			}
			
			return aDead.ToArray();
		}
		
		/// <summary>
		/// Looks up a fully resolved metric name in the current timeslice; returns null when the
		/// name is not an input.
		/// </summary>
		public IMetricDataValue getInputMetric(string metric)
		{
			IMetricDataValue value = null;
			if (this.inputMetrics.ContainsKey(metric))
			{
				value = (IMetricDataValue)this.inputMetrics[metric];
			}
			return value;
		}

		public IMetricDataValue getOutputMetric(string metric)
		{
			IMetricDataValue value = null;
			if (this.outputMetrics.ContainsKey(metric))
			{
				value = (IMetricDataValue)this.outputMetrics[metric];
			}
			return value;
		}

		/// <summary>
		/// Replaces any existing value under the name; Operation.recordResult merges values before
		/// calling this.
		/// </summary>
		public IMetricDataValue putOutputMetric(string metric, IMetricDataValue value)
		{
			if (this.outputMetrics.ContainsKey(metric))
			{
				this.outputMetrics[metric] = value;
			}
			else
			{
				this.outputMetrics.Add(metric, value);
			}
			return value;
		}

		public bool addRemovedMetric(string metric)
		{
			return this.removedMetrics.add(metric);
		}

		public Dictionary<string, IMetricDataValue> getOutputMetrics()
		{
			return this.outputMetrics;
		}

		/// <summary>
		/// Keeps unremoved inputs in their original order, then appends one binding per output
		/// name. Example: 5 inputs with 2 removed and 3 outputs fill 6 of the 8 slots, and
		/// Array.Resize trims the array to 6. A name that AgentMetric rejects is logged and null is
		/// returned, which makes processTimeslice fall back to the original bindings.
		/// </summary>
		private AgentMetricData[] createOutputBindings(Frequency frequency, AgentMetricData[] inputbindings)
		{
			try
			{
				// Sized for every input and output; trimmed to the bindings actually kept before
				// returning.
				AgentMetricData[] bindings = new AgentMetricData[this.outputMetrics.Count + inputbindings.Length];
				int i = 0;
				StringBuilder metricNamesBuilder = new StringBuilder(256);
				foreach (AgentMetricData binding in inputbindings)
				{
					if (!this.removedMetrics.contains(binding.getAgentMetric().ToString(metricNamesBuilder)))
					{
						bindings[i] = binding;
						i++;
					}
				}
				foreach(KeyValuePair<string, IMetricDataValue> de in this.outputMetrics)
				{
					bindings[i] = new AgentMetricData(AgentMetric.getAgentMetric(de.Key, de.Value.getType()), frequency, de.Value);
					i++;
				}
				Array.Resize(ref bindings, i);
				return bindings;
			}
			catch(BadlyFormedNameException e)
			{
				this.fFeedback.error(kModule, "Failed to create calculated metric:" + e.Message);
			}
			return null;
		}

		public void onChange(IndexedProperties newProps)
		{
		}

		public SustainabilityMetrics getSustainability()
		{
			return this.sustainability;
		}
	}
}
