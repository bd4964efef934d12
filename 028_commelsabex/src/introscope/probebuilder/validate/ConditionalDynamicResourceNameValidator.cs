using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.validate;

namespace com.melsabex.introscope.probebuilder.validate
{
	///
	/// <summary> Validator used for Conditional.Dynamic.Resource.Name tracer
	/// </summary>
	public class ConditionalDynamicResourceNameValidator:IMethodTracerValidator
	{
		///
		/// <seealso cref="com.melsabex.diagnos.cmp.tracer.IMethodTracerValidator">
		/// </seealso>
		/// <exception cref="ValidationException">
		/// </exception>
		public virtual void  IMethodTracerValidator_validateParameters(AttributeListing parameters)
		{
			// Unlike the plain validator, calling class and calling method are also accepted keys.
			System.String tracerName = null;
			System.String isDynamic = "false";
			// Any key not in the accepted list fails validation at once, naming that key.
			IteratorGlue iter = parameters.getKeys();
			while (iter.hasNext())
			{
				System.String key = (System.String) iter.next();
				
				// validate known parameters
				if (key.Equals("name"))
				{
					tracerName = (System.String) parameters.get_Renamed(key);
				}
				else if (key.Equals(IDynamicInstrumentationTracerConstants_Fields.kIsDynamicAttribute))
				{
					isDynamic = (System.String) parameters.get_Renamed(key);
				}
				else if (!(key.Equals(IDynamicInstrumentationTracerConstants_Fields.kIsTemporaryAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kGroupNameAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kTracerNameAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kLabelAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kCallingClassAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kCallingMethodAttribute)))
				{
					// TracerName is a common attribute used by all tracers and therefore is checked for
					// against those tracers early
					// Temporary attribute is not checked because it is only required for the Conditional.Dynamic.Invocation tracer
					// Group Name is not checked because it is only required for instrumentation which is not possible
					throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Unexpected_Tracer_Parameter_Error", key));
				}
			}
			
			// the resource name is a required parameter
			if (tracerName == null || tracerName.Length == 0)
			{
				throw new ValidationException(new SimpleLocalizableMessage("Probe_Builder_Validation_Exception_Missing_Resource_Name_Error"));
			}
			
			try
			{
				// A badly formed name is rethrown as a validation error carrying the original
				// message.
				AgentMetricPrefix.verifyValidResource(tracerName);
			}
			catch (BadlyFormedNameException x)
			{
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Invalid_Resource_Name_Error", x.ILocalizableException_getLocalizableMessage()));
			}
		}
	}
}
