using System;
using System.IO;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.autoprobe.dynamic;
using com.melsabex.introscope.probebuilder;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using Xunit;

namespace AutoProbe.Tests
{
	/// <summary>
	/// What dynamic instrumentation finds changed between the directives it ran with and the
	/// reloaded ones (InstrumentationManager redefines the classes of what changed).
	/// </summary>
	public class SettingsDiffTests
	{
		private static readonly IModuleFeedbackChannel sFeedback = new SystemOutFeedbackChannel("test");

		/// <summary>The settings of the required directives and the given lines.</summary>
		private static DGCompilerSettings settings(params string[] lines)
		{
			string dir = Path.Combine(Path.GetTempPath(), "settingsdiff-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string pbd = Path.Combine(dir, "shop.pbd");
			File.WriteAllText(pbd, string.Join("\n", lines) + "\n");
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			ICompilerPersonality personality = NativePersonality.getNativePersonality();
			ICompilerLog log = new DGCompilerLog(new FileGlue(Path.Combine(dir, "AutoProbe.log")), "test", localizer, sFeedback);
			try
			{
				DirectivesFileList directives = new DirectivesFileList(sFeedback, log, localizer, personality);
				directives.add(new[] { pbd });
				directives.add(InternalDirectivesLoader.loadRequiredDirectives(personality));
				CompilerSettingsBuilder builder = new CompilerSettingsBuilder(sFeedback, log, localizer, personality);
				directives.applyToSettings(builder, log);
				return builder.generateSettings(log);
			}
			finally
			{
				log.ICompilerLog_close();
			}
		}

		/// <summary>
		/// The reload drops the flag cart and keeps shop as it was: the diff is made (it does not
		/// fail on the dropped flag), and shop's method tracers count as unchanged.
		/// </summary>
		[Fact]
		public void DroppedFlagLeavesTheKeptFlagUnchanged()
		{
			string[] shop = { "SetFlag: shop", "TurnOn: shop", "IdentifyClassAs: AutoProbe.Tests.Shop shop", "TraceOneMethodIfFlagged: shop Checkout BlamePointTracer \"Shop|Checkout\"" };
			string[] cart = { "SetFlag: cart", "TurnOn: cart", "IdentifyClassAs: AutoProbe.Tests.Shop cart", "TraceOneMethodIfFlagged: cart Pay BlamePointTracer \"Shop|Pay\"" };
			string[] both = new string[shop.Length + cart.Length];
			shop.CopyTo(both, 0);
			cart.CopyTo(both, shop.Length);

			SettingsDiff diff = new SettingsDiff(settings(both), settings(shop), sFeedback);
			Assert.False(diff.haveMethodLevelSettingsChangedForFlag("shop"));
		}
	}
}
