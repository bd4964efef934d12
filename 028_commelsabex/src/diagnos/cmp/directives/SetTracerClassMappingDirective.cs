/*
 * Stores a tracer name with a tracer class and a validation class. On apply, it adds all three as
 * one entry to the builder's tracer class mapping. It works only on that mapping, never on a
 * flag's tracer group.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SetTracerClassMappingDirective : ADirective
	{
		private TracerName fTracerName;
		private IClassName fTracerClass;
		private IClassName fValidationClass;
		public SetTracerClassMappingDirective(string source, int lineNumber, TracerName tracerName, IClassName tracerClass, IClassName validationClass) : base(source, lineNumber)
		{
			fTracerName = tracerName;
			fTracerClass = tracerClass;
			fValidationClass = validationClass;
		}
		private TracerName getTracerName()
		{
			return fTracerName;
		}
		private IClassName getTracerClass()
		{
			return fTracerClass;
		}
		private IClassName getValidationClass()
		{
			return fValidationClass;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getTracerClassMapping().addMapping(getTracerName(), getTracerClass(), getValidationClass());
		}
	}
}
