using System.Globalization;
using System.Threading;
using com.melsabex.util;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// The thread snapshots of trace-point discovery are written with JsonUtil: booleans and
	/// fractions must come out as JSON whatever the culture of the agent's thread.
	/// </summary>
	public class JsonUtilTests
	{
		[Fact]
		public void BooleansAndFractionsAreWrittenAsJsonUnderADecimalCommaCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				JsonUtil json = new JsonUtil();
				json.JsonObject();
				json.Json("fInNative", false);
				json.Json("fRatio", 0.5);
				json.JsonEnd();
				Assert.Equal("{\"fInNative\":false,\"fRatio\":0.5}", json.ToString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
