namespace com.melsabex.introscope.agent.trace.asp
{


	/// <summary> Contain best practice code for any accessor instance to hold a parameter name.
	/// </summary>
	public abstract class AParameterAccessor : IParameterAccessor
	{

		/// <summary> Name of the parameter name to access (usually this is the key or property name to use)</summary>
		private readonly string fParameterName;

		/// <summary>
		///Concrete class needs to implement how to access the specific request data (based on the class that the 
		/// constructor argument <code>aspParamName</code> is located in). 
		/// </summary>
		public abstract string IParameterAccessor_accessParameter(IHttpContextWrapper request);

		/// <summary>Constructs an accessor object with the paramter name (represents the name this instance will act on) </summary>
		/// <param name="paramName">
		/// </param>
		public AParameterAccessor(string paramName)
		{
			// The name is fixed at construction, and subclasses cannot replace it.
			fParameterName = paramName;
		}

		/// <summary> Returns the name of the parameter this instance will access</summary>
		/// <returns> 
		/// </returns>
		public string IParameterAcessor_getParameterName()
		{
			// This is the key or property name that the concrete accessor reads from the request.
			return fParameterName;
		}
	}
}
