using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.common.util
{
	/// <summary>
	/// Reflection helpers the tracers use to read the host's objects without binding to their
	/// types at compile time. Each returns null when the object or the member is missing.
	/// </summary>
	public static class Helper
	{
		private const BindingFlags kInstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>The agent property that makes the controller blame points record metrics for each action.</summary>
		public const string KActionEnabledPropertyKey = "introscope.agent.mvc.action.enabled";

		/// <summary>Where the request and the response of a controller call are kept in its invocation data.</summary>
		private const string kRequestKey = "Helper.Request";
		private const string kResponseKey = "Helper.Response";

		private static readonly AsyncLocal<Dictionary<string, object>> sAsyncCache = new AsyncLocal<Dictionary<string, object>>();

		[ThreadStatic]
		private static StringBuilder sStringBuilder;

		/// <summary>
		/// Values computed once for a request and kept for the rest of its async flow (e.g. the kind
		/// of its controller). Each flow gets its own map at its first use.
		/// </summary>
		public static IDictionary<string, object> AsyncCache
		{
			get
			{
				Dictionary<string, object> cache = sAsyncCache.Value;
				if (cache == null)
				{
					cache = new Dictionary<string, object>();
					sAsyncCache.Value = cache;
				}
				return cache;
			}
		}

		/// <summary>The thread's builder, holding the given text: a name formatter fills it and reads it out before the next use.</summary>
		public static StringBuilder GetCachedStringBuilder(InvocationData data, string text)
		{
			StringBuilder builder = sStringBuilder;
			if (builder == null)
			{
				builder = new StringBuilder(256);
				sStringBuilder = builder;
			}
			builder.Length = 0;
			return builder.Append(text);
		}

		/// <summary>
		/// Whether the traced call runs on a Razor page (classic web pages or ASP.NET Core Razor
		/// Pages), which the controller tracers leave to the page tracers.
		/// </summary>
		public static bool IsRazorPage(InvocationData data)
		{
			object target = data.getInvocationObject();
			for (Type type = target == null ? null : target.GetType(); type != null; type = type.BaseType)
			{
				string ns = type.Namespace;
				if (ns != null && (ns.StartsWith("Microsoft.AspNetCore.Mvc.RazorPages") || ns.StartsWith("System.Web.WebPages")))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Whether the traced action returns a task. The answer is kept in the invocation data under
		/// KAgentConstants.MVCActionAsyncKey as bool's text ("True" or "False"), where the browser
		/// agent tracers read it too.
		/// </summary>
		public static bool IsActionAsync(InvocationData data, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled)
		{
			string isAsync = data.get_Renamed(KAgentConstants.MVCActionAsyncKey) as string;
			if (isAsync == null)
			{
				MethodInfo method = data.getCalledMethod() as MethodInfo;
				isAsync = (method != null && typeof(Task).IsAssignableFrom(method.ReturnType)).ToString();
				data.put(KAgentConstants.MVCActionAsyncKey, isAsync);
				if (isDebugEnabled)
				{
					logger.debug(module, "IsActionAsync " + (method == null ? "?" : method.Name) + ": " + isAsync);
				}
			}
			return isAsync.Equals(bool.TrueString);
		}

		/// <summary>
		/// The controller context of the traced call: the ControllerContext of the controller it runs
		/// on (MVC, Web API and ASP.NET Core controllers all have one), else a first argument that is
		/// itself a controller context.
		/// </summary>
		public static object GetControllerContext(InvocationData data)
		{
			object context = GetProperty(data.getInvocationObject(), "ControllerContext");
			if (context == null && data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
			{
				object first = data.getInvocationParameterAsObject(0);
				if (first != null && first.GetType().Name.EndsWith("ControllerContext"))
				{
					context = first;
				}
			}
			return context;
		}

		/// <summary>The route values of the call (controller, action, ...), or null.</summary>
		public static IDictionary<string, object> GetRouteData(InvocationData data, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled)
		{
			return getRouteDictionary(data, "Values", logger, module, isDebugEnabled);
		}

		/// <summary>
		/// The route data tokens of the call (e.g. its area), or null; with createIfMissing an empty
		/// map stands for missing tokens.
		/// </summary>
		public static IDictionary<string, object> GetRouteDataTokens(InvocationData data, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled, bool createIfMissing)
		{
			IDictionary<string, object> tokens = getRouteDictionary(data, "DataTokens", logger, module, isDebugEnabled);
			if (tokens == null && createIfMissing)
			{
				tokens = new Dictionary<string, object>();
			}
			return tokens;
		}

		private static IDictionary<string, object> getRouteDictionary(InvocationData data, string propertyName, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled)
		{
			object routeData = GetProperty(GetControllerContext(data), "RouteData");
			IDictionary<string, object> result = GetProperty(routeData, propertyName) as IDictionary<string, object>;
			if (result == null && isDebugEnabled)
			{
				logger.debug(module, "no route " + propertyName + " for " + data.getInvocationObject());
			}
			return result;
		}

		/// <summary>
		/// The name of the traced action: the action name of the ASP.NET Core action descriptor, else
		/// the name of the traced method.
		/// </summary>
		public static string GetActionName(InvocationData data, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled)
		{
			string name = GetProperty(GetProperty(GetControllerContext(data), "ActionDescriptor"), "ActionName") as string;
			if (name == null && data.getCalledMethod() != null)
			{
				name = data.getCalledMethod().Name;
			}
			if (isDebugEnabled)
			{
				logger.debug(module, "GetActionName: " + name);
			}
			return name;
		}

		/// <summary>
		/// The request of the call (an HttpRequestBase, or ASP.NET Core's HttpRequest), read once from
		/// the controller context's HttpContext and then kept in the invocation data.
		/// </summary>
		public static object GetRequestFromCacheOrViaReflection(InvocationData data)
		{
			return getFromCacheOrViaReflection(data, kRequestKey, "Request");
		}

		/// <summary>The response of the call, found and kept as <see cref="GetRequestFromCacheOrViaReflection"/> does.</summary>
		public static object GetResponseFromCacheOrViaReflection(InvocationData data)
		{
			return getFromCacheOrViaReflection(data, kResponseKey, "Response");
		}

		private static object getFromCacheOrViaReflection(InvocationData data, string key, string propertyName)
		{
			object value = data.get_Renamed(key);
			if (value == null)
			{
				object httpContext = GetProperty(GetControllerContext(data), "HttpContext");
				if (httpContext == null)
				{
					httpContext = GetProperty(data.getInvocationObject(), "HttpContext");
				}
				value = GetProperty(httpContext, propertyName);
				if (value != null)
				{
					data.put(key, value);
				}
			}
			return value;
		}

		/// <summary>
		/// The URL of the request: its Url (classic ASP.NET), or one made of the scheme, host, path
		/// base, path and query of an ASP.NET Core request; null without a request.
		/// </summary>
		public static Uri GetUrl(InvocationData data, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled)
		{
			object request = GetRequestFromCacheOrViaReflection(data);
			Uri url = GetProperty(request, "Url") as Uri;
			if (url == null && request != null)
			{
				object scheme = GetProperty(request, "Scheme");
				object host = GetProperty(request, "Host");
				if (scheme != null && host != null && host.ToString().Length > 0)
				{
					Uri.TryCreate(scheme + "://" + host + GetProperty(request, "PathBase") + GetProperty(request, "Path") + GetProperty(request, "QueryString"), UriKind.Absolute, out url);
				}
			}
			if (url == null && isDebugEnabled)
			{
				logger.debug(module, "GetUrl: no URL for " + request);
			}
			return url;
		}

		/// <summary>The physical folder of the web application, as the request knows it, or null.</summary>
		public static string GetPhysicalApplicationPath(InvocationData data, IModuleFeedbackChannel logger, Module module, bool isDebugEnabled)
		{
			string path = GetProperty(GetRequestFromCacheOrViaReflection(data), "PhysicalApplicationPath") as string;
			if (path == null && isDebugEnabled)
			{
				logger.debug(module, "GetPhysicalApplicationPath: none");
			}
			return path;
		}

		/// <summary>The value of the named property of the object (public or not).</summary>
		public static object GetProperty(object obj, string propertyName)
		{
			if (obj == null)
			{
				return null;
			}
			PropertyInfo property = obj.GetType().GetProperty(propertyName, kInstanceMembers);
			if (property == null || property.GetIndexParameters().Length != 0)
			{
				return null;
			}
			return property.GetValue(obj, null);
		}

		/// <summary>The value of the named field of the object, looked up through its base classes too.</summary>
		public static object GetField(object obj, string fieldName)
		{
			if (obj == null)
			{
				return null;
			}
			for (Type type = obj.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo field = type.GetField(fieldName, kInstanceMembers | BindingFlags.DeclaredOnly);
				if (field != null)
				{
					return field.GetValue(obj);
				}
			}
			return null;
		}

		/// <summary>The first attribute of the type (inherited ones too) whose type has the given full name.</summary>
		public static object GetAttribute(Type type, string attributeTypeName)
		{
			if (type == null)
			{
				return null;
			}
			object[] attributes = type.GetCustomAttributes(true);
			for (int i = 0; i < attributes.Length; i++)
			{
				if (attributes[i].GetType().FullName == attributeTypeName)
				{
					return attributes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The request's HttpContext from an argument of a traced method: the context itself, the
		/// context behind an HttpContextBase, else the current request's context.
		/// </summary>
		public static HttpContext GetHttpContext(object obj)
		{
			HttpContext context = obj as HttpContext;
			if (context != null)
			{
				return context;
			}
			HttpContextBase contextBase = obj as HttpContextBase;
			if (contextBase != null)
			{
				context = contextBase.GetService(typeof(HttpContext)) as HttpContext;
				if (context != null)
				{
					return context;
				}
			}
			return HttpContext.Current;
		}
	}
}
