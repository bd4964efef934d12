namespace com.melsabex.util.validate
{
	/// <summary>
	/// Static helpers over constraint bit flags. The private constructor prevents instances.
	/// </summary>
	public class ValidationUtilities : KValidationConstants
	{
		
		private ValidationUtilities()
		{
		}

		/// <summary> Returns true if the requested validation constraint is that no validation be performed.</summary>
		public static bool validationNoConstraints(int validationConstraints)
		{
			// This is exact equality, so the result is false as soon as any other flag is set.
			return (validationConstraints == KValidationConstants_Fields.kValidationNoConstraints);
		}

		/// <summary> Returns true if the requested validation constraint is that the passed in object must be non-null AND
		/// contain at least some contents, according to whatever definition is used by the object.
		/// </summary>
		public static bool validationRequiresContents(int validationConstraints)
		{
			// The mask is compared for equality, so a multi-bit constant matches only when all its
			// bits are set.
			return ((validationConstraints & KValidationConstants_Fields.kValidationRequiresContents) == KValidationConstants_Fields.kValidationRequiresContents);
		}

		/// <summary> Returns true if the requested validation constraint is that the passed in object must be non-null,
		/// but details of the object content are to be ignored.
		/// </summary>
		public static bool validationRequiresContentsExist(int validationConstraints)
		{
			return ((validationConstraints & KValidationConstants_Fields.kValidationRequiresContentsExist) == KValidationConstants_Fields.kValidationRequiresContentsExist);
		}

		/// <summary> Returns true if the passed in numeric values must be non-negative.</summary>
		public static bool validationRequiresNonNegativeNumbers(int validationConstraints)
		{
			return ((validationConstraints & KValidationConstants_Fields.kValidationRequiresNonNegativeNumbers) == KValidationConstants_Fields.kValidationRequiresNonNegativeNumbers);
		}

		/// <summary> Returns true if the passed in numeric values must be more than zero.</summary>
		public static bool validationRequiresNonZeroNumbers(int validationConstraints)
		{
			return ((validationConstraints & KValidationConstants_Fields.kValidationRequiresNonZeroNumbers) == KValidationConstants_Fields.kValidationRequiresNonZeroNumbers);
		}

		/// <summary> Adds the option that a Validated object must be non-null and contain some contents to
		/// an existing set of validation constraints.
		/// </summary>
		public static int addValidationRequiresContentsToConstraints(int validationConstraints)
		{
			// OR leaves the other flags unchanged, and adding a flag that is already present has
			// no effect.
			return (validationConstraints | KValidationConstants_Fields.kValidationRequiresContents);
		}

		/// <summary> Adds the option that a Validated object must be non-null but may be empty
		/// to an existing set of validation constraints.
		/// </summary>
		public static int addValidationRequiresContentsExistToConstraints(int validationConstraints)
		{
			return (validationConstraints | KValidationConstants_Fields.kValidationRequiresContentsExist);
		}

		/// <summary> Adds the option that the passed in numeric values must be non-negative to
		/// an existing set of validation constraints.
		/// </summary>
		public static int addValidationRequiresNonNegativeNumbersToConstraints(int validationConstraints)
		{
			return (validationConstraints | KValidationConstants_Fields.kValidationRequiresNonNegativeNumbers);
		}

		/// <summary> Adds the option that the passed in numeric values must be greater than zero to
		/// an existing set of validation constraints.
		/// </summary>
		public static int addValidationRequiresNonZeroNumbersToConstraints(int validationConstraints)
		{
			return (validationConstraints | KValidationConstants_Fields.kValidationRequiresNonZeroNumbers);
		}

        
		/// <summary> Removes the option that a Validated object must be non-null but may be empty
		/// from an existing set of validation constraints.
		/// </summary>
		public static int removeValidationRequiresContentsExistFromConstraints(int validationConstraints)
		{
			return (validationConstraints & (KValidationConstants_Fields.kValidationRequiresContentsExist ^ -1));
		}
	}
}
