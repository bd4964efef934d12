using System;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.util.validate
{
	/// <summary>
	/// Validation error made of a context prefix and a required condition, combined into one
	/// localizable sentence.
	/// </summary>
	public class ValidationException : System.Exception , com.melsabex.util.text.ILocalizableException
	{
        private const long serialVersionUID = -7191870039016966229L;

        /// <summary>
        /// Explicit empty prefix. Only null is replaced by the default in init, so passing this
        /// suppresses the default prefix.
        /// </summary>
        protected internal static readonly com.melsabex.util.text.ILocalizableMessage kEmptyMessage = new com.melsabex.util.text.LocalizedMessage("");

		private com.melsabex.util.text.ILocalizableMessage fUserMessagePrefix;

        private com.melsabex.util.text.ILocalizableMessage fRequiredCondition;

		/// <summary> Initializes a new instance of the ValidationException class with default
		/// messages.
		/// 
		/// </summary>
		public ValidationException():this((com.melsabex.util.text.ILocalizableMessage) null, (com.melsabex.util.text.ILocalizableMessage) null)
		{
		}

		/// <summary> Initializes a new instance of the ValidationException class with a
		/// specified required condition.
		/// 
		/// </summary>
		/// <param name="">requiredCondition
		/// Describes the condition that was not met.
		/// 
		/// </param>
		public ValidationException(com.melsabex.util.text.ILocalizableMessage requiredCondition):this((com.melsabex.util.text.ILocalizableMessage) null, requiredCondition)
		{
		}

		/// <summary> Initializes a new instance of the ValidationException class with a
		/// specified required condition.
		/// 
		/// </summary>
		/// <param name="">requiredCondition
		/// Describes the condition that was not met.
		/// 
		/// </param>
		/// <param name="">usePrefix
		/// <c>true</c> if the default user message prefix is to be used;
		/// otherwise, <c>false</c> -- this is the same as passing in
		/// execution.feedback.exceptions.ValidationException.kEmptyMessage.
		/// </param>
		public ValidationException(com.melsabex.util.text.ILocalizableMessage requiredCondition, bool usePrefix):this(usePrefix?null:kEmptyMessage, requiredCondition)
		{
		}

		/// <summary> Initializes a new instance of the ValidationException class with a
		/// specified user message prefix and required condition.
		/// 
		/// </summary>
		/// <param name="">userMessagePrefix
		/// Describes the context of an module feedback generating
		/// operation.
		/// </param>
		/// <param name="requiredCondition">Describes the condition that was not met.
		/// 
		/// </param>
		public ValidationException(com.melsabex.util.text.ILocalizableMessage userMessagePrefix, com.melsabex.util.text.ILocalizableMessage requiredCondition)
		{
			// After init neither message field is null, so the getters and the combined message
			// never see null.
			init(userMessagePrefix, requiredCondition);
		}

		/// <summary> Initializes this exception classes member variables.
		/// 
		/// </summary>
		/// <param name="">userMessagePrefix
		/// Describes the context of an module feedback generating
		/// operation.
		/// </param>
		/// <param name="requiredCondition">Describes the condition that was not met.
		/// 
		/// </param>
		private void  init(com.melsabex.util.text.ILocalizableMessage userMessagePrefix, com.melsabex.util.text.ILocalizableMessage requiredCondition)
		{
			fUserMessagePrefix = userMessagePrefix;
			// A null prefix or condition means "use the default" and is replaced by a keyed
			// default message.
			if (fUserMessagePrefix == null)
			{
				fUserMessagePrefix = new com.melsabex.util.text.SimpleLocalizableMessage("Validation_Default_User_Message_Prefix");
			}
			fRequiredCondition = requiredCondition;
			if (fRequiredCondition == null)
			{
				fRequiredCondition = new com.melsabex.util.text.SimpleLocalizableMessage("Validation_Default_Required_Condition");
			}
		}

		/// <summary> 
		/// </summary>
		/// <returns> The description of the operation being performed when
		/// the validation error occured.  For example, "Saving file C:\log.test",
		/// or "Event doubleclick"
		/// </returns>
		public virtual ILocalizableMessage getUserMessagePrefix()
		{
			return fUserMessagePrefix;
		}

		/// <summary> 
		/// </summary>
		/// <returns> The description of a condition that must be satisfied in order
		/// for the opreation to occur.  For example, "The directory must exist,"
		/// or "The objects cannot be null".
		/// </returns>
		public virtual ILocalizableMessage getRequiredCondition()
		{
			return fRequiredCondition;
		}

		/// <summary> 
		/// </summary>
		/// <returns> a description of both the operation desired and the requiredCondition
		/// that must have been met for the operation to occur.  For example, "The File
		/// C:\log.test could not be saved, the destination directory must exist."
		/// </returns>
		public virtual ILocalizableMessage ILocalizableException_getLocalizableMessage()
		{
            // The order is prefix, space, condition, terminator. For example "Could not save" + "
            // " + "the directory must exist" + ".".
            ILocalizableMessage resultMessage = new CompoundLocalizableMessage(fUserMessagePrefix, TextUtilities.getSpaceLocalizableMessage(), fRequiredCondition, TextUtilities.getSentenceTerminatorLocalizableMessage());
            return resultMessage;
        }
	}
}
