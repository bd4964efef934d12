using System;
using System.Collections.Specialized;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.servletheaderdecorator.ws
{
	/// <summary>
	/// Finds the correlation GUID of a request, reading the request through reflection so any
	/// request type with a <c>Headers</c> collection serves.
	/// </summary>
	public sealed class GUIDUtilsReflected
	{
		public const string kGuidName = "x-melsabex-guid";

		private GUIDUtilsReflected()
		{
		}

		/// <summary>
		/// The GUID this invocation already holds, else the one the calling tier sent in the
		/// request's <c>x-melsabex-guid</c> header, else a new one; it is stored in the
		/// invocation data so nested traces keep their own.
		/// </summary>
		public static string findOrGenerateAndSetGuidWithReflection(object request, object response, InvocationData data)
		{
			string guid = data == null ? null : data.get_Renamed(kGuidName) as string;
			if (string.IsNullOrEmpty(guid) && request != null)
			{
				try
				{
					System.Reflection.PropertyInfo headersProperty = request.GetType().GetProperty("Headers");
					NameValueCollection headers = headersProperty == null ? null : headersProperty.GetValue(request, null) as NameValueCollection;
					guid = headers == null ? null : headers.Get(kGuidName);
				}
				catch (Exception e)
				{
					AgentShim.handleError("GUIDUtilsReflected: could not read the request headers", e);
				}
			}
			if (string.IsNullOrEmpty(guid))
			{
				guid = GUIDGenerator.getInstance().generateKey();
			}
			if (data != null)
			{
				data.put(kGuidName, guid);
			}
			return guid;
		}
	}
}
