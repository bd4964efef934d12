using System;
namespace com.melsabex.rave.spec
{
	/// <summary>Parent of all unchecked exceptions used by RAVE.
	/// 
	/// This class is part of the Agent LiveBench API.</summary>
	public abstract class ARaveRuntimeException:SystemException
	{
		/// <summary>
		/// Abstract with only a message constructor, so every subclass must supply a message.
		/// </summary>
		private const long serialVersionUID=1L;
		
		/// <summary>Creates a new exception with the given message.</summary>
		protected internal ARaveRuntimeException(System.String message):base(message)
		{
		}
	}
}
