// Input for a run of the probe builder's command line (README): a class with a few methods,
// one of which throws. Sample.pbd names two of them; the others stay as written.
using System;
using System.Threading;

namespace Sample
{
	public class Calculator
	{
		/// <summary>Traced: the sum, after a short pause.</summary>
		public int Add(int a, int b)
		{
			int sum = a + b;
			Thread.Sleep(20);
			return sum;
		}

		/// <summary>Traced: throws on a zero divisor.</summary>
		public int Divide(int a, int b)
		{
			if (b == 0)
			{
				throw new DivideByZeroException("divisor is zero");
			}
			return a / b;
		}

		/// <summary>Not traced.</summary>
		public int Twice(int a)
		{
			return a * 2;
		}
	}

	public static class Program
	{
		/// <summary>Calls the methods once a second for the given seconds (default 1); every third
		/// division is by zero. Prints each result.</summary>
		public static int Main(string[] args)
		{
			int seconds = args.Length > 0 ? int.Parse(args[0]) : 1;
			Calculator calculator = new Calculator();
			for (int i = 0; i < seconds; i++)
			{
				try
				{
					Console.WriteLine("Add " + calculator.Add(i, 1) + ", Twice " + calculator.Twice(i) + ", Divide " + calculator.Divide(12, i % 3));
				}
				catch (DivideByZeroException e)
				{
					Console.WriteLine("Divide: " + e.Message);
				}
				Thread.Sleep(1000);
			}
			return 0;
		}
	}
}
