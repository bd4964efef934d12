/*
 * Parses semicolon-separated header text and ampersand-separated cookie text into name-value maps,
 * and reduces a parsed cookie map to its page and page-view entries. extractHeaderFields also
 * stores the text after the first segment separator under the metric header key. It replaces that
 * separator with a semicolon before splitting, so pairs on both sides are collected. The map
 * overload of extractCookieFields matches the administrator's method of the same name, including
 * storing the url in the thread-local administrator.
 */
using System;
using System.Text;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.asp.hc2;


namespace com.melsabex.introscope.agent.external.biz.def {
     public class HeaderExtractor {
	 public static MapGlue extractHeaderFields(string header) {
	  MapGlue valueMap = new HashMapGlue();
	  string metricPath = null;
	  if (header != null) {
	   int index = header.IndexOf(KExternalBizConstants.kSegmentSeparator);
               // A separator at position 0 is not treated as one, so no metric header key is
               // stored and the text is split as it is.
               if (index > 0) {
	    metricPath = header.Substring(index + 1);
	    valueMap.put(KExternalBizConstants.kMetricHeaderKey, metricPath);
	    header = new StringBuilder(header.Substring(0, index)).Append(";").Append(metricPath).ToString();
               }

	   string[] nameValuePair = header.Split(';');
	   foreach (string str in nameValuePair) {
	    int tmp = str.IndexOf("=");
	    if (tmp > 0) 
	     valueMap.put(str.Substring(0, tmp), str.Substring(tmp + 1));
           }
         }
 		return valueMap;
         }

         public static MapGlue extractCookieFields(string cookieValue) {
	 // A null cookie gives null rather than an empty map.
	 if (cookieValue == null) return null;
	 MapGlue valueMap = new HashMapGlue();
			
	 string[] nameValuePair = cookieValue.Split('&');
	 foreach (string nvPair in nameValuePair) {
	  int indx = nvPair.IndexOf("=");
	  if (indx > 0)
	   valueMap.put(nvPair.Substring(0, indx), nvPair.Substring(indx + 1));
         }
 	 return valueMap;
         }

	

	public static MapGlue extractCookieFields(MapGlue cookieMap) {
		MapGlue map = new HashMapGlue(2);
		string rtm_p = cookieMap.getValue("x-apm-brtm-bt-p") == null ? null : cookieMap.getValue("x-apm-brtm-bt-p").ToString();
		if ((rtm_p == null) ||(!rtm_p.Trim().Equals("-1"))) {
			if (rtm_p != null)
				map.put("x-apm-brtm-bt-p", rtm_p);
		}
		string rtm_pv = cookieMap.getValue("x-apm-brtm-bt-pv") == null ? null : cookieMap.getValue("x-apm-brtm-bt-pv").ToString();
		if ((rtm_pv == null) ||(!rtm_pv.Trim().Equals("-1")) )
			map.put("x-apm-brtm-bt-pv", rtm_pv);
		string url = cookieMap.getValue("url") == null ? null : cookieMap.getValue("url").ToString();
		if (url != null)
			BTThreadLocalAdministrator.getInstance().insert("url", url.Trim());
		else 
			BTThreadLocalAdministrator.getInstance().insert("url", "\\");
		return map;
	}
    }
}
