/*
 * A pass-through method compiler: it keeps the settings and log it is given so callers can read
 * them back. compileOneMethod returns the same input byte array without reading the class, method
 * or cache.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.util.classfile;
using com.melsabex.util.properties;

namespace com.melsabex.diagnos.cmp.batch
{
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
		/// returns the method bytecodes unchanged
		/// </summary>
		public virtual sbyte[] compileOneMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, MethodCompilerSettingsCache cache, sbyte[] methodBytes)
		{
			return methodBytes;
		}
	}
}
