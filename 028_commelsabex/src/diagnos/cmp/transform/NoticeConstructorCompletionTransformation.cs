using com.melsabex.diagnos.cmp;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.directives.apply;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.transform.builder;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.methodmatcher;
namespace com.melsabex.diagnos.cmp.transform
{
	/// <summary>
	/// A <see cref="ITransformation"/> that to notice exit of a designated
	/// constructor.  Note, this transformation is restricted to the designated
	/// constructor of a single class.
	/// 
	/// The constructor must belong to a matching class and match additional criteria.  A
	/// notification method (see <see cref="getNotificationMethod"/>) must be called before 
	/// the constructor returns.
	/// </summary>
	public sealed class NoticeConstructorCompletionTransformation : AEveryMethodTransformation
	{
		private TracerGroup fTracerGroup;
		private FullyQualifiedMethodName fNotificationMethod;
		private IMethodMatcher fMethodMatcher;

		/// <summary>
		/// Identical to
		/// NoticeConstructorCompletionTransformation(log, null, notificationMethod).
		/// </summary>
		/// <param name="log">a compiler's error log (see 
		/// <see cref="ITransformation"/>)</param>
		/// <param name="notificationMethod">a notice.</param>
		public NoticeConstructorCompletionTransformation(ICompilerLog log,
			FullyQualifiedMethodName notificationMethod) : this(log, null, notificationMethod)
		{
		}

		/// <summary>
		/// Constructs a new <tt>NoticeConstructorCompletionTransformation</tt>.  If
		/// the <tt>tracerGroup</tt> argument is non-null, it provides a <see
		/// cref="TracerGroup"/> representing a group of class-matched traced details and the
		/// notification added will be sensitive to the detail definitions.
		/// </summary>
		/// <param name="log">The compiler's error log.</param>
		/// <param name="tracerGroup">A group of traced details: such as facility and socket 
		/// counts of a class that holds a socket-creation constructor.</param>
		/// <param name="notificationMethod">The method called right before each constructor
		/// to be instrumented normally returns.</param>
		public NoticeConstructorCompletionTransformation(ICompilerLog log, TracerGroup tracerGroup,
			FullyQualifiedMethodName notificationMethod)
		  : base(log)
		{
			this.fTracerGroup = tracerGroup;
			this.fNotificationMethod = notificationMethod;
			// Only instance constructors qualify; the matcher is fixed here and is not
			// configurable per instance.
			this.fMethodMatcher = new InstanceConstructorMethodMatcher();
		}

		/// <summary>
		/// Gets the <see cref="TracerGroup"/> provided at construction, or null.  
		/// </summary>
		/// <returns>The tracer group provided at construction, or null.</returns>
		public TracerGroup getTracerGroup()
		{
			return fTracerGroup;
		}

		/// <summary>
		/// Gets the name of the notification method given at construction time.
		/// </summary>
		/// <returns>a notification method name.</returns>
		public FullyQualifiedMethodName getNotificationMethod()
		{
			return fNotificationMethod;
		}

		/// <summary>
		/// A class is processed only when it is not skipped for the tracer group and the group's
		/// class matcher accepts it.
		/// </summary>
		protected internal override bool doShouldProcessClass(DGCompilerSettings settings,
			IModeledClass targetClass)
		{
			// The tracer group's class matcher is consulted after the skip check only when a
			// group was provided; the shorter constructor passes null.
			return !ClassSettingsApplier.shouldSkipClassForTracerGroup(getLog(), targetClass, 
					getTracerGroup()) && 
					(getTracerGroup() == null ||
					getTracerGroup().getClassMatcher().IClassMatcher_matches(targetClass));
		}

		protected internal override bool doShouldMutateMethod(DGCompilerSettings settings,
			IModeledMethod targetMethod)
		{
			// Methods without bytecode, such as abstract or extern ones, have no body to insert
			// the notification into.
			return fMethodMatcher.IMethodMatcher_matches(targetMethod) && targetMethod.hasBytecode();
		}

		protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings,
			IMethodMutator mutator, IModeledMethod targetMethod)
		{
			// The mutator receives this transformation and reads the notification method and
			// tracer group from it.
			return mutator.newNoticeConstructorCompletionMethodMutation(settings, targetMethod,
				 this);
		}

		/// <summary>
		/// The builder keeps a tracer group builder rather than the group itself, so the group is
		/// resolved again by name when a transformation is regenerated.
		/// </summary>
		public override ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder) 
		{
			return new NoticeConstructorCompletionTransformationBuilder(
				builder.getTracerGroupBuilder(getTracerGroup()), getNotificationMethod());
		}
	}
}
