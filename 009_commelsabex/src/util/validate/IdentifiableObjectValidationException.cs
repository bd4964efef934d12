namespace com.melsabex.util.validate
{
	/// <summary> ValidationException added to be able to identify invalid object name,
	/// log it and report to user. It is general validation exception for the case
	/// when other more concrete validation exception can not be specified.
	/// </summary>
	public class IdentifiableObjectValidationException:ValidationException
	{
		private const long serialVersionUID = 4149455682634441839L;
		
		/// <summary> Gets object identifier such as a system object name or a system object
		/// attribute name which failed validation process.</summary>
		/// <returns> The ILocalizableMessage representing system object name
		/// or system object attribute name which failed validation process.</returns>
		public virtual com.melsabex.util.text.ILocalizableMessage getInvalidObjectIdentifier()
		{
			// This is never null once constructed, because init replaces a null with a default
			// message.
			return fInvalidObjectIdentifier;
		}
		/// <summary> Gets condition describing the constraint which for an invalid
		/// object identifier could not be satisfied.</summary>
		/// <returns> The ILocalizableMessage representing condition describing
		/// the constraint which for an invalid object identifier could
		/// not be satisfied.</returns>
		public virtual com.melsabex.util.text.ILocalizableMessage getInvalidObjectRequiredCondition()
		{
			return fInvalidObjectRequiredCondition;
		}
		
		private com.melsabex.util.text.ILocalizableMessage fInvalidObjectIdentifier;
		private com.melsabex.util.text.ILocalizableMessage fInvalidObjectRequiredCondition;
		
		/// <summary> Constructs a new IdentifiableObjectValidationException with default
		/// text for invalid object identifier and condition not satisfied valuess.
		/// </summary>
		public IdentifiableObjectValidationException():base()
		{
			// Both the identifier and the condition use the default messages.
			init(null, null);
		}
		
		/// <summary> Constructs a new IdentifiableObjectValidationException with default
		/// text for invalid object identifier and specified text for condition
		/// not satisfied.</summary>
		/// <param name="invalidObjectRequiredCondition">use the specified text for message
		/// describing condition which caused a failure</param>
		public IdentifiableObjectValidationException(com.melsabex.util.text.ILocalizableMessage invalidObjectRequiredCondition):base()
		{
			init(null, invalidObjectRequiredCondition);
		}
		
		/// <summary> Constructs a new IdentifiableObjectValidationException with optional
		/// text for invalid object identifier and/or specified text for condition
		/// not satisifed. May strip off the prefix indicating object identifier
		/// and/or the identifier of the invalid object.
		/// <p>
		/// This also allows to specify which parts should be provided by the 
		/// user of this exception. When usePrefix is true all message parts
		/// are let out from the getRequiredCondition, otherwise the invalidObjectIdentifier
		/// will not be a part of message required condition. When useObjectIdentifier
		/// is true this exception will use default condition message which typically
		/// starts with the  invalidObjectIdentifier. 
		/// </summary>
		/// <param name="usePrefix">determines whether Required condition will be prefixed with 
		/// invalidObjectIdentifier or not
		///</param>
		/// <param name="useObjectIdentifier">determines whether validationProblemObjectIdentifier
		/// substitutes default invalid object identifier
		/// </param>
		public IdentifiableObjectValidationException(com.melsabex.util.text.ILocalizableMessage invalidObjectRequiredCondition, bool usePrefix, bool useObjectIdentifier):this(usePrefix?null:ValidationException.kEmptyMessage, useObjectIdentifier?null:ValidationException.kEmptyMessage, invalidObjectRequiredCondition)
		{
		}
		
		/// <summary> Constructs a new IdentifiableObjectValidationException with the specified
		/// text for invalid object identifier. Uses default text for explanation of
		/// condition which was not satisfied.</summary>
		/// <param name="invalidObjectIdentifier">use the specified text to identify invalid object</param>
		/// <param name="invalidObjectRequiredCondition">use the specified text for message
		/// describing condition which caused a failure
		///</param>
		public IdentifiableObjectValidationException(com.melsabex.util.text.ILocalizableMessage invalidObjectIdentifier, com.melsabex.util.text.ILocalizableMessage invalidObjectRequiredCondition):base()
		{
			// base() leaves the message prefix at the base class default.
			init(invalidObjectIdentifier, invalidObjectRequiredCondition);
		}
		
		/// <summary> Constructs a new IdentifiableObjectValidationException with the specified
		/// message prefix, text for invalid object identifier and the context
		/// message describing context in which user can gather additional details
		/// on problem. If user prefix is empty no prefix will be used. If user
		/// prefix is null then a default prefix (typically containing invalidObjectIdentifier)
		/// will be used. If user context is empty no context message will be displayed. If user context is null a default context message will be produced.
		/// </summary>
		/// <param name="invalidObjectIdentifier">message suitable to identify invalid object</param>
		/// <param name="userMessagePrefix">use the specified prefix for </param>
		/// <param name="invalidObjectRequiredCondition">use the specified text for message
		/// describing condition which caused a failure</param>
		public IdentifiableObjectValidationException(com.melsabex.util.text.ILocalizableMessage userMessagePrefix, com.melsabex.util.text.ILocalizableMessage invalidObjectIdentifier, com.melsabex.util.text.ILocalizableMessage invalidObjectRequiredCondition):base(userMessagePrefix)
		{
			// The bool-flag constructor also arrives here. It passes null, meaning the default, or
			// kEmptyMessage, meaning omitted, as prefix and identifier. The prefix goes to the
			// base, while identifier and condition go through init.
			init(invalidObjectIdentifier, invalidObjectRequiredCondition);
		}
		
		/// <summary> Inits this exception with invalid object identifier and condition
		/// required in future.</summary>
		/// <param name="invalidObjectIdentifier">use the specified text for identifying invalid object</param>
		/// <param name="invalidObjectRequiredCondition">use the specified text for describing failing condition</param>
		private void  init(com.melsabex.util.text.ILocalizableMessage invalidObjectIdentifier, com.melsabex.util.text.ILocalizableMessage invalidObjectRequiredCondition)
		{
			// A null argument is stored first and then replaced by the default key, so neither
			// field stays null.
			fInvalidObjectIdentifier = invalidObjectIdentifier;
			if (fInvalidObjectIdentifier == null)
			{
				fInvalidObjectIdentifier = new com.melsabex.util.text.SimpleLocalizableMessage("Validation_Default_Invalid_Object_Identifier");
			}
			fInvalidObjectRequiredCondition = invalidObjectRequiredCondition;
			if (fInvalidObjectRequiredCondition == null)
			{
				fInvalidObjectRequiredCondition = new com.melsabex.util.text.SimpleLocalizableMessage("Validation_Default_Invalid_Object_Required_Condition");
			}
		}
		
		/// <summary> Overridden method getRequiredCondition provides message sequence joining
		/// identification of invalid object and condition which could not be satisfied.
		/// A user may specify not to use invalidObjectIdentifierin which case only 
		/// errorCondition will be provided.
		/// </summary>
		/// <returns> The message sequence joining identification of invalid object and
		/// condition which could not be satisfied.</returns>
		public override com.melsabex.util.text.ILocalizableMessage getRequiredCondition()
		{
			// The message is built as identifier, space, condition. It calls the virtual getters,
			// so a subclass override of getInvalidObjectRequiredCondition changes this text. A new
			// message is returned on each call.
			return new com.melsabex.util.text.CompoundLocalizableMessage(getInvalidObjectIdentifier(), com.melsabex.util.text.TextUtilities.getSpaceLocalizableMessage(), getInvalidObjectRequiredCondition());
		}
	}
}
