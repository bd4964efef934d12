using System;

namespace com.melsabex.util.validate
{
	
	/// <summary> This class represents a ValidationException thrown for validation problems
	/// connected with non existing contents.
	/// 
	/// </summary>
	public class ValidationContentsDontExistException:IdentifiableObjectValidationException
	{
		private const long serialVersionUID = -5474233055721943962L;
		private System.String fNonExistingEntityTypeNameKey;
		
		public override com.melsabex.util.text.ILocalizableMessage getInvalidObjectRequiredCondition()
		{
			// This ignores the condition stored by the base class. Each call builds a new
			// formatted message from fNonExistingEntityTypeNameKey. getRequiredCondition calls
			// this override, so the compound message uses it.
			return new com.melsabex.util.text.FormattedLocalizableMessage("Validation_Contents_Dont_Exist_Condition", fNonExistingEntityTypeNameKey, true);
		}
		
		/// <summary> Constructs a new exception using the specified identifier used to specify
		/// parent entity type.
		/// </summary>
		/// <param name="nonExistingEntityTypeNameKey">name of the entity type whose contents that should exist
		/// can not be found in specified location
		///</param>
		public ValidationContentsDontExistException(System.String nonExistingEntityTypeNameKey):base()
		{
			fNonExistingEntityTypeNameKey = nonExistingEntityTypeNameKey;
		}
		
		/// <summary> Constructs a new exception using the specified invalidObjectIdentifier used 
		/// as a prefix of each error message and an identifier of parent entity type.
		/// </summary>
		/// <param name="invalidObjectIdentifier">use specified invalidObjectIdentifier
		/// to identify invalid object</param>
		/// <param name="nonExistingEntityTypeNameKey">name of the entity type whose contents that should exist
		/// can not be found in specified location
		/// </param>
		public ValidationContentsDontExistException(com.melsabex.util.text.ILocalizableMessage invalidObjectIdentifier, System.String nonExistingEntityTypeNameKey):base(invalidObjectIdentifier, null)
		{
			fNonExistingEntityTypeNameKey = nonExistingEntityTypeNameKey;
		}
	}
}
