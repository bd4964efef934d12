using System.Threading;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.adt;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The agent's reporting and command queues are BlockingQueues: first in, first out, items
	/// over the limit refused (so a stalled connection cannot fill memory), and a timed dequeue
	/// that gives up.
	/// </summary>
	public class AdtTests
	{
		private sealed class SameValueProvider : LazyMap.ILazyMapProvider
		{
			public void warn(string string_Renamed)
			{
			}

			public SetGlue getKeySet()
			{
				SetGlue keys = new HashSetGlue();
				keys.add("a");
				keys.add("b");
				return keys;
			}

			public object get_Renamed(object key)
			{
				return "same";
			}
		}

		[Fact]
		public void BlockingQueueKeepsOrderRefusesOverLimitAndTimesOut()
		{
			BlockingQueue queue = new BlockingQueue("test queue", null);
			queue.setLimit(2);
			Assert.True(queue.enqueue("first"));
			Assert.True(queue.enqueue("second"));
			Assert.False(queue.enqueue("third"));
			Assert.Equal(2, queue.size());

			Assert.Equal("first", queue.dequeue());
			Assert.Equal("second", queue.dequeue(1000));
			Assert.Throws<DequeueTimedOutException>(() => queue.dequeue(100));

			// A dequeuer blocked on the empty queue gets the item enqueued later.
			object taken = null;
			Thread consumer = new Thread(() => taken = queue.dequeue());
			consumer.Start();
			Thread.Sleep(50);
			Assert.True(queue.enqueue("late"));
			Assert.True(consumer.Join(5000));
			Assert.Equal("late", taken);
		}

		[Fact]
		public void LazyMapValuesHoldOneValuePerKey()
		{
			LazyMap map = new LazyMap(new SameValueProvider());
			Assert.Equal(new object[] { "same", "same" }, map.values().toArray());
		}
	}
}
