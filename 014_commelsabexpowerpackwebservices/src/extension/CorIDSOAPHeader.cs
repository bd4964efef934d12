/*
 * A WCF message header that carries a correlation ID as a single attribute, with its name,
 * namespace and attribute name taken from WSCorIDSOAPHeaderNames. MessageInspector adds it to
 * outgoing SOAP requests and reads it back with ReadHeader on incoming ones.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;

namespace com.melsabex.powerpack.webservices.extension
{
    public class CorIDSOAPHeader : MessageHeader
    {
        private String _key;

        public String Key
        {
            get
            {
                return _key;
            }
        }

        public CorIDSOAPHeader(String key)
        {
            _key = key;
        }

        public override String Name
        {
            get
            {
                return WSCorIDSOAPHeaderNames.WSCorIDSOAPHeaderName;
            }
        }

        public override String Namespace
        {
            get
            {
                return WSCorIDSOAPHeaderNames.WSCorIDSOAPHeaderNamespace;
            }
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            // The key is written as an attribute on the header element, not as element text, so
            // ReadHeader has to look for the attribute.
            writer.WriteAttributeString(WSCorIDSOAPHeaderNames.KeyName, Key);
        }

        public static CorIDSOAPHeader ReadHeader(XmlDictionaryReader reader)
        {
            // Returns null when the attribute is absent. MessageInspector then treats the message
            // as if it had no correlation header and falls back to the HTTP headers.
            if (reader.MoveToAttribute(WSCorIDSOAPHeaderNames.KeyName))
            {
                String key = reader.GetAttribute(WSCorIDSOAPHeaderNames.KeyName);
                return new CorIDSOAPHeader(key);
            }
            return null;
        }
    }
}
