using System;
using System.IO;

using com.melsabex.diagnos.cmp.batch;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.ui;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.personality.dotnet.perwapi.compiler;
using com.melsabex.diagnos.personality.dotnet.common;
using com.melsabex.diagnos.personality.dotnet.perwapi.lib;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.personality.dotnet.perwapi.ext;

namespace com.melsabex.diagnos.personality.dotnet.perwapi
{
	/// <summary>
	/// The PERWAPIPersonality the implements the interface to create compilers based in C# 
	/// that run under PERWAPI (a .NET binary rewriter).
	/// 
	/// This is the base class for all PERWAPI-based compilations.
	/// </summary>

	//! The class PERWAPIPersonality implements the interface ICompilerPersonality and provides factory
	//! methods for batch compilers and single class compilers.
	//! The Instance of the Personality is stored in the member variable 'sSingleton', it is Singleton.
	public class PERWAPIPersonality : ICompilerPersonality
	{		
		private const String kInternalErrorMessage = "Internal error. Failed to create compiler.";
		/// <summary>
		/// This is a single shared instance, and the constructor is private so no other can be
		/// made.
		/// </summary>
		private static readonly ICompilerPersonality sSingleton = new PERWAPIPersonality();
		
		private PERWAPIPersonality()
		{
			// Do nothing
		}
		
		//! Factory method to get singleton personality.
		public static ICompilerPersonality getPERWAPIPersonality() {
			return sSingleton;
		}
				
		public IClassSchemaPolicy getClassSchemaPolicy()
		{
			return DotNetClassSchemaPolicy.getDotNetClassSchemaPolicy();
		}
		 
		public IBatchCompiler newBatchCompiler( CompilerEnvironment env, DGCompilerSettings settings,
												DGFileSettings fileSettings, ICompilerUI ui,
												ICompilerLog log, IModuleFeedbackChannel feedback,
                                                IStringLocalizer localizer )
		{
			IBatchCompiler compiler = null;
			
			// Only assembly processing is supported. Any other environment leaves compiler null
			// and ends in the IOException below.
			if( env.processingAssembly() )
			{
				FileInfo sourceAssembly = new FileInfo( env.getSourceAssembly() );
				FileInfo destinationAssembly = new FileInfo( env.getInstrumentedDestinationAssembly() );
				compiler = new AssemblyBatchCompiler(settings, fileSettings, ui, log, 
					feedback, localizer, sourceAssembly, destinationAssembly );
			}
			
			if( compiler == null )
			{
				throw new IOException( kInternalErrorMessage );
			}
			
			return compiler;
		}

		public IClassCompiler newClassCompiler( DGCompilerSettings settings, ICompilerLog log )
		{
			// The assertion reports this as unimplemented. If the assertion returns, callers get
			// null.
			Assertion.unimplemented( "Individual class compilation not implemented with PERWAPI" );
			return null;
		}
		
		public IMethodCompiler newMethodCompiler(  DGCompilerSettings settings, ICompilerLog log, IModuleFeedbackChannel feedback,
			IStringLocalizer localizer, Object contextCallback) {
			// PERWAPIMethodCompiler needs the metadata wrapper. Any other callback type falls back
			// to a compiler that does nothing.
			if ( contextCallback is IMetaDataWrapper ) {
				return new PERWAPIMethodCompiler( settings, log, feedback, localizer, (IMetaDataWrapper) contextCallback );
			} 
			// If contextCallback is null, the GetType call here throws instead of reaching the
			// fallback.
			Assertion.unimplemented( "PERWAPIPersonality::newMethodCompiler contextCallback parameter must implement IMetaDataWrapper. Real type was "
			+ contextCallback.GetType() );
			return new EmptyMethodCompiler( settings, log );
		}
	}
}
