/*
 * Represents a business transaction definition: an id boxed as LongGlue, names for the process,
 * transaction and component, and flags for post parameters, identifying and response-based. The
 * two full-name getters join the literal Business Segment and the three names with
 * KESESpecifierConstants.kResourceSeparatorString, one bare and one with a label before each name.
 * Names given to the full constructor and to setBizTrxComponentName pass through
 * MetricNameUtils.substituteMetricSeparatorChars, while setBizProcessName and setBizTrxName store
 * theirs unchanged. Equality and hash depend only on the id.
 */
using System;

using LongGlue = com.melsabex.dotnetglue.java.lang.LongGlue;
using NumberGlue = com.melsabex.dotnetglue.java.lang.NumberGlue;
using IBizTrx = com.melsabex.introscope.spec.agent.bizdef.IBizTrx;
using KESESpecifierConstants = com.melsabex.introscope.spec.server.KESESpecifierConstants;
using MetricNameUtils = com.melsabex.introscope.spec.server.MetricNameUtils;

namespace com.melsabex.introscope.agent.bizdef.definition
{
	
	public sealed class BizTrxDef : IBizTrx
	{
		/// <summary>
		/// Boxed so it can feed HashCodeUtils and Equals; every constructor assigns it.
		/// </summary>
		private LongGlue fBizId;
		private System.String fBizProcessName;
		private System.String fBizTrxName;
		private System.String fBizTrxComponentName;
		/// <summary>
		/// Starts false, and only setPostParams turns it on; nothing resets it.
		/// </summary>
		private bool fContainsPostParams = false;
		private bool fIdentifying;
		private bool fisResponseBased;
		
		/// <summary>
		/// Leaves every name null and the id 0, so getBizFullName then joins null names, which C#
		/// concatenation renders as empty text.
		/// </summary>
		public BizTrxDef()
		{
			fBizProcessName = null;
			fBizTrxName = null;
			fBizTrxComponentName = null;
			fContainsPostParams = false;
			fBizId = new LongGlue(0);
		}
		
		/// <summary> Disable these constructors for better safety.
		/// 
		/// </summary>
		public BizTrxDef(long id, System.String bizProcessName, System.String bizTrxName, System.String bizTrxComponentName, bool identifying, bool isResponseBased)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			
			// The single-string constructor chains here with id 0 and names prefixed BP, BT and
			// BTC, so name X gives BPX, BTX and BTCX, identifying true and response-based false.
			fBizId = new LongGlue(id);
			fBizTrxComponentName = replaceEscapeChars(bizTrxComponentName);
			fBizProcessName = replaceEscapeChars(bizProcessName);
			fBizTrxName = replaceEscapeChars(bizTrxName);
			fIdentifying = identifying;
			fisResponseBased = isResponseBased;
		}
		
		/// <summary> Disable these constructors for better safety.
		/// 
		/// </summary>
		public BizTrxDef(System.String name):this(0, "BP" + name, "BT" + name, "BTC" + name, true, false)
		{
		}
		
		
		public long getId()
		{
			// Unwraps the boxed id through its NumberGlue view.
			return ((NumberGlue) fBizId).longValue();
		}
		
		public System.String getBizFullName()
		{
			// Four parts in this order: Business Segment, process name, transaction name,
			// component name, with the separator between each pair.
			return "Business Segment" + KESESpecifierConstants.kResourceSeparatorString + getBizProcessName() + KESESpecifierConstants.kResourceSeparatorString + getBizTrxName() + KESESpecifierConstants.kResourceSeparatorString + getBizTrxComponentName();
		}
		
		public System.String getBizFullDescriptionName()
		{
			// Same order as getBizFullName, but each name is preceded by its own label segment,
			// giving seven segments instead of four.
			return "Business Segment" + KESESpecifierConstants.kResourceSeparatorString + "BusinessProcess" + KESESpecifierConstants.kResourceSeparatorString + getBizProcessName() + KESESpecifierConstants.kResourceSeparatorString + "BusinessTransaction" + KESESpecifierConstants.kResourceSeparatorString + getBizTrxName() + KESESpecifierConstants.kResourceSeparatorString + "BusinessTransactionComponent" + KESESpecifierConstants.kResourceSeparatorString + getBizTrxComponentName();
		}
		
		public System.String getBizProcessName()
		{
			return fBizProcessName;
		}
		
		public void setBizProcessName(System.String processName)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			
			fBizProcessName = processName;
		}
		
		public System.String getBizSegmentName()
		{
			// Always null; the segment is fixed by getBusinessDomain and the literal used in the
			// full names.
			return null;
		}
		
		public void setBizSegmentName(System.String segmentName)
		{
			// Not needed.
		}
		
		public System.String getBizTrxComponentName()
		{
			return fBizTrxComponentName;
		}
		
		public void setBizTrxComponentName(System.String componentName)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			
			fBizTrxComponentName = replaceEscapeChars(componentName);
		}
		
		public System.String getBizTrxName()
		{
			return fBizTrxName;
		}
		
		public void  setBizTrxName(System.String trxName)
		{
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			
			fBizTrxName = trxName;
		}
		
		public string getBusinessDomain()
		{
			return "Business Segment";
		}
		
		public void setPostParams()
		{
			fContainsPostParams = true;
		}
		
		public bool containsPostParams()
		{
			return fContainsPostParams;
		}
		
		public string replaceEscapeChars(string name)
		{
			// Used by the full constructor and setBizTrxComponentName to run names through
			// MetricNameUtils.substituteMetricSeparatorChars.
			return MetricNameUtils.substituteMetricSeparatorChars(name);
		}
		
		public override System.String ToString()
		{
			// Prints the bare full name, so two defs with the same id and different names print
			// differently yet compare equal.
			return getBizFullName();
		}
		
		// ///// equals(), hashCode() //////
		//
		// BizTrxDef equality is based only on fBizId.  This means that BizTrxDef(1...) is equal
		// to BizTrxDef(1, ...).
		
		public override int GetHashCode()
		{
			// Seeds with 17 and folds in only fBizId, matching Equals, which also looks at nothing
			// else.
			int result = 17;
			result = com.melsabex.util.HashCodeUtils.accumulateHashCode(result, fBizId);
			
			return result;
		}
		
		public override bool Equals(System.Object other)
		{
			if (other != null)
			{
				if (other is BizTrxDef)
				{
					var otherh = (BizTrxDef) other;
					// Compares the ids through LongGlue.Equals; the class is sealed, so the type
					// check covers every possible match.
					return safeEquals(otherh.fBizId, fBizId);
				}
			}
			return false;
		}
		
		/// <summary>
		/// Two nulls are equal, one null is unequal, otherwise a.Equals(b) decides.
		/// </summary>
		private bool safeEquals(System.Object a, System.Object b)
		{
			if (a != null)
			{
				if (b != null)
				{
					return a.Equals(b);
				}
				else
				{
					return false;
				}
			}
			else
			{
				return b == null;
			}
		}

		public bool isIdentifying() 
		{
			return fIdentifying;
		}

		public bool isResponseBased() 
		{
			return fisResponseBased;
		}
	}
}
