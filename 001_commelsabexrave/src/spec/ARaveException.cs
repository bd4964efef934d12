using System;
namespace com.melsabex.rave.spec
{
	/// <summary>Parent of all checked exceptions used by RAVE, the counterpart of
	/// ARaveRuntimeException.</summary>
	public abstract class ARaveException:Exception
	{
		/// <summary>Creates a new exception without a message.</summary>
		protected internal ARaveException():base()
		{
		}
		
		/// <summary>Creates a new exception with the given message.</summary>
		protected internal ARaveException(System.String message):base(message)
		{
		}
	}
}
