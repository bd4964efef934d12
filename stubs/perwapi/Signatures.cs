// Replaces: the PERWAPI core's stand-alone signatures (Signature, LocalSig, CalliSig), outside code no
// registry serves. A signature row is read as the index of its blob and resolved through the method
// reader that met it; a LocalSig made from locals writes its blob for the JIT-time path.
using System;
using System.IO;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	/// <summary>
	/// A row of the StandAloneSig table: a local variable signature or a calli signature.
	/// </summary>
	public abstract class Signature : MethodMetaDataElement
	{
		protected uint fSigIx;

		internal Signature()
		{
		}

		/// <summary>Reads the row; the first byte of its blob tells which kind it is.</summary>
		internal static Signature Read(MetaDataReader buff, uint rowIx)
		{
			uint sigIx = buff.GetBlobIx();
			Signature sig;
			if (buff.FirstBlobByte(sigIx) == LocalSig.LocalSigByte)
			{
				sig = new LocalSig(sigIx);
			}
			else
			{
				sig = new CalliSig(sigIx);
			}
			sig.Row = rowIx;
			sig.unresolved = true;
			return sig;
		}

		public override uint Token()
		{
			return 0x11000000 | Row;
		}
	}

	/// <summary>
	/// The types of a method's local variables.
	/// </summary>
	public class LocalSig : Signature
	{
		internal const byte LocalSigByte = 0x07;
		private Local[] fLocals;

		public LocalSig(Local[] locals)
		{
			fLocals = locals;
		}

		internal LocalSig(uint sigIx)
		{
			fSigIx = sigIx;
		}

		public Local[] GetLocals()
		{
			return fLocals;
		}

		internal override void Resolve(MethodReader buff)
		{
			if (fLocals == null)
			{
				fLocals = buff.ReadLocalSig(fSigIx);
			}
			unresolved = false;
		}

		internal void Resolve(MethodReader buff, MethodDef meth)
		{
			Resolve(buff);
		}

		/// <summary>The signature blob (without its length): 0x07, the count, then each type.</summary>
		public byte[] SigBytes()
		{
			MemoryStream str = new MemoryStream();
			str.WriteByte(LocalSigByte);
			SigWriter.WriteCompressedNum(str, (uint)fLocals.Length);
			foreach (Local l in fLocals)
			{
				if (l.Pinned())
				{
					str.WriteByte((byte)ElementType.Pinned);
				}
				SigWriter.WriteType(str, l.LocalType);
			}
			return str.ToArray();
		}
	}

	/// <summary>
	/// The signature of a calli call site.
	/// </summary>
	public class CalliSig : Signature
	{
		private MethSig fSig;

		internal CalliSig(uint sigIx)
		{
			fSigIx = sigIx;
		}

		internal override void Resolve(MethodReader buff)
		{
			if (fSig == null)
			{
				fSig = buff.ReadMethSig(null, fSigIx);
			}
			unresolved = false;
		}
	}
}
