using System;
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;

namespace agent.dotnet.introscope.com.melsabex.introscope.agent.trace.asp.hc2
{
	/// <summary>
	/// The response filter BRTMFilterInjectionTracer puts on an ASP.NET page: writes through to
	/// the filter it wraps, inserting the browser agent's snippet once, into the first written
	/// chunk that has a suitable tag (after the head tag, else before the first script tag, else
	/// before the body tag). A page whose content type is no longer HTML when it is written passes
	/// unchanged.
	/// </summary>
	public class BrtmJSInjectionFilter : FilterOutputStreamGlue
	{
		private static Module sModule = new Module("BrtmJSInjectionFilter");
		private static String HEAD_TAG = "<head";
		private static String SCRIPT_TAG = "<script";
		private static String BODY_TAG = "<body";

		private IAgent fAgent;
		private Encoding fEncoding;
		private String fSnippet;
		private Object fResponse;
		private String fURL;
		private bool fSkip;

		public BrtmJSInjectionFilter(IAgent agent, Stream output, Encoding encoding, String snippet, Object response, String url) : base(output)
		{
			fAgent = agent;
			fEncoding = encoding != null ? encoding : Encoding.UTF8;
			fSnippet = snippet;
			fResponse = response;
			fURL = url;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (fSkip || isNotHtml())
			{
				fOutputStream.Write(buffer, offset, count);
				return;
			}
			try
			{
				String content = fEncoding.GetString(buffer, offset, count);
				String lowerCaseContent = content.ToLower();
				int index = getIndexForInsert(lowerCaseContent, HEAD_TAG, false);
				if (index < 0)
				{
					index = getIndexForInsert(lowerCaseContent, SCRIPT_TAG, true);
				}
				if (index < 0)
				{
					index = getIndexForInsert(lowerCaseContent, BODY_TAG, true);
				}
				if (index < 0)
				{
					fOutputStream.Write(buffer, offset, count);
					return;
				}
				fSkip = true;
				byte[] injected = fEncoding.GetBytes(content.Insert(index, fSnippet));
				fOutputStream.Write(injected, 0, injected.Length);
				if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
				{
					fAgent.IAgent_getModuleFeedback().debug(sModule, "Snippet injected for URL: " + fURL);
				}
			}
			catch (Exception e)
			{
				fAgent.IAgent_getModuleFeedback().debug(sModule, "Unable to inject the snippet; the original content is written: " + e);
				fOutputStream.Write(buffer, offset, count);
			}
		}

		public override void WriteByte(byte value)
		{
			Write(new byte[] { value }, 0, 1);
		}

		/// <summary>
		/// The page may change its content type after the filter is put on; once it is not HTML,
		/// nothing is injected.
		/// </summary>
		private bool isNotHtml()
		{
			try
			{
				String contentType = (String) fResponse.GetType().GetProperty("ContentType").GetValue(fResponse, null);
				fSkip = contentType == null || !contentType.ToLower().Contains("text/html");
			}
			catch (Exception e)
			{
				fAgent.IAgent_getModuleFeedback().debug(sModule, "Unable to check the content type; the snippet is not injected: " + e);
				fSkip = true;
			}
			return fSkip;
		}

		/// <summary>
		/// With indexBeforeTag false, the index just past the tag's closing '&gt;'; -1 when the
		/// chunk has no such tag.
		/// </summary>
		private static int getIndexForInsert(String content, String tag, bool indexBeforeTag)
		{
			int tagIndex = content.IndexOf(tag);
			if (tagIndex < 0 || indexBeforeTag)
			{
				return tagIndex;
			}
			int end = content.IndexOf('>', tagIndex);
			return end < 0 ? -1 : end + 1;
		}
	}
}
