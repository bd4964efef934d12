using System;

namespace com.melsabex.dotnetglue.java.lang.reflect
{
	/// <summary>
	/// Turns a .NET boxed primitive into the Java-style glue box that java.lang.reflect callers
	/// expect (int into IntegerGlue, bool into BooleanGlue, ...). Anything else passes unchanged.
	/// </summary>
	public class BoxingUtilities
	{
		public static Object javaCompatibleBox(Object target)
		{
			if (target is int)
				return new IntegerGlue((int)target);
			if (target is long)
				return new LongGlue((long)target);
			if (target is bool)
				return new BooleanGlue((bool)target);
			if (target is short)
				return new ShortGlue((short)target);
			if (target is sbyte)
				return new ByteGlue((sbyte)target);
			if (target is double)
				return new DoubleGlue((double)target);
			if (target is float)
				return new FloatGlue((float)target);
			if (target is char)
				return new CharacterGlue((char)target);
			return target;
		}
	}
}
