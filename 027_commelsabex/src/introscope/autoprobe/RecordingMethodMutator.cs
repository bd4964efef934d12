/*
 * Implements the method mutator contract without changing any method. It only remembers how the
 * most recent aggregate tracer was encoded. Each factory method returns one shared mutation whose
 * mutate does nothing, so callers that run the returned mutations leave the target code untouched.
 * The four aggregate tracer factories (plain and all-parameter, for methods and for constructors)
 * each replace fTracerEncoding from the tracer's parameter. A caller reads it back through
 * getTracerEncoding after the directive machinery has called them. The hook methods (preflight,
 * markInstrumented, throwIfAlreadyInstrumented) have empty bodies and never throw.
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
		/// Starts as null and stays null until an aggregate tracer factory runs. Each later call
		/// overwrites it, so only the last tracer seen is kept.
		/// </summary>
		private TracerEncoding fTracerEncoding;
		/// <summary>
		/// One instance is shared by every factory method. Sharing it is harmless because it holds
		/// no state and its mutate has an empty body.
		/// </summary>
		private static readonly IMutation kEmptyMutation = new AnonymousClassIMutation();
		
		public RecordingMethodMutator()
		{
		}
		
		public virtual TracerEncoding getTracerEncoding()
		{
			return fTracerEncoding;
		}
		
		/// <summary>
		/// Records the plain encoding, built from the tracer parameter alone. The target method and
		/// loading class are ignored.
		/// </summary>
		public virtual IMutation newAggregateMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass)
		{
			fTracerEncoding = new TracerEncoding(tracer.getTracerParameter());
			return kEmptyMutation;
		}
		
		/// <summary>
		/// The extra true argument is what sets the all-parameter encodings apart from the plain
		/// ones built in the aggregate method and constructor factories.
		/// </summary>
		public virtual IMutation newAggregateAllParameterMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass)
		{
			fTracerEncoding = new TracerEncoding(tracer.getTracerParameter(), true);
			return kEmptyMutation;
		}
		
		/// <summary>
		/// Empty, so no method is ever flagged as instrumented. throwIfAlreadyInstrumented below
		/// never throws either, so repeated passes over the same method go through.
		/// </summary>
		public virtual void markInstrumented(DGCompilerSettings settings, IModeledMethod targetMethod)
		{
		}
		
		public virtual IMutation newAgentInitializationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, AgentInitializationTransformation transform)
		{
			return kEmptyMutation;
		}
		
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
		}
		
		/// <summary>
		/// Unlike the aggregate factories, the two custom tracer factories leave fTracerEncoding as
		/// it was. A custom tracer therefore changes nothing that getTracerEncoding returns.
		/// </summary>
		public virtual IMutation newCustomConstructorMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
		{
			return kEmptyMutation;
		}
		
		public virtual IMutation newCustomMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass)
		{
			return kEmptyMutation;
		}
		
		/// <summary>
		/// Its mutate does nothing, which is what makes every returned mutation a no-op.
		/// </summary>
		public class AnonymousClassIMutation : IMutation
		{
			public AnonymousClassIMutation()
			{
			}
			
			public virtual void mutate()
			{
			}
		}
	}
}
