/*
 * Records a tracer over the classes that DGInheritedClassMatcher matches for the given class or
 * interface name. When applied, it adds a method tracer that matches every method except
 * constructors.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Traces every method but the constructors of the classes inheriting from the class or interface.
	/// </summary>
	public sealed class TraceAllMethodsIfInheritsDirective : ADirective
	{
		private IClassName fClassName;
		private TracerName fTracerName;
		private string fNameParameter;
		/// <summary>
		/// The class name is stored as given and is only used when the matcher is built in
		/// applyToSettings.
		/// </summary>
		public TraceAllMethodsIfInheritsDirective(string source, int lineNumber, IClassName className, TracerName tracerName, string nameParameter) : base(source, lineNumber)
		{
			fClassName = className;
			fTracerName = tracerName;
			fNameParameter = nameParameter;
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
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// No tracer group builder is passed, so the tracer depends only on the inheritance
			// matcher and not on any flag.
			builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), new DGInheritedClassMatcher(getClassName()), new AllExceptConstructorsMethodMatcher(), getTracerName(), getNameParameter()));
		}
	}
}
