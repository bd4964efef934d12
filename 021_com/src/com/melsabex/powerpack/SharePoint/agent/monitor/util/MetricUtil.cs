/*
 * Wraps the agent's DataRecorderFactory so monitor code can publish, reset or remove a metric by
 * name in one call, parsing string values where an overload takes text. Each call fetches the
 * recorder for its key again. The send methods skip recording when the recorder reports isShutoff.
 * Name, value and parse errors are logged through IntroscopeLog.Logger under this class's module
 * instead of being thrown. The rate and interval-counter senders drop zero values before reaching
 * the factory. delay and Replace are standalone helpers for pausing a thread and escaping text.
 */
using System;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.api;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.util
{
	public class MetricUtil
	{
		/// <summary>
		/// Looks up the agent and discards the result, swallowing AgentNotAvailableException, so it
		/// can be called before the agent is present.
		/// </summary>
		public static void MQMetricUtilInit()
		{
			try
			{
				AgentShim.getAgent();
			}
			catch (AgentNotAvailableException )
			{
			}
		}
	
		/// <summary>
		/// Tags every error this class logs, keeping them apart from the SPMonitorAgent module's
		/// messages.
		/// </summary>
		private static Module module = new Module("MetricUtil");
		
		/// <summary>
		/// An invalid name and an unknown metric are both only logged; any other exception from the
		/// factory reaches the caller.
		/// </summary>
		public static void RemoveMetric(String key) 
		{
			try 
			{
				DataRecorderFactory.removeMetric(key);
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (MetricNotFoundException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}

		/// <summary>
		/// The reinitialize methods create or fetch the recorder for key and reset it. Unlike the
		/// senders, they do not check isShutoff first.
		/// </summary>
		public static void reinitializeStringMetric(String key) 
		{
			StringEventDataRecorder ds = null;
			
			try {
				ds = DataRecorderFactory.createStringEventDataRecorder(key);
				ds.reinitialize();
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}
		
		public static void reinitializeNumericMetric(String key) 
		{
			LongCounterDataRecorder lcdr = null;
			
			try {
				lcdr = DataRecorderFactory.createLongCounterDataRecorder(key);
				lcdr.reinitialize();
			} catch (IllegalMetricNameException ex) {
				// The "002: " prefix marks messages from the long-counter methods; the other
				// methods log the bare exception message.
				IntroscopeLog.Logger.error(module, "002: " + ex.Message);
			}
		}
		
		public static void reinitializeAverageMetric(String key) 
		{
			LongAverageDataRecorder ladr = null ;
			
			try {
				ladr = DataRecorderFactory.createLongAverageDataRecorder(key);
				ladr.reinitialize();
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}
		
		public static void reinitializeRateMetric(String key) 
		{
			IntRateDataRecorder irdr = null ;
			
			try {
				irdr = DataRecorderFactory.createIntRateDataRecorder(key);
				irdr.reinitialize();
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}
		
		public static void reinitializeIntervalCounterMetric(String key) 
		{
			PerIntervalCounterDataRecorder picdr = null ;
			
			try {
				picdr = DataRecorderFactory.createPerIntervalCounterDataRecorder(key);
				picdr.reinitialize();
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}

		/// <summary>
		/// Records value as a string event under key, unless that recorder is shut off.
		/// </summary>
		public static void sendStringMetric(String key, String value) 
		{
			StringEventDataRecorder ds = null;
			
			try {
				ds = DataRecorderFactory.createStringEventDataRecorder(key);
				if(!ds.isShutoff())
				{
					ds.recordDataPoint(value);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}
		
		public static void sendNumericMetric(String key, String value) 
		{
			// Stays 0 if parsing throws, and Convert.ToInt64 also returns 0 for a null string.
			long convertedValue = 0;
			try {
				convertedValue = System.Convert.ToInt64(value);
				
			} catch (System.FormatException numberFormatException) {
				IntroscopeLog.Logger.error(module, "For key " + key + " - incorrect long value: " + value + " " + numberFormatException.Message);
			} catch (System.OverflowException overflowException) {
				IntroscopeLog.Logger.error(module, "For key "+ key + " - long value: " + value + "cannot fit in Int32" + overflowException.Message);
			} finally {
				// The finally block runs after either catch, so bad input still records 0.
				// Example: "12x" logs a FormatException and then records 0 under key.
				sendNumericMetric(key, convertedValue);
			}
		}
		
		/// <summary>
		/// Records the current counter value, replacing the previous one rather than adding to it.
		/// </summary>
		public static void sendNumericMetric(String key, long value) 
		{
			LongCounterDataRecorder lcdr = null;
			
			try {
				lcdr = DataRecorderFactory.createLongCounterDataRecorder(key);
				if(!lcdr.isShutoff())
				{
					lcdr.recordCurrentValue(value);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, "002: " + ex.Message);
			}
		}
		
		public static void sendAverageMetric(String key, String value) 
		{
			LongAverageDataRecorder ladr = null ;
			long convertedValue = 0;
			
			try {
				// Parsing comes first, so text that does not parse logs an error and neither
				// creates a recorder nor records anything.
				convertedValue = System.Convert.ToInt64(value);
				ladr = DataRecorderFactory.createLongAverageDataRecorder(key);
				if(!ladr.isShutoff())
				{
					ladr.recordDataPoint(convertedValue);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (System.FormatException numberFormatException) {
				IntroscopeLog.Logger.error(module, "For key " + key + " - incorrect long value: " + value + " " + numberFormatException.Message);
			} catch (System.OverflowException overflowException) {
				IntroscopeLog.Logger.error(module, "For key "+ key + " - long value: " + value + "cannot fit in Int32" + overflowException.Message);
			}
		}
		
		public static void sendAverageMetric(String key, long value) 
		{
			LongAverageDataRecorder ladr = null ;
			
			try {
				ladr = DataRecorderFactory.createLongAverageDataRecorder(key);
				if(!ladr.isShutoff())
				{
					ladr.recordDataPoint(value);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}
		
		public static void sendRateMetric(String key, String value) 
		{
			IntRateDataRecorder irdr = null ;
			int convertedValue = 0;
			try {
			    // Int32 range applies here: "3000000000" throws OverflowException and is logged.
			    // "0", or a null string, returns before any recorder is created.
			    convertedValue = System.Convert.ToInt32(value);
	   		    if(convertedValue == 0) return;

				irdr = DataRecorderFactory.createIntRateDataRecorder(key);
				if(!irdr.isShutoff())
				{
					irdr.recordMultipleIncidents(convertedValue);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (IllegalValueException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (System.FormatException numberFormatException) {
				IntroscopeLog.Logger.error(module, "For key " + key + " - incorrect long value: " + value + " " + numberFormatException.Message);
			} catch (System.OverflowException overflowException) {
				IntroscopeLog.Logger.error(module, "For key "+ key + " - long value: " + value + "cannot fit in Int32" + overflowException.Message);
			}
		}
		
		public static void sendRateMetric(String key, int intvalue) 
		{
			IntRateDataRecorder irdr = null ;

    		// Zero incidents are skipped without touching the factory, so a zero never creates or
    		// fetches a recorder.
    		if(intvalue == 0) return;

			try {
				irdr = DataRecorderFactory.createIntRateDataRecorder(key);
				if(!irdr.isShutoff())
				{
					irdr.recordMultipleIncidents(intvalue);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (IllegalValueException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}
		
		public static void sendIntervalCounterMetric(String key, String value) 
		{
			PerIntervalCounterDataRecorder picdr = null ;
			int convertedValue = 0;
			try {
				convertedValue = System.Convert.ToInt32(value);
	   		    // Same zero shortcut as the rate sender: the interval counter only receives
	   		    // nonzero counts.
	   		    if(convertedValue == 0) return;

				picdr = DataRecorderFactory.createPerIntervalCounterDataRecorder(key);
				if(!picdr.isShutoff())
				{
					picdr.recordMultipleIncidents(convertedValue);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (IllegalValueException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (System.FormatException numberFormatException) {
				IntroscopeLog.Logger.error(module, "For key " + key + " - incorrect long value: " + value + " " + numberFormatException.Message);
			} catch (System.OverflowException overflowException) {
				IntroscopeLog.Logger.error(module, "For key "+ key + " - long value: " + value + "cannot fit in Int32" + overflowException.Message);
			}
		}
		
		public static void sendIntervalCounterMetric(String key, int intvalue) 
		{
			PerIntervalCounterDataRecorder picdr = null ;

    		if(intvalue == 0) return;

			try {
				picdr = DataRecorderFactory.createPerIntervalCounterDataRecorder(key);
				if(!picdr.isShutoff())
				{
					picdr.recordMultipleIncidents(intvalue);
				}
			} catch (IllegalMetricNameException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			} catch (IllegalValueException ex) {
				IntroscopeLog.Logger.error(module, ex.Message);
			}
		}

		/// <summary>
		/// Convert.ToInt32 throws OverflowException above int.MaxValue milliseconds, about 24.8
		/// days. Thread.Sleep rejects negative values other than -1, which is Timeout.Infinite and
		/// blocks forever. Both exceptions are logged, and the method then returns without waiting.
		/// </summary>
		public static void delay(long delaytime)
		{
			try
			{
				System.Threading.Thread.Sleep(Convert.ToInt32(delaytime));
			}
			catch (ArgumentOutOfRangeException argOutOfRangeException)
			{
				IntroscopeLog.Logger.error(module, argOutOfRangeException.Message);
				IntroscopeLog.Logger.error(module, argOutOfRangeException.StackTrace.ToString());
			}
			catch (OverflowException overflowException)
			{
				IntroscopeLog.Logger.error(module, overflowException.Message);
				IntroscopeLog.Logger.error(module, overflowException.StackTrace.ToString());
			}
		}
		/// <summary>
		/// Escapes "&amp;" first so the ampersands added by the later entities are not escaped
		/// again. Example: "a&lt;b" becomes "a&amp;lt;b", not "a&amp;amp;lt;b". Then "|" becomes a
		/// space and ":" becomes "_". The entities end in ";", so those last two steps leave them
		/// intact. Example: "x:y|z" becomes "x_y z". A null str throws NullReferenceException.
		/// </summary>
		public static string Replace(string str)
		{
			str = str.Replace("&", "&amp;");
			str = str.Replace("<", "&lt;");
			str = str.Replace(">", "&gt;");
			str = str.Replace("\"", "&quot;");
			str = str.Replace('|', ' ');
			str = str.Replace(':', '_');
			return (str);
		}
	}
}
