/*
 * These tests check that the java.util glue types follow the Java contracts the agent relies on.
 * They cover Properties loading with defaults, HashMap null handling, cloning and entry iteration,
 * and iterator removal across ArrayList, LinkedList and HashSet. They also cover Stack order,
 * LinkedList end operations and CollectionsGlue.sort. Each test builds its own collections, so no
 * state is shared between them.
 */
using System;
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.util;
using Xunit;

namespace melsabex.Agent.Tests.Glue
{
	/// <summary>
	/// Java semantics of the java.util collection glue that the agent's code relies on.
	/// </summary>
	public class CollectionsGlueTests
	{
		[Fact]
		public void PropertiesLoadReadsJavaPropertiesSyntax()
		{
			// The text covers "#" and "!" comments, the ":" and whitespace separators,
			// continuation lines, escapes, an empty value and a trailing backslash at the end of
			// the input.
			String text =
				"# a comment\n" +
				"! another comment \\\n" +
				"   introscope.agent.name = My Agent  \n" +
				"\n" +
				"plain:value\r\n" +
				"spaced key-less\n" +
				"list=one, \\\n" +
				"     two, \\\r\n" +
				"\tthree\n" +
				"escaped\\ key\\=x=tab\\there\\nline \\u00e9\\\\\n" +
				"empty=\n" +
				"  # indented comment\n" +
				"last=end\\";
			PropertiesGlue defaults = new PropertiesGlue();
			defaults.setProperty("fallback", "fromDefaults");
			defaults.setProperty("plain", "overridden");
			PropertiesGlue properties = new PropertiesGlue(defaults);

			// The text is encoded as ISO-8859-1, the encoding Java's Properties.load(InputStream)
			// reads.
			properties.load(new MemoryStream(Encoding.GetEncoding("ISO-8859-1").GetBytes(text)));

			// Leading whitespace before the key and around "=" is dropped, but trailing spaces
			// stay in the value. The line is read as a property even though the comment before it
			// ends in a backslash, because comment lines never continue.
			Assert.Equal("My Agent  ", properties.getProperty("introscope.agent.name"));
			// A loaded key hides the same key in the defaults.
			Assert.Equal("value", properties.getProperty("plain"));
			Assert.Equal("key-less", properties.getProperty("spaced"));
			// Each continuation drops the leading spaces or tab of the next line, whether the line
			// ended in "\n" or "\r\n".
			Assert.Equal("one, two, three", properties.getProperty("list"));
			Assert.Equal("tab\there\nline \u00e9\\", properties.getProperty("escaped key=x"));
			Assert.Equal("", properties.getProperty("empty"));
			// A backslash at the very end of the input is dropped.
			Assert.Equal("end", properties.getProperty("last"));
			Assert.Null(properties.getProperty("# a comment"));
			// The seven keys are introscope.agent.name, plain, spaced, list, "escaped key=x",
			// empty and last.
			Assert.Equal(7, properties.size());
			// The defaults are consulted only when the loaded table lacks the key.
			Assert.Equal("fromDefaults", properties.getProperty("fallback"));
			Assert.Equal("dflt", properties.getProperty("missing", "dflt"));

			int names = 0;
			EnumerationGlue e = properties.propertyNames();
			while (e.hasMoreElements())
			{
				e.nextElement();
				names++;
			}
			// the 7 loaded keys and "fallback"; "plain" counted once
			Assert.Equal(8, names);
		}

		[Fact]
		public void HashMapPutGetRemoveFollowJava()
		{
			HashMapGlue map = new HashMapGlue();
			Assert.Null(map.put("a", 1));
			Assert.Equal(1, map.put("a", 2));
			// A null key and a null value are both accepted, as Java's HashMap allows.
			Assert.Null(map.put(null, "nullKey"));
			Assert.Null(map.put("b", null));
			Assert.Equal(2, map.getValue("a"));
			Assert.Equal("nullKey", map.getValue(null));
			Assert.Null(map.getValue("absent"));
			Assert.True(map.containsKey("b"));
			Assert.Equal(3, map.size());
			Assert.Equal("nullKey", map.remove(null));
			Assert.Null(map.remove("absent"));

			// The clone is a separate map, so changing it leaves the source untouched.
			HashMapGlue copy = (HashMapGlue) map.Clone();
			copy.put("a", 99);
			Assert.Equal(2, map.getValue("a"));
			Assert.Equal(map, new HashMapGlue(map));

			// entrySet iteration sees every mapping; setValue writes through; remove removes
			IteratorGlue it = map.entrySet().iterator();
			int seen = 0;
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				seen++;
				if ("a".Equals(entry.getKey()))
				{
					entry.setValue(3);
				}
				else
				{
					it.remove();
				}
			}
			// Only "a" and "b" remain after the null key's removal, so exactly two entries are
			// visited.
			Assert.Equal(2, seen);
			Assert.Equal(1, map.size());
			Assert.Equal(3, map.getValue("a"));
			Assert.False(map.containsKey("b"));
			map.keySet().remove("a");
			Assert.True(map.isEmpty());
		}

		[Fact]
		public void IteratorRemoveRemovesFromTheCollection()
		{
			ArrayListGlue list = new ArrayListGlue();
			LinkedListGlue linked = new LinkedListGlue();
			HashSetGlue set = new HashSetGlue();
			for (int i = 0; i < 5; i++)
			{
				list.add(i);
				linked.add(i);
				set.add(i);
			}
			foreach (CollectionGlue c in new CollectionGlue[] { list, linked, set })
			{
				IteratorGlue it = c.iterator();
				while (it.hasNext())
				{
					// The even values 0, 2 and 4 are removed, leaving 1 and 3.
					if ((int) it.next() % 2 == 0)
					{
						it.remove();
					}
				}
				Assert.Equal(2, c.size());
				Assert.True(c.contains(1) && c.contains(3) && !c.contains(0) && !c.contains(4));
				// Calling remove before next has no current element, so it throws, where Java
				// would throw IllegalStateException.
				Assert.Throws<InvalidOperationException>(() => { IteratorGlue again = c.iterator(); again.remove(); });
			}
			Assert.Equal(new Object[] { 1, 3 }, list.toArray());
			Assert.Equal(new Object[] { 1, 3 }, linked.toArray());
		}

		[Fact]
		public void StackIsLastInFirstOutAndLinkedListKeepsOrder()
		{
			StackGlue stack = new StackGlue();
			stack.push("a");
			stack.push("b");
			stack.push("c");
			Assert.Equal("c", stack.peek());
			Assert.Equal("c", stack.pop());
			Assert.Equal("b", stack.pop());
			Assert.False(stack.empty());
			Assert.Equal("a", stack.pop());
			Assert.True(stack.empty());
			// Popping an empty stack throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => stack.pop());

			LinkedListGlue queue = new LinkedListGlue();
			queue.add("x");
			queue.addLast("y");
			// Inserting at index 0 puts "w" at the head, so the order becomes w, x, y.
			queue.add(0, "w");
			Assert.Equal("w", queue.removeFirst());
			Assert.Equal("y", queue.removeLast());
			Assert.Equal("x", queue.getValue(0));

			ListGlue sorted = new LinkedListGlue();
			sorted.add("b");
			sorted.add("c");
			sorted.add("a");
			// The sort uses the strings' natural order.
			CollectionsGlue.sort(sorted);
			Assert.Equal(new Object[] { "a", "b", "c" }, sorted.toArray());
		}
	}
}
