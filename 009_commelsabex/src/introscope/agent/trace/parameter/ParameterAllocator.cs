/*
 * Maps a slot signature to a fresh Parameter holder for one traced value. The first type test that
 * matches picks the class: reference slots first, then signed integers, floating point, boolean,
 * char, and last the unsigned types from DotNetParameters.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.agent.trace.parameter
{
	/// <summary> Parameter Allocator factory class. 
	/// 
	/// </summary>
	public abstract class ParameterAllocator
	{
        /// <summary>
        /// Every call returns a new instance, which the caller then owns. A slot that passes no
        /// test gets a plain Parameter, whose setters do nothing, whose toObject returns null and
        /// whose expected type is unknown.
        /// </summary>
        public static Parameter allocateParameter(ISlotSignature field)
		{
			if (field.isAnyReference())
			{
				return new CoreParameters.ObjectParameter();
			}
			else if (field.isSInt8())
			{
				return new CoreParameters.SInt8Parameter();
			}
			else if (field.isSInt16())
			{
				return new CoreParameters.SInt16Parameter();
			}
			else if (field.isSInt32())
			{
				return new CoreParameters.SInt32Parameter();
			}
			else if (field.isSInt64())
			{
				return new CoreParameters.SInt64Parameter();
			}
			else if (field.isFloat())
			{
				return new CoreParameters.FloatParameter();
			}
			else if (field.isDouble())
			{
				return new CoreParameters.DoubleParameter();
			}
			else if (field.isBoolean())
			{
				return new CoreParameters.BooleanParameter();
			}
			else if (field.isChar())
			{
				return new CoreParameters.CharParameter();
			}
			else if (field.isUInt8())
			{
				return new DotNetParameters.UInt8Parameter();
			}
			else if (field.isUInt16())
			{
				return new DotNetParameters.UInt16Parameter();
			}
			else if (field.isUInt32())
			{
				return new DotNetParameters.UInt32Parameter();
			}
			else if (field.isUInt64())
			{
				return new DotNetParameters.UInt64Parameter();
			}
			else
			{
				return new Parameter();
			}
		}
		
		
		// Hides the constructor 
        /// <summary> Instantiates a new parameter allocator.</summary>
		protected ParameterAllocator()
		{
		}
	}
}
