/*
 * Single shared compiler personality that hands out compilers built on the PERWAPI classes. It
 * supplies a batch compiler for whole assemblies and a method compiler bound to a metadata
 * wrapper, while single-class compilation is unimplemented. Its schema policy is the shared .NET
 * policy.
 */
using System;
using System.IO;

using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.classfile;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.ui;

using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

using com.melsabex.diagnos.personality.dotnet.common;
using com.melsabex.diagnos.personality.dotnet.perwapi.compiler;

namespace com.melsabex.diagnos.personality.dotnet.perwapi
{

 public class PERWAPIPersonality : ICompilerPersonality
 {
	 private PERWAPIPersonality ()
	 {
		 // nothing to do
	 }

	 /// <summary>
	 /// Created eagerly when the type initialises; the private constructor keeps this the only
	 /// instance.
	 /// </summary>
	 private static readonly ICompilerPersonality sSingleton = new PERWAPIPersonality ();

   public static ICompilerPersonality getPERWAPIPersonality ()
   {
		 return PERWAPIPersonality.sSingleton;
   }

	 public IClassSchemaPolicy getClassSchemaPolicy ()
   {
		 return DotNetClassSchemaPolicy.getDotNetClassSchemaPolicy ();
   }

   private const String kInternalErrorMessage = "Internal error. Failed to create compiler.";

   public IBatchCompiler newBatchCompiler (CompilerEnvironment env, DGCompilerSettings settings, DGFileSettings  fileSettings, ICompilerUI ui, ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
   {
		 IBatchCompiler result = null;

		 // Only assembly processing is handled; in any other environment the result stays null and
		 // an IOException follows.
		 if (env.processingAssembly())
     {
				// Only the paths are wrapped here; the source file is first read inside the
				// AssemblyBatchCompiler constructor.
				FileInfo sourceAssemblyFile = new FileInfo (env.getSourceAssembly());
				FileInfo destinationAssemblyFile = new FileInfo (env.getInstrumentedDestinationAssembly());
				result = new AssemblyBatchCompiler (settings, fileSettings, ui, log, feedback, localizer, sourceAssemblyFile, destinationAssemblyFile);
     }

     if (result == null)
     {
				throw new IOException (kInternalErrorMessage);
     }

		 return result;
   }

   public IClassCompiler newClassCompiler (DGCompilerSettings settings, ICompilerLog log)
   {
		 Assertion.unimplemented ("Individual class compilation not implemented with PERWAPI");
		 return null;
   }

   public IMethodCompiler newMethodCompiler (DGCompilerSettings settings, ICompilerLog log, IModuleFeedbackChannel feedback, IStringLocalizer localizer, Object contextCallback)
   {
		 // A callback that is not an IMetaDataWrapper triggers Assertion.unimplemented. If that
		 // returns, an EmptyMethodCompiler is returned.
		 if (contextCallback is IMetaDataWrapper)
		 {
			 return new PERWAPIMethodCompiler (settings, log, feedback, localizer, (IMetaDataWrapper)contextCallback);
		 }
		 else
		 {
			 Assertion.unimplemented ("PERWAPIPersonality::newMethodCompiler contextCallback parameter must implement IMetaDataWrapper. Real type was " + contextCallback.GetType ());
       return new EmptyMethodCompiler (settings, log);
		 }
   }
 }
}
