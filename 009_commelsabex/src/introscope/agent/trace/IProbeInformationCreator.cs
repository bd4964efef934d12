namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Builds probe information for a traced method.
    /// </summary>
    interface IProbeInformationCreator
	{

		/// <summary>This interface definition does not use ProbeIdentification, because ProbeIdentification
		/// is a public class, whereas ProbeInformation isn't. This interface definition allows subclasses
		/// to specialize this method with an even higher visibility.
		/// </summary>
		ProbeInformation IProbeInformationCreator_createProbeInformation(string probeClassName, string probeMethodName, string probeMethodDescriptor, string runtimeFullClassName, object tracedObject, string tracerEncoding);
	}
}
