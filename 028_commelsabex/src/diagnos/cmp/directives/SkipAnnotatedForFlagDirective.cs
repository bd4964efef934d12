using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// For one flag, skips instrumentation of classes and of methods that carry the given annotation.
	/// Other flags are not affected.
	/// </summary>
	public sealed class SkipAnnotatedForFlagDirective : ADirective
	{
		private IClassName fAnnotationName;
		private FlagName fFlagName;
		public SkipAnnotatedForFlagDirective(string source, int lineNumber, IClassName annotationName, FlagName flagName) : base(source, lineNumber)
		{
			fAnnotationName = annotationName;
			fFlagName = flagName;
		}
		private IClassName getAnnotationName()
		{
			return fAnnotationName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		/// <summary>
		/// The annotation is wrapped in a class matcher and a method matcher, so the skip is tested
		/// against each class and method as it is compiled, not against a fixed list of names.
		/// </summary>
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			IClassMatcher iClassMatcher = new DGAnnotationClassMatcher(getAnnotationName());
			tracerGroupBuilder.skipInstrumentationInMatchingClasses(iClassMatcher);
			tracerGroupBuilder.skipInstrumentationInMethod(new AnnotationMethodMatcher(getAnnotationName()));
		}
	}
}
