/*
 * Builds a small assembly with Mono.Cecil, reads it back through the PERWAPI library, and lets
 * each test rewrite the body of Calc.Answer. It then writes the changed assembly, loads it and
 * invokes Answer by reflection. Inserted code calls back into PerwapiProbe.Hit, which records
 * names in a static list that both tests share. Each test locks that list while it clears and
 * checks it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;
using Type = com.melsabex.diagnos.personality.dotnet.perwapi.lib.Type;
using Instructions = com.melsabex.diagnos.personality.dotnet.perwapi.model.Instructions;

namespace ProbeBuilder.Tests.Perwapi
{
	/// <summary>The method an instrumented assembly calls back into.</summary>
	public static class PerwapiProbe
	{
		/// <summary>
		/// Static and shared by every test in the process, so readers lock on this list around
		/// clearing, invoking and asserting.
		/// </summary>
		public static readonly List<string> sHits = new List<string>();

		public static void Hit(string name)
		{
			sHits.Add(name);
		}
	}

	/// <summary>
	/// Reads an assembly through the PERWAPI replacement, changes a method body the way the
	/// mutations do, writes it, loads the result and runs it.
	/// </summary>
	public class PerwapiRoundTripTests
	{
		/// <summary>Sample.Calc.Answer(int x) { if (x &gt; 0) return x + 1; return -1; }</summary>
		private static string MakeSample(string dir)
		{
			// A fresh Guid in the name gives every generated assembly its own identity, so that
			// several loads in one process do not collide.
			AssemblyDefinition asm = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("Sample" + Guid.NewGuid().ToString("N"), new Version(1, 0, 0, 0)), "Sample.dll", new ModuleParameters { Kind = ModuleKind.Dll, Runtime = TargetRuntime.Net_4_0 });
			ModuleDefinition module = asm.MainModule;
			TypeDefinition calc = new TypeDefinition("Sample", "Calc", Mono.Cecil.TypeAttributes.Public | Mono.Cecil.TypeAttributes.Class, module.TypeSystem.Object);
			module.Types.Add(calc);
			MethodDefinition answer = new MethodDefinition("Answer", Mono.Cecil.MethodAttributes.Public | Mono.Cecil.MethodAttributes.Static, module.TypeSystem.Int32);
			answer.Parameters.Add(new ParameterDefinition("x", Mono.Cecil.ParameterAttributes.None, module.TypeSystem.Int32));
			calc.Methods.Add(answer);
			ILProcessor il = answer.Body.GetILProcessor();
			// The branch target is created first so that ble.s can refer to it, and is appended
			// after the first ret. For x = 5, 5 > 0 falls through to 5 + 1 = 6; for x = -3, it
			// branches to ldc.i4.m1 and returns -1.
			Instruction negative = il.Create(OpCodes.Ldc_I4_M1);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldc_I4_0);
			il.Emit(OpCodes.Ble_S, negative);
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldc_I4_1);
			il.Emit(OpCodes.Add);
			il.Emit(OpCodes.Ret);
			il.Append(negative);
			il.Emit(OpCodes.Ret);
			string path = Path.Combine(dir, "Sample.dll");
			asm.Write(path);
			return path;
		}

		private static MethodRef ProbeHitRef()
		{
			AssemblyName testAssembly = typeof(PerwapiProbe).Assembly.GetName();
			AssemblyRef scope = new AssemblyRef(testAssembly.Name);
			// The reference carries the loaded test assembly's full version, so that the rewritten
			// Sample resolves to this exact assembly.
			scope.AddVersionInfo(testAssembly.Version.Major, testAssembly.Version.Minor, testAssembly.Version.Build, testAssembly.Version.Revision);
			ClassRef probe = scope.AddClass("ProbeBuilder.Tests.Perwapi", "PerwapiProbe");
			// The signature void(string) must match PerwapiProbe.Hit, or the call fails when the
			// rewritten method runs.
			return probe.AddMethod("Hit", MSCorLib.mscorlib.GetClass("System", "Void"), new Type[] { MSCorLib.mscorlib.GetClass("System", "String") });
		}

		/// <summary>Reads the sample, lets change edit Answer's body, writes and loads the result.</summary>
		private static MethodInfo Instrument(Action<MethodDef, Instructions> change)
		{
			string dir = Path.Combine(Path.GetTempPath(), "perwapi-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			PEFile pe = PEFile.ReadPEFile(MakeSample(dir));
			MethodDef answer = null;
			foreach (ClassDef c in pe.GetClasses())
			{
				foreach (MethodDef m in c.GetMethods())
				{
					// Only Calc.Answer matches, and the assertion below fails if the sample lacks
					// it.
					if (c.Name() == "Calc" && m.Name() == "Answer")
					{
						answer = m;
					}
				}
			}
			Assert.NotNull(answer);
			change(answer, answer.GetInstructions());
			// The output keeps the input file name, Sample.dll, inside the out subfolder that is
			// read back below.
			pe.SetOutputDirectory(Path.Combine(dir, "out"));
			pe.stripStrongNames();
			pe.WritePEFile(false);
			// The loaded bytes have no folder from which to find the probe's assembly, so this
			// handler hands back the already loaded test assembly.
			ResolveEventHandler resolve = (s, e) => new AssemblyName(e.Name).Name == typeof(PerwapiProbe).Assembly.GetName().Name ? typeof(PerwapiProbe).Assembly : null;
			AppDomain.CurrentDomain.AssemblyResolve += resolve;
			Assembly loaded = Assembly.Load(File.ReadAllBytes(Path.Combine(dir, "out", "Sample.dll")));
			return loaded.GetType("Sample.Calc").GetMethod("Answer");
		}

		[Fact]
		public void CallInsertedBeforeTheBodyRunsAndTheResultIsKept()
		{
			MethodRef hit = ProbeHitRef();
			MethodInfo answer = Instrument((m, ins) =>
			{
				// The counter is reset to the first instruction, so the ldstr and call are
				// inserted ahead of the original body, which stays untouched.
				ins.ResetInstCounter();
				ins.StartInsert();
				ins.ldstr("Answer");
				ins.MethInst(MethodOp.call, hit);
				ins.EndInsert();
			});
			lock (PerwapiProbe.sHits)
			{
				PerwapiProbe.sHits.Clear();
				// Each invocation passes through the inserted call once, giving two "Answer" hits.
				Assert.Equal(6, answer.Invoke(null, new object[] { 5 }));
				Assert.Equal(-1, answer.Invoke(null, new object[] { -3 }));
				Assert.Equal(new[] { "Answer", "Answer" }, PerwapiProbe.sHits.ToArray());
			}
		}

		/// <summary>The tracer's shape: the body in a try with a catch, every ret replaced by a store
		/// to a new local and a leave to an epilogue that calls the probe and returns the local.</summary>
		[Fact]
		public void BodyWrappedInTryWithPatchedReturnsKeepsItsResults()
		{
			MethodRef hit = ProbeHitRef();
			MethodInfo answer = Instrument((m, ins) =>
			{
				// A leave empties the evaluation stack, so each return value is parked in this new
				// local and reloaded in the epilogue.
				Local result = new Local("result", PrimitiveType.Int32);
				m.AddLocal(result);
				CILLabel epilogue = new CILLabel("epilogue");
				ins.ResetInstCounter();
				ins.StartInsert();
				// This opens the try block at the very start of the body.
				ins.StartBlock();
				ins.EndInsert();
				// The count is taken before any ret is replaced, so the loop covers only the
				// original instructions.
				int count = ins.NumInstructions();
				ins.ResetInstCounter();
				for (int i = 0; i < count; i++)
				{
					CILInstruction current = ins.GetNextInstruction();
					if (current is Instr && ((Instr)current).GetOp() == Op.ret)
					{
						ins.ReplaceInstruction(current.GetPos());
						ins.StoreLocal(result.GetIndex());
						ins.Branch(BranchOp.leave, epilogue);
						ins.EndInsert();
						ins.GetNextInstruction();
					}
				}
				TryBlock tryBlock = ins.EndTryBlock();
				ins.StartBlock();
				// The catch handler throws the caught exception again, so failures still reach the
				// caller.
				ins.Inst(Op.throwOp);
				ins.EndCatchBlock(MSCorLib.mscorlib.GetClass("System", "Exception"), tryBlock);
				// The epilogue sits after the handler and is reached only through the leaves that
				// replaced each ret.
				ins.CodeLabel(epilogue);
				ins.ldstr("finish");
				ins.MethInst(MethodOp.call, hit);
				ins.LoadLocal(result.GetIndex());
				ins.Inst(Op.ret);
			});
			lock (PerwapiProbe.sHits)
			{
				PerwapiProbe.sHits.Clear();
				Assert.Equal(6, answer.Invoke(null, new object[] { 5 }));
				Assert.Equal(-1, answer.Invoke(null, new object[] { -3 }));
				Assert.Equal(new[] { "finish", "finish" }, PerwapiProbe.sHits.ToArray());
			}
		}
	}
}
