using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.install;
using com.melsabex.introscope.probebuilder;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.validate;
using Microsoft.CSharp;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace ProbeBuilder.Tests.Compiler
{
	/// <summary>
	/// The offline path of the probe builder: directives and an assembly go through the PERWAPI
	/// personality's batch compiler (as ProbeBuilder.exe runs it), and the traced method of the
	/// written assembly must still return its own result and throw its own exception.
	/// </summary>
	public class BatchCompilerTests
	{
		/// <summary>Sample.Calc.Scale(int x) { int r = x * 3; if (x &lt; 0) throw new ArgumentException("negative"); return r; }
		/// (a local of its own, so the tracer's local must not take its index).</summary>
		private static string MakeSample(string dir, string name)
		{
			AssemblyDefinition asm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition(name, new Version(1, 0, 0, 0)), name + ".dll", new ModuleParameters { Kind = ModuleKind.Dll, Runtime = TargetRuntime.Net_4_0 });
			ModuleDefinition module = asm.MainModule;
			TypeDefinition calc = new TypeDefinition("Sample", "Calc", Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Class, module.TypeSystem.Object);
			module.Types.Add(calc);
			MethodDefinition scale = new MethodDefinition("Scale", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.TypeSystem.Int32);
			scale.Parameters.Add(new ParameterDefinition("x", Mono.Cecil.ParameterAttributes.None, module.TypeSystem.Int32));
			scale.Body.Variables.Add(new VariableDefinition(module.TypeSystem.Int32));
			calc.Methods.Add(scale);
			ILProcessor il = scale.Body.GetILProcessor();
			Instruction result = il.Create(OpCodes.Ldloc_0);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldc_I4_3);
			il.Emit(OpCodes.Mul);
			il.Emit(OpCodes.Stloc_0);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldc_I4_0);
			il.Emit(OpCodes.Bge_S, result);
			il.Emit(OpCodes.Ldstr, "negative");
			il.Emit(OpCodes.Newobj, module.ImportReference(typeof(ArgumentException).GetConstructor(new[] { typeof(string) })));
			il.Emit(OpCodes.Throw);
			il.Append(result);
			il.Emit(OpCodes.Ret);
			string path = Path.Combine(dir, name + ".dll");
			asm.Write(path);
			return path;
		}

		/// <summary>What ProbeBuilderCommandLine does with SourceAssembly, InstrumentedDestAssembly,
		/// UserDirectivesFile and LogLocation.</summary>
		private static ISummaryInfo Compile(string source, string destination, string pbd, string logFile)
		{
			IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel("test");
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			CompilerEnvironment env = new CompilerEnvironment(localizer);
			env.setProperty(CompilerEnvironment.kSourceAssemblyKey, source);
			env.setProperty(CompilerEnvironment.kInstrumentedDestAssemblyKey, destination);
			env.setProperty(CompilerEnvironment.kLogLocationKey, logFile);
			env.setUserDirectivesFiles(new[] { pbd });
			env.IValidatable_validate();
			ICompilerPersonality personality = NativePersonality.getNativePersonality();
			ICompilerLog log = new DGCompilerLog(env.getLogFilePath(), "test", localizer, feedback);
			try
			{
				DirectivesFileList directives = new DirectivesFileList(feedback, log, localizer, personality);
				directives.add(env.getUserDirectivesFiles());
				directives.add(InternalDirectivesLoader.loadRequiredDirectives(personality));
				CompilerSettingsBuilder settingsBuilder = new CompilerSettingsBuilder(feedback, log, localizer, personality);
				directives.applyToSettings(settingsBuilder, log);
				DGCompilerSettings settings = settingsBuilder.generateSettings(log);
				personality.newBatchCompiler(env, settings, new DGFileSettings(env.getCopyItems()), null, log, feedback, localizer).compileAll();
				return log.ICompilerLog_getSummaryInfo();
			}
			finally
			{
				log.ICompilerLog_close();
			}
		}

		/// <summary>
		/// The sample instrumented in a new folder (dir) with Calc.Scale traced by a blame point;
		/// returns the written assembly's path.
		/// </summary>
		private static string CompileScaleSample(out string dir)
		{
			dir = Path.Combine(Path.GetTempPath(), "pb-batch-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string name = "Sample" + Guid.NewGuid().ToString("N");
			string pbd = Path.Combine(dir, "sample.pbd");
			File.WriteAllText(pbd, "TraceOneMethodOfClass: Sample.Calc Scale BlamePointTracer \"Sample|Scale\"\n");
			string destination = Path.Combine(dir, "out", name + ".dll");
			Compile(MakeSample(dir, name), destination, pbd, Path.Combine(dir, "ProbeBuilder.log"));
			return destination;
		}

		[Fact]
		public void TracedMethodKeepsItsResultAndItsException()
		{
			string dir;
			string destination = CompileScaleSample(out dir);

			// the instrumented method calls the agent: start it from a profile of its own
			string profile = Path.Combine(dir, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
			File.WriteAllText(profile, "introscope.agent.agentName=BatchCompilerTests\n");
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("BatchCompilerTests");

			MethodDefinition written = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(destination))).GetType("Sample.Calc").Methods[0];
			Assert.Contains(written.Body.Instructions, i => i.Operand is MethodReference && ((MethodReference) i.Operand).Name == "ProbeBuilderEntryPoint_loadTracer");
			MethodInfo scale = Assembly.Load(File.ReadAllBytes(destination)).GetType("Sample.Calc").GetMethod("Scale");
			Assert.Equal(21, scale.Invoke(null, new object[] { 7 }));
			TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => scale.Invoke(null, new object[] { -1 }));
			Assert.Equal("negative", Assert.IsType<ArgumentException>(thrown.InnerException).Message);
		}

		/// <summary>
		/// Sample.Grid.Count(object[,] cells) { return cells.Length; }, its parameter typed as C#
		/// writes it (each dimension with lower bound 0, "System.Object[0...,0...]" to Cecil): the
		/// assembly is written with the method traced, and the method still counts the cells.
		/// </summary>
		[Fact]
		public void MethodTakingATwoDimensionalArrayIsInstrumented()
		{
			TypeDefinition grid = NewSampleType("Grid");
			ModuleDefinition module = grid.Module;
			Mono.Cecil.ArrayType cells = new Mono.Cecil.ArrayType(module.TypeSystem.Object, 2);
			cells.Dimensions[0] = new ArrayDimension(0, null);
			cells.Dimensions[1] = new ArrayDimension(0, null);
			MethodDefinition count = new MethodDefinition("Count", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.TypeSystem.Int32);
			count.Parameters.Add(new ParameterDefinition("cells", Mono.Cecil.ParameterAttributes.None, cells));
			grid.Methods.Add(count);
			ILProcessor il = count.Body.GetILProcessor();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Callvirt, module.ImportReference(typeof(Array).GetProperty("Length").GetGetMethod()));
			il.Emit(OpCodes.Ret);

			MethodInfo traced = InstrumentAndStartAgent(grid, "TraceOneMethodOfClass: Sample.Grid Count BlamePointTracer \"Sample|Grid\"", "ProbeBuilderEntryPoint_loadTracer");
			Assert.Equal(6, traced.Invoke(null, new object[] { new object[2, 3] }));
		}

		/// <summary>
		/// Sample.Pairs.Make(int k) { return new KeyValuePair&lt;int, int&gt;(k, k * 2); }, traced with its
		/// parameters: a generic value type return is not handed to the tracer (it is no object), so
		/// the written method runs and still returns its pair.
		/// </summary>
		[Fact]
		public void MethodTracedWithParametersReturningAGenericValueTypeRuns()
		{
			TypeDefinition pairs = NewSampleType("Pairs");
			ModuleDefinition module = pairs.Module;
			MethodDefinition make = new MethodDefinition("Make", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.ImportReference(typeof(KeyValuePair<int, int>)));
			make.Parameters.Add(new ParameterDefinition("k", Mono.Cecil.ParameterAttributes.None, module.TypeSystem.Int32));
			pairs.Methods.Add(make);
			ILProcessor il = make.Body.GetILProcessor();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldc_I4_2);
			il.Emit(OpCodes.Mul);
			il.Emit(OpCodes.Newobj, module.ImportReference(typeof(KeyValuePair<int, int>).GetConstructor(new[] { typeof(int), typeof(int) })));
			il.Emit(OpCodes.Ret);

			MethodInfo traced = InstrumentAndStartAgent(pairs, "TraceOneMethodWithParametersOfClass: Sample.Pairs Make BlamePointTracer \"Sample|Pairs\"", "ProbeBuilderEntryPoint_loadParameterizedTracer");
			Assert.Equal(new KeyValuePair<int, int>(7, 14), traced.Invoke(null, new object[] { 7 }));
		}

		/// <summary>
		/// Sample.Relay.Call(int x) { return Fail(x); }, Fail throwing: the traced Call's handler
		/// rethrows what it caught, so the exception still names Fail, where it was thrown.
		/// </summary>
		[Fact]
		public void TracedMethodRethrowsWithTheOriginalStackTrace()
		{
			TypeDefinition relay = NewSampleType("Relay");
			ModuleDefinition module = relay.Module;
			MethodDefinition call = new MethodDefinition("Call", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.TypeSystem.Int32);
			call.Parameters.Add(new ParameterDefinition("x", Mono.Cecil.ParameterAttributes.None, module.TypeSystem.Int32));
			MethodDefinition fail = new MethodDefinition("Fail", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.TypeSystem.Int32);
			fail.ImplAttributes = Mono.Cecil.MethodImplAttributes.NoInlining;
			fail.Parameters.Add(new ParameterDefinition("x", Mono.Cecil.ParameterAttributes.None, module.TypeSystem.Int32));
			relay.Methods.Add(call);
			relay.Methods.Add(fail);
			ILProcessor il = call.Body.GetILProcessor();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Call, fail);
			il.Emit(OpCodes.Ret);
			il = fail.Body.GetILProcessor();
			il.Emit(OpCodes.Ldstr, "fail");
			il.Emit(OpCodes.Newobj, module.ImportReference(typeof(InvalidOperationException).GetConstructor(new[] { typeof(string) })));
			il.Emit(OpCodes.Throw);

			MethodInfo traced = InstrumentAndStartAgent(relay, "TraceOneMethodOfClass: Sample.Relay Call BlamePointTracer \"Sample|Relay\"", "ProbeBuilderEntryPoint_loadTracer");
			TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => traced.Invoke(null, new object[] { 1 }));
			Assert.Contains("Fail", Assert.IsType<InvalidOperationException>(thrown.InnerException).StackTrace);
		}

		/// <summary>
		/// Sample.Holder.Keep(int x) { sCount = x; return sCount; }, with the assignments to fields
		/// of every class noticed (as LeakHunter.pbd asks): the int is handed to the noticer boxed,
		/// and the written method runs and keeps what it stored.
		/// </summary>
		[Fact]
		public void AssignmentToAnIntFieldIsNoticed()
		{
			TypeDefinition holder = NewSampleType("Holder");
			ModuleDefinition module = holder.Module;
			MethodDefinition keep = new MethodDefinition("Keep", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.TypeSystem.Int32);
			keep.Parameters.Add(new ParameterDefinition("x", Mono.Cecil.ParameterAttributes.None, module.TypeSystem.Int32));
			holder.Methods.Add(keep);
			FieldDefinition count = new FieldDefinition("sCount", Mono.Cecil.FieldAttributes.Public | Mono.Cecil.FieldAttributes.Static, module.TypeSystem.Int32);
			holder.Fields.Add(count);
			ILProcessor il = keep.Body.GetILProcessor();
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Stsfld, count);
			il.Emit(OpCodes.Ldsfld, count);
			il.Emit(OpCodes.Ret);

			MethodInfo noticed = InstrumentAndStartAgent(holder, "SetFlag: Held\nIdentifyAllClassesAs: Held\nTurnOn: Held\nNoticeFieldAssignmentIfFlagged: Held Sample.Noticer", "ProbeBuilderEntryPoint_noticeEvent");
			Assert.Equal(9, noticed.Invoke(null, new object[] { 9 }));
		}

		/// <summary>A public class Sample.&lt;name&gt; alone in an assembly of its own.</summary>
		private static TypeDefinition NewSampleType(string name)
		{
			string assemblyName = name + Guid.NewGuid().ToString("N");
			AssemblyDefinition asm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition(assemblyName, new Version(1, 0, 0, 0)), assemblyName + ".dll", ModuleKind.Dll);
			TypeDefinition type = new TypeDefinition("Sample", name, Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Class, asm.MainModule.TypeSystem.Object);
			asm.MainModule.Types.Add(type);
			return type;
		}

		/// <summary>
		/// Writes the type's assembly, instruments it with the one directive, starts the agent from
		/// a profile of its own, and checks that the type's first method calls the entry point;
		/// returns that method, loaded from the written assembly.
		/// </summary>
		private static MethodInfo InstrumentAndStartAgent(TypeDefinition type, string directive, string entryPoint)
		{
			AssemblyDefinition asm = type.Module.Assembly;
			string typeName = type.FullName;
			string dir = Path.Combine(Path.GetTempPath(), "pb-" + asm.Name.Name);
			Directory.CreateDirectory(dir);
			string source = Path.Combine(dir, asm.Name.Name + ".dll");
			asm.Write(source);
			string pbd = Path.Combine(dir, "directive.pbd");
			File.WriteAllText(pbd, directive + "\n");
			string destination = Path.Combine(dir, "out", asm.Name.Name + ".dll");
			Compile(source, destination, pbd, Path.Combine(dir, "ProbeBuilder.log"));

			string profile = Path.Combine(dir, KIntroscopeConfigConstants.kDefaultAgentProfileFileName);
			File.WriteAllText(profile, "introscope.agent.agentName=BatchCompilerTests\n");
			SystemGlue.setProperty(KIntroscopeConfigConstants.kAgentProfilePathKey.ToLower(), profile);
			AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("BatchCompilerTests");

			MethodDefinition written = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(destination))).GetType(typeName).Methods[0];
			Assert.True(CallsEntryPoint(written, entryPoint));
			return Assembly.Load(File.ReadAllBytes(destination)).GetType(typeName).GetMethod(written.Name);
		}

		/// <summary>Whether the written method's body calls the agent's entry point of that name.</summary>
		private static bool CallsEntryPoint(MethodDefinition method, string entryPoint)
		{
			return method.HasBody && method.Body.Instructions.Any(i => i.Operand is MethodReference && ((MethodReference) i.Operand).Name == entryPoint);
		}

		/// <summary>
		/// The probe builder marks each class it instruments with the agent's marker attribute: the
		/// written class's attributes load (as MVC reads a controller's), the marker among them.
		/// </summary>
		[Fact]
		public void InstrumentedClassAttributesLoadWithTheMarker()
		{
			string destination = CompileScaleSample(out _);

			object[] attributes = Assembly.Load(File.ReadAllBytes(destination)).GetType("Sample.Calc").GetCustomAttributes(false);
			Assert.Contains(attributes, a => a is com.melsabex.introscope.agent.runtime.dotnet.MelsabexAttribute);
		}

		/// <summary>
		/// Each class of the assembly counts once in the summary, and each changed class once as
		/// modified: four classes (and the module's own type), three traced, one skipped. Each
		/// method of a class that is not skipped counts once as analyzed.
		/// </summary>
		[Fact]
		public void SummaryCountsEveryClass()
		{
			string dir = Path.Combine(Path.GetTempPath(), "pb-count-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string name = "Shop" + Guid.NewGuid().ToString("N");
			AssemblyDefinition asm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition(name, new Version(1, 0, 0, 0)), name + ".dll", ModuleKind.Dll);
			string pbd = "SkipClass: Shop.D\n";
			foreach (string className in new[] { "A", "B", "C", "D" })
			{
				TypeDefinition type = new TypeDefinition("Shop", className, Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Class, asm.MainModule.TypeSystem.Object);
				MethodDefinition get = new MethodDefinition("Get", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, asm.MainModule.TypeSystem.Int32);
				get.Body.GetILProcessor().Emit(OpCodes.Ldc_I4_1);
				get.Body.GetILProcessor().Emit(OpCodes.Ret);
				type.Methods.Add(get);
				asm.MainModule.Types.Add(type);
				pbd += "TraceOneMethodOfClass: Shop." + className + " Get BlamePointTracer \"Shop|" + className + "\"\n";
			}
			string source = Path.Combine(dir, name + ".dll");
			asm.Write(source);
			File.WriteAllText(Path.Combine(dir, "shop.pbd"), pbd);

			int analyzedBefore = ClassSettingsApplier.getTotalNumberOfAnalyzedMethods();
			ISummaryInfo summary = Compile(source, Path.Combine(dir, "out", name + ".dll"), Path.Combine(dir, "shop.pbd"), Path.Combine(dir, "ProbeBuilder.log"));
			Assert.Equal(5, summary.ISummaryInfo_getNumClasses());
			Assert.Equal(3, summary.ISummaryInfo_getNumModifiedClasses());
			Assert.Equal(1, summary.ISummaryInfo_getNumSkippedClasses());
			Assert.Equal(3, ClassSettingsApplier.getTotalNumberOfAnalyzedMethods() - analyzedBefore);
		}

		/// <summary>
		/// An MVC controller compiled by the C# compiler, each action with a lambda (one that uses this,
		/// one static), instrumented with the shipped melsabex.MVC.pbd: the actions call the agent, the
		/// methods the compiler made of the lambdas do not.
		/// </summary>
		[Fact]
		public void ControllerActionsAreTracedAndNotTheirLambdas()
		{
			string dir = Path.Combine(Path.GetTempPath(), "pb-mvc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			CompilerParameters parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Web.dll", "System.Web.Mvc.dll" }, Path.Combine(dir, "Shop.dll"));
			CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
				"using System.Linq; using System.Web.Mvc; namespace Shop { public class CartController : Controller { int[] fItems = { 3, 1 };"
				+ " public ActionResult Index() { System.Func<ActionResult> body = () => Content(\"cart \" + fItems.Length); return body(); }"
				+ " public ActionResult Names() { return Content(string.Join(\",\", fItems.Select(i => \"n\" + i))); } } }");
			Assert.Empty(compiled.Errors);
			string destination = Path.Combine(dir, "out", "Shop.dll");
			Compile(parameters.OutputAssembly, destination, Path.Combine(DirectivesTests.thisFolder(), "..", "..", "..", "build", "melsabex.MVC", "melsabex.MVC.pbd"), Path.Combine(dir, "ProbeBuilder.log"));

			TypeDefinition controller = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(destination))).GetType("Shop.CartController");
			Assert.Equal(2, controller.Methods.Count(m => m.Name.StartsWith("<")));
			IEnumerable<string> traced = controller.Methods.Where(m => CallsEntryPoint(m, "ProbeBuilderEntryPoint_loadParameterizedTracer")).Select(m => m.Name);
			Assert.Equal(new[] { "Index", "Names" }, traced.OrderBy(n => n));
		}

		/// <summary>A missing source assembly is told in words from the bundles, with its name.</summary>
		[Fact]
		public void MissingSourceAssemblyIsNamedInTheMessage()
		{
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			CompilerEnvironment env = new CompilerEnvironment(localizer);
			env.setProperty(CompilerEnvironment.kSourceAssemblyKey, "/no/such/Shop.dll");
			env.setProperty(CompilerEnvironment.kInstrumentedDestAssemblyKey, "/tmp/out/Shop.dll");
			env.setUserDirectivesFiles(new[] { "shop.pbd" });
			ValidationException e = Assert.Throws<ValidationException>(() => env.IValidatable_validate());
			Assert.Equal("The settings are not valid: the source /no/such/Shop.dll does not exist.", e.ILocalizableException_getLocalizableMessage().ILocalizableMessage_getLocalizedMessage(localizer));
		}

		/// <summary>ProbeBuilder.exe's message: a key the bundles hold no text for gives way to its
		/// exception's own message, and stays where the exception has none.</summary>
		[Fact]
		public void BareKeyGivesWayOnlyToTheExceptionsOwnMessage()
		{
			MethodInfo describe = typeof(ProbeBuilderCommandLine).GetMethod("describe", BindingFlags.NonPublic | BindingFlags.Static);
			IStringLocalizer localizer = StringLocalizerHandle.getStringLocalizer();
			Assert.Equal("found 2, expected 3", describe.Invoke(null, new object[] { new DGParserException("found 2, expected 3", new SimpleLocalizableMessage("No_Text_Key")), localizer }));
			Assert.Equal("No_Text_Key", describe.Invoke(null, new object[] { new DGParserException(new SimpleLocalizableMessage("No_Text_Key")), localizer }));
		}
	}
}
