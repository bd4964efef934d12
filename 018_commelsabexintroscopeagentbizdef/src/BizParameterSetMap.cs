/*
 * Stores one BizParameter per parameter type. Seven HTTP types (header, port, POST, cookie, path,
 * server and URL) are matched by reference against the BizDefType constants and kept in their own
 * fields. Any other key goes to a general hash map. put and get_Renamed dispatch through the same
 * identity checks, and isEmpty consults both the map and a flag that any put into a dedicated
 * field sets.
 */
namespace com.melsabex.introscope.agent.bizdef {
	using BizParameter = com.melsabex.introscope.agent.bizdef.parameters.BizParameter;
	using BizDefType = com.melsabex.introscope.agent.bizdef.types.BizDefType;
	
	public class BizParameterSetMap : IBizParameterSet {
		#region Local variables
		BizParameter kBizHttpHeaderValue;
		BizParameter kBizHttpPortValue;
		BizParameter kBizHttpPostParamValue;
		BizParameter kBizHttpCookieValue;
		BizParameter kBizHttpPathValue;
		BizParameter kBizHttpServerValue;
		BizParameter kBizHttpURLValue;
		
		/// <summary>
		/// Set by any put to a dedicated field, even one that stores null, and never cleared, so
		/// such a put leaves the set non-empty for good.
		/// </summary>
		bool kHasSpecialValues = false;
		#endregion
		
		#region IBizParameterSet implementation
		public virtual object put(object key, object value_Renamed) {
			// This is an identity comparison, so a type object that is equal but distinct is not
			// recognized here and falls through to the hash map.
			if (key == (object)BizDefType.kBizHttpHeaderType) {
				object oldParameter = kBizHttpHeaderValue;
				// The cast throws InvalidCastException when the value is not a BizParameter; as on
				// the map path, the previous value or null is returned.
				kBizHttpHeaderValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			if (key == (object)BizDefType.kBizHttpPortType) {
				object oldParameter = kBizHttpPortValue;
				kBizHttpPortValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			if (key == (object)BizDefType.kBizHttpPostParamType) {
				object oldParameter = kBizHttpPostParamValue;
				kBizHttpPostParamValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			if (key == (object)BizDefType.kBizHttpCookieType) {
				object oldParameter = kBizHttpCookieValue;
				kBizHttpCookieValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			if (key == (object)BizDefType.kBizHttpPathType) {
				object oldParameter = kBizHttpPathValue;
				kBizHttpPathValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			if (key == (object)BizDefType.kBizHttpServerType) {
				object oldParameter = kBizHttpServerValue;
				kBizHttpServerValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			if (key == (object)BizDefType.kBizHttpURLType) {
				object oldParameter = kBizHttpURLValue;
				kBizHttpURLValue = (BizParameter) value_Renamed;
				kHasSpecialValues = true;
				return oldParameter;
			}
			return putInMap(key, value_Renamed);
		}
		
		private object putInMap(object key, object value_Renamed) {
			return fMap.put(key, value_Renamed);
		}
		
		public virtual bool isEmpty() {
			// Entries in dedicated fields are not in fMap, so the flag is needed for them to
			// count.
			return fMap.isEmpty() && !kHasSpecialValues;
		}
		#endregion
		
		#region Local implementation
		com.melsabex.dotnetglue.java.util.HashMapGlue fMap = new com.melsabex.dotnetglue.java.util.HashMapGlue();
		
		public BizParameterSetMap() {
		}

		public IBizParameter get_Renamed(IBizParameterType type) {
			// A dedicated type returns its field, or null if it was never put, and never reaches
			// the map.
			if ((object)type == (object)BizDefType.kBizHttpHeaderType) {
				return kBizHttpHeaderValue;
			}
			if ((object)type == (object)BizDefType.kBizHttpPortType) {
				return kBizHttpPortValue;
			}
			if ((object)type == (object)BizDefType.kBizHttpPostParamType) {
				return kBizHttpPostParamValue;
			}
			if ((object)type == (object)BizDefType.kBizHttpCookieType) {
				return kBizHttpCookieValue;
			}
			if ((object)type == (object)BizDefType.kBizHttpPathType) {
				return kBizHttpPathValue;
			}
			if ((object)type == (object)BizDefType.kBizHttpServerType) {
				return kBizHttpServerValue;
			}
			if ((object)type == (object)BizDefType.kBizHttpURLType) {
				return kBizHttpURLValue;
			}
			return getFromMap(type);
		}
		
		private BizParameter getFromMap(IBizParameterType type) {
			// The cast means a value that is not a BizParameter, stored through put under another
			// key, throws here.
			return (BizParameter)fMap.getValue(type);
		}
		#endregion
	}
}
