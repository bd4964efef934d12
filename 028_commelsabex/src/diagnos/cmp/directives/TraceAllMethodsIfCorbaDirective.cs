/*
 * Records a tracer over the classes that DGCorbaClassMatcher accepts. When applied, it adds a
 * method tracer that matches every method except constructors in those classes.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Traces every method but the constructors of the classes implementing the Corba interface.
	/// </summary>
	public sealed class TraceAllMethodsIfCorbaDirective : ADirective
	{
		private TracerName fTracerName;
		private string fNameParameter;
		/// <summary>
		/// The directive takes no class name. Its class matcher is built without arguments, so only
		/// the tracer name and the name parameter vary from one directive to another.
		/// </summary>
		public TraceAllMethodsIfCorbaDirective(string source, int lineNumber, TracerName tracerName, string nameParameter) : base(source, lineNumber)
		{
			fTracerName = tracerName;
			fNameParameter = nameParameter;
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
			builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), new DGCorbaClassMatcher(), new AllExceptConstructorsMethodMatcher(), getTracerName(), getNameParameter()));
		}
	}
}
