namespace com.melsabex.introscope.agent.trace.parameter
{
	/// <summary> CoreParameters holds the parameter objects of the signed and reference slot types
	/// (the types Java also has); DotNetParameters holds the unsigned ones. It also cleans values
	/// that go into metric names.
	/// </summary>
	public abstract class CoreParameters
	{
		/// <summary>
		/// The private constructor means this type only serves as a holder for the nested classes.
		/// </summary>
		private CoreParameters()
		{
		}

		/// <summary> Makes text fit in one metric name segment: '|' and ':' (the separators of metric
		/// names) become '_', and trailing spaces are cut. Null stays null.
		/// </summary>
		public static string replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(string text)
		{
			if (text == null)
			{
				return null;
			}
			return text.Replace('|', '_').Replace(':', '_').TrimEnd(' ');
		}

		/// <summary> ObjectParameter holds the value of a Object parameter.</summary>
		public sealed class ObjectParameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private System.Object fValue;

			public override void  setValue(System.Object value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(System.Object value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "Object";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return this.fValue == null ? "null" : this.fValue.ToString();
			}
		}

		/// <summary> SInt8Parameter holds the value of a SInt8 parameter.</summary>
		public sealed class SInt8Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private sbyte fValue;

			public override void  setValue(sbyte value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(sbyte value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "SInt8";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> SInt16Parameter holds the value of a SInt16 parameter.</summary>
		public sealed class SInt16Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private short fValue;

			public override void  setValue(short value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(short value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "SInt16";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> SInt32Parameter holds the value of a SInt32 parameter.</summary>
		public sealed class SInt32Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private int fValue;

			public override void  setValue(int value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(int value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "SInt32";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> SInt64Parameter holds the value of a SInt64 parameter.</summary>
		public sealed class SInt64Parameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private long fValue;

			public override void  setValue(long value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(long value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "SInt64";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> FloatParameter holds the value of a Float parameter.</summary>
		public sealed class FloatParameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private float fValue;

			public override void  setValue(float value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(float value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "Float";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> DoubleParameter holds the value of a Double parameter.</summary>
		public sealed class DoubleParameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private double fValue;

			public override void  setValue(double value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(double value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "Double";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> BooleanParameter holds the value of a Boolean parameter.</summary>
		public sealed class BooleanParameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private bool fValue;

			public override void  setValue(bool value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(bool value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "Boolean";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}

		/// <summary> CharParameter holds the value of a Char parameter.</summary>
		public sealed class CharParameter : Parameter
		{
			/// <summary>The contained value. </summary>
			private char fValue;

			public override void  setValue(char value_Renamed)
			{
				this.fValue = value_Renamed;
			}

			public override bool isExpectedType(char value_Renamed)
			{
				return true;
			}

			public override string getExpectedType()
			{
				return "Char";
			}

			public override object toObject()
			{
				return this.fValue;
			}

			public override string ToString()
			{
				return System.Convert.ToString(this.fValue);
			}
		}
	}
}
