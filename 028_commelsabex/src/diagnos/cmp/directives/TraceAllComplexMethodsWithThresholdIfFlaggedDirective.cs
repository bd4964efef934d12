/*
 * Records a flagged tracer over complex methods with a threshold. When applied, it adds a method
 * tracer that takes its class matcher from the flag's tracer group, matches methods with a
 * ComplexMethodMatcher and receives the threshold as a string.
 */
using System;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Traces every complex method of the classes of the flag's tracer group, with a threshold.
	/// </summary>
	public sealed class TraceAllComplexMethodsWithThresholdIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private TracerName fTracerName;
		private string fNameParameter;
		/// <summary>
		/// The threshold is stored as an int, and no range is checked here.
		/// </summary>
		private int fThreshold;
		public TraceAllComplexMethodsWithThresholdIfFlaggedDirective(string source, int lineNumber, FlagName flagName, TracerName tracerName, string nameParameter, int threshold) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fTracerName = tracerName;
			fNameParameter = nameParameter;
			fThreshold = threshold;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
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
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			// The threshold goes in as text, as in the other threshold directives.
			builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), tracerGroupBuilder.getClassMatcher(), new ComplexMethodMatcher(), getTracerName(), getNameParameter(), Convert.ToString(getThreshold()), tracerGroupBuilder));
		}
	}
}
