/*
 * Carries four values: an operation namespace, a service name, an operation name and a web-service
 * flag. Each is a public field and also a property that reads and writes that same field without
 * checks, so the field and the property always hold the same value.
 */
namespace com.melsabex.powerpack.webservices.extension
{
    public class WSMContextProperty
    {

        public string _opNS;
        public string _srvName;
        public string _opName;
        public bool _isWebService;

        public string OpNameSpace
        {
            get { return _opNS; }
            set { _opNS = value; }
        }
        public string ServiceName
        {
            get { return _srvName; }
            set { _srvName = value; }
        }
        public string OpName
        {
            get { return _opName; }
            set { _opName = value; }
        }
        public bool IsWebService
        {
            get { return _isWebService; }
            set { _isWebService = value; }
        }
    }
}
