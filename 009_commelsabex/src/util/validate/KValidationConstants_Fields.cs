namespace com.melsabex.util.validate
{
	/// <summary>
	/// This class is responsible for defining the constants involved in
	/// validation.
	/// </summary>
	public struct KValidationConstants_Fields
	{
		public static readonly int kValidationNoConstraints = 0;
		
		public static readonly int kValidationRequiresContents = 1;
		
		/// <summary>
		/// &lt;&lt; binds tighter than |, so this is 2 | 1 = 3. It includes the
		/// kValidationRequiresContents bit.
		/// </summary>
		public static readonly int kValidationRequiresContentsExist = 1 << 1 | 1;
		
		public static readonly int kValidationRequiresNonNegativeNumbers = 4;
		
		public static readonly int kValidationRequiresNonZeroNumbers = 8;
	}
}
