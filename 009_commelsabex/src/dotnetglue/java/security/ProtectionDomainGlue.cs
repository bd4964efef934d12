namespace com.melsabex.dotnetglue.java.security
{
	/// <summary>
	/// Stands for java.security.ProtectionDomain in the class-file transform signatures, where it
	/// is only passed along; .NET has no per-class protection domain, so it carries no state.
	/// </summary>
	public class ProtectionDomainGlue
	{
	}
}
