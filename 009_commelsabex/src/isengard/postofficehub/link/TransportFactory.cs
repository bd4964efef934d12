/*
 * Builds client transports by reflection. A class name is formed, the class is loaded through
 * ClassGlue.forName, and the constructor that takes the runtime type of the socket or adapter plus
 * an Int32 is found and called with those arguments.
 */
using System;
using System.IO;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.isengard.util.reflect;
namespace com.melsabex.isengard.postofficehub.link
{
	
    internal sealed class TransportFactory
    {
        public TransportFactory()
        {
        }

        public IRemoteClientTransport newSocketTransportInstance(Object socket, int version)
        {
            // The constructor lookup uses the socket's runtime type, so the transport class needs
            // a constructor that findConstructor can match to that type and to Int32.
            return createTransportInstance(getSocketTransportClassName(version), new System.Type[] { socket.GetType(), System.Type.GetType("System.Int32") }, new Object[] { socket, version });
        }

        public IRemoteClientTransport newHttpTransportInstance(Object transportAdapter, int version)
        {
            return createTransportInstance(getHttpTransportClassName(version), new System.Type[] { transportAdapter.GetType(), System.Type.GetType("System.Int32") }, new Object[] { transportAdapter, new IntegerGlue(version).intValue() });
        }

        private String getSocketTransportClassName(int version)
        {
            // The name is built with the literal 1, so it comes out as
            // com.melsabex.isengard.postofficehub.link.v1.ClientSocketTransport for any version
            // passed in.
            return "com.melsabex.isengard.postofficehub.link.v" + 1 + ".ClientSocketTransport";
        }

        private String getHttpTransportClassName(int version)
        {
            return "com.melsabex.isengard.postofficehub.link.v" + 1 + ".ClientHttpTransport";
        }

        private IRemoteClientTransport createTransportInstance(String className, System.Type[] classParam, Object[] constructorParams)
        {
            try
            {
                System.Type cls = ClassGlue.forName(className);

                ConstructorInfo constructor = ReflectionUtils.findConstructor(cls, classParam);
                return (IRemoteClientTransport)constructor.Invoke(constructorParams);
            }
            catch (Exception e)
            {
                throw new IOException("Failed to instantiate transport of type " + className + ": " + e);
            }
        }
    }
}
