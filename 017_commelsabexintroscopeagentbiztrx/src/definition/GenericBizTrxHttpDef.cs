using System;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.wilyassert;
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.lang;

using com.melsabex.introscope.spec.server;

namespace com.melsabex.introscope.agent.biztrxhttp.definition
{
	public class GenericBizTrxHttpDef:IBizTrx
	{
		public virtual long getId()
		{
			return 0;
		}

		public virtual String getBizFullName()
		{
			// With separator S, this gives "Business Segment", S, "BusinessTransactionComponent",
			// S, then the field value.
			if (fBizTrxComponentName != null)
			{
				return "Business Segment" + KESESpecifierConstants.kResourceSeparatorString + "BusinessTransactionComponent" + KESESpecifierConstants.kResourceSeparatorString + fBizTrxComponentName;
			}
			return null;
		}

		public virtual String getBizProcessName()
		{
			return null;
		}

		public virtual String getBizSegmentName()
		{
			return null;
		}

		public virtual String getBizTrxComponentName()
		{
			return fBizTrxComponentName;
		}

		public virtual String getBizTrxName()
		{
			return null;
		}

		public virtual void setBizProcessName(String processName)
		{
		}

		public virtual void setBizSegmentName(String segmentName)
		{
		}

		public virtual void setBizTrxComponentName(String trxComponentName)
		{
		}

		public virtual void setBizTrxName(String trxName)
		{
		}

		public virtual bool containsPostParams()
		{
			return false;
		}

		public virtual bool isIdentifying()
		{
			return false;
		}

		public virtual bool isResponseBased()
		{
			return false;
		}

		/// <summary>
		/// Set only here, because setBizTrxComponentName is empty, so the null branch above is not
		/// reached through this class.
		/// </summary>
		private String fBizTrxComponentName = "BusinessTransactionComponent";
	}
}
