/*
 * String keys for looking up the transport's localized long name, short name and connecting
 * message.
 */
namespace com.melsabex.isengard.link.websocket {
    public class WSTransportLocalizerKeys {
        public const string kLongName = "WSTransport_Long_Name";
        public const string kShortName = "WSTransport_Short_Name";
        public const string kConnectingMessage = "WSTransport_Connecting";
    }
}
