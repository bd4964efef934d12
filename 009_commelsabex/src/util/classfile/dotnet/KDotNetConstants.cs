/*
 * Holds one shared IClassName for each of fifteen built-in types, each made once by
 * ClassName.getClassName from its full dotted name when the class is first used.
 */
namespace com.melsabex.util.classfile.dotnet
{
	/// <summary>
	/// The class names of the built-in .NET types. They name no assembly, so they loosely match
	/// the type from any core library (mscorlib or System.Private.CoreLib).
	/// </summary>
	public sealed class KDotNetConstants
	{
		/// <summary>
		/// The private constructor keeps the class to its static fields; it is never instantiated.
		/// </summary>
		private KDotNetConstants()
		{
		}

		/// <summary>
		/// The field names give signedness and bit width, not the .NET names: SInt8 is System.SByte
		/// and UInt8 is System.Byte, so check the string and not the field name when adding a type.
		/// </summary>
		public static readonly IClassName kSystemSInt8ClassName = ClassName.getClassName("System.SByte");
		public static readonly IClassName kSystemSInt16ClassName = ClassName.getClassName("System.Int16");
		public static readonly IClassName kSystemSInt32ClassName = ClassName.getClassName("System.Int32");
		public static readonly IClassName kSystemSInt64ClassName = ClassName.getClassName("System.Int64");
		public static readonly IClassName kSystemUInt8ClassName = ClassName.getClassName("System.Byte");
		public static readonly IClassName kSystemUInt16ClassName = ClassName.getClassName("System.UInt16");
		public static readonly IClassName kSystemUInt32ClassName = ClassName.getClassName("System.UInt32");
		public static readonly IClassName kSystemUInt64ClassName = ClassName.getClassName("System.UInt64");
		/// <summary>
		/// Double is the 64-bit floating type and Single the 32-bit one.
		/// </summary>
		public static readonly IClassName kSystemDoubleClassName = ClassName.getClassName("System.Double");
		public static readonly IClassName kSystemSingleClassName = ClassName.getClassName("System.Single");
		public static readonly IClassName kSystemVoidClassName = ClassName.getClassName("System.Void");
		public static readonly IClassName kSystemBooleanClassName = ClassName.getClassName("System.Boolean");
		public static readonly IClassName kSystemCharClassName = ClassName.getClassName("System.Char");
		public static readonly IClassName kSystemObjectClassName = ClassName.getClassName("System.Object");
		public static readonly IClassName kSystemStringClassName = ClassName.getClassName("System.String");
	}
}
