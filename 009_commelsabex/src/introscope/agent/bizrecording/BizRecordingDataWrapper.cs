using System;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.bizrecording
{
	/// <summary>
	/// What a recording session records of one web request: its URL, path, server, client,
	/// headers and bodies. The response body is what the application has written so far: the
	/// wrapper puts a copying filter on the response when made, and the copy belongs to the thread
	/// until resetThreadLocalData. Bodies are cut to InvocationData.limitSize.
	/// </summary>
	public class BizRecordingDataWrapper
	{
		private static readonly ThreadLocalGlue sResponseCopy = new ThreadLocalGlue();

		private readonly HttpRequest fRequest;
		private readonly HttpResponse fResponse;
		private readonly long fRecordingDate;
		private readonly string fRequestBody;

		/// <summary>
		/// Reads the request body now (the application may consume it later) and starts copying
		/// the response.
		/// </summary>
		public BizRecordingDataWrapper(InvocationData data, HttpRequest request, HttpResponse response)
		{
			fRequest = request;
			fResponse = response;
			fRecordingDate = SystemGlue.currentTimeMillis();
			fRequestBody = readRequestBody(request);
			startCopyingResponse(response);
		}

		/// <summary>
		/// Forgets the response copy of the thread's previous request.
		/// </summary>
		public static void resetThreadLocalData()
		{
			sResponseCopy.setValue(null);
		}

		private static string readRequestBody(HttpRequest request)
		{
			if (request == null)
			{
				return null;
			}
			Stream input = request.InputStream;
			if (!input.CanSeek)
			{
				return null;
			}
			long position = input.Position;
			try
			{
				input.Position = 0;
				byte[] body = new byte[input.Length];
				int read = 0;
				while (read < body.Length)
				{
					int n = input.Read(body, read, body.Length - read);
					if (n <= 0)
					{
						break;
					}
					read += n;
				}
				return InvocationData.limitSize(request.ContentEncoding.GetString(body, 0, read));
			}
			finally
			{
				input.Position = position;
			}
		}

		private static void startCopyingResponse(HttpResponse response)
		{
			if (response == null)
			{
				return;
			}
			try
			{
				ResponseCopyStream copy = new ResponseCopyStream(response.Filter);
				response.Filter = copy;
				sResponseCopy.setValue(copy);
			}
			catch (HttpException)
			{
				// the response can no longer be filtered (already sent); no body is recorded
			}
		}

		/// <summary>
		/// The request's URL, without its query.
		/// </summary>
		public virtual string getName()
		{
			return fRequest == null ? null : fRequest.Url.GetLeftPart(UriPartial.Path);
		}

		public virtual string getPath()
		{
			return fRequest == null ? null : fRequest.Path;
		}

		public virtual long getRecordingDate()
		{
			return fRecordingDate;
		}

		public virtual string getServerAddress()
		{
			if (fRequest == null)
			{
				return null;
			}
			string address = fRequest.ServerVariables["LOCAL_ADDR"];
			return string.IsNullOrEmpty(address) ? fRequest.Url.Host : address;
		}

		public virtual int getServerPort()
		{
			return fRequest == null ? 0 : fRequest.Url.Port;
		}

		public virtual string getRemoteAddress()
		{
			return fRequest == null ? null : fRequest.UserHostAddress;
		}

		public virtual string getAcceptLanguage()
		{
			return fRequest == null ? null : fRequest.Headers["Accept-Language"];
		}

		/// <summary>
		/// The request line and headers, one "Name: value" per line.
		/// </summary>
		public virtual string getRequestHeader()
		{
			if (fRequest == null)
			{
				return null;
			}
			StringBuilder header = new StringBuilder();
			header.Append(fRequest.HttpMethod).Append(' ').Append(fRequest.RawUrl).Append('\n');
			appendHeaders(header, fRequest.Headers);
			return header.ToString();
		}

		public virtual string getRequestBody()
		{
			return fRequestBody;
		}

		/// <summary>
		/// The status line and headers; where the host does not list the response headers, the
		/// content type stands for them.
		/// </summary>
		public virtual string getResponseHeader()
		{
			if (fResponse == null)
			{
				return null;
			}
			StringBuilder header = new StringBuilder();
			header.Append(fResponse.StatusCode).Append(' ').Append(fResponse.StatusDescription).Append('\n');
			try
			{
				appendHeaders(header, fResponse.Headers);
			}
			catch (PlatformNotSupportedException)
			{
				header.Append("Content-Type: ").Append(fResponse.ContentType).Append('\n');
			}
			return header.ToString();
		}

		/// <summary>
		/// What the application has written to the response so far, or null when it is not copied.
		/// </summary>
		public virtual string getResponseBody()
		{
			ResponseCopyStream copy = (ResponseCopyStream) sResponseCopy.getValue();
			if (copy == null || fResponse == null)
			{
				return null;
			}
			return InvocationData.limitSize(copy.getCopy(fResponse.ContentEncoding));
		}

		private static void appendHeaders(StringBuilder header, NameValueCollection headers)
		{
			for (int i = 0; i < headers.Count; i++)
			{
				header.Append(headers.GetKey(i)).Append(": ").Append(headers.Get(i)).Append('\n');
			}
		}

		/// <summary>
		/// Passes the response on to the stream it filters and keeps a copy.
		/// </summary>
		private class ResponseCopyStream : FilterOutputStreamGlue
		{
			private readonly MemoryStream fCopy = new MemoryStream();

			internal ResponseCopyStream(Stream inner) : base(inner)
			{
			}

			internal virtual string getCopy(Encoding encoding)
			{
				lock (fCopy)
				{
					return encoding.GetString(fCopy.GetBuffer(), 0, (int) fCopy.Length);
				}
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				lock (fCopy)
				{
					fCopy.Write(buffer, offset, count);
				}
				fOutputStream.Write(buffer, offset, count);
			}

			public override void WriteByte(byte value)
			{
				Write(new byte[] { value }, 0, 1);
			}
		}
	}
}
