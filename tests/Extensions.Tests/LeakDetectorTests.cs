using System;
using System.Reflection;
using com.melsabex.introscope.agent.leakhunter;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using Xunit;

namespace Extensions.Tests
{
	/// <summary>
	/// LeakHunter's detector (default sensitivity 5): a collection whose size keeps reaching new
	/// highs, each more than 1.2 times the last, is a potential leak once it has made 6 of them,
	/// and stops being one when it stops growing; a collection that stays small never is.
	/// </summary>
	public class LeakDetectorTests
	{
		private static IPotentialLeakDetector newDetector()
		{
			IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel("LeakDetectorTests");
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			Assembly leakHunter = typeof(IPotentialLeakDetector).Assembly;
			object settings = Activator.CreateInstance(typeof(LeakHunterSettings), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new IndexedProperties(), feedback, localizer, null }, null);
			return (IPotentialLeakDetector) Activator.CreateInstance(leakHunter.GetType("com.melsabex.introscope.agent.leakhunter.NNewHighsPotentialLeakDetector"), settings);
		}

		[Fact]
		public void GrowingCollectionIsFlaggedUntilItStopsGrowingAndASmallOneNever()
		{
			IPotentialLeakDetector growing = newDetector();
			bool[] flagged = new bool[8];
			for (int i = 0; i < flagged.Length; i++)
			{
				flagged[i] = growing.IPotentialLeakDetector_hasLeak(i * 1000L, 10 << i, null);
			}
			Assert.Equal(new bool[] { false, false, false, false, false, true, true, true }, flagged);
			Assert.False(growing.IPotentialLeakDetector_hasLeak(9000L, 10 << 7, null));

			IPotentialLeakDetector small = newDetector();
			for (int i = 0; i < 20; i++)
			{
				Assert.False(small.IPotentialLeakDetector_hasLeak(i * 1000L, 3 + i % 2, null));
			}
		}
	}
}
