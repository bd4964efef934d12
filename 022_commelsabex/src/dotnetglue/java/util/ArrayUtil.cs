/*
 * Makes a fresh array of the requested length holding the leading elements of the source, which is
 * left unchanged. The object overloads choose the result's element type from a given array type or
 * from the source's runtime type, while the primitive overloads repeat the same allocate-and-copy
 * for each element type.
 */
using System;
using System.Linq;
using System.Web;
namespace com.melsabex.dotnetglue.java.util {
	public class ArrayUtil {
		public static object[] copyOf( object[] original, System.Int32  newLength ) {
			// Passing the source's runtime type keeps the element type, so a string[] input comes
			// back as a new string[]; a null source throws here.
			return copyOf(original, newLength, original.GetType());
		}
		public static object[] copyOf( object[] original, System.Int32  newLength, System.Type  newType ) {
			// The Type comparison is by reference; any other array type builds an array of its
			// element type through reflection.
			object[] a = (object)newType == (object)typeof(object[])?new object[newLength]:(object[])System.Array.CreateInstance(newType.GetElementType(), newLength);
			// Copying the shorter length truncates or pads: a length-5 source with newLength 3
			// copies 3 elements, and with newLength 8 copies 5 and leaves 3 default slots.
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		/// <summary>
		/// A negative newLength makes the array creation throw before any copying.
		/// </summary>
		public static SByte[] copyOf( SByte[] original, System.Int32  newLength ) {
			SByte[] a = new SByte[newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		public static Int16[] copyOf( Int16[] original, System.Int32  newLength ) {
			Int16[] a = new Int16[newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		public static System.Int32 [] copyOf( System.Int32 [] original, System.Int32  newLength ) {
			System.Int32 [] a = new System.Int32 [newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		public static System.Int64 [] copyOf( System.Int64 [] original, System.Int32  newLength ) {
			System.Int64 [] a = new System.Int64 [newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		public static Char[] copyOf( Char[] original, System.Int32  newLength ) {
			Char[] a = new Char[newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		public static System.Single[] copyOf( System.Single[] original, System.Int32  newLength ) {
			System.Single[] a = new System.Single[newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
		public static System.Double[] copyOf( System.Double[] original, System.Int32  newLength ) {
			System.Double[] a = new System.Double[newLength];
			System.Array.Copy(original, 0, a, 0, System.Math.Min(original.Length, newLength));
			return a;
		}
	}
}
