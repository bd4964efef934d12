/*
 * Reads controller details from an ASP.NET Core controller object by reflection and caches each
 * value on its first read, with a null field meaning not yet read. Controller and action names
 * come from the controller's RouteData.Values dictionary. When a value is missing, "unknown" is
 * stored instead.
 */
namespace com.melsabex.introscope.agent.MVC.mpa {
	using com.melsabex.introscope.agent.common.util;
	using com.melsabex.introscope.agent.trace;
	using com.melsabex.introscope.agent.trace.asp;
	using com.melsabex.introscope.agent.trace.asp.hc2;
	using com.melsabex.introscope.agent.trace.cas;
	using com.melsabex.introscope.agent.trace.common;
	using com.melsabex.introscope.agent.trace.facade;
	using com.melsabex.introscope.agent.trace.hc2;
	using com.melsabex.introscope.agent.trace.utils;
	using com.melsabex.introscope.spec.metric;
	using com.melsabex.util;
	using com.melsabex.util.feedback;
	using com.melsabex.util.properties;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using System.Collections.Generic;
	using System.Web;
	using Helper = com.melsabex.introscope.agent.common.util.Helper;

	public class AspNetControllerFacade : FrameworkFacadeBase {
		private const string kAspNetCoreRouteAttributeType = "Microsoft.AspNetCore.Mvc.RouteAttribute";

		public AspNetControllerFacade(object obj) : base(obj) {
		}

		/// <summary>
		/// "WebAPI" when the controller's type carries the ASP.NET Core route attribute, "MVC" when
		/// it does not, "unknown" when there is no controller object.
		/// </summary>
		public string ControllerType {
			get {
				if (fControllerType == null) {
					fControllerType = "unknown";

					if (FrameworkObject != null) {
						object attribute = Helper.GetAttribute(FrameworkObject.GetType(), kAspNetCoreRouteAttributeType);
						fControllerType = attribute == null ? "MVC" : "WebAPI";
					}
				}
				return fControllerType;
			}
		}

		public string ControllerName {
			get {
				if (fControllerName == null) {
					object controllerName;
					// A route value that is not a string leaves the field null, so the lookup runs
					// again on the next read.
					if (RouteData.TryGetValue("controller", out controllerName)) {
						fControllerName = controllerName as string;
					}
					else {
						fControllerName = "unknown";
					}
				}
				return fControllerName;
			}
		}

		public string ActionName {
			get {
				if (fActionName == null) {
					object actionName;
					if (RouteData.TryGetValue("action", out actionName)) {
						fActionName = actionName as string;
					}
					else {
						fActionName = "unknown";
					}
				}
				return fActionName;
			}
		}

		public string Url {
			get {
				if (fUrl == null) {
					// Reads Request.Path.Value from the controller; a null result is stored as
					// "unknown".
					string urlPath = ReflectionUtil.GetProperty(FrameworkObject, new string[] { "Request", "Path", "Value" }) as string;
					if (urlPath != null) {
						fUrl = urlPath;
					}

					if (fUrl == null) {
						fUrl = "unknown";
					}
				}
				return fUrl;
			}
		}

		private IDictionary<string, object> RouteData {
			get {
				if (fRouteData == null) {
					object ctrl = ReflectionUtil.GetProperty(FrameworkObject, new string[] { "RouteData" });
					if (ctrl != null) {
						fRouteData = ReflectionUtil.GetProperty(ctrl, new string[] { "Values" }) as IDictionary<string, object>;
					}

					if (fRouteData == null) {
						// Falls back to one shared empty dictionary, so the name lookups always
						// have a dictionary to search.
						fRouteData = kEmptyRouteData;
					}
				}

				return fRouteData;
			}
		}

		private static Dictionary<string, object> kEmptyRouteData = new Dictionary<string, object>();
		private string fControllerType = null;
		private string fControllerName = null;
		private string fActionName = null;
		private string fUrl = null;

		private IDictionary<string, object> fRouteData = null;
	}
}
