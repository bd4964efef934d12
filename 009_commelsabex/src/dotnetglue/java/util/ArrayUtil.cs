/*
 * Builds resized copies of arrays. Each overload allocates a new array of the requested length,
 * copies the leading elements that fit and leaves any extra slots at their default value. The
 * object overloads keep the runtime element type of the source, and each primitive overload
 * handles one element type.
 */
using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Simple array manipulation class.
	/// </summary>
	public class ArrayUtil
	{
		public static object[] copyOf(object[] original, int newLength)
		{
			// Passing original.GetType() keeps the runtime array type, so a string[] comes back as
			// a string[]; a null original throws NullReferenceException here.
			return copyOf(original, newLength, original.GetType());
		}

		public static object[] copyOf(object[] original, int newLength, Type newType)
		{
			// newType must be an array type with a reference element type, or the cast to object[]
			// fails.
			object[] copy = ((object)newType == (object)typeof(object[]))?new object[newLength]:(object[])Array.CreateInstance(newType.GetElementType(), newLength);
			// A 3-element source with newLength 5 gets 3 elements copied and 2 defaults; with
			// newLength 2 it is cut to the first 2.
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static sbyte[] copyOf(sbyte[] original, int newLength)
		{
			sbyte[] copy = new sbyte[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static short[] copyOf(short[] original, int newLength)
		{
			short[] copy = new short[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static int[] copyOf(int[] original, int newLength)
		{
			int[] copy = new int[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static long[] copyOf(long[] original, int newLength)
		{
			long[] copy = new long[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static char[] copyOf(char[] original, int newLength)
		{
			char[] copy = new char[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static float[] copyOf(float[] original, int newLength)
		{
			float[] copy = new float[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}

		public static double[] copyOf(double[] original, int newLength)
		{
			double[] copy = new double[newLength];
			Array.Copy(original, 0, copy, 0, System.Math.Min(original.Length, newLength));
			return copy;
		}
	}
}
