/*
 * Wraps one signed 8-bit value as a Java-style boxed byte; each numeric accessor widens it
 * implicitly, so the sign is kept, e.g. -5 gives -5 from intValue, not 251.
 */
using System;

namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// Java-style boxed byte, which is signed, hence sbyte.
	/// </summary>
	public class ByteGlue : NumberGlue
	{
		private readonly sbyte fValue;

		public ByteGlue(sbyte x)
		{
			fValue = x;
		}

		public override sbyte byteValue()
		{
			return fValue;
		}

		public override double doubleValue()
		{
			return fValue;
		}

		public override float floatValue()
		{
			return fValue;
		}

		public override int intValue()
		{
			return fValue;
		}

		public override long longValue()
		{
			return fValue;
		}

		public override short shortValue()
		{
			return fValue;
		}

		public override object generateDotNetAutoBoxedObject()
		{
			return fValue;
		}

		public override String ToString()
		{
			return fValue.ToString();
		}

		/// <summary>
		/// Only another ByteGlue matches, so a ByteGlue and another NumberGlue both holding 5 are
		/// not equal.
		/// </summary>
		public override bool Equals(object o)
		{
			return (o is ByteGlue) && ((ByteGlue)o).fValue == fValue;
		}

		/// <summary>
		/// The hash is the signed value itself, so equal values hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return fValue;
		}
	}
}
