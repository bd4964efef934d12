/*
 * Exception that records a method name and an interface version number. It passes no message to
 * Exception, so Message is the default text.
 */
using System;

namespace com.melsabex.isengard.messageprimitives
{
    public class InterfaceVersionException:Exception
    {
        private const long serialVersionUID = -5030566351535559799L;
        private String fMethodName;
        private int fVersion;

        public InterfaceVersionException(String methodName, int version)
        {
            fMethodName = methodName;
            fVersion = version;
        }
        public virtual String getMethodName()
        {
            return fMethodName;
        }
        public virtual int getVersion()
        {
            return fVersion;
        }
    }
}
