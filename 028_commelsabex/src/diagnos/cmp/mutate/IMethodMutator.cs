/*
 * Factory for changes to one method. Each new...Mutation method pairs the target method with a
 * transformation or a tracer and returns an IMutation, so preparing a change and carrying it out
 * through mutate are separate steps. The instrumented check, the marking and the preflight act on
 * the method directly.
 */
namespace com.melsabex.diagnos.cmp.mutate
{
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.transform;
	using com.melsabex.diagnos.cmp.tracer;
	using com.melsabex.util.classfile;

	public interface IMethodMutator
	{
	  void throwIfAlreadyInstrumented(IModeledMethod targetMethod);
	  void markInstrumented(DGCompilerSettings settings, IModeledMethod targetMethod);
	  void preflight(DGCompilerSettings settings, IModeledMethod targetMethod);
	  /// <summary>
	  /// Transformation factories take settings, the target method and one transformation of the
	  /// matching type, covering notice, substitute, exception and agent-initialization changes.
	  /// </summary>
	  IMutation newNoticeConstructorCompletionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeConstructorCompletionTransformation transform);
	  IMutation newNoticeFieldAssignmentMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeFieldAssignmentTransformation transform);
	  IMutation newNoticeObjectCreationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, NoticeObjectCreationTransformation transform);
	  IMutation newSubstituteClassMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteClassTransformation transform);
	  IMutation newSubstituteObjRefResultMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteObjRefResultTransformation transform);
	  IMutation newSubstituteResultByNamedProxyMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, SubstituteResultByNamedProxyTransformation transform);
	  IMutation newThrowExceptionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, ThrowExceptionTransformation transform);
	  IMutation newCatchExceptionMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, CatchExceptionTransformation transform);
	  IMutation newAgentInitializationMethodMutation(DGCompilerSettings settings, IModeledMethod targetMethod, AgentInitializationTransformation transform);
	  /// <summary>
	  /// Tracer factories take no settings; instead they take the tracer and the class name used to
	  /// load tracers, and each tracer kind comes in a method form and a constructor form.
	  /// </summary>
	  IMutation newAggregateMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass);
	  IMutation newAggregateConstructorMethodTracerMutation(IModeledMethod targetMethod, DGAggregateMethodTracer tracer, IClassName tracerLoadingClass);
	  IMutation newAggregateAllParameterMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass);
	  IMutation newAggregateAllParameterConstructorMethodTracerMutation(IModeledMethod targetMethod, DGAggregateAllParameterMethodTracer tracer, IClassName tracerLoadingClass);
	  /// <summary>
	  /// Custom tracer mutations are also given a DGAggregateMethodTracer.
	  /// </summary>
	  IMutation newCustomConstructorMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass);
	  IMutation newCustomMethodTracerMutation(IModeledMethod method, DGAggregateMethodTracer dgTracer, IClassName tracerLoadingClass);
	}
}
