using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.rave.agent.ds.task;
namespace com.melsabex.rave.agent.ds.classmonitor
{
	/// <summary> 
	/// The runtime .NET Assembly monitor.
	/// </summary>
	public class RuntimeAssemblyMonitor : IPolledDataSource, IDataSourceTask
	{
		private IDataSourceListener listener;
		private CDAssemblyFileTransformer transformer;
		private com.melsabex.util.ExcludePattern[] excludePatterns;
		private AssemblyMonitorDataSourceProps configProps;
		private com.melsabex.rave.utils.FastMD5Encoder encoder;
		private com.melsabex.util.feedback.IModuleFeedbackChannel feedback;
		private bool needEndOfScan;
		private static long startTime;

		/// <summary> Constructor.</summary>
		/// <param name="agent">the <code>Agent</code> this monitor belongs to
		/// </param>
		/// <param name="excludePatterns">the list of Patterns of .NET Assemblys that should not be monitored
		/// </param>
		/// <param name="configProps">the properties that controls its behaviors
		/// </param>
		/// <param name="assemblyExcludePatterns">the list of Patterns of assemblies that the transformer should skip
		/// </param>
		public RuntimeAssemblyMonitor(com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.ExcludePattern[] excludePatterns, AssemblyMonitorDataSourceProps configProps, com.melsabex.util.ExcludePattern[] assemblyExcludePatterns)
		{
			// An empty pattern array is stored as null so collect() can skip matching with a
			// single null check.
			this.excludePatterns = excludePatterns == null || excludePatterns.Length == 0?null:excludePatterns;
			transformer = CDAssemblyFileTransformer.getTransformer();
			transformer.setAssemblyExcludePatterns(assemblyExcludePatterns);
			this.configProps = configProps;
			feedback = RaveAgent.getCDFeedbackChannel(agent);
			transformer.setFeedbackChannel(feedback);
			needEndOfScan = true;
			encoder = com.melsabex.rave.utils.FastMD5Encoder.getInstance();
			System.Console.WriteLine("Initial Wait for Assembly Monitor :" + configProps.initialWaitTime);
			// startTime is static, so constructing a second monitor restarts the initial wait for
			// every instance.
			resetInitialWait();
		}

		/// <summary> Initializes the data source.
		/// </summary>
		public virtual void  init(IDataSourceListener listener)
		{
			this.listener = listener;
		}

		/// <summary> 
		/// Collects the list of Assemblies from the <code>ClassTransformer</code> and determines if there are
		/// any new or changed Assemblys since the last poll, transmitting them to Enterprise Manager.
		/// </summary>
		public virtual void  collect()
		{
			// Start being called from runtime when agent connection is successfully established 
			// skip call until wait time is passed to prevent overhead right after start-up
			if (!isInitialWaitOver())
			{

				// Returning here leaves every pending class in the transformer, so nothing is lost
				// during the wait; it is all picked up on a later poll.
				return ;
			}
			feedback.debug("Assembly monitor InitialWaitOver = true");


			int classesProcessed = 0;
			com.melsabex.rave.agent.cache.IRaveContentCache cache = listener.getCache();
			// Classes are pulled with getNextClass(true) and then released with
			// getNextClass(false) below; the same pairing must be kept around each class.
			ClassInfoContainer classInfo = transformer.getNextClass(true);
			while (classInfo != null)
			{
				ClassInfoContainerDecorator hostingClassInfo = new ClassInfoContainerDecorator(classInfo);
				
				// Classes are filtered on their class name, while the transformer's own assembly
				// patterns were applied earlier; both pattern lists must let a class through for
				// it to be reported.
				if (excludePatterns == null || !com.melsabex.util.ExcludePattern.matches(excludePatterns, hostingClassInfo.getClassName()))
				{
					// The cache is keyed by class spec. A missing entry means an addition, and a
					// differing size or digest means a modification. An unchanged class still
					// counts toward the per-run limit.
					ClassCacheEntry entry = (ClassCacheEntry) cache.get_Renamed(hostingClassInfo.getClassSpec());
					if (entry == null)
					{
						listener.contentChangeEvent(new AgentClassAdditionEvent(getMillisecondNow(), hostingClassInfo.getClassSpec(), getContent(hostingClassInfo), createEntry(hostingClassInfo)));
						needEndOfScan = true;
					}
					else if (entry.getSize() != hostingClassInfo.getClassBytes().Length || !SupportClass.ArraySupport.Equals(SupportClass.ToByteArray(entry.getDigest()), SupportClass.ToByteArray(hostingClassInfo.getDigest(encoder))))
					{
						listener.contentChangeEvent(new AgentClassModificationEvent(getMillisecondNow(), hostingClassInfo.getClassSpec(), getContent(hostingClassInfo), createEntry(hostingClassInfo)));
						needEndOfScan = true;
					}
					// Only classes that pass the exclude filter count toward maxClassesPerRun, so
					// a long run of excluded classes does not end the poll early.
					classesProcessed++;

				}
				// Always call this method to remove only the last entry accessed
				// if it is being traversed. Otherwise, the next wave of its traversal
				// is interrupted in an enumeration data structure
				transformer.getNextClass(false);

				// Stopping at the limit returns before endOfScan, and needEndOfScan stays set, so
				// the end-of-scan is reported on the first poll that drains the queue.
				if (classesProcessed >= configProps.maxClassesPerRun)
				{
					return ;
				}

				classInfo = transformer.getNextClass(true);
			}

			if (needEndOfScan)
			{
				listener.endOfScan();
			}
			// The flag is cleared after the scan even if nothing changed, so a poll that finds no
			// changes sends no further end-of-scan.
			needEndOfScan = false;
		}

