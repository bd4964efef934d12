/*
 * Pairs one performance counter category with the filter patterns that matched its name, so
 * PerfMonBehavior can walk the categories and try only those patterns on each.
 */
using System.Diagnostics;
using System.Collections;

namespace com.melsabex.introscope.agent.perfmon
{
	public class CategoryMapping
	{
		// ------------------------------------------------------------------------
		// fields
		// ------------------------------------------------------------------------
        private PerformanceCounterCategory category;
		/// <summary>
		/// Holds PerfMonPattern objects; getPatternList hands out this same list, and callers add
		/// to it in place.
		/// </summary>
		private ArrayList patternList;
		
		// ------------------------------------------------------------------------
		// constructors
		// ------------------------------------------------------------------------
		public CategoryMapping(PerformanceCounterCategory category, ArrayList patternList)
		{
			this.category = category;
			this.patternList = patternList;
		}
		
		/// <summary>
		/// Starts with an empty list for callers that add patterns one at a time.
		/// </summary>
		public CategoryMapping(PerformanceCounterCategory category) : this(category, new ArrayList())
		{
		}
		
		
		// ------------------------------------------------------------------------
		// accessing and modifying methods
		// ------------------------------------------------------------------------
		public PerformanceCounterCategory getCategory()
		{
			return category;
		}
		
		public ArrayList getPatternList()
		{
			return patternList;
		}
	}
}
