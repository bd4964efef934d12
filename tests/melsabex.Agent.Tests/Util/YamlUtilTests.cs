using System.Collections.Generic;
using System.IO;
using System.Text;
using com.melsabex.util;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The discovery configuration is read by YamlUtil as nesting events; neither a blank line
	/// between the items of a nested array nor a second key of a nested dictionary changes the
	/// nesting.
	/// </summary>
	public class YamlUtilTests
	{
		private sealed class EventRecorder : YamlUtil.YamlEventHandler
		{
			internal readonly List<string> fEvents = new List<string>();

			public void key(string key) { fEvents.Add("key " + key); }
			public void scalar(string value) { fEvents.Add("scalar " + value); }
			public void beginArray() { fEvents.Add("["); }
			public void endArray() { fEvents.Add("]"); }
			public void beginDict() { fEvents.Add("{"); }
			public void endDict() { fEvents.Add("}"); }
		}

		[Fact]
		public void BlankLineInsideANestedArrayKeepsTheNesting()
		{
			string yaml = "frontends:\n    - Shop\n    - Cart\n\n    - Till\nbackends: Sockets\n";
			EventRecorder recorder = new EventRecorder();
			new YamlUtil(recorder).parse(new MemoryStream(Encoding.UTF8.GetBytes(yaml)));
			Assert.Equal(new[] { "key frontends", "[", "scalar Shop", "scalar Cart", "scalar Till", "]", "key backends", "scalar Sockets" }, recorder.fEvents);
		}

		[Fact]
		public void SecondKeyOfANestedDictionaryStaysItsSibling()
		{
			string yaml = "Shop:\n    class: ShopController\n    method: Index\nbackends: Sockets\n";
			EventRecorder recorder = new EventRecorder();
			new YamlUtil(recorder).parse(new MemoryStream(Encoding.UTF8.GetBytes(yaml)));
			Assert.Equal(new[] { "key Shop", "{", "key class", "scalar ShopController", "key method", "scalar Index", "}", "key backends", "scalar Sockets" }, recorder.fEvents);
		}
	}
}
