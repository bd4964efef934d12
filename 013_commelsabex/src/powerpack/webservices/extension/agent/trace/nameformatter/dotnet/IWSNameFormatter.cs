/*
 * Extends the name formatter with lookups of a web service's namespace and operation name from
 * invocation data.
 */
namespace com.melsabex.powerpack.webservices.@extension.agent.trace.nameformatter.dotnet 
{
	using System;
	using com.melsabex.introscope.agent.trace;

	public interface IWSNameFormatter : INameFormatter
	{
		String getNamespace(InvocationData data);
		
		String getOperationName(InvocationData data);	
	}
}
