/*
 * Names the kind of request parameter that a rule inspects. Known names map to shared static
 * instances, so those can be compared by reference. Equality accepts either another BizDefType or
 * a string with the same text.
 */
using System;

namespace com.melsabex.introscope.agent.bizdef.types
{
	public sealed class BizDefType : IBizParameterType
	{
		public static readonly BizDefType kBizHttpPostParamType;
		public static readonly BizDefType kBizHttpCookieType;
		public static readonly BizDefType kBizHttpHeaderType;
		public static readonly BizDefType kBizXWtgType;
		public static readonly BizDefType kBizHttpPathType;
		public static readonly BizDefType kBizHttpPortType;
		public static readonly BizDefType kBizHttpServerType;
		public static readonly BizDefType kBizHttpURLType;
		public static readonly BizDefType kBizHttpURLQueryType;
		private string fType;
		[NonSerialized]
		private int hashcode;

		/// <summary>
		/// Known names return the shared instance; any other name gets a new instance on each call.
		/// A null name reaches the constructor, where computing the hash throws
		/// NullReferenceException.
		/// </summary>
		public static BizDefType getInstance(string type)
		{
			if(type == "POST")
			{
				return kBizHttpPostParamType;
			}
			else if(type=="COOKIE")
			{
				return kBizHttpCookieType;
			}
			else if(type=="HTTP")
			{
				return kBizHttpHeaderType;
			}
			else if(type=="XWTG")
			{
				return kBizXWtgType;
			}
			else if(type=="PATH")
			{
				return kBizHttpPathType;
			}
			else if(type=="PORT")
			{
				return kBizHttpPortType;
			}
			else if(type=="HOST")
			{
				return kBizHttpServerType;
			}
			else if(type=="URL")
			{
				return kBizHttpURLType;
			}
			else if(type=="QUERY")
			{
				return kBizHttpURLType;
			}
			
			return new BizDefType(type);
		}
		
		/// <summary>
		/// Runs once before the type is first used, so the static fields are set by the time
		/// getInstance returns them.
		/// </summary>
		static BizDefType()
		{
			kBizHttpPostParamType = new BizDefType("POST");
			kBizHttpCookieType = new BizDefType("COOKIE");
			kBizHttpHeaderType = new BizDefType("HTTP");
			kBizXWtgType = new BizDefType("XWTG");
			kBizHttpPathType = new BizDefType("PATH");
			kBizHttpPortType = new BizDefType("PORT");
			kBizHttpServerType = new BizDefType("HOST");
			kBizHttpURLType = new BizDefType("URL");
			kBizHttpURLQueryType = new BizDefType("QUERY");
		}
		
		private BizDefType(string type)
		{
			fType = type;
			// The hash is computed once and cached, since fType is not changed after construction.
			hashcode = fType.GetHashCode();
		}

		public string getType()
		{
			return fType;
		}
		
		public override string ToString()
		{
			return fType;
		}

		/// <summary>
		/// Another BizDefType or a string is compared by text. Anything else is compared through
		/// its ToString, and null gives false.
		/// </summary>
		public override bool Equals(object arg0)
		{
			if(arg0 is BizDefType)
			{
				return fType == ((BizDefType)arg0).fType;
			}
			if(arg0 is string)
			{
				return testEqualityString(arg0);
			}
			else
			{
				return emergencyEquals(arg0);
			}
		}

		private bool testEqualityString(object arg0)
		{
			return fType == (string)arg0;
		}
		
		private bool testEqualityBizDefType(object arg0)
		{
			return fType == ((BizDefType)arg0).fType;
		}

		private bool emergencyEquals(object arg0)
		{
			return fType.Equals(arg0 == null ? null : arg0.ToString());
		}

		public override int GetHashCode()
		{
			return hashcode;
		}
	}
}
