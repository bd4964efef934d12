/*
 * The parser test reads the IL of CallsThreeMethods through reflection, so its expected name list
 * is tied to that method's body: changing one means changing the other. The persistence test works
 * under a fresh temporary folder and removes it afterwards. The modeled-class test reflects over
 * this same test class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.autoprobe.dotnet.metadata;
using com.melsabex.util.resource;
using Xunit;

namespace melsabex.Agent.Tests.Agent
{
	/// <summary>
	/// Rules of the autoprobe layer that dynamic instrumentation rests on: the IL walk that lists
	/// the methods a method calls, and the persistence of directives added at run time.
	/// </summary>
	public class AutoprobeTests
	{
		/// <summary>
		/// Fixture for the parser. The constructor call in "new object()" is left out of the
		/// result. Int32.ToString appears twice: once on the Abs result and once on the hash code.
		/// The names come in evaluation order, ending with Concat.
		/// </summary>
		private static string CallsThreeMethods(object o)
		{
			object created = new object();
			string text = o.ToString();
			return string.Concat(text, Math.Abs(-3).ToString(), created.GetHashCode().ToString());
		}

		[Fact]
		public void MethodBodyParserListsCalledMethodsInOrderWithoutConstructors()
		{
			// Opcodes are loaded before any MethodBodyParser is built, and this test keeps that
			// order.
			Globals.LoadOpCodes();
			MethodInfo method = typeof(AutoprobeTests).GetMethod("CallsThreeMethods", BindingFlags.NonPublic | BindingFlags.Static);
			List<MethodInfo> calls = new MethodBodyParser(method).GetMethodCalls();
			List<string> names = calls.ConvertAll(m => m.DeclaringType.Name + "." + m.Name);
			Assert.Equal(new[] { "Object.ToString", "Math.Abs", "Int32.ToString", "Object.GetHashCode", "Int32.ToString", "String.Concat" }, names);
			// An interface method has no body, and the parser gives an empty list for it rather
			// than failing.
			Assert.Empty(new MethodBodyParser(typeof(IDisposable).GetMethod("Dispose")).GetMethodCalls());
		}

		[Fact]
		public void ModeledClassListsItsInstanceMethodsWithItsStaticOnes()
		{
			List<string> names = new List<string>();
			IteratorGlue methods = ReflectedModeledClass.getModeledClass(typeof(AutoprobeTests)).getAllDeclaredMethods();
			while (methods.hasNext())
			{
				names.Add(((MethodInfo) methods.next()).Name);
			}
			// CallsThreeMethods is private and static, while the test method is a public instance
			// method, so both kinds are checked.
			Assert.Contains("CallsThreeMethods", names);
			Assert.Contains("MethodBodyParserListsCalledMethodsInOrderWithoutConstructors", names);
		}

		[Fact]
		public void PersistedDirectivesAreWrittenOnceAndReadBackAfterAFlush()
		{
			string home = Path.Combine(Path.GetTempPath(), "a4-persist-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			try
			{
				// The profile file is never created; only its folder matters, since the persisted
				// file is placed in home/persistedprobes/persistedprobes.pbd.
				IResource profile = new FileBasedResource(Path.Combine(home, "IntroscopeAgent.profile"));
				ProbePersistenceService service = new ProbePersistenceService(profile);
				string directive = "TraceOneMethodOfClass: Shop.Cart+<Checkout>d__1 MoveNext AsyncStateMachineTracer \"Async\"";
				bool alreadyAdded;
				Assert.False(service.isInstrumentationAdded(directive));
				Assert.True(service.addInstrumentation(directive, out alreadyAdded));
				Assert.False(alreadyAdded);
				// Adding a directive again still returns true but sets alreadyAdded, and the file
				// keeps exactly one line.
				Assert.True(service.addInstrumentation(directive, out alreadyAdded));
				Assert.True(alreadyAdded);

				string file = Path.Combine(home, "persistedprobes", "persistedprobes.pbd");
				Assert.Equal(new[] { directive }, File.ReadAllLines(file));
				// After the flush, both the existing service and a new one over the same profile
				// report the directive as added.
				ProbePersistenceService.FlushDirectives();
				Assert.True(service.isInstrumentationAdded(directive));
				Assert.True(new ProbePersistenceService(profile).isInstrumentationAdded(directive));
			}
			finally
			{
				// Removes the whole temporary tree, the persistedprobes subfolder included.
				Directory.Delete(home, true);
			}
		}
	}
}
