namespace com.melsabex.rave.agent
{
	/// <summary>The configuration of the ChangeDetector agent: the properties of IConfiguration,
	/// read from the agent profile.</summary>
	public interface IAgentConfiguration:IConfiguration
	{
	}
	
	/// <summary>Property names of IAgentConfiguration and their defaults.</summary>
	public struct IAgentConfiguration_Fields
	{
		/// <summary>Default number of events a data source instance sends at once, when its
		/// datasource-instance element has no batch-size attribute.</summary>
		public const string EVENT_BATCH_SIZE = "introscope.changeDetector.eventBatchSize";
		
		/// <summary>Same as RaveAgent's own default batch size.</summary>
		public const int EVENT_BATCH_SIZE_DEF = 100;
	}
}
