/*
 * Polled data source for process-wide properties: each collect copies every property name and
 * value into a map, hands each name that no exclude pattern rules out to the base class as
 * content, then signals end of scan. init and stop do nothing.
 */
using System;
using com.melsabex.util;
using com.melsabex.rave.agent.ds.exception;

namespace com.melsabex.rave.agent.ds.sysprop
{
	public class SystemPropertyMonitor : ASimplePolledDataSource
	{
		public SystemPropertyMonitor()
		{
		}
		
		public SystemPropertyMonitor(ExcludePattern[] excludePatterns)
		{
			// An empty array is stored as null, which ExcludePattern.matches treats as no
			// exclusions, so every property is reported.
			this.excludePatterns = (excludePatterns != null && excludePatterns.Length != 0) ? excludePatterns : null;
		}
		
		public override void  init()
		{
			// No init code
		}
		
		public override void  collect()
		{
			// Copy all properties into map
			
			com.melsabex.dotnetglue.java.util.HashMapGlue map = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			com.melsabex.dotnetglue.java.util.PropertiesGlue props = com.melsabex.dotnetglue.java.lang.SystemGlue.getProperties();
			// The copy is taken under the properties object's lock; filtering, logging and
			// handContent then work on the copy without holding it.
			lock (props)
			{
				com.melsabex.dotnetglue.java.util.EnumerationGlue enum_Renamed = props.propertyNames();
				while (enum_Renamed.hasMoreElements())
				{
					System.String name = (System.String) enum_Renamed.nextElement();
					System.String value_Renamed = props.getProperty(name);
					map.put(name, value_Renamed);
				}
			}
			
			com.melsabex.dotnetglue.java.util.IteratorGlue iterator = map.entrySet().iterator();
			while (iterator.hasNext())
			{
				com.melsabex.dotnetglue.java.util.MapEntryGlue mapEntry = (com.melsabex.dotnetglue.java.util.MapEntryGlue) iterator.next();
				System.String name = (System.String) mapEntry.getKey();
				if (ExcludePattern.matches(excludePatterns, name) == false)
				{
					System.String value_Renamed = (System.String) mapEntry.getValue();
					getFeedback().debug(name + ":" + value_Renamed);
					handContent(name, value_Renamed);
				}
			}
			
			// Sent after all properties have been handed over, even when every one was excluded.
			reportEndOfScan();
		}
		
		public override void  stop()
		{
			// No interrupt code
		}
		
		// ======================= private part ============
		private ExcludePattern[] excludePatterns;
	}
}
