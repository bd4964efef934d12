using System;
using com.melsabex.introscope.agent.trace.parameter;

namespace com.melsabex.introscope.agent.trace.parameter
{
	
	/// <summary> DotNetParameters holds the concrete definition for the unsigned paramter objects
	/// UInt8Parameter, UInt16Parameter, UInt32Parameter, UInt64Parameter, which are not defined
	/// in the core metric parameter class.
	/// 
	/// </summary>
	// Hides the constructor 
	public abstract class DotNetParameters
	{
		/// <summary>
		/// The private constructor means this type only serves as a holder for the nested classes.
		/// </summary>
		private DotNetParameters()
		{
		}

        /// <summary> UInt8Parameter holds the value to an unsigned 8 bit parameter as defined in the C# CLI.
		/// 
		/// </summary>

		public sealed class UInt8Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private byte fValue;

            /// <summary> Sets the value.</summary>
            /// <param name="value">The value to set.</param>
			public override void  setValue(byte value_Renamed)
			{
				this.fValue = value_Renamed;
			}

            /// <summary> Checks if is expected type.</summary>
            /// <param name="value">The value to check.</param>
            /// <returns>true, if is expected type</returns>
			public override bool isExpectedType(byte value_Renamed)
			{
				return true;
			}

            /// <summary> Gets the expected type.</summary>
			public override string getExpectedType()
			{
				return "UInt8";
			}
			
			public override object toObject()
			{
				// The byte is boxed unchanged.
				return this.fValue;
			}

            /// <summary> Returns a <code>String</code> object representing this <code>Byte</code>'s value. 
			/// </summary>
			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}
		
		/// <summary> UInt16Parameter holds the value to an unsigned 16 bit parameter.
		///  Note: returning the value as a signed 16 bit since this representation doesn't
		///  exist in Java. value will be laundered in the startTrace.
		/// 
		/// </summary>
		public sealed class UInt16Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private ushort fValue;

            /// <summary> Sets the value.
			/// 
			/// </summary>
			/// <param name="value">the value to set.
			/// </param>
			public override void  setValue(ushort value_Renamed)
			{
				this.fValue = value_Renamed;
			}

            /// <summary> Checks if is expected type.</summary>
			public override bool isExpectedType(ushort value_Renamed)
			{
				return true;
			}

            /// <summary> Gets the expected type.
			/// 
			/// </summary>
			/// <returns> expected type name
			/// </returns>
			public override string getExpectedType()
			{
				return "UInt16";
			}
			
			public override object toObject()
			{
				// Values over 32767 wrap to negative, e.g. 65535 becomes -1; ToString still gives
				// the unsigned text.
				return (short) this.fValue;
			}

            /// <summary> Returns a <code>String</code> object representing this <code>UInt16</code>'s value. 
			/// </summary>
			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}
		
		/// <summary> UInt32Parameter holds the value to an unsigned 32 bit parameter.
		/// Note: returning the value as a string since this representation doesn't
		///  exist in Java. value will be laundered in the startTrace.
		/// 
		/// </summary>
		public sealed class UInt32Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private uint fValue;

            /// <summary> Sets the value.
			/// 
			/// </summary>
			/// <param name="value">the value to set.
			/// </param>
			public override void  setValue(uint value_Renamed)
			{
				this.fValue = value_Renamed;
			}

            /// <summary> Checks if is expected type.</summary>
			public override bool isExpectedType(uint value_Renamed)
			{
				return true;
			}

            /// <summary> Gets the expected type.
			/// 
			/// </summary>
			/// <returns> expected type name
			/// </returns>
			public override string getExpectedType()
			{
				return "UInt32";
			}
			
			public override object toObject()
			{
				// Returned as text so values above int.MaxValue, such as 4294967295, stay exact.
				return System.Convert.ToString(this.fValue);
			}

            /// <summary> Returns a <code>String</code> object representing this <code>UInt32</code>'s value. 
			/// </summary>
			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}
		
		/// <summary> UInt64Parameter holds the value to an unsigned 64 bit parameter.
		/// Note: returning the value as a string. value will be laundered in the startTrace.
		/// 
		/// </summary>
		public sealed class UInt64Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private ulong fValue;

            /// <summary> Sets the value.
			/// 
			/// </summary>
			/// <param name="value">the value to set.
			/// </param>
			public override void  setValue(ulong value_Renamed)
			{
				this.fValue = value_Renamed;
			}

            /// <summary> Checks if is expected type.</summary>
			public override bool isExpectedType(ulong value_Renamed)
			{
				return true;
			}

            /// <summary> Gets the expected type.
			/// 
			/// </summary>
			/// <returns> expected type name
			/// </returns>
			public override string getExpectedType()
			{
				return "UInt64";
			}
			
			public override object toObject()
			{
				// Returned as text because values above long.MaxValue cannot be held in a signed
				// 64-bit value.
				return System.Convert.ToString(this.fValue);
			}

            /// <summary> Returns a <code>String</code> object representing this <code>UInt64</code>'s value. 
			/// </summary>
			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}
	}
}
