// Replaces: the PERWAPI core's BaseReader and MethodReader, the byte readers that the probe builder's
// perwapi/lib readers derive from (outside code no registry serves). Only the members they call.
using System;
using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// A little-endian reader of metadata bytes.
	/// </summary>
	public class BaseReader : BinaryReader
	{
		public BaseReader(Stream stream) : base(stream)
		{
		}

		/// <summary>Reads an ECMA-335 compressed unsigned integer (1, 2 or 4 bytes, big-endian).</summary>
		internal uint ReadCompressedNum()
		{
			byte b0 = ReadByte();
			if ((b0 & 0x80) == 0)
			{
				return b0;
			}
			if ((b0 & 0x40) == 0)
			{
				return ((uint)(b0 & 0x3F) << 8) | ReadByte();
			}
			uint b1 = ReadByte();
			uint b2 = ReadByte();
			uint b3 = ReadByte();
			return ((uint)(b0 & 0x1F) << 24) | (b1 << 16) | (b2 << 8) | b3;
		}
	}

	/// <summary>
	/// A reader of one method's body and of the metadata it names.
	/// </summary>
	public abstract class MethodReader : PEReader
	{
		internal Class currentClassScope;
		internal Method currentMethodScope;
		internal int genInstNestLevel;

		internal MethodReader(Stream stream) : base(stream)
		{
		}

		internal abstract Type GetBlobType(uint blobIx);
		internal abstract Type GetFieldType(uint blobIx);
		internal abstract MethSig ReadMethSig(Method thisMeth, uint blobIx);
		internal abstract MethSig ReadMethSig(Method thisMeth, string name, uint blobIx);
		internal abstract Type[] ReadMethSpecSig(uint blobIx);
		internal abstract Local[] ReadLocalSig(uint sigIx);
		internal abstract MetaDataElement GetElement(MDTable tabIx, uint ix);
		internal abstract MetaDataElement GetCodedElement(CIx code, uint ix);
		internal abstract void ReplaceSig(Signature sig, Type sigType);
		internal abstract void InsertInTable(MDTable tabIx, uint ix, MetaDataElement elem);
		public abstract void ReadByteCodes(MethodDef meth, uint rva);
	}
}
