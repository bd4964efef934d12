namespace com.melsabex.util.validate
{
	/// <summary>
	/// Marks the classes that work with the validation constraint flags; the flags themselves
	/// are in KValidationConstants_Fields.
	/// </summary>
	public interface KValidationConstants
	{
	}
}
