/*
 * Static numeric helpers: the extremes of a double array or of two ints, rounding a double to a
 * number of significant figures toward positive or negative infinity, rounding to decimal places,
 * a Euclidean greatest common divisor and an integer power by repeated squaring.
 */
using System;

namespace com.melsabex.util {

	public class MelsabexMath
	{
		private static readonly double kNaturalLogOfTen = Math.Log(10);
		
		public static double max(double[] values)
		{
			// Starting at negative infinity lets any element replace it, so an empty array returns
			// negative infinity.
			double max = double.NegativeInfinity;
			for (int i = 0; i < values.Length; i++)
			{
				max = (values[i] > max) ? values[i] : max;
			}
			return max;
		}
		
		public static double min(double[] values)
		{
			// Mirrors max, so an empty array returns positive infinity.
			double min = double.PositiveInfinity;
			for (int i = 0; i < values.Length; i++)
			{
				min = (values[i] < min) ? values[i] : min;
			}
			return min;
		}
		
		public static double roundUp(double Renamed_value, int sigFigs)
		{
			return round(Renamed_value, sigFigs, true);
		}
		
		public static double roundDown(double Renamed_value, int sigFigs)
		{
			return round(Renamed_value, sigFigs, false);
		}
		
		public static double round(double Renamed_value, int sigFigs, bool up)
		{
			if (Renamed_value == 0)
				return 0;
			
			
			// The exponent puts the last kept digit in the ones place: for 1234.5 with two
			// figures, floor(3.09) - 2 + 1 = 2, so 12.345 becomes 13 up or 12 down, giving 1300 or
			// 1200.
			int exponent = (int)Math.Floor(log10(Math.Abs(Renamed_value))) - sigFigs + 1;
			
			double divisor = Math.Pow(10, exponent);
			
			double Renamed_result = Renamed_value / divisor;
			if (up)
			{
				Renamed_result = (int)Math.Ceiling(Renamed_result);
			}
			else
			{
				Renamed_result = (int)Math.Floor(Renamed_result);
			}
			
			return Renamed_result * divisor;
		}
		
		public static double log10(double Renamed_value)
		{
			return (Math.Log(Renamed_value) / kNaturalLogOfTen);
		}
		
		public static double roundToDecimal(double Renamed_value, int decimalPoints)
		{
			double powerOfTen = Math.Pow(10, decimalPoints);
			// When scaling would reach the long range, the value is rounded to a whole number
			// instead; otherwise 3.14159 at two places becomes 314.159, then 314, then 3.14.
			if (Renamed_value*powerOfTen >= Int64.MaxValue)
				powerOfTen = 1;
			
			Renamed_value *= powerOfTen;
			Renamed_value = (System.Int64) Math.Round(Renamed_value);
			return Renamed_value/powerOfTen;
		}
		
		public static int min(int int1, int int2)
		{
			return (int1 < int2) ? int1 : int2;
		}
		
		public static int max(int int1, int int2)
		{
			return (int1 > int2) ? int1 : int2;
		}
		
		public static int gcd(int a, int b)
		{
			// The larger argument goes first; gcd(12, 18) runs euclidGCD(18, 12), then (12, 6),
			// and returns 6.
			return (a > b) ? euclidGCD(a, b) : euclidGCD(b, a);
		}
		
		private static int euclidGCD(int a, int b) 
		{
			if (b == 0) return a;
			int r = a % b;
			return (r == 0) ? b : euclidGCD(b, r);
		}
		
		/// <summary>
		/// overflow calculate of base^power, unsafe
		/// </summary>
		/// <param name="power">power must be non-negative</param>
		public static int overflowExp(int base_Renamed, int power) 
		{
			int res = 1;
			while (power != 0) 
			{
				// Multiplies in the current square for each set bit of power: 3^5 takes 3, skips
				// 9, then takes 81, giving 243.
				res *= ((power & 1) == 1) ? base_Renamed : 1;
				base_Renamed *= base_Renamed;
				power /= 2;
			}
			
			return res;
		}
	}
}
