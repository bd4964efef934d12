/*
 * Internal factory with one method that returns an ITracerShim.
 */
namespace com.melsabex.introscope.autoprobe.dotnet
{

	internal interface IIndividualTracerShimFactory
	{
		ITracerShim createTracerShim();
	}
}
