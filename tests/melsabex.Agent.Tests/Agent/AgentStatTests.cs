/*
 * The tests build agent objects directly and call them, without starting an agent. VirtualStack
 * and the correlation cache keep per-thread state, so the stack test tears its stack down before
 * and after use. The correlation test compares the cache this thread gets with the one a second
 * thread gets. The URL group and recording session tests check pure matching rules on values built
 * in place.
 */
using System.Threading;
using com.melsabex.introscope.agent.bizrecording;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util.properties;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	/// <summary>
	/// The per-transaction rules the tracers rest on: URL groups name the request metrics, the
	/// virtual stack tells a tracer where its call goes in the transaction, each thread has its
	/// own correlation cache, and recording sessions pick requests by their filters.
	/// </summary>
	public class AgentStatTests
	{
		[Fact]
		public void UrlGroupsNameAPathByTheFirstMatchingGroup()
		{
			// The keys list sets the order in which groups are tried, so "cart" must stay ahead of
			// "shop": "/shop/cart/add" also matches the "/shop" prefix and would otherwise be
			// named by the shop format.
			IndexedProperties properties = new IndexedProperties();
			properties.setProperty("introscope.agent.urlgroup.keys", "cart, shop, rest");
			properties.setProperty("introscope.agent.urlgroup.group.cart.pathprefix", "/shop/cart*");
			properties.setProperty("introscope.agent.urlgroup.group.cart.format", "Cart");
			properties.setProperty("introscope.agent.urlgroup.group.shop.pathprefix", "/shop, /store");
			properties.setProperty("introscope.agent.urlgroup.group.shop.format", "{protocol}://{host}:{port}{path_delimited:/:0:2}");
			properties.setProperty("introscope.agent.urlgroup.group.rest.pathprefix", "/api");
			URLGroupRuleContainer rules = new URLGroupRuleContainer(properties, URLGrouping.kPropertyPrefix);

			Assert.Equal("Cart", rules.getGroupName("http", "web1", 80, "/shop/cart/add", null, false));
			Assert.Equal("http://web1:8080/shop/items", rules.getGroupName("http", "web1", 8080, "/shop/items/42", null, false));
			// no format: the group is named by its key; no group: the default name
			Assert.Equal("rest", rules.getGroupName("https", "web1", 443, "/api/v1", null, false));
			Assert.Equal(URLGroupRuleContainer.kDefaultGroupName, rules.getGroupName("http", "web1", 80, "/other", null, false));
		}

		[Fact]
		public void VirtualStackPlacesCallsInTheThreadsTransaction()
		{
			// Clears whatever an earlier test left on this thread, since the first assert depends
			// on the stack being empty.
			VirtualStack.tearDown();
			InvocationData outer = new InvocationData(null, null, null, false);
			InvocationData inner = new InvocationData(null, null, null, false);

			// A push onto an empty stack returns the start-of-transaction marker, and a later push
			// returns the element beneath it (its caller).
			Assert.Same(StartTransactionStackElement.kInstance, VirtualStack.push(outer));
			Assert.Same(outer, VirtualStack.push(inner));
			Assert.Same(inner, VirtualStack.peek());
			VirtualStack.pop(inner);
			Assert.Same(outer, VirtualStack.peek());

			// once aborted, no later call of the transaction is placed, until the stack is torn down
			VirtualStack.TransactionCache cache = VirtualStack.getTransactionCache();
			// After the abort, a push returns the aborted marker instead of the previous element,
			// and popping the outer element leaves the stack empty.
			VirtualStack.abortTransaction();
			Assert.Same(AbortedStackElement.kInstance, VirtualStack.push(inner));
			VirtualStack.pop(outer);
			Assert.Null(VirtualStack.peek());
			VirtualStack.tearDown();
			// The tear down swaps in a new transaction cache, so the reference taken earlier is no
			// longer the current one and the abort flag starts false again.
			Assert.NotSame(cache, VirtualStack.getTransactionCache());
			Assert.False(VirtualStack.getTransactionCache().isTransactionAborted());
			Assert.Same(StartTransactionStackElement.kInstance, VirtualStack.push(outer));

			// a transaction that ended without a tear down does not leak into the next one
			VirtualStack.abortTransaction();
			VirtualStack.pop(outer);
			Assert.Same(StartTransactionStackElement.kInstance, VirtualStack.push(outer));
			VirtualStack.tearDown();
		}

		[Fact]
		public void CompoundBlameStackReinitializesAfterItsDelegatesOutgrewTheFirstArray()
		{
			CompoundBlameStack stack = new CompoundBlameStack(NullBlameStack.getInstance());
			// Three delegates on top of the one passed in give four in all, enough to make the
			// stack outgrow its first array before reinitialize runs.
			for (int i = 0; i < 3; i++)
			{
				stack.addDelegate(NullBlameStack.getInstance());
			}
			stack.reinitialize();
			Assert.Equal(" ", stack.ToString());
		}

		[Fact]
		public void EachThreadHasItsOwnCorrelationCacheUntilInvalidated()
		{
			SharedCrossProcessData mine = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
			Assert.Same(mine, CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache());

			SharedCrossProcessData other = null;
			// The lambda runs on the new thread, so it gets that thread's cache. The 5 second Join
			// bound keeps a hang from stalling the run.
			Thread thread = new Thread(() => other = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache());
			thread.Start();
			Assert.True(thread.Join(5000));
			Assert.NotNull(other);
			Assert.NotSame(mine, other);

			// Invalidating drops only the calling thread's cache, so the next get creates a new
			// one.
			CrossProcessCorrelationAdmin.invalidateCrossProcessDataCache();
			Assert.NotSame(mine, CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache());
		}

		[Fact]
		public void RecordingSessionMatchesClientAndLanguageFilters()
		{
			// An empty client filter and "*" for the language accept any client, even with no
			// language header (null).
			BizRecordingSession any = new BizRecordingSession(null, "s1", "", "*", 60000, null);
			Assert.True(any.matches("127.0.0.1", null));

			BizRecordingSession filtered = new BizRecordingSession(null, "s2", "127.0.*", "de", 60000, null);
			// The language filter is checked against each entry of the header. "DE;q=0.8" matches
			// "de" regardless of case and weight. "127.0.*" matches by address prefix, so
			// "localhost" fails.
			Assert.True(filtered.matches("127.0.0.1", "en-US, DE;q=0.8"));
			Assert.False(filtered.matches("localhost", "de"));
			Assert.False(filtered.matches("127.0.0.1", "en-US"));
			Assert.Null(filtered.getConnector());
		}
	}
}
