/*
 * Serialises a method body into memory. ILWriter has the BackendMethod write itself, then appends
 * the reader's excess buffer, and ToArray returns everything written. MethodWriter is the
 * BinaryWriter base; it adds a three-byte write that emits byte 0, then byte 1, then byte 2 of the
 * value, least significant first.
 */
using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	// takes care of producing the binary output of the il_code
	internal class ILWriter : MethodWriter
	{
		private readonly ILReader fReader;
		private readonly BackendMethod fMethod;
		public ILWriter(ILReader reader, BackendMethod method) : base(new MemoryStream())
		{
			fReader = reader;
			fMethod = method;
		}

		public void Write()
		{
			fMethod.Write(this);
			byte[] excessBytes = fReader.getExcessBuffer();
			Write(excessBytes);
		}

		public byte[] ToArray()
		{
			return ((MemoryStream)OutStream).ToArray();
		}
	}

	public abstract class MethodWriter : BinaryWriter
	{
		public MethodWriter(Stream stream) : base(stream)
		{

		}

		internal void Write3Bytes(uint val)
		{
			byte byte2 = (byte)((val & FileImage.iByteMask[2]) >> 16);
			byte byte1 = (byte)((val & FileImage.iByteMask[1]) >> 8);
			byte byte0 = (byte)(val & FileImage.iByteMask[0]);

			Write(byte0);
			Write(byte1);
			Write(byte2);
		}
	}
}
