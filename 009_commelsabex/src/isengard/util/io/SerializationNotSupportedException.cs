/*
 * An IOException naming the class of an object that cannot be serialized, using its full type
 * name; when given null, the message ends right after the colon.
 */
using System;
using System.IO;

namespace com.melsabex.isengard.util.io
{
	
	public class SerializationNotSupportedException:IOException
	{
        private const long serialVersionUID = -6025582374251032299L;

        public SerializationNotSupportedException(System.Object object_Renamed)
            : base("Serialization not supported for class: " + ((object_Renamed == null) ? null : object_Renamed.GetType().FullName))
        {
        }
	}
}
