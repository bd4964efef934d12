/*
 * String constants naming outcomes of class redefinition and of saving redefined or retransformed
 * classes. KDynamicAutoProbeStringKeys extends this abstract class, so these constants are also
 * reachable through it.
 */
using System;

namespace com.melsabex.introscope.api.instrument.@dynamic
{
	
	public abstract class KDynamicInstrumentationString
	{
		public const System.String kRedefinedClass = "Redefined_Class";
		public const System.String kRedefinedClassSkipped = "Redefined_Class_Skipped";
		public const System.String kReDefineFailed = "Class_Redefine_Failed";
		public const System.String kReDefineFailedUnsupportedOperation = "Class_Redefine_Failed_Unsupported_Operation";
		public const System.String kSavedRedefinedClass = "Saved_Redefined_Class";
		public const System.String kSaveRedefinedClassFailed = "Save_Redefined_Class_Failed";
		public const System.String kSavedRetransformedClass = "Saved_Retransformed_Class";
	}
}
