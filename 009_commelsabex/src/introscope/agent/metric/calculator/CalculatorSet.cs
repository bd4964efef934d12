/*
 * Groups named calculators that run together over one timeslice. Identity comes from the name
 * alone, so hashing and equality ignore the calculator list and the source file. CalculatorService
 * attaches itself through setService and then calls calculate. calculate runs each calculator in
 * list order and reports timing and output growth to the service's sustainability metrics.
 */
using System.Collections.Generic;
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class CalculatorSet
	{
		private string name;

		/// <summary>
		/// Holds the file name given at registration, or null; isLoadedFromFile returns this string
		/// rather than a flag.
		/// </summary>
		private volatile string loadedFromFile;

		private List<Calculator> calculators;

		private CalculatorService service;

		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			result = prime * result + ((this.name == null) ? 0 : this.name.GetHashCode());
			return result;
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			if (this.GetType() != obj.GetType())
			{
				return false;
			}
			CalculatorSet set = (CalculatorSet) obj;
			if (this.name == null)
			{
				if (set.name != null)
				{
					return false;
				}
			}
			else if (!this.name.Equals(set.name)) {
				return false;
			}
			return true;
		}

		public CalculatorSet(string name, Calculator[] calculators)
		{
			this.name = name;
			this.calculators = new List<Calculator>(calculators);
		}
		
		/// <summary>
		/// Leaves the calculator list null; setCalculators must run before setService or calculate,
		/// since both iterate it.
		/// </summary>
		public CalculatorSet()
		{
		}

		public string getName()
		{
			return this.name;
		}

		public void setName(string name)
		{
			this.name = name;
		}

		public List<Calculator> getCalculators()
		{
			return this.calculators;
		}

		public void setCalculators(List<Calculator> calculators)
		{
			this.calculators = calculators;
		}

		public CalculatorSet setService(CalculatorService service)
		{
			this.service = service;
			foreach (Calculator c in calculators)
			{
				c.setService(service);
			}
			return this;
		}

		public CalculatorSet calculate(Dictionary<string,IMetricDataValue> inputMetrics)
		{
			long startTime = System.DateTime.Now.Ticks / 10000;
			// Comparing the output count before and after gives the number of new output names
			// this set added; writes to a name already present do not count. Example: 4 outputs
			// before and 7 after report 3.
			long startCount = this.service.getOutputMetrics().Count;
			foreach (Calculator c in this.calculators)
			{
				c.calculate(inputMetrics);
			}
			long endTime = System.DateTime.Now.Ticks / 10000;
			long endCount = this.service.getOutputMetrics().Count;
			this.service.getSustainability().reportCalculatorSetMetrics(name, (int) (endTime - startTime), this.calculators.Count, (int)(endCount - startCount));
			return this;
		}

		public void setLoadedFromFile(string file)
		{
			this.loadedFromFile = file;
		}

		public string isLoadedFromFile()
		{
			return this.loadedFromFile;
		}
	}
}
