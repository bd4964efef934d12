using com.melsabex.util.classfile;

namespace com.melsabex.introscope.agent.trace.parameter
{
	
	/// <summary> Generic Parameter objects. 
	/// 
	/// </summary>
	public class Parameter
	{
        /// <summary> Sets the value.</summary>
		public virtual void  setValue(sbyte value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(short value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(int value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(long value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(byte value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(ushort value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(uint value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(ulong value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(float value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(double value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(char value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(bool value_Renamed)
		{
		}

        /// <summary> Sets the value.</summary>
		public virtual void  setValue(System.Object value_Renamed)
		{
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(sbyte value_Renamed)
		{
			// The base type accepts no type, so only subclasses that override a matching overload
			// report true.
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(short value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(int value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(long value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(byte value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(ushort value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(uint value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(ulong value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(float value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(double value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(char value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(bool value_Renamed)
		{
			return false;
		}

        /// <summary> Checks if is expected type.</summary>
		public virtual bool isExpectedType(System.Object value_Renamed)
		{
			return false;
		}

        /// <summary> Gets the expected type.</summary>
		public virtual string getExpectedType()
		{
			// "unknown" is the type name for a slot with no specific parameter class.
			return "unknown";
		}

        /// <summary> To object.</summary>
		public virtual object toObject()
		{
			// A base parameter carries no value and gives null here.
			return null;
		}

        /// <summary> To string.</summary>
		public override string ToString()
		{
			// The base text form is empty.
			return "";
		}
	}
}
