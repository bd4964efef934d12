using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.utils;
using com.melsabex.util.feedback;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace com.melsabex.introscope.agent.trace.ba.utils {
	/// <summary>
	/// Replaces the response body and writes through to the original stream, inserting the
	/// browser-agent script into the first written chunk that has a suitable tag.
	/// </summary>
	public class BAJSInjectionFilter : MemoryStream {

		private System.Text.Encoding responseEncoding;
		private Stream outputStream;
		private IAgent fAgent;
		private bool fSkip;
		private HttpResponse fResponse;
		private static IModuleFeedbackChannel feedback = null;
		private bool fDebugLog;
		private string fStartTime;

		static Module sModule = new Module("BrowserAgent");
		static string HEAD_TAG = "<head";
		static string SCRIPT_TAG = "<script";
		static string BODY_TAG = "<body";

		public BAJSInjectionFilter(IAgent agent, Stream output, HttpResponse response, IModuleFeedbackChannel logger, string startTime) {
			this.fAgent = agent;
			this.outputStream = output;
			this.fResponse = response;
			// Static field, so each new filter replaces the logger for every other instance.
			feedback = logger;
			fDebugLog = logger.isDebugEnabled();
			fStartTime = startTime;
		}

		public override void Write(byte[] buffer, int offset, int count) {

			// fSkip becomes true once the script is injected, so later chunks pass through
			// unchanged.
			if (SkipSnippetInjection()) {
				/* No header on the page, or the content type is not html or content-encoding indicated there will be no javascript to inject,
				write out the content for this HTTP call */
				outputStream.Write(buffer, offset, count);
				return;
			}

			/* Run the following block the first time buffer is written: 
			generate the browser agent javascript for this page and inject it below the page's header element*/
			try {
				string contentInBuffer;
				int headIndex = -1;
				GetInjectionIndex(buffer, offset, count, out contentInBuffer, out headIndex);
				// Tags are searched only inside this one chunk, so a tag split across two writes
				// is not found there.
				if (headIndex > -1) {
					string snippet = BTThreadLocalAdministrator.getInstance().getJSSnippet();
					string snippetToInject = com.melsabex.introscope.agent.trace.utils.CookieUtils.AddXApmBaResponseBtToJsSnippet(snippet, fAgent, fStartTime);
					contentInBuffer = contentInBuffer.Insert(headIndex, snippetToInject);
					// Set before the write so that no later chunk is injected, even if this write
					// throws.
					fSkip = true;
					// Update the response output stream
					outputStream.Write(responseEncoding.GetBytes(contentInBuffer), 0, responseEncoding.GetByteCount(contentInBuffer));
				}
				else {
					outputStream.Write(buffer, offset, count);
				}
			} catch (Exception t) {
				feedback.debug(sModule, "Unable to inject header content; just write out the original header content..." + t);
				outputStream.Write(buffer, offset, count);
			}
		}

		/// <summary>
		/// The charset is everything after "charset=", so a parameter that follows it would become
		/// part of the encoding name; a content type that starts with "charset=" is ignored because
		/// the index must be above 0.
		/// </summary>
		private void GetInjectionIndex(byte[] buffer, int offset, int count, out string contentInBuffer, out int headIndex) {
			/* Get the response encoding into which we are going to write the strings */
			string encoding = "utf-8";
			string contentType = fResponse.ContentType;

			// Throws when ContentType is null; the caller catches that and writes the original
			// bytes.
			if (contentType.ToLower().IndexOf("charset=") > 0) {
				encoding = contentType.Substring(contentType.ToLower().IndexOf("charset=") + 8);
			}
			responseEncoding = Encoding.GetEncoding(encoding);
			contentInBuffer = responseEncoding.GetString(buffer, offset, count);
			string lowerCaseContent = contentInBuffer.ToLower();
			// Get the index to add the Script
			headIndex = getIndexForInsert(lowerCaseContent, HEAD_TAG, false);

			if (fDebugLog) {
				feedback.debug(sModule, "returned Index of " + HEAD_TAG + ":" + headIndex);
			}
			// unable to find head tag
			if (headIndex < 0) {
				headIndex = getIndexForInsert(lowerCaseContent, SCRIPT_TAG, true);
				// unable to find script tag
				if (headIndex < 0) {
					headIndex = getIndexForInsert(lowerCaseContent, BODY_TAG, true);
				}
			}
		}

		private bool SkipSnippetInjection() {
			/* check whether we have rendered the melsabex script already; 
			 * or whether the result page is not an HTML page or content-encoding is present */
			if (!fSkip && fResponse != null) {
				try {
					string contentType = fResponse.ContentType;
					// A null ContentType throws here and the catch skips injection.
					if (!contentType.ToLower().Contains("text/html")) {
						//No header or non HTML page
						fSkip = true;
						if (fDebugLog) {
							feedback.debug(sModule, "Skipped for content type :" + contentType);
						}
					}

					StringValues contentEncodingVals = fResponse.Headers["Content-Encoding"];
					if (contentEncodingVals.Count > 0 && BTThreadLocalAdministrator.getInstance().isSkippedContentEncoding(contentEncodingVals)) {
						fSkip = true;
						if (fDebugLog) {
							feedback.debug(sModule, "Skipped for content encoding :" + (string)contentEncodingVals);
						}
					}
				} catch (Exception t) {
					feedback.debug(sModule, "Unable to check content type; skip injecting header content..." + t);
					fSkip = true;
				}
			}
			return fSkip;
		}

		public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) {
			/// Write the whole content 
			if (SkipSnippetInjection()) {
				return outputStream.WriteAsync(buffer, offset, count, cancellationToken);
			}

			/* Run the following block the first time buffer is written: 
			generate the browser agent javascript for this page and inject it below the page's header element*/
			try {
				string contentInBuffer;
				int headIndex = -1;
				GetInjectionIndex(buffer, offset, count, out contentInBuffer, out headIndex);
				if (headIndex > -1) {
					var snippet = BTThreadLocalAdministrator.getInstance().getJSSnippet();
					string snippetToInject = com.melsabex.introscope.agent.trace.utils.CookieUtils.AddXApmBaResponseBtToJsSnippet(snippet, fAgent, fStartTime);
					contentInBuffer = contentInBuffer.Insert(headIndex, snippetToInject);
					//Append the rest of the buffer contents and write them out then return
					fSkip = true;
					return outputStream.WriteAsync(responseEncoding.GetBytes(contentInBuffer), 0, responseEncoding.GetByteCount(contentInBuffer), cancellationToken);
				} else {
					return outputStream.WriteAsync(buffer, offset, count, cancellationToken);
				}
			} catch (Exception t) {
				feedback.debug(sModule, "Unable to inject header content; just write out the original header content..." + t);
				return outputStream.WriteAsync(buffer, offset, count, cancellationToken);
			}
		}

		/// <summary>
		/// With indexBeforeTag false the result is just past the closing '&gt;'. For example
		/// "&lt;head&gt;" found at 10 gives 16, while "&lt;head lang=x&gt;" gives the position
		/// after its '&gt;'.
		/// </summary>
		private int getIndexForInsert(string contentInBuffer, string tag, bool indexBeforeTag) {
			int tagIndex = contentInBuffer.IndexOf(tag);
			if (fDebugLog) {
				feedback.debug(sModule, "Index of " + tag + ":" + tagIndex);
			}

			if (tagIndex > -1) {
				if (indexBeforeTag) {
					return tagIndex;
				}

				// Throws when the tag ends the chunk; the callers catch that and write the
				// original bytes.
				if (contentInBuffer[tagIndex + tag.Length].Equals('>')) {
					return tagIndex + tag.Length + 1;
				}

				// When there is no closing '>', IndexOf returns -1 and the result becomes 0, which
				// inserts at the start of the chunk.
				return contentInBuffer.IndexOf('>', tagIndex) + 1;
			}

			return -1;
		}
	}
}
