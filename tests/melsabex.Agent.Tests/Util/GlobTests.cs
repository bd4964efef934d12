using com.melsabex.util;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// Glob patterns (001) as the filters and matchers use them: segments in order, the ends fixed
	/// unless the pattern has a star there.
	/// </summary>
	public class GlobTests
	{
		[Fact]
		public void PatternWithoutStarMatchesOnlyTheWholeInput()
		{
			Assert.True(new Glob("abc").matches("abc"));
			Assert.False(new Glob("abc").matches("abcabc"));
			Assert.True(new Glob("a*c").matches("abcabc"));
		}
	}
}
