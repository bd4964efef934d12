/*
 * Implements the method-mutation factory interface without changing any method: every factory
 * returns the same shared mutation whose mutate does nothing. The four aggregate tracer factories
 * for methods and constructors also record a TracerEncoding built from the tracer's parameter,
 * which callers read back through getTracerEncoding. A caller therefore runs a tracer factory
 * first and then reads the encoding. Only the most recent recording is kept, and it is not tied to
 * the target method.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe
{
	internal class RecordingMethodMutator : IMethodMutator
	{
		/// <summary>
		/// Null until an aggregate tracer factory runs; each later call replaces the earlier value.
		/// </summary>
		private TracerEncoding fTracerEncoding;

		/// <summary>
		/// One static instance is shared by every mutator and every factory call; it holds no
		/// state.
		/// </summary>
		private static readonly IMutation kEmptyMutation = new AnonymousClassIMutation();

		public class AnonymousClassIMutation : IMutation
		{
			public virtual void mutate()
			{
			}
		}

		/// <summary>
		/// Returns the encoding from the most recent aggregate tracer factory call, or null if none
		/// has run.
		/// </summary>
		public virtual TracerEncoding getTracerEncoding()
		{
			return fTracerEncoding;
		}

		public virtual IMutation newAggregateMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass)
		{
			fTracerEncoding = new TracerEncoding(tracer.getTracerParameter());
			return kEmptyMutation;
		}

		public virtual IMutation newAggregateAllParameterMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass)
		{
			// The all-parameter variants pass true as a second argument; the plain variants pass
			// only the parameter.
			fTracerEncoding = new TracerEncoding(tracer.getTracerParameter(), true);
			return kEmptyMutation;
		}

		public virtual void markInstrumented(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
		}

		public virtual IMutation newAgentInitializationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, AgentInitializationTransformation transform)
		{
			return kEmptyMutation;
		}

		/// <summary>
		/// Records the encoding in the same way as the all-parameter method variant, with the same
		/// true argument.
		/// </summary>
		public virtual IMutation newAggregateAllParameterConstructorMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass)
		{
			fTracerEncoding = new TracerEncoding(tracer.getTracerParameter(), true);
			return kEmptyMutation;
		}

		public virtual IMutation newAggregateConstructorMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass)
		{
			fTracerEncoding = new TracerEncoding(tracer.getTracerParameter());
			return kEmptyMutation;
		}

		public virtual IMutation newCatchExceptionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, CatchExceptionTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newNoticeConstructorCompletionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeConstructorCompletionTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newNoticeFieldAssignmentMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeFieldAssignmentTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newNoticeObjectCreationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeObjectCreationTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newSubstituteClassMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteClassTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newSubstituteObjRefResultMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteObjRefResultTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newSubstituteResultByNamedProxyMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteResultByNamedProxyTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newThrowExceptionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, ThrowExceptionTransformation transform)
		{
			return kEmptyMutation;
		}

		public virtual void preflight(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
		}

		public virtual void throwIfAlreadyInstrumented(IModeledMethod targetMethod)
		{
			// NOP
		}

		/// <summary>
		/// The custom tracer factories record no encoding, so getTracerEncoding keeps its previous
		/// value after them.
		/// </summary>
		public virtual IMutation newCustomConstructorMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
		{
			return kEmptyMutation;
		}

		public virtual IMutation newCustomMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
		{
			return kEmptyMutation;
		}
	}
}
