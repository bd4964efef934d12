using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.autoprobe.dotnet.metadata;
using com.melsabex.introscope.probebuilder;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using Xunit;

namespace ProbeBuilder.Tests.Compiler
{
	/// <summary>The class the directives below are aimed at.</summary>
	public class SampleShop
	{
		public static void Checkout() { }
		public static void Browse() { }
		public static void Refund() { }
	}

	/// <summary>
	/// The diagnos compiler's directives: a .pbd text is parsed into directives, the directives
	/// build the compiler settings, and the settings decide which methods are traced or skipped.
	/// </summary>
	public class DirectivesTests
	{
		private const string kShop = "ProbeBuilder.Tests.Compiler.SampleShop";

		private static readonly string kDirectives =
			"# sample\n" +
			"TraceOneMethodOfClass: " + kShop + " Checkout BlamePointTracer \"Shop|Checkout\"\n" +
			"TraceAllMethodsOfClass: " + kShop + " BlamePointTracer \"Shop|All\"\n" +
			"SkipMethodForClass: " + kShop + " Refund\n" +
			"SkipPackagePrefix: System.Internal\n";

		private static ICompilerPersonality personality()
		{
			return NativePersonality.getNativePersonality();
		}

		private static DirectivesFile load(string name, string text)
		{
			return new DirectivesFile(personality(), name, true, new MemoryStream(Encoding.UTF8.GetBytes(text)));
		}

		private static DGCompilerSettings build(DirectivesFile file)
		{
			ICompilerLog log = new NullCompilerLog();
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			CompilerSettingsBuilder builder = new CompilerSettingsBuilder(new SystemOutFeedbackChannel("test"), log, localizer, personality());
			builder.applySettings(file, log);
			// as the agent and the probe builder do: the required directives (tracer class
			// mappings, the trace class) embedded in melsabex.Agent come after the user's
			builder.applySettings(InternalDirectivesLoader.loadRequiredDirectives(personality()), log);
			return builder.generateSettings(log);
		}

		private static IModeledMethod method(string name)
		{
			return ReflectedModeledMethod.getModeledMethod(typeof(SampleShop).GetMethod(name));
		}

		[Fact]
		public void DirectiveFileIsParsedIntoItsSettings()
		{
			DirectivesFile file = load("sample.pbd", kDirectives);
			int count = 0;
			for (IteratorGlue it = file.getDirectives(); it.hasNext(); it.next())
			{
				count++;
			}
			// the comment line gives no directive
			Assert.Equal(4, count);

			DGCompilerSettings settings = build(file);
			Assert.Equal(2, settings.getTracersCount());
			IteratorGlue tracers = settings.getTracersIterator();
			MethodTracer first = (MethodTracer) tracers.next();
			Assert.Equal("BlamePointTracer", first.getTracerName().ToString());
			Assert.Equal("name=Shop|Checkout", first.getTracerParameters());
			Assert.Equal("com.melsabex.introscope.agent.trace.BlamePointTracer", first.getTracerClass().getContainerAndPackageAndNameString().Replace('/', '.'));
			Assert.True(settings.getFilter().shouldSkip("System.Internal.Anything"));
			Assert.False(settings.getFilter().shouldSkip("System.Text.StringBuilder"));
		}

		[Fact]
		public void BadKeywordIsReportedWithItsLineNumber()
		{
			string text =
				"TraceOneMethodOfClass: " + kShop + " Checkout BlamePointTracer \"Shop|Checkout\"\n" +
				"\n" +
				"TraceOneMethodOfKlass: " + kShop + " Browse BlamePointTracer \"Shop|Browse\"\n" +
				"TraceOneMethodOfClass: " + kShop + " Refund BlamePointTracer \"Shop|Refund\"\n";
			DGParserException e = Assert.Throws<DGParserException>(() => load("bad.pbd", text));
			Assert.StartsWith("(bad.pbd:3)", e.getInternalMessage());
			Assert.Contains("Unknown directive: TraceOneMethodOfKlass:", ((DGParserException) e.InnerException).getInternalMessage());

			// The error rejects the file it is in (the agent and the probe builder then refuse to
			// run on it); the same lines with the keyword mended give all their tracers.
			DirectivesFile mended = load("mended.pbd", text.Replace("TraceOneMethodOfKlass", "TraceOneMethodOfClass"));
			Assert.Equal(3, build(mended).getTracersCount());
		}

		/// <summary>
		/// The directives files the agent ships, read together in the order of the shipped
		/// profile's introscope.autoprobe.directivesFile, as AutoProbe reads them: each tracer's
		/// parameters pass the validator its mapping names (one that fails makes AutoProbe refuse
		/// to run at all).
		/// </summary>
		internal static string thisFolder([CallerFilePath] string path = null)
		{
			return Path.GetDirectoryName(path);
		}

		[Fact]
		public void ShippedDirectivesPassTheirValidators()
		{
			string build = Path.Combine(thisFolder(), "..", "..", "..", "build");
			string home = Path.Combine(build, "driverapp", "home");
			string list = null;
			foreach (string line in File.ReadAllLines(Path.Combine(home, "IntroscopeAgent.profile")))
			{
				if (line.StartsWith("introscope.autoprobe.directivesFile="))
				{
					list = line.Substring(line.IndexOf('=') + 1);
				}
			}
			ICompilerLog log = new NullCompilerLog();
			CompilerSettingsBuilder builder = new CompilerSettingsBuilder(new SystemOutFeedbackChannel("test"), log, StringLocalizerHandle.getStringLocalizer(), personality());
			string[] names = list.Split(',');
			foreach (string name in names)
			{
				string file = Path.Combine(home, name);
				if (!File.Exists(file))
				{
					file = Path.Combine(build, Path.GetFileNameWithoutExtension(name), name);
				}
				builder.applySettings(new DirectivesFile(personality(), file), log);
			}
			builder.applySettings(InternalDirectivesLoader.loadRequiredDirectives(personality()), log);
			Assert.True(names.Length > 10);
			Assert.True(builder.generateSettings(log).getTracersCount() > 50);
		}

		[Fact]
		public void MethodIsMatchedOrSkipped()
		{
			DGCompilerSettings settings = build(load("sample.pbd", kDirectives));
			ICompilerLog log = new NullCompilerLog();
			IModeledClass shop = ReflectedModeledClass.getModeledClass(typeof(SampleShop));

			// Checkout: named by the first tracer, and not skipped
			Assert.True(settings.hasTracers(log, shop, method("Checkout")));
			Assert.False(settings.getFilter().shouldSkip(shop, method("Checkout")));
			// Refund: the class's tracers would take it, but SkipMethodForClass keeps it out
			Assert.True(settings.getFilter().shouldSkip(shop, method("Refund")));
			// a class that no directive names is not traced
			Assert.False(settings.hasTracers(log, ReflectedModeledClass.getModeledClass(typeof(DirectivesTests)), null));
		}
	}
}
