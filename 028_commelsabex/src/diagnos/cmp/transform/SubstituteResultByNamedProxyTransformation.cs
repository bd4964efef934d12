/*
 * Picks methods whose name matches a source method and has the method mutator substitute their
 * result through a substituter identified by a string name. Classes are filtered by the tracer
 * group alone: the skip check comes first, and the group's matcher applies only when a group is
 * set. The class is not sealed and its public getters are virtual, so a subclass can change the
 * instrumentation class and substituter name that generateTransformationBuilder reads; the mutator
 * receives this object itself.
 */
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.methodmatcher;

namespace com.melsabex.diagnos.cmp.transform
{
	public class SubstituteResultByNamedProxyTransformation : AEveryMethodTransformation
	{
		private TracerGroup tracerGroup;
		private IMethodName sourceMethod;
		private string substituterName;
		private IMethodMatcher methodMatcher;
		private IClassName instrumentationClass;

		/// <summary>
		/// Delegates with a null tracer group, which doShouldProcessClass treats as no class
		/// restriction beyond the skip check.
		/// </summary>
		public SubstituteResultByNamedProxyTransformation(ICompilerLog log, IClassName instrumentationClass, IMethodName sourceMethod, string substituterName) : this(log, instrumentationClass, null, sourceMethod, substituterName)
		{
		}

		public SubstituteResultByNamedProxyTransformation(ICompilerLog log, IClassName instrumentationClass, TracerGroup tracerGroup, IMethodName sourceMethod, string substituterName) : base(log)
		{
			this.instrumentationClass = instrumentationClass;
			this.tracerGroup = tracerGroup;
			this.sourceMethod = sourceMethod;
			this.substituterName = substituterName;
			// Uses getSourceMethod after sourceMethod is assigned above, so the matcher is built
			// from the given name rather than from null.
			this.methodMatcher = new NamedMethodMatcher(getSourceMethod());
		}

		public virtual IClassName getInstrumentationClass()
		{
			return this.instrumentationClass;
		}

		private TracerGroup getTracerGroup()
		{
			return this.tracerGroup;
		}

		private IMethodName getSourceMethod()
		{
			return this.sourceMethod;
		}

		public virtual string getSubstituterName()
		{
			return this.substituterName;
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			// The instrumentation class is not passed here; generateTransformation receives one as
			// an argument. The tracer group is converted even when null.
			return new SubstituteResultByNamedProxyTransformationBuilder(builder.getTracerGroupBuilder(getTracerGroup()), getSourceMethod(), getSubstituterName());
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
		{
			return mutator.newSubstituteResultByNamedProxyMethodMutation(settings, targetMethod, this);
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
			return methodMatcher.IMethodMatcher_matches(targetMethod) && targetMethod.hasBytecode();
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// The group's class matcher applies only when a tracer group is set; the
			// shorter constructor passes none.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, getTracerGroup()) && (getTracerGroup() == null || getTracerGroup().getClassMatcher().IClassMatcher_matches(targetClass));
		}
	}
}
