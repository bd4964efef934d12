using System;

namespace com.melsabex.introscope.agent
{
	/// <summary> The KSharedMapConstants lists all constants that are reported and/or read from
	/// the SharedBlackBoard/SharedMap.
	/// </summary>
	public class KSharedMapConstants
	{
		/// <summary>
		/// Owner type values written to the shared map.
		/// </summary>
		public const System.String kApplicationOwnerKey = "Application";
		public const System.String kBTCOwnerKey = "BusinessTransactionComponent";
		/// <summary>
		/// Keys used for node attributes in the shared map.
		/// </summary>
		public const System.String kMapNodeType = "nodeType";
		public const System.String kApplicationName = "applicationName";
		public const System.String kMapNodeLevel = "nodeLevel";
		public const System.String kOwnerType = "ownerType";
		/// <summary>
		/// Node type values. They are strings, so they are compared as text.
		/// </summary>
		public const System.String kServerNodeType = "1";
		public const System.String kClientNodeType = "2";
		public const System.String kCompositeNodeType = "3";
		/// <summary>
		/// Flags that mark cross-process tracers.
		/// </summary>
		public const System.String kCrossProcessMapTracer = "isCrossProcess";
		public const System.String kForcedCrossProcessMapTracer = "isForcedCrossProcess";

		/// <summary>
		/// private constructor
		/// </summary>
		private KSharedMapConstants()
		{
		}
	}
}
