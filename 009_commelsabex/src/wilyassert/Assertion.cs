using System;

namespace com.melsabex.wilyassert
{
	/// <summary>
	/// The agent's assertions. They are off in the shipped agent (<c>kOn</c> is false): many
	/// constructors on the start-up path call <c>melsabexAssert(false)</c>, so a failed check
	/// neither throws nor logs then. With assertions on, a failed check throws
	/// <see cref="AssertionFailureException"/>. <c>unimplemented</c> always throws
	/// <see cref="UnimplementedException"/>: it marks code that must never be reached.
	/// </summary>
	public sealed class Assertion
	{
		/// <summary>
		/// Whether assertions are checked. Callers write <c>melsabexAssert(!Assertion.kOn || x)</c>
		/// so that <c>x</c> is only evaluated when they are.
		/// </summary>
		public const bool kOn = false;

		private Assertion()
		{
		}

		/// <summary>Whether assertions are checked.</summary>
		public static bool isEnabled()
		{
			return kOn;
		}

		/// <summary>Throws <see cref="AssertionFailureException"/> when checked and <paramref name="condition"/> is false.</summary>
		public static void melsabexAssert(bool condition)
		{
			if (kOn && !condition)
			{
				throw new AssertionFailureException();
			}
		}

		/// <summary>As <see cref="melsabexAssert(bool)"/>, with a message.</summary>
		public static void melsabexAssert(bool condition, string message)
		{
			if (kOn && !condition)
			{
				throw new AssertionFailureException(message);
			}
		}

		/// <summary>The older name of <see cref="melsabexAssert(bool)"/>.</summary>
		public static void wilyAssert(bool condition)
		{
			melsabexAssert(condition);
		}

		/// <summary>A point that should never be reached: fails when assertions are checked.</summary>
		public static void melsabexFail()
		{
			melsabexAssert(false);
		}

		/// <summary>The older form of <see cref="melsabexFail(string)"/>: a point that should never be reached, with a message.</summary>
		public static void melsabexAssert(string message)
		{
			melsabexAssert(false, message);
		}

		/// <summary>As <see cref="melsabexFail()"/>, with a message.</summary>
		public static void melsabexFail(string message)
		{
			melsabexAssert(false, message);
		}

		/// <summary>Code that was never written: always throws <see cref="UnimplementedException"/>.</summary>
		public static void unimplemented()
		{
			throw new UnimplementedException();
		}

		/// <summary>As <see cref="unimplemented()"/>, with a message.</summary>
		public static void unimplemented(string message)
		{
			throw new UnimplementedException(message);
		}
	}
}
