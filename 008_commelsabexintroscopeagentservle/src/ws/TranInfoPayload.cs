using System;
using System.Text;
using com.melsabex.util;
using com.melsabex.util.obfuscation;

namespace com.melsabex.introscope.agent.servletheaderdecorator.ws
{
	/// <summary>
	/// The value of a decorator response header: numbered parameters (0 the correlation GUID,
	/// 1 the host address, 2 the agent name, 3 the traced class, 4 the elapsed milliseconds,
	/// 8 the backends, 9 the host, 10 the process), written as <c>slot=value</c> pairs in slot
	/// order joined by <c>;</c>, with <c>%</c>, <c>;</c> and <c>=</c> in values written as
	/// <c>%XX</c>. The encoding is the decorator's security mode: 0 clear text, 3 the text in
	/// Base64, 1 (obfuscated) and 2 (encrypted) the text's UTF-8 bytes masked by the agent's
	/// <see cref="SimpleEncryptor"/>, then Base64; obfuscation uses the seed of the agent's
	/// obfuscated sockets, encryption the seed the agent encrypts stored values with.
	/// </summary>
	public class TranInfoPayload
	{
		public const int kEncodingClear = 0;
		public const int kEncodingObfuscated = 1;
		public const int kEncodingEncrypted = 2;
		public const int kEncodingBase64 = 3;

		private const int kObfuscationSeed = 180150000;
		private const int kEncryptionSeed = 3939834;

		private readonly System.Collections.Generic.SortedDictionary<int, string> fParameters = new System.Collections.Generic.SortedDictionary<int, string>();
		private int fEncoding = kEncodingClear;

		public TranInfoPayload()
		{
		}

		/// <summary>Sets (or replaces) the parameter of a slot; a null value is left out.</summary>
		public virtual void addParameter(int slot, string value_Renamed)
		{
			if (value_Renamed == null)
			{
				fParameters.Remove(slot);
			}
			else
			{
				fParameters[slot] = value_Renamed;
			}
		}

		/// <summary>One of the kEncoding* modes; other values leave the text clear.</summary>
		public virtual void setEncoding(int encoding)
		{
			fEncoding = encoding;
		}

		/// <summary>The header value: the parameter text in this payload's encoding.</summary>
		public virtual string toPayloadString()
		{
			StringBuilder text = new StringBuilder();
			foreach (System.Collections.Generic.KeyValuePair<int, string> parameter in fParameters)
			{
				if (text.Length > 0)
				{
					text.Append(';');
				}
				text.Append(parameter.Key).Append('=');
				foreach (char c in parameter.Value)
				{
					if (c == '%' || c == ';' || c == '=')
					{
						text.Append('%').Append(((int) c).ToString("X2"));
					}
					else
					{
						text.Append(c);
					}
				}
			}
			switch (fEncoding)
			{
				case kEncodingBase64:
					return Base64.encodeBytes(toBytes(text.ToString()), Base64.kNoOptions);
				case kEncodingObfuscated:
					return mask(text.ToString(), kObfuscationSeed);
				case kEncodingEncrypted:
					return mask(text.ToString(), kEncryptionSeed);
				default:
					return text.ToString();
			}
		}

		private static sbyte[] toBytes(string text)
		{
			return (sbyte[]) (Array) Encoding.UTF8.GetBytes(text);
		}

		private static string mask(string text, int seed)
		{
			sbyte[] bytes = toBytes(text);
			new SimpleEncryptor(seed).transformInPlace(bytes);
			return Base64.encodeBytes(bytes, Base64.kNoOptions);
		}
	}
}
