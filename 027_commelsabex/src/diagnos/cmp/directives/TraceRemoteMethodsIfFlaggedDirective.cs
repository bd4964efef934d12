/*
 * A directive that traces remote methods only within one flag's tracer group. Applying it fetches
 * the tracer group builder for its flag name from the settings builder. It then registers a method
 * tracer that reuses that group's class matcher with a RemoteMethodMatcher and passes the group
 * builder along with it.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	using System;
	using com.melsabex.diagnos.cmp.directives.builder;
    using com.melsabex.diagnos.cmp.tracer.builder;
    using com.melsabex.diagnos.cmp.methodmatcher;

	public sealed class TraceRemoteMethodsIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private TracerName fTracerName;
        private System.String fNameParameter;

		public TraceRemoteMethodsIfFlaggedDirective(System.String source, int lineNumber, FlagName flagName, TracerName tracerName, System.String nameParameter) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fTracerName = tracerName;
            fNameParameter = nameParameter;
		}

		private FlagName getFlagName()
		{
			return fFlagName;
		}

		private TracerName getTracerName()
		{
			return fTracerName;
		}

        private System.String getNameParameter()
        {
            return fNameParameter;
        }

		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The class matcher is read from the group builder at apply time, so the tracer gets
			// whatever matcher the group holds at the moment this directive is applied.
			TracerGroupBuilder aTracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), aTracerGroupBuilder.getClassMatcher(), new com.melsabex.diagnos.cmp.methodmatcher.RemoteMethodMatcher(), getTracerName(), getNameParameter(), aTracerGroupBuilder));
		}
	}
}
