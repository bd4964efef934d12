/*
 * Implements IMethodCompiler as a pass-through: compileOneMethod returns the method bytes it is
 * given, ignoring the class, method and cache, while the constructor's settings and log are only
 * stored and returned by the getters.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	
	using DGCompilerSettings = com.melsabex.diagnos.cmp.directives.DGCompilerSettings;
	using com.melsabex.diagnos.cmp.log;
	using IModeledClass = com.melsabex.util.classfile.IModeledClass;
	using IModeledMethod = com.melsabex.util.classfile.IModeledMethod;
	
	/// <summary> Replaces all methods with no action.</summary>
	public class EmptyMethodCompiler : IMethodCompiler
	{
		
		internal DGCompilerSettings fSettings;
		internal ICompilerLog fLog;
		
		public EmptyMethodCompiler(DGCompilerSettings settings, ICompilerLog log)
		{
			fSettings = settings;
			fLog = log;
		}
		
		public virtual DGCompilerSettings getSettings()
		{
			return fSettings;
		}
		
		public virtual ICompilerLog getLog()
		{
			return fLog;
		}

		/// <summary>
		/// Returns the same array reference it received, so a null input gives null and later
		/// changes to the array show through to the caller.
		/// </summary>
		public virtual sbyte[] compileOneMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, MethodCompilerSettingsCache cache, sbyte[] methodBytes)
		{
			return methodBytes;
		}
	}
}
