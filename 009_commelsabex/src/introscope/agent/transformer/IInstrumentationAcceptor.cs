/*
 * Accepts an instrumentation object together with a callback that receives the acceptor, takes the
 * agent class loader, and exposes the agent.
 */
using System;
using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;

namespace com.melsabex.introscope.agent.transformer
{
    public interface IInstrumentationAcceptor
	{
		void setInstrumentation(Object instrumentation, OnInstrumentationAcceptedCallback callback);
		
		void setAgentClassLoader(ClassLoaderGlue agentClassLoader);

        IAgent getAgent();
	}
	
}
