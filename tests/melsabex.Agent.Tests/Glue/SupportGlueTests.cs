/*
 * Checks the helper layer that carries Java behaviour over to .NET: byte and shift conversions,
 * stream reads that use Java's end-of-stream value, string helpers, disabled assertions, a latch,
 * a bounded queue, and a dynamic proxy that hands each call to a handler with boxed Java integers.
 * Each test builds its own objects. The only state kept across calls is within a single test, such
 * as the stream position in the read test or the running total held by the proxy's handler.
 */
using System;
using System.IO;
using System.Reflection;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.util;
using com.melsabex.wilyassert;
using Xunit;

namespace melsabex.Agent.Tests.Glue
{
	public class SupportGlueTests
	{
		[Fact]
		public void SupportClassKeepsJavaByteAndShiftSemantics()
		{
			// Same bits, Java's signed reading; >>> shifts in zeros, counts taken mod 32 / 64.
			Assert.Equal(new sbyte[] { -56, 127, -1 }, com.melsabex.dotnetglue.java.io.SupportClass.ToSByteArray(new byte[] { 200, 127, 255 }));
			// ToByteArray reverses the signed reading: -56 is stored as 200 because -56 + 256 =
			// 200, and -1 becomes 255.
			Assert.Equal(new byte[] { 200, 255 }, global::SupportClass.ToByteArray(new sbyte[] { -56, -1 }));
			// -1 has all 32 bits set, so an unsigned shift by 28 leaves only the low four bits,
			// 1111, which is 15.
			Assert.Equal(15, global::SupportClass.URShift(-1, 28));
			Assert.Equal(15L, global::SupportClass.URShift(-1L, 60));
			// A count of 32 reduces to 0, so the value comes back unchanged as -1 rather than as
			// 0.
			Assert.Equal(-1, global::SupportClass.URShift(-1, 32));
		}

		[Fact]
		public void ReadInputReturnsMinusOneAtEndOfStream()
		{
			sbyte[] buffer = new sbyte[4];
			Stream stream = new MemoryStream(new byte[] { 1, 2, 3 });
			// Only three bytes are available, so the read returns 3 and the fourth slot keeps its
			// initial 0.
			Assert.Equal(3, global::SupportClass.ReadInput(stream, buffer, 0, 4));
			Assert.Equal(new sbyte[] { 1, 2, 3, 0 }, buffer);
			// The stream is now exhausted, and the result is Java's -1 rather than the 0 that
			// Stream.Read gives.
			Assert.Equal(-1, global::SupportClass.ReadInput(stream, buffer, 0, 4));
			// A zero-length request returns 0, not -1, even though the stream is already at its
			// end.
			Assert.Equal(0, global::SupportClass.ReadInput(stream, buffer, 0, 0));
		}

		[Fact]
		public void StringUtilsParsingAndReplacing()
		{
			// Each part is trimmed, and the empty part between the two commas is dropped.
			Assert.Equal(new[] { "a", "b" }, StringUtils.parseAndTrimList(" a , ,b ", ","));
			// With keepEmpty the glob converter sees a leading and a trailing empty part.
			Assert.Equal(new[] { "", "a", "" }, StringUtils.parseAndTrimList("*a*", "*", true));
			Assert.Equal("x-y-z", StringUtils.replace("x{p}y{p}z", "{p}", "-"));
			Assert.Equal("a_b_c", StringUtils.replaceIllegalChars("a:b|c", new[] { ':', '|' }, '_'));
			Assert.True(StringUtils.nullHandlingEquals(null, null));
			Assert.False(StringUtils.nullHandlingEquals("a", null));
		}

		[Fact]
		public void StringGlueReplaceCopiesBackslashAndDollarAsTyped()
		{
			// The replacement is literal: the backslashes and "$1" are copied as typed, with no
			// regular-expression group substitution.
			Assert.Equal(@"C:\tmp\$1", StringGlue.replace("C:{dir}", "{dir}", @"\tmp\$1"));
		}

		[Fact]
		public void AssertionsAreOffButUnimplementedThrows()
		{
			// Start-up code calls melsabexAssert(false) in constructors: it must pass.
			Assert.False(Assertion.isEnabled());
			Assertion.melsabexAssert(false);
			Assertion.melsabexFail("never checked");
			// unimplemented still throws while assertions are off, unlike the two calls above.
			Assert.Throws<UnimplementedException>(() => Assertion.unimplemented("x"));
		}

		[Fact]
		public void LatchOpensForGoodAndBoundedQueueRefusesWhenFull()
		{
			Latch latch = new Latch();
			// The latch starts closed, so a 10 ms attempt times out and returns false.
			Assert.False(latch.attempt(10));
			latch.release();
			latch.acquire();
			// After release the latch stays open: the acquire above does not close it again, so a
			// zero-wait attempt succeeds.
			Assert.True(latch.attempt(0));

			BoundedLinkedQueue queue = new BoundedLinkedQueue(1);
			Assert.True(queue.offer("a", 0));
			// Capacity 1 is already taken, so offer waits up to 20 ms and then refuses the item.
			Assert.False(queue.offer("b", 20));
			Assert.Equal("a", queue.poll(0));
			// The single item was polled above, so a timed poll on the empty queue returns null
			// instead of throwing.
			Assert.Null(queue.poll(10));
		}

		public interface ICounter
		{
			int add(int amount);
			void reset();
		}

		private class CountingHandler : InvocationHandlerGlue
		{
			public int fTotal;

			public object invoke(object proxy, MethodInfo method, object[] args)
			{
				if (method.Name == "reset")
				{
					fTotal = 0;
					return null;
				}
				// Arguments arrive boxed as the Java integer type, so the int is read through
				// intValue. Any method other than reset is treated as add.
				fTotal += ((IntegerGlue) args[0]).intValue();
				// The result is boxed the same way, and the proxy hands it back as the int that
				// add declares: 2, then 2 + 3 = 5.
				return new IntegerGlue(fTotal);
			}
		}

		[Fact]
		public void ProxyRoutesCallsThroughJavaBoxes()
		{
			CountingHandler handler = new CountingHandler();
			// The class loader argument is null. The proxy implements ICounter and forwards each
			// call to handler.invoke.
			ICounter counter = (ICounter) ProxyGlue.newProxyInstance(null, new[] { typeof(ICounter) }, handler);
			Assert.Equal(2, counter.add(2));
			Assert.Equal(5, counter.add(3));
			counter.reset();
			Assert.Equal(0, handler.fTotal);
		}

		[Fact]
		public void NewInstanceConstructsFromTheArguments()
		{
			ConstructorInfo constructor = typeof(System.Text.StringBuilder).GetConstructor(new[] { typeof(string) });
			Assert.Equal("shop", ConstructorGlue.newInstance(constructor, new object[] { "shop" }).ToString());
		}
	}
}
