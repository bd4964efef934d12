/*
 * A business transaction definition holding an id, process, transaction and component names, and
 * two flags. It builds separator-joined full names from these values. Identity rests on the id
 * alone: Equals and GetHashCode use only fBizId, so two definitions with the same id but different
 * names are equal and hash alike. Names given to the full constructor pass through
 * MetricNameUtils.substituteMetricSeparatorChars before they are stored.
 */
using System;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.bizdef.constants;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.server;
using com.melsabex.util;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.bizdef.definition
{
	public sealed class BizTrxDef : IBizTrx
	{
		private LongGlue fBizId;
		private String fBizProcessName;
		private String fBizTrxName;
		private String fBizTrxComponentName;
		/// <summary>
		/// Set only through setPostParams and never cleared.
		/// </summary>
		private bool fContainsPostParams;
		private bool fIdentifying;
		private bool fisResponseBased;

		/// <summary>
		/// Leaves the names null and the id at 0; both flags stay false.
		/// </summary>
		public BizTrxDef()
		{
			fBizProcessName = null;
			fBizTrxName = null;
			fBizTrxComponentName = null;
			fContainsPostParams = false;
			fBizId = new LongGlue(0);
		}

		public BizTrxDef(long id, String bizProcessName, String bizTrxName, String bizTrxComponentName, bool identifying, bool isResponseBased)
		{
			Assertion.melsabexAssert(false);
			fBizId = new LongGlue(id);
			fBizTrxComponentName = replaceEscapeChars(bizTrxComponentName);
			fBizProcessName = replaceEscapeChars(bizProcessName);
			fBizTrxName = replaceEscapeChars(bizTrxName);
			fIdentifying = identifying;
			fisResponseBased = isResponseBased;
		}

		/// <summary>
		/// Derives all three names from one string. BizTrxDef("Order") gives id 0, BPOrder, BTOrder
		/// and BTCOrder, identifying and not response-based. Because the id is 0, every instance
		/// built this way equals every other.
		/// </summary>
		public BizTrxDef(String name) : this(0, "BP" + name, "BT" + name, "BTC" + name, true, false)
		{
		}

		public long getId()
		{
			return ((NumberGlue) fBizId).longValue();
		}

		/// <summary>
		/// Joins four levels with kResourceSeparatorString; for BizTrxDef("Order") that is Business
		/// Segment, BPOrder, BTOrder and BTCOrder with the separator between each.
		/// </summary>
		public String getBizFullName()
		{
			return "Business Segment" + KESESpecifierConstants.kResourceSeparatorString +
			       getBizProcessName() + KESESpecifierConstants.kResourceSeparatorString + getBizTrxName() + KESESpecifierConstants.kResourceSeparatorString + getBizTrxComponentName();
		}

		/// <summary>
		/// Like getBizFullName, but puts a label (BusinessProcess, BusinessTransaction or
		/// BusinessTransactionComponent) before each name, all joined by the same separator.
		/// </summary>
		public String getBizFullDescriptionName()
		{
			return "Business Segment" + KESESpecifierConstants.kResourceSeparatorString +
			       "BusinessProcess" + KESESpecifierConstants.kResourceSeparatorString + getBizProcessName() + KESESpecifierConstants.kResourceSeparatorString +
			       "BusinessTransaction" + KESESpecifierConstants.kResourceSeparatorString + getBizTrxName() + KESESpecifierConstants.kResourceSeparatorString +
			       "BusinessTransactionComponent" + KESESpecifierConstants.kResourceSeparatorString + getBizTrxComponentName();
		}

		public String getBizProcessName()
		{
			return fBizProcessName;
		}

		public void setBizProcessName(String processName)
		{
			Assertion.melsabexAssert(false);
			fBizProcessName = processName;
		}

		public String getBizSegmentName()
		{
			return null;
		}

		public void setBizSegmentName(String segmentName)
		{
		}

		public String getBizTrxComponentName()
		{
			return fBizTrxComponentName;
		}

		public void setBizTrxComponentName(String componentName)
		{
			Assertion.melsabexAssert(false);
			fBizTrxComponentName = replaceEscapeChars(componentName);
		}

		public String getBizTrxName()
		{
			return fBizTrxName;
		}

		public void setBizTrxName(String trxName)
		{
			Assertion.melsabexAssert(false);
			fBizTrxName = trxName;
		}

		public String getBusinessDomain()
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

		public String replaceEscapeChars(String name)
		{
			return MetricNameUtils.substituteMetricSeparatorChars(name);
		}

		public override string ToString()
		{
			return getBizFullName();
		}

		/// <summary>
		/// Starts from 17 and folds in only the id, so it agrees with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 17;
			result = HashCodeUtils.accumulateHashCode(result, fBizId);
			return result;
		}

		public override bool Equals(Object other)
		{
			if (other != null && (other is BizTrxDef))
			{
				BizTrxDef otherTrxDef = (BizTrxDef)(other);
				return (safeEquals(otherTrxDef.fBizId, fBizId));
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Equality that tolerates null: two nulls are equal, and a null never equals a non-null
		/// value.
		/// </summary>
		private bool safeEquals(Object a, Object b)
		{
			if (a == null)
			{
				return (b == null);
			}
			else if (b == null)
			{
				return false;
			}
			else
			{
				return (a.Equals(b));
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
