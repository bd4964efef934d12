/*
 * Groups fixed values for handling business definitions: a parameter size limit, HTTP header
 * names, a header prefix value, display names, tag names and property keys.
 */
using System;
namespace com.melsabex.introscope.spec.agent.bizdef
{
	
	public sealed class KBizDefConstants
	{
		/// <summary>
		/// The code shown does not say what unit this limit is measured in.
		/// </summary>
		public const int kBizParameterValueMaximumSize = 10000;
		/// <summary>
		/// Unlike its neighbours this is a static field, not a const. Its value is read at run time
		/// instead of being copied into callers when they compile, and it can be reassigned.
		/// </summary>
		public static String kBizXWTGINFOHeaderStartValue = "clear ";
		public const System.String kBizHostHeaderName = "host";
		public const System.String kBizXWTGHeaderName = "x-wtg-info";
		public const System.String kBizDefinition = "Business Definition";
		public const System.String kBizDomain = "Business Segment";
		public const System.String kBizSegmentTag = "BusinessSegment";
		public const System.String kBizProcessTag = "BusinessProcess";
		public const System.String kBizTransactionTag = "BusinessTransaction";
		public const System.String kBizTransactionComponentTag = "BusinessTransactionComponent";
		public const System.String kBizTrxData = "BusinessTrxData";
		public const System.String kBizTrxDataUsedForSendingTrace = "BusinessTrxDataUsedForSendingTrace";
		public const System.String kBizDefIdentified = "introscope.agent.bizDefIdentified";
		public const System.String kBizHttpParamSetKey = "introscope.agent.bizHttpParamSet";
		public const System.String kBizMetricResourceKey = "BusinessMetricResourceKey";
		public const System.String kBizDefModuleName = "BizTrxDef";
		
		/// <summary>
		/// The class is sealed and holds only constants, yet its constructor is still public.
		/// </summary>
		public KBizDefConstants()
		{
		}
	}
}
