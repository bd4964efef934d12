using System;

namespace com.melsabex.isengard.link.websocket {
    /// <summary>
    /// Keys for looking up text in the string localizer, not the displayed text itself.
    /// </summary>
    public class WSTransportLocalizerKeys  {
        public const String kLongName =             /*NOLS*/ "WSTransport_Long_Name"; //WS Transport
        public const String kShortName =            /*NOLS*/ "WSTransport_Short_Name"; // WS 
        public const String kConnectingMessage =    /*NOLS*/ "WSTransport_Connecting"; //0: scheme, 1:ip, 2:port
    }
}
