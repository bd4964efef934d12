namespace com.melsabex.util.validate
{
	/// <summary>
	/// An object that checks its own contents and throws a ValidationException when they are
	/// not acceptable.
	/// </summary>
	public interface IValidatable
	{
		/// <summary>Validates with the object's own default constraints.</summary>
		void IValidatable_validate();

		/// <summary>Validates with the given KValidationConstants_Fields flags.</summary>
		void IValidatable_validate(int validationConstraintFlags);
	}
}
