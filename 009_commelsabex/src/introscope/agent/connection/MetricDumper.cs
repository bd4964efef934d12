/*
 * Writes agent metric data to a per-process log file whenever a hot-reloadable boolean property
 * turns dumping on. MetricDumperProvider registers that property, and its setter records whether
 * the value changed; turning dumping off swaps in a NoOpMetricDumper. GetMetricDumper builds a
 * fresh MetricDumper once after each switch to on. A MetricDumper appends on each request and
 * reports itself expired after 40 counted attempts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.connection;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary>Dumps agent metric data.</summary>
	public interface IMetricDumper
	{
		void DumpMetrics(Stream stream, AgentMetricData[] metrics);
		
		void DumpMetrics(AgentMetricData[] metrics);

		bool IsExpired();
	}	

	/// <summary>Writes metric dumps to a log file and expires after a fixed number of dump requests.</summary>
	public class MetricDumper : IMetricDumper
	{
		private IAgent agent;

		private readonly IModuleFeedbackChannel logger;

		private readonly Module kModule;

		/// <summary>
		/// Counts dump attempts that reach the writer, plus failures to open the file; once it
		/// reaches MaxDumpRequest (40), the dumper is expired.
		/// </summary>
		private volatile int dumpcount = 0;

		private readonly int MaxDumpRequest = 40;
		
		public MetricDumper(IAgent agent, Module module)
		{
			this.agent = agent;
			this.logger =  agent.IAgent_getModuleFeedback();
			this.kModule = module;
		}
		
		/// <summary>
		/// Writes a start line, one ToString line per metric and an end line. Disposing the writer
		/// also closes the caller's stream. Errors are logged rather than thrown, and the counter
		/// rises in finally whether writing worked or not. An empty array returns early and is not
		/// counted.
		/// </summary>
		public void DumpMetrics(Stream stream, AgentMetricData[] metrics)
		{
			if(metrics.Length == 0)
				return;

			StreamWriter sw = null;
			try
			{
				using(sw = new StreamWriter(stream))
				{
					sw.WriteLine("Starting the metrics dump");
					foreach(AgentMetricData metric in metrics)
						sw.WriteLine(metric.ToString());
					sw.WriteLine("Finished the metrics dump");
				}
			}
			catch(Exception exception)
			{
				logger.error(kModule, "Failed to dump the metrics " + exception + exception.StackTrace);
			}
			finally 
			{
				dumpcount ++;
				if(sw != null)
					sw.Close();
			}
		}

		public bool IsExpired() { return dumpcount >= MaxDumpRequest; }
		
		/// <summary>
		/// An expired dumper only logs a message. Otherwise this picks a directory, opens the file
		/// in Append mode (which creates it if missing) and passes it to the stream overload.
		/// </summary>
		public void DumpMetrics(AgentMetricData[] metrics)
		{
			if(IsExpired())
			{
				logger.info(kModule, "Metric Dumper expired!");
				return;
			}
			
			try
			{
				 string pathnew="D:\\home\\LogFiles\\SiteExtensions\\APM\\melsabex\\";
		    	 string filename ="IntroscopeMetricsDump_"+
		    	      Process.GetCurrentProcess().ProcessName + "_pid_" + Process.GetCurrentProcess().Id.ToString()+".log"  ;
      	   
		    	 string pathold = agent.IAgent_getConfigurationResource().IResource_getLocation();
		    	  	
		    	 var filepath = "";
		    
		    	// If the fixed log directory exists, the file goes there; otherwise it goes into a
		    	// logs folder beside the configuration resource.
		    	if (System.IO.Directory.Exists(pathnew))
		    	{	
		    	 	filepath = pathnew + filename; 
		    	}	
		    	else
		    	{
		    	 	// Keeps the location up to and including the last backslash. For example,
		    	 	// C:\agent\agent.profile with process app and id 12 gives
		    	 	// C:\agent\logs\IntroscopeMetricsDump_app_pid_12.log. With no backslash,
		    	 	// LastIndexOf returns -1, the cut is empty, and the path becomes relative.
		    	 	filepath = pathold.Substring(0,pathold.LastIndexOf("\\")+1) + "logs\\" + filename ;  	
		    	}
		    
		    	using (FileStream file = new FileStream(filepath, FileMode.Append))
				{
					DumpMetrics(file, metrics);
				}
			}
			catch(Exception exception)
			{
				logger.error(kModule, "Failed to dump the metrics " + exception + exception.StackTrace);
				// A failure to open the file still counts toward expiry, so repeated failures stop
				// at the same limit.
				dumpcount ++;
			}				
		}		
	}

	/// <summary>Provides the IMetricDumper object, switching between a real and a no-op
	/// dumper when the dump property changes.
	///</summary>
	public class MetricDumperProvider
	{
		private readonly IAgent agent;
		
		private IModuleFeedbackChannel logger;
		
		private static readonly Module kModule = new Module("MetricDump");

		private const string kIsMetricDumpEnabled = "introscope.agent.metrics.dump.enabled";

		/// <summary>
		/// Static, so the enabled state is shared by every provider, while the changed flag and the
		/// current dumper belong to each instance.
		/// </summary>
		private volatile static bool IsMetricDumpEnabled = false;
		
		private volatile bool IsMetricDumpPropertyChanged = false;
		
		private volatile IMetricDumper fMetricDumper = new NoOpMetricDumper();
		
		public MetricDumperProvider(IAgent agent)
		{
			this.agent = agent;
			logger = agent.IAgent_getModuleFeedback();
			
			this.agent.IAgent_getConfigurationManager().add(
					  new MetricDumpBooleanConfigurationProperty(this, agent));
		}
		
		/// <summary>
		/// A new dumper is created only on a call where the flag is on and was changed. The changed
		/// flag is reset here, so the same dumper is kept until the next change.
		/// </summary>
		public IMetricDumper GetMetricDumper()
		{
			if(IsMetricDumpEnabled && IsMetricDumpPropertyChanged)
			{
				IsMetricDumpPropertyChanged = false;
				fMetricDumper = new MetricDumper(this.agent, kModule);
			}
			return fMetricDumper;
		}
		
		// property to enable metric dump
		private sealed class MetricDumpBooleanConfigurationProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
		{
			private MetricDumperProvider enclosingInstance;
			
			private void InitBlock(MetricDumperProvider enclosingInstance) 
			{
				this.enclosingInstance = enclosingInstance;
			}
			
			internal MetricDumpBooleanConfigurationProperty(MetricDumperProvider enclosingInstance, IAgent agent) : 
					base(MetricDumperProvider.kIsMetricDumpEnabled, com.melsabex.dotnetglue.java.lang.BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), MetricDumperProvider.kModule, agent.IAgent_getStringLocalizer())
			{
				InitBlock(enclosingInstance);
			}
			
			public override void set_Renamed(System.Object newValue)
			{
				bool value_Renamed = ((com.melsabex.dotnetglue.java.lang.BooleanGlue) newValue).booleanValue();
				
				// Marks a change only when the new value differs from the stored one, so setting
				// true twice keeps the existing dumper and its count.
				enclosingInstance.IsMetricDumpPropertyChanged = MetricDumperProvider.IsMetricDumpEnabled == value_Renamed ? false: true;
				MetricDumperProvider.IsMetricDumpEnabled = value_Renamed;
				
				// Turning dumping off replaces the dumper right away; turning it on waits for the
				// next GetMetricDumper call.
				if(!MetricDumperProvider.IsMetricDumpEnabled)
				{
					enclosingInstance.fMetricDumper = new NoOpMetricDumper();
				}
			}
		}
	}

	/// <summary>
	/// Used while dumping is off: each call does nothing and IsExpired always returns false, so
	/// callers keep using it.
	/// </summary>
	public class NoOpMetricDumper : IMetricDumper
	{
		public void DumpMetrics(Stream stream, AgentMetricData[] metrics){ }
		
		public void DumpMetrics(AgentMetricData[] metrics){ }
		
		public bool IsExpired(){ return false; }
	}
}
