using System;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.isengard.util.io
{

	/// <summary> This class handles name mapping for classes that are serialized between
	/// systems.  The mapping handles inner class names of the form <i>Outer$Inner</i>
	/// for Java systems and correctly maps them to <i>Outer+Inner</i> for .Net systems.
	/// In addition, this class handles nested classes of the form <i>Outer./Middle/\Inner</i>
	/// for .Net and for the former Java class to Java.
	/// 
	/// This class
	/// consolidates the knowledge of the particulars of these name mappings.
	/// 
	/// </summary>
	public abstract class WireFormatClassNameMapper
	{
		public static System.String mapWireToInternal(System.String wireFormatName)
		{
			System.String result = wireFormatName;
			// "> 0" means a '$' at index 0 is left alone. Otherwise every '$' is replaced, so
			// "Outer$Inner" becomes "Outer+Inner".
			if (result.IndexOf((System.Char) '$') > 0)
			{
				result = result.Replace((System.Char) '$', (System.Char) '+');
			}
			result = ClassGlue.mapComplexJavaClassNameToDotNet(result);
			return result;
		}
		
		public static System.String mapInternalToWire(System.String internalName)
		{
			// The steps run in reverse order from mapWireToInternal, glue mapping first and then
			// '+' to '$', so a round trip mirrors itself.
			System.String result = ClassGlue.mapComplexDotNetClassNameToJava(internalName);
			// we have to reverse the '+' to a '$' for nested .Net classes for Java
			if (result.IndexOf((System.Char) '+') > 0)
			{
				result = result.Replace((System.Char) '+', (System.Char) '$');
			}
			return result;
		}
	}
}
