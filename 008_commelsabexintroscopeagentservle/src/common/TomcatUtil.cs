using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	/// <summary> Parses the parameters in java code with no regular expression and no
	/// string tokenizing. In a String the tokens are separated by "&". Others are
	/// escaped by %with the hex value of the unicode character.
	/// Decodes are applied as follows:
	/// 1) Decode %
	/// 2) Decode escaped characters, but not '=' or '&'
	/// 3) Decoding '='
	/// 4) Decode '&'
	/// </summary>
	public sealed class TomcatUtil
	{
		public const String kstCharEncoding_USASCII = "US-ASCII";

		/// <summary> Invoker of first overloaded method</summary>
		public static void  parseParameters(MapGlue map, System.String data, System.String encoding)
		{
			if (data != null && data.Length > 0)
			{
				sbyte[] sb = null;

				try
				{
					if (encoding == null)
					{
						sb = SupportClass.ToSByteArray(SupportClass.ToByteArray(data));
					} 
					else
					{
						sb = SupportClass.ToSByteArray(Encoding.GetEncoding(encoding).GetBytes(data));
					}
				}
				catch (System.IO.IOException)
				{
				}
				// If the conversion threw IOException, sb is still null and the call below adds
				// nothing to the map.
				parseParameters(map, sb, encoding);
			}
		}
		
		/// <summary> processes the string in data to recover parameter specified in name specified</summary>
		/// <param name="map">
		/// - parameters name is the key to string array of
		/// values found in data
		/// </param>
		/// <param name="data">
		/// - the string that has approriate format of parameters that
		/// need to be parsed
		/// </param>
		/// <param name="encoding">
		/// - used while parsing string
		/// </param>
		public static void parseParameters(MapGlue map, sbyte[] data, System.String encoding)
		{
			if (data != null && data.Length > 0)
			{
				if (encoding == null)
				{
					encoding = kstCharEncoding_USASCII;
				}
				int pos = 0;
				int ix = 0;
				System.String key = null;
				System.String value_Renamed = null;
				while (pos < data.Length)
				{
					// Decoding happens in place. ix never passes pos, so decoded bytes overwrite
					// bytes already read, and the caller's array is changed.
					sbyte c = data[pos++];
					switch ((char)c)
					{
						
						case '&': 
							// The double cast reinterprets the sbyte array as bytes without
							// copying. Only the first ix decoded bytes become text.
							value_Renamed = Encoding.GetEncoding(encoding).GetString((byte[])(Array)data, 0, ix);
							// A segment with no '=' is dropped, so "flag&x=1" adds only x.
							if (key != null)
							{
								putMapEntry(map, key, value_Renamed);
								key = null;
							}
							ix = 0;
							break;
						
						case '=': 
							if (key == null)
							{
								key = Encoding.GetEncoding(encoding).GetString((byte[])(Array)data, 0, ix);
								ix = 0;
							}
							else
							{
								// Only the first '=' splits. "a=b=c" gives key "a" and value
								// "b=c".
								data[ix++] = c;
							}
							break;
						
						case '+': 
							data[ix++] = (sbyte) ' ';
							break;
						
						case '%': 
							// Two bytes must follow '%', or the '%' is kept as is. Example: "%41"
							// gives (4<<4)+1 = 65.
							if (pos + 1 < data.Length)
							{
								data[ix++] = (sbyte) ((convertHexDigit(data[pos++]) << 4) + convertHexDigit(data[pos++]));
							}
							else
							{
								data[ix++] = c;
							}
							break;
						
						default:
							data[ix++] = c;
							break;
						
					}
				}
				// The last pair has no trailing '&', so it is flushed here.
				if (key != null)
				{
					value_Renamed = Encoding.GetEncoding(encoding).GetString((byte[])(Array)data, 0, ix);
					putMapEntry(map, key, value_Renamed);
				}
			}
		}
		/// <summary> Add a new (key, value) pair to the map. If such an entry already exists,
		/// the new value will be appended to the existing values.
		/// </summary>
		/// <param name="map">
		/// the map to add entry to
		/// </param>
		/// <param name="name">
		/// the key
		/// </param>
		/// <param name="value">
		/// the (new) value
		/// </param>
		private static void  putMapEntry(MapGlue map, System.String name, System.String value_Renamed)
		{
			System.String[] newValues = null;
			// Repeated names collect in order, so "a=1&a=2" maps a to {"1","2"}.
			System.String[] oldValues = (System.String[]) map.getValue(name);
			if (oldValues == null)
			{
				newValues = new System.String[1];
				newValues[0] = value_Renamed;
			}
			else
			{
				newValues = new System.String[oldValues.Length + 1];
				System.Array.Copy(oldValues, 0, newValues, 0, oldValues.Length);
				newValues[oldValues.Length] = value_Renamed;
			}
			map.put(name, newValues);
		}

		/// <summary> converts hex to decimal</summary>
		private static sbyte convertHexDigit(sbyte b)
		{
			if ((b >= '0') && (b <= '9'))
				return (sbyte) (b - '0');
            if ((b >= 'a') && (b <= 'f'))
                return (sbyte) (b - 'a' + 10);
            if ((b >= 'A') && (b <= 'F'))
                return (sbyte) (b - 'A' + 10);
			// Any non-hex byte counts as 0, so "%G1" decodes to 1.
			return (sbyte) 0;
		}
	}
}
