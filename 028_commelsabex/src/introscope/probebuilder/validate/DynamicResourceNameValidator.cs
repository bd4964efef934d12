using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.validate;

namespace com.melsabex.introscope.probebuilder.validate
{
	/// <summary> Validator used for all the Dynamic.Resource.Name tracers
	/// </summary>
	public class DynamicResourceNameValidator:IMethodTracerValidator
	{
		/// <seealso cref="com.melsabex.diagnos.cmp.tracer.IMethodTracerValidator">
		/// </seealso>
		/// <exception cref="ValidationException">
		/// </exception>
		public virtual void  IMethodTracerValidator_validateParameters(AttributeListing parameters)
		{
			// Accepts name, the dynamic flag, temporary, group name, tracer name and label;
			// anything else fails.
			System.String tracerName = null;
			System.String isDynamic = "false";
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
				else if (!(key.Equals(IDynamicInstrumentationTracerConstants_Fields.kIsTemporaryAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kGroupNameAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kTracerNameAttribute) || key.Equals(IDynamicInstrumentationTracerConstants_Fields.kLabelAttribute)))
				{
					// TracerName is a common attribute used by all tracers and therefore is checked for
					// against those tracers early
					// Temporary attribute is not checked because it is only required for the Dynamic.Invocation tracer
					// Group Name is not checked because it is only required for instrumentation which is is not possible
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
				// A format failure is rethrown as a validation error with the original message
				// attached.
				AgentMetricPrefix.verifyValidResource(tracerName);
			}
			catch (BadlyFormedNameException x)
			{
				throw new ValidationException(new FormattedLocalizableMessage("Probe_Builder_Validation_Exception_Invalid_Resource_Name_Error", x.ILocalizableException_getLocalizableMessage()));
			}
		}
	}
}
