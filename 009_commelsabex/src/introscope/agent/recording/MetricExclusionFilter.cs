/*
 * Turns an array of filter strings into glob patterns and accepts a metric name only when none of
 * those patterns matches it. Equality compares the original filter strings, in order, rather than
 * the built globs.
 */
namespace com.melsabex.introscope.agent.recording
{
	using Glob = com.melsabex.util.Glob;
	
	/// <summary> A general metric exclusion filter.
	/// 
	/// </summary>
	public class MetricExclusionFilter
	{
		/// <summary> creates the Globs for several filters.
		/// 
		/// </summary>
		/// <param name="filters">An array of Strings.
		/// </param>
		public MetricExclusionFilter(System.String[] filters)
		{

			// The raw array is kept with its empty entries, so getFilter and Equals see it as it
			// was passed.
			fFilters = filters;
			com.melsabex.dotnetglue.java.util.ArrayListGlue allGlobs = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
			if (filters != null)
			{
				for (int i = 0; i < fFilters.Length; i++)
				{
					// Empty strings produce no glob. A null array leaves the glob list empty, so
					// every name is accepted.
					if (fFilters[i].Length != 0)
					{
						allGlobs.add(new com.melsabex.util.Glob(fFilters[i]));
					}
				}
			}
			fGlobs = (Glob[]) allGlobs.toArray(new Glob[allGlobs.size()]);
		}

		public virtual System.String[] getFilter()
		{
			return fFilters;
		}
		
		public virtual bool isOK(System.String metricName)
		{
			return computeIsOK(metricName);
		}
		
		private bool computeIsOK(System.String metricName)
		{
			for (int i = 0; i < fGlobs.Length; i++)
			{
				if (fGlobs[i].matches(metricName))
				{
					return false;
				}
			}
			return true;
		}
		
		public override bool Equals(System.Object obj)
		{
			if (obj != null && obj is MetricExclusionFilter)
			{
				System.String[] otherFilters = ((MetricExclusionFilter) obj).getFilter();
				if (fFilters == null || otherFilters == null)
				{
					// If either side is null, the filters are equal only when both are.
					return fFilters == otherFilters;
				}
				if (fFilters.Length != otherFilters.Length)
				{
					return false;
				}
				for (int i = 0; i < fFilters.Length; i++)
				{
					if (!fFilters[i].Equals(otherFilters[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		private System.String[] fFilters;
		private Glob[] fGlobs;
	}
}
