/*
 * Maps eight .NET primitive types (sbyte, short, int, long, float, double, bool, char) to two
 * reflected members of a glue wrapper type. The first is a constructor that wraps the primitive in
 * an object. The second is a parameterless accessor that reads the primitive back out. The static
 * constructor fills both tables before either lookup runs. After that, getBoxingConstructor and
 * getUnboxingMethod are read-only lookups into those tables.
 */
using System;
using System.Reflection;
using System.Collections;
using com.melsabex.dotnetglue.java.lang;

namespace NMock.Dynamic
{
	/// <summary>
	/// To convert between types such as int and object
	/// </summary>
	public class BoxingMethods
	{
		private static IDictionary sBoxingOpConstructors;
		private static IDictionary sUnboxingOpMethods;
        public static ConstructorInfo getBoxingConstructor(System.Type primitiveType) {
			// A type with no entry, such as byte or ushort, is not a Hashtable key, so the indexer
			// yields null and null is returned.
			ConstructorInfo constructor = (ConstructorInfo) sBoxingOpConstructors[primitiveType];
			return constructor;
		}
        public static MethodInfo getUnboxingMethod(System.Type primitiveType) {
			MethodInfo method = (MethodInfo) sUnboxingOpMethods[primitiveType];
			return method;
		}

		static BoxingMethods() {
            sBoxingOpConstructors = new Hashtable();
			// Each constructor is looked up by its exact single parameter type, so the wrapper
			// must declare a constructor taking that primitive.
			sBoxingOpConstructors[typeof(sbyte)]	= typeof(ByteGlue).GetConstructor(new Type[]{typeof(sbyte)});
			sBoxingOpConstructors[typeof(short)]	= typeof(ShortGlue).GetConstructor(new Type[]{typeof(short)});
			sBoxingOpConstructors[typeof(int)]		= typeof(IntegerGlue).GetConstructor(new Type[]{typeof(int)});
			sBoxingOpConstructors[typeof(long)]		= typeof(LongGlue).GetConstructor(new Type[]{typeof(long)});
			sBoxingOpConstructors[typeof(float)]	= typeof(FloatGlue).GetConstructor(new Type[]{typeof(float)});
			sBoxingOpConstructors[typeof(double)]	= typeof(DoubleGlue).GetConstructor(new Type[]{typeof(double)});
			sBoxingOpConstructors[typeof(bool)]		= typeof(BooleanGlue).GetConstructor(new Type[]{typeof(bool)});
			sBoxingOpConstructors[typeof(char)]     = typeof(CharacterGlue).GetConstructor(new Type[] { typeof(char) });

			sUnboxingOpMethods = new Hashtable();
			// Accessors are looked up by name alone, so the table records whichever public method
			// has that name on the wrapper.
			sUnboxingOpMethods[typeof(sbyte)]	= typeof(ByteGlue).GetMethod("byteValue");	
			sUnboxingOpMethods[typeof(short)]	= typeof(ShortGlue).GetMethod("shortValue");
			sUnboxingOpMethods[typeof(int)]		= typeof(IntegerGlue).GetMethod("intValue");		
			sUnboxingOpMethods[typeof(long)]	= typeof(LongGlue).GetMethod("longValue");
			sUnboxingOpMethods[typeof(float)]	= typeof(FloatGlue).GetMethod("floatValue");
			sUnboxingOpMethods[typeof(double)]	= typeof(DoubleGlue).GetMethod("doubleValue");
			sUnboxingOpMethods[typeof(bool)]	= typeof(BooleanGlue).GetMethod("booleanValue");
            sUnboxingOpMethods[typeof(char)] = typeof(CharacterGlue).GetMethod("charValue");
		}		
	}
}
