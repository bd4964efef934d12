using System;
using System.Text;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.obfuscation;

namespace com.melsabex.introscope.agent.trace.utils
{
	/// <summary>
	/// Encrypts the agent's identity values that the browser agent's response decoration carries
	/// (user id, host, process, agent name): the text's UTF-8 bytes masked by SimpleEncryptor with
	/// the seed the agent encrypts stored values with, then Base64, as the header decorator's
	/// encrypted mode does.
	/// </summary>
	public class EncryptionDecryptionUtils
	{
		private const int kEncryptionSeed = 3939834;

		private static Module sModule = new Module("BrowserAgent");

		/// <summary>
		/// The encrypted text, or null when there is no text or it cannot be encrypted, so that a
		/// value is never sent in clear.
		/// </summary>
		public static String encrypt(String text, IAgent agent, IModuleFeedbackChannel feedback)
		{
			if (text == null)
			{
				return null;
			}
			try
			{
				sbyte[] bytes = (sbyte[]) (Array) Encoding.UTF8.GetBytes(text);
				new SimpleEncryptor(kEncryptionSeed).transformInPlace(bytes);
				return Base64.encodeBytes(bytes, Base64.kNoOptions);
			}
			catch (Exception e)
			{
				feedback.debug(sModule, "Unable to encrypt a value: " + e.Message);
				return null;
			}
		}
	}
}
