using System;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Traces every method but the constructors of the class with exactly this name, with a threshold.
	/// </summary>
	public sealed class TraceAllMethodsWithThresholdExactClassDirective : ADirective
	{
		private IClassName fClassName;
		private TracerName fTracerName;
		private string fNameParameter;
		private int fThreshold;
		public TraceAllMethodsWithThresholdExactClassDirective(string source, int lineNumber, IClassName className, TracerName tracerName, string nameParameter, int threshold) : base(source, lineNumber)
		{
			fClassName = className;
			fTracerName = tracerName;
			fNameParameter = nameParameter;
			fThreshold = threshold;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		private TracerName getTracerName()
		{
			return fTracerName;
		}
		private string getNameParameter()
		{
			return fNameParameter;
		}
		private int getThreshold()
		{
			return fThreshold;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The threshold goes in as text, as in the other threshold directives.
			builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), new DGExactClassMatcher(getClassName()), new AllExceptConstructorsMethodMatcher(), getTracerName(), getNameParameter(), Convert.ToString(getThreshold())));
		}
	}
}
