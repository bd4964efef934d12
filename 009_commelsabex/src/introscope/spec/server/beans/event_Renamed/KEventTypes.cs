using System;

namespace com.melsabex.introscope.spec.server.beans.event_Renamed
{
	using AgentName = com.melsabex.introscope.spec.metric.AgentName;
	using IConstructorExternalizable = com.melsabex.util.io.IConstructorExternalizable;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The event types currently supported by introscope, as reported
    /// to IntroscopeEM via the InformationChannel protocol.
    /// Gathers event type names into a single place to ensure consistancy
    /// </summary>
    ///


    public class KEventTypes
	{
		///
		/// <summary> * Typename base for all sampled tx traces.
		/// </summary>
		public const string kTransactionTraceType = "Normal";

		///
		/// <summary> * Typename base for all sampled tx traces.
		/// </summary>
		public const string kSampledTransactionTraceType = "Sampled";

		///
		/// <summary> * Typename for ErrorSnapshot event
		/// </summary>
		public const string kErrorSnapshotEventType = "ErrorSnapshot";

		///
		/// <summary> * The typename for Memory Leak Hunter information events
		/// </summary>
		public const string kLeakHunterSnapshotEventType = "LeakHunterSnapshot";

		///
		/// <summary> * The typename for Memory Leak Hunter stack information events
		/// </summary>
		public const string kLeakHunterStackSnapshotEventType = "LeakHunterStackSnapshot";

		///
		/// <summary> * The typename for a stalled transaction event
		/// </summary>
		public const string kStalledTransactionEventType = "Stall";

		///
		/// <summary> * The typename for "What's Interesting" events
		/// </summary>
		public const string kWhatsInterestingEventType = "WhatsInteresting";

		///
		/// <summary> * The typename for a map of similar transactions. Includes
		/// * a reference to a standard transaction trace. 
		/// </summary>
		public const string kBundledTransactionsMapEventType = "BundledTrace";

		///
		/// <summary> * The typename for an AgentPropertyChange event
		/// </summary>
		public const string kAgentPropertyChangeEventType = "Property Change";

	}

}
