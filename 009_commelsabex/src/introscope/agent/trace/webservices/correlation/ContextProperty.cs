/*
 * Holds one correlation ID string; the public _value field and the corID property read and write
 * the same value.
 */
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace.webservices.correlation
{
    public class ContextProperty
    {
        public System.String _value;

        public ContextProperty(System.String corID)
        {
            _value = corID;
        }

        public System.String corID
        {
            get { return _value; }
            set { _value = value; }
        }
    }

}
