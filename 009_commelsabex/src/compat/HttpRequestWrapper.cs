/*
 * Wraps an HttpWebRequest and gives blocking access to its response and request stream by waiting
 * on the asynchronous calls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
namespace com.melsabex.compat {
	public class HttpRequestWrapper  {
		private HttpWebRequest fHttpReq;
		private HttpWebResponse fHttpResp;

		public HttpRequestWrapper( HttpWebRequest request) {
			fHttpReq = request;
		}
		
		public HttpWebRequest Request {
			get { return fHttpReq; }
		}
		
		public HttpWebResponse Response {
			get {
				if (fHttpResp == null) {
					lock(this) {
						if (fHttpResp == null) {
							// Double-checked locking means the response is fetched once and
							// cached, so every later read returns the same object.
							fHttpResp =(HttpWebResponse) fHttpReq.GetResponseAsync().Result;
						}
					}
				}
				return fHttpResp;
			}
		}
  
		public Stream RequestStream {
			// Each read asks the request for its stream again, unlike the cached response.
			get { return fHttpReq.GetRequestStreamAsync().Result; }
		}
		public Uri RequestUri {
			get { return fHttpReq.RequestUri; }
		}
		
		public CookieContainer CookieContainer {
			set { fHttpReq.CookieContainer = value;
            }
		}
		
		public bool KeepAlive { 
		    set {
		    }
		}
	}
}