		private ClassCacheEntry createEntry(ClassInfoContainerDecorator classInfoContainer)
		{
			ClassCacheEntry entry = new ClassCacheEntry(classInfoContainer.getDigest(encoder), (long)(classInfoContainer.getClassBytes().Length), classInfoContainer.getClassloader());
			return entry;
		}

		private com.melsabex.rave.spec.ds.classmonitor.ClassContent getContent(ClassInfoContainerDecorator classInfoContainer)
		{

			string assemblyPath = classInfoContainer.getClassSpec().getAssemblyPath();
			string assemblyVersion = classInfoContainer.getClassSpec().getAssemblyVersion();
			string fullName = classInfoContainer.getClassSpec().getFullName();
			// The bytes are uploaded only when the size is at or under the limit. For example,
			// with a limit of 1,000,000 a 1,000,001-byte class is sent with only its size and
			// digest.
			if (configProps.maxFileSizeToUpload >= classInfoContainer.getClassBytes().Length)
			{ 
				return new com.melsabex.rave.spec.ds.classmonitor.ClassContent(assemblyPath, assemblyVersion, fullName, new com.melsabex.rave.spec.ds.classmonitor.ClassContentValue(classInfoContainer.getClassBytes()), (long)(classInfoContainer.getClassBytes().Length), classInfoContainer.getDigest(encoder), listener.getDSInstance());			
			}
			return new com.melsabex.rave.spec.ds.classmonitor.ClassContent(assemblyPath, assemblyVersion, fullName, (long)classInfoContainer.getClassBytes().Length, classInfoContainer.getDigest(encoder), listener.getDSInstance());
		}
		
		/// <summary> <i>Restarts</i> the scan for Assembly load notifications.</summary>
		public virtual void  restartScan()
		{
			listener.restartScan();
		}
		
		/// <summary> <i>Restarts</i> class collection.</summary>
		public virtual void  restartCollection()
		{
			listener.restartCollection();
		}
		
		/// <summary> <i>Stops</i> the runtime AssemblyMonitor from collecting changes.
		/// </summary>
		public virtual void  stop()
		{
			transformer.disable();
		}

		/// <summary>
		/// Check if the .NET initial wait time of is over.
		///
		/// </summary>
		public bool isInitialWaitOver()
		{
			long msec_now = getMillisecondNow();
			long diff = msec_now - startTime;
			// initialWaitTime is in seconds. For example, a value of 30 gives 30,000 ms, and the
			// check uses a strict greater-than.
			bool ret = diff > (configProps.initialWaitTime * 1000);

			System.Console.WriteLine("Initial Wait for Assembly Monitor is over :" + ret);
			return ret;
		}

		/// <summary>
		/// Init time.
		/// </summary>
		public static void resetInitialWait()
		{
			System.Console.WriteLine("Reset Initial Wait for Assembly Monitor");
			startTime = getMillisecondNow();
		}

		public static long getMillisecondNow()
		{
			return com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis();
		}

		public static long convertToMillisecond(long time)
		{
			return com.melsabex.dotnetglue.java.lang.SystemGlue.convertTicksToUnixTimebaseMillis(time);
		}

	}
}
