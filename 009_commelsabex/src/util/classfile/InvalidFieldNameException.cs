namespace com.melsabex.util.classfile
{
	using System;

	/// <summary>The attempted value for creating a field name is not valid.  This 
	/// was conceived as an exception to thrown by FieldName implementations.
	/// </summary>
	public sealed class InvalidFieldNameException : ClassFileException
	{
		private const long serialVersionUID = -4655977854635244226L;
		private String fFieldName;

		/// <summary>
		/// Stores the rejected field name for getFieldName.
		/// </summary>
		public InvalidFieldNameException(com.melsabex.util.text.ILocalizableMessage userMessage, String fieldName) : base(userMessage)
		{
			fFieldName = fieldName;
		}
		
		public String getFieldName()
		{
			return fFieldName;
		}
	}
}
