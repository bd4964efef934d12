using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
	/**
	 * A calculator object that consists of a series of operations approximating a mathematical formula.
	 * Each operation is applied to each variable set matching the specified metric pattern.
	 * Only one Calculator instance is required for a group of identical operations; the 
	 * calculator identifies the metric variables to be used as inputs, caches the results from each 
	 * iteration, and applies all the operations to the variable sets of each metric input.
	 */
	public class Calculator
	{
		private string metricPattern;
		private string metricRegex;
		private Regex metricRegexPattern;
		private List<Operation> operations = new List<Operation>();

		private CalculatorService service;

		public Calculator()
		{
		}

		public Calculator setMetricRegex(string metricRegex)
		{
			this.metricRegex = metricRegex;
			this.metricRegexPattern = new Regex(metricRegex, RegexOptions.Compiled);
			return this;
		}

		public Calculator setMetricPattern(string pattern)
		{
			this.metricPattern = pattern;
			this.metricRegex = MetricPatternUtils.convertPatternToRegex(metricPattern);
			this.metricRegexPattern = new Regex(metricRegex, RegexOptions.Compiled);
			return this;
		}

		// input - metric name, value
		public void calculate(Dictionary<string, IMetricDataValue> input)
		{
			// Builds the regex lazily when neither setter has compiled one.
			if (this.metricRegexPattern == null)
			{
				if (this.metricRegex == null)
				{
					this.metricRegex = MetricPatternUtils.convertPatternToRegex(metricPattern);
				}
				this.metricRegexPattern = new Regex(metricRegex, RegexOptions.Compiled);
			}
			// Fresh per call, so duplicate variable sets are suppressed within one input batch
			// only.
			SetGlue variableSet = new HashSetGlue();// This SetGlue class corresponds to HashSet as of now.

			foreach (var key in input.Keys)
			{
				calculate(key, variableSet);
			}
		}

		public Calculator setService(CalculatorService service)
		{
			this.service = service;
			foreach (var op in operations)
			{
				op.setService(service);
			}
			return this;
		}

		// calculate
		private void calculate(String metric, SetGlue variableSet)
		{
			MatchCollection mc = this.metricRegexPattern.Matches(metric);
			if (mc.Count == 0)
			{
				return;
			}

			// Only the first match is used, and a pattern with no capture groups yields no
			// operations.
			int varCount = mc[0].Groups.Count - 1;
			if (varCount <= 0)
			{
				return;
			}

			string[] vars = new string[varCount];
			for (int i = 1; i < mc[0].Groups.Count; i++)
			{
				vars[i - 1] = mc[0].Groups[i].Value;
			}
			// Only perform the operations if we haven't seen this variable set before;
			// otherwise we'll count it multiple times in sums and averages, etc.
			if (variableSet.add(new Variables(vars)))
			{
				invokeOperations(vars);
			}
		}

		public Calculator addOperation(Operation op)
		{
			// Operations added before setService receive a null service until setService is called
			// again.
			op.setService(this.service);
			this.operations.Add(op);
			return this;
		}

		public void invokeOperations(string[] vars)
		{
			foreach (Operation op in operations)
			{
				op.invoke(vars);
			}
		}

		public int operationCount()
		{
			return operations.Count;
		}
	}
}
