/*
 * Groups small shared pieces of the library: a diagnostics flag, fixed-width uppercase hex
 * formatting, exceptions whose constructors build their messages from fixed text, and a base for
 * method metadata that narrows the reader type. The Hex methods mask out each byte, split it into
 * two nibbles and look each nibble up in a sixteen-character table, so output keeps leading zeros
 * and has exactly two characters per byte.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib {

    public class Diag
    {
        public static readonly bool DiagOn = false;
    }
    public class Hex
    {
		
		/// <summary>
		/// Only the low eight bits of b are formatted and higher bits are masked away, so 0x1AB
		/// gives "AB" and -1 gives "FF".
		/// </summary>
		public static string Byte(int b)
		{
			char[] chars = new char[2];
			uint val = (uint) b;
			
			uint lowNibble = (val & nibble0Mask);
			uint hiNibble = ((val & nibble1Mask) >> 4);
			
			chars[0] = hexDigit[(int)(hiNibble)];
			chars[1] = hexDigit[(int)(lowNibble)];
			
			return new string(chars);
		}
		
		/// <summary>
		/// Formats the low sixteen bits as four digits, high byte first; 0x12345 gives "2345"
		/// because bits above bit 15 fall outside both masks.
		/// </summary>
		public static string Short(int b)
		{
			char[] chars = new char[4];
			uint lowByte = ((uint) b & iByteMask[0]);
			uint hiByte = (((uint) b & iByteMask[1]) >> 8);
			
			chars[0] = hexDigit[(int)((hiByte & nibble1Mask) >> 4)];
			chars[1] = hexDigit[(int)(hiByte & nibble0Mask)];
			chars[2] = hexDigit[(int)((lowByte & nibble1Mask) >> 4)];
			chars[3] = hexDigit[(int)(lowByte & nibble0Mask)];
			
			return new string(chars);
		}
		
		public static string Int(int val)
		{
			char[] chars = new char[8];
			// The cast keeps the two's-complement bits, so -1 formats as "FFFFFFFF" rather than
			// with a sign.
			uint aniVal = (uint) val;
			
			// Bytes are taken from least to most significant and written from the right end
			// backward, low nibble first; for 0x12AB the first pass writes 'B' at index 7 and 'A'
			// at index 6, and the upper bytes fill the rest with zeros.
			int iChar = 7;
			for (int i = 0; i < iByteMask.Length; i++)
			{
				uint aByte = (aniVal & iByteMask[i]);
				aByte = aByte >> (i*8);
				
				uint lowNibble = (aByte & nibble0Mask);
				uint hiNibble = ((aByte & nibble1Mask) >> 4);
				
				chars[iChar--] = hexDigit[(int)(lowNibble)];
				chars[iChar--] = hexDigit[(int)(hiNibble)];
			}
			
			return new string(chars);
		}
		
		public static string Int(uint num)
		{
			char[] chars = new char[8];
			
			int iChar = 7;
			for (int i = 0; i < iByteMask.Length; i++)
			{
				uint aByte = (num & iByteMask[i]);
				aByte = aByte >> (i*8);
				
				uint lowNibble = (aByte & nibble0Mask);
				uint hiNibble = ((aByte & nibble1Mask) >> 4);
				
				chars[iChar--] = hexDigit[(int)(lowNibble)];
				chars[iChar--] = hexDigit[(int)(hiNibble)];
			}
			
			return new string(chars);
		}
		
		public static string Long(long lnum)
		{
			// Reinterprets the bits as unsigned, so negative values print in full sixteen-digit
			// two's-complement form.
			ulong num = (ulong) lnum;
			return Long(num);
		}
		
		public static string Long(ulong num)
		{
			char[] chars = new char[16];
			
			int iChar = 15;
			for (int i = 0; i < lByteMask.Length; i++)
			{
				ulong aByte = (num & lByteMask[i]);
				aByte = aByte >> (i*8);
				
				ulong lowNibble = (aByte & nibble0Mask);
				ulong hiNibble = ((aByte & nibble1Mask) >> 4);
				
				chars[iChar--] = hexDigit[lowNibble];
				chars[iChar--] = hexDigit[hiNibble];
			}
			
			return new string(chars);
		}

		
		/// <summary>
		/// Maps a nibble 0 to 15 to its uppercase digit; the nibble masks below keep every index in
		/// that range.
		/// </summary>
		private static readonly char[] hexDigit = new char[]{'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
		private static readonly uint[] iByteMask = new uint[]{0xFF, 0xFF00, 0xFF0000, 0xFF000000};
		private static readonly ulong[] lByteMask = new ulong[]{0xFF, 0xFF00, 0xFF0000, 0xFF000000, 0xFF00000000, 0xFF0000000000, 0xFF000000000000, 0xFF00000000000000};
		private static readonly uint nibble0Mask = 0xF; 
		private static readonly uint nibble1Mask = 0xF0;
    }
	
	
	public class NotYetImplementedException : System.Exception
	{
		/// <summary>
		/// The caller's text is followed by a fixed suffix, so "Foo" becomes "Foo Not Yet
		/// Implemented".
		/// </summary>
		public NotYetImplementedException(string msg):base(msg + " Not Yet Implemented")
		{
		}
	}
	
	
	public class TypeSignatureException : System.Exception 
	{
		public TypeSignatureException(string msg) : base(msg)
		{
		}
	}
	
	
	public class InstructionException : System.Exception 
	{
		internal InstructionException(IType iType, uint op)
		{
			this.iType = iType;
			this.op = op;
		}
		
		/// <summary>
		/// Casts the stored opcode to the enum chosen by iType and uses its name; for an iType
		/// value not listed, only a single space stands where the name would go.
		/// </summary>
		internal string AddMethodName(string name)
		{
			string methodName = " ";
			switch (iType)
			{
				case IType.fieldOp: methodName += ((FieldOp) op).ToString();
					break;
				case IType.methOp: methodName += ((MethodOp) op).ToString();
					break;
				case IType.specialOp: methodName += ((SpecialOp) op).ToString();
					break;
				case IType.typeOp: methodName += ((TypeOp) op).ToString();
					break;
			}
			
			return "NullPointer in instruction" +  methodName + " for method " + name;
		}
		
		private IType iType;
		private uint op;
	}
	
	
	public class DescriptorException : System.Exception 
	{
		public DescriptorException(string msg):base( "Descriptor for " + msg + " already exists")
		{
		}
		
		public DescriptorException():base("Descriptor is a Def when a Ref is required")
		{
		}
		
	}
	
	
	public class PEFileException : System.Exception
	{
		public PEFileException(string msg):base("Error in PE File:  " + msg)
		{
		}
	}
	
	public abstract class MethodMetaDataElement : MetaDataElement 
	{
		internal MethodMetaDataElement()
		{
		}
		
		/// <summary>
		/// Sealed so method elements resolve through the MethodReader overload; the cast throws
		/// InvalidCastException if the reader is not a MethodReader.
		/// </summary>
		internal sealed override void  Resolve(PEReader buff)
		{
			Resolve((MethodReader) buff);
		}
		
		internal virtual void Resolve(MethodReader buff)
		{
		}
	}
	
}
