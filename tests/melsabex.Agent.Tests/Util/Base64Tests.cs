using System.Text;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// Cross-process correlation data travels as Base64, compressed only past a size limit, while
	/// the receiver always decodes with its configured compression.
	/// </summary>
	public class Base64Tests
	{
		[Fact]
		public void CompressedAndPlainDataBothDecodeUnderACompressionOption()
		{
			sbyte[] data = SupportClass.ToSByteArray(Encoding.UTF8.GetBytes(new string('x', 500) + "end"));
			foreach (int options in new int[] { Base64.kLzma, Base64.kGzip })
			{
				string compressed = Base64.encodeBytes(data, options);
				Assert.True(compressed.Length < 100);
				Assert.Equal(data, Base64.decode(compressed, options));
				Assert.Equal(data, Base64.decode(Base64.encodeBytes(data, Base64.kNoOptions), options));
			}
		}
	}
}
