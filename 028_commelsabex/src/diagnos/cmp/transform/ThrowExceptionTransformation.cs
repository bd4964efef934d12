/*
 * Marks every method with bytecode, in every class, for a throw-exception mutation built by the
 * method mutator. No tracer group is involved: doShouldProcessClass returns true without a skip
 * check.
 */
using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.transform
{
	public sealed class ThrowExceptionTransformation : AEveryMethodTransformation
	{
		private IClassName fInstrumentationClassName;

		public ThrowExceptionTransformation(ICompilerLog log, IClassName instrumentationClassName) : base(log)
		{
			this.fInstrumentationClassName = instrumentationClassName;
		}

		public IClassName getInstrumentationClassName()
		{
			return this.fInstrumentationClassName;
		}

		protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
		{
			// Every class is processed; only methods that lack bytecode are passed over.
			return true;
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
			return targetMethod.hasBytecode();
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
		{
			return mutator.newThrowExceptionMethodMutation(settings, targetMethod, this);
		}

		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			// The builder is created with no arguments, so the instrumentation class name stored
			// here is not passed to it.
			return new ThrowExceptionTransformationBuilder();
		}
	}
}
