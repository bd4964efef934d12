/*
 * Checks a tracer's parameters, given as an attribute listing; it returns nothing.
 */
namespace com.melsabex.diagnos.cmp.tracer
{
	using com.melsabex.util.properties;

	public interface IMethodTracerValidator
	{
	  void IMethodTracerValidator_validateParameters(AttributeListing parameters);
	}
}
