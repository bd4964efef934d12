/*
 * Serialises one BackendMethod into a memory stream: the method body goes first and the reader's
 * excess buffer is appended after it, and ToArray returns the bytes written.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	using System.IO;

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
			byte[] excessBuffer = fReader.getExcessBuffer();
			Write(excessBuffer);
		}
		
		public byte[] ToArray()
		{
			return ((MemoryStream)OutStream).ToArray();
		}
	};
}
