/*
 * Takes a class's bytes together with its name, its loader, its protection domain and any type
 * being redefined, and returns transformed signed bytes. The first flag says whether the loader
 * argument is available.
 */
using System;
using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
using ProtectionDomainGlue = com.melsabex.dotnetglue.java.security.ProtectionDomainGlue;

namespace com.melsabex.introscope.agent.transformer
{
	
	public interface ClassFileTransformer
	{
	    sbyte[] transform(bool classLoaderIsAvailable, 
                ClassLoaderGlue loader, 
                System.String className, 
                System.Type classBeingRedefined, 
                ProtectionDomainGlue protectionDomain, 
                System.SByte[] classfileBuffer);
	}
}
