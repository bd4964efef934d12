using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.rave.agent.ds.task;
namespace com.melsabex.rave.agent.ds.classmonitor
{
	/// <summary> 
	/// The runtime class monitor.
	/// </summary>
	public class RuntimeClassMonitor : IPolledDataSource, IDataSourceTask
	{
		private IDataSourceListener listener;
		private ClassTransformerWrapper transformer;
		private com.melsabex.util.ExcludePattern[] excludePatterns;
		private ClassMonitorDataSourceProps configProps;
		private com.melsabex.rave.utils.FastMD5Encoder encoder;
		
		
		private bool needEndOfScan;
		
		/// <summary> Constructor.
		/// 
		/// </summary>
		/// <param name="agent">the <code>Agent</code> this monitor belongs to
		/// </param>
		/// <param name="excludePatterns">the list of Patterns of classes that should not be monitored
		/// </param>
		/// <param name="configProps">the properties that controls its behaviors
		/// </param>
		/// <throws>  ClassFileTransformerShouldNotRunException if the class transformer should not be run </throws>
		public RuntimeClassMonitor(com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.ExcludePattern[] excludePatterns, ClassMonitorDataSourceProps configProps)
		{

			// An empty pattern array becomes null, so collect() can test for null alone.
			this.excludePatterns = excludePatterns == null || excludePatterns.Length == 0?null:excludePatterns;
			
			transformer = new ClassTransformerWrapper(agent);
			this.configProps = configProps;
			
			needEndOfScan = true;
			
			encoder = com.melsabex.rave.utils.FastMD5Encoder.getInstance();
		}
		

		/// <summary> Initializes the data source.
		/// </summary>
		public virtual void  init(IDataSourceListener listener)
		{
			this.listener = listener;
		}
		

		/// <summary> 
		/// Collects the list of classes from the <code>ClassTransformer</code> and determines if there are
		/// any new or changed classes since the last poll, transmitting them to Enterprise Manager.
		/// </summary>
		public virtual void  collect()
		{
			int classesProcessed = 0;
			
			com.melsabex.rave.agent.cache.IRaveContentCache cache = listener.getCache();
			// Unlike the assembly monitor, every fetch here passes false, and there is no separate
			// release step.
			ClassInfoContainer classInfo = transformer.getNextClass(false);
			while (classInfo != null)
			{			
				ClassInfoContainerDecorator hostingClassInfo = new ClassInfoContainerDecorator(classInfo);
				if (excludePatterns == null || !com.melsabex.util.ExcludePattern.matches(excludePatterns, hostingClassInfo.getClassName()))
				{
					ClassCacheEntry entry = (ClassCacheEntry) cache.get_Renamed(hostingClassInfo.getClassSpec());
					if (entry == null)
					{
						// Event times here are DateTime ticks and not the Unix milliseconds used
						// by the assembly monitor.
						listener.contentChangeEvent(new AgentClassAdditionEvent(System.DateTime.Now.Ticks, hostingClassInfo.getClassSpec(), getContent(hostingClassInfo), createEntry(hostingClassInfo)));
						needEndOfScan = true;
					}
					else if (entry.getSize() != hostingClassInfo.getClassBytes().Length || ! SupportClass.ArraySupport.Equals(SupportClass.ToByteArray(entry.getDigest()), SupportClass.ToByteArray(hostingClassInfo.getDigest(encoder))))
					{
						listener.contentChangeEvent(new AgentClassModificationEvent(System.DateTime.Now.Ticks, hostingClassInfo.getClassSpec(), getContent(hostingClassInfo), createEntry(hostingClassInfo)));
						needEndOfScan = true;
					}
					classesProcessed++;
				}
				// Reaching the limit returns before endOfScan, and the pending flag carries over
				// to the next poll.
				if (classesProcessed >= configProps.maxClassesPerRun)
				{
					return ;
				}
				classInfo = transformer.getNextClass(false);
			}
			
			if (needEndOfScan)
			{
				listener.endOfScan();
			}
			needEndOfScan = false;
		}
		
		private ClassCacheEntry createEntry(ClassInfoContainerDecorator classInfoContainer)
		{
			return new ClassCacheEntry(classInfoContainer.getDigest(encoder), (long) classInfoContainer.getClassBytes().Length, classInfoContainer.getClassloader());
		}
		
		private com.melsabex.rave.spec.ds.classmonitor.ClassContent getContent(ClassInfoContainerDecorator classInfoContainer)
		{
			// Classes larger than maxFileSizeToUpload are reported with only their size and
			// digest, without their bytes.
			if (configProps.maxFileSizeToUpload >= classInfoContainer.getClassBytes().Length)
				return new com.melsabex.rave.spec.ds.classmonitor.ClassContent(classInfoContainer.getClassSpec().getFullName(), new com.melsabex.rave.spec.ds.classmonitor.ClassContentValue(classInfoContainer.getClassBytes()), (long) classInfoContainer.getClassBytes().Length, classInfoContainer.getDigest(encoder), listener.getDSInstance());
			return new com.melsabex.rave.spec.ds.classmonitor.ClassContent(classInfoContainer.getClassSpec().getFullName(), (long) classInfoContainer.getClassBytes().Length, classInfoContainer.getDigest(encoder), listener.getDSInstance());
		}
		
		/// <summary> <i>Restarts</i> the scan for class load notifications.</summary>
		public virtual void  restartScan()
		{
			listener.restartScan();
		}
		
		/// <summary> <i>Restarts</i> class collection.</summary>
		public virtual void  restartCollection()
		{
			listener.restartCollection();
		}
		
		/// <summary> <i>Stops</i> the runtime ClassMonitor from collecting changes.
		/// </summary>
		public virtual void  stop()
		{
			transformer.disable();
		}

	}
}
