using System.Text;

namespace com.melsabex.introscope.agent.trace.messaging
{
	/// <summary>
	/// Makes client-side names (queue paths, URLs) safe for metric resource names.
	/// </summary>
	public class ClientNameFormatter
	{
		/// <summary>The characters that split a URL or queue path into its parts.</summary>
		public static readonly char[] kURLTokens = new char[]{'/', '\\', ':', '?', '@', '=', '&', '$', '-', '+', '!', '*', '(', ')'};

		/// <summary>What stands between the parts in the resource name.</summary>
		public const string kURLTokenReplacementString = "_";

		/// <summary>
		/// The non-empty parts of url joined by "_", e.g. "FormatName:DIRECT=OS:host\private$\q"
		/// gives "FormatName_DIRECT_OS_host_private_q"; null when url is null or has no part.
		/// </summary>
		public static string formatURLToBeResourceSafe(string url)
		{
			if (url == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (string token in url.Split(kURLTokens))
			{
				if (token.Length > 0)
				{
					if (sb.Length > 0)
					{
						sb.Append(kURLTokenReplacementString);
					}
					sb.Append(token);
				}
			}
			return sb.Length == 0 ? null : sb.ToString().Trim();
		}
	}
}
