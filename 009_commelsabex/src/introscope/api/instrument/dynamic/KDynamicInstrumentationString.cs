/*
 * String constants naming outcomes of class redefinition, retransformation and saving, shared by
 * extensions.
 */
using System.Runtime.CompilerServices;

namespace com.melsabex.introscope.api.instrument.dynamic
{
	/// <summary>
	/// <class>constants used by an extension for Dynamic Instrumentation</class>
	/// </summary>
  public abstract class KDynamicInstrumentationString
  {
    /// <summary>
    /// Const values are compiled into callers as literals, so changing one means rebuilding the
    /// code that uses it.
    /// </summary>
    public const string kRedefinedClass = "Redefined_Class";
    public const string kRedefinedClassSkipped = "Redefined_Class_Skipped";
    public const string kReDefineFailed = "Class_Redefine_Failed";
    public const string kReDefineFailedUnsupportedOperation = "Class_Redefine_Failed_Unsupported_Operation";
    public const string kSavedRedefinedClass = "Saved_Redefined_Class";
    public const string kSaveRedefinedClassFailed = "Save_Redefined_Class_Failed";
    public const string kSavedRetransformedClass = "Saved_Retransformed_Class";
}
}
