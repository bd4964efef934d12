/*
 * Builds connected web socket adapters: plain ws in the base factory, wss in the subclass.
 * createSocket composes a URI from scheme, host, port and a fixed path, lets configureSocket apply
 * proxy settings, then connects and wraps any failure in an IOException. The constructors also set
 * process-wide ServicePointManager state: TLS 1.2, replaced by configured versions in the secure
 * factory, plus a certificate callback. That callback lets a failing certificate through only
 * under a non-Reject policy from the secure factory's lazily built SSL context.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;

using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.javax.net.ssl;

using com.melsabex.isengard.postofficehub.link.http.client;
using com.melsabex.isengard.postofficehub.link.net;

using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.introscope.agent;

namespace com.melsabex.isengard.link.websocket {
    public class WebSocketFactory : ASocketFactory, IURLSocketFactory {
        /// <summary>
        /// Each class keeps its own static scheme. createSocket reads it through the virtual
        /// getScheme, so "wss" applies in the subclass, while the static getSchema only hides the
        /// base one.
        /// </summary>
        private static String scheme = "ws";
        protected const String transportPath = "/transport/socket";

        private IStringLocalizer fLocalizer;
        /// <summary>
        /// Set after the first certificate accepted under a policy, so that message is logged once
        /// per factory instance; rejections are logged every time.
        /// </summary>
        private bool fLoggedAcceptPolicy;

        private ProxyConfiguration config;

        public WebSocketFactory(IndexedProperties props, IModuleFeedbackChannel feedback) : base(props, feedback) {
            fLocalizer = AgentShim.getAgent().IAgent_getStringLocalizer();

            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;    // TLSv1.2

            // These settings are static and affect the whole process. Each factory constructed
            // adds one more handler to the callback.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(AlwaysGoodCertificate);

            this.config = ProxyConfiguration.newInstance(getProperties(), getFeedbackChannel());
        }

        /// <summary>
        /// A certificate with no policy errors is accepted. Otherwise it passes only if the host
        /// name matched and X509Certificate2.Verify succeeds. For example, with chain errors,
        /// Verify false and policy AcceptLogWarning, the result is true and one warning is logged.
        /// With Reject, it is false and an error is logged.
        /// </summary>
        private bool AlwaysGoodCertificate(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            if (sslPolicyErrors == SslPolicyErrors.None) {
                return true;
            }

            X509Certificate2 cert2 = new X509Certificate2(cert);
            bool isValid = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0
                && cert2.Verify();

            if (!isValid) {
                String sslError = "SSL Certificate Error: " + sslPolicyErrors.ToString();
                SSLContextGlue context = null;
                // The plain factory has no SSL context, so it refuses a failing certificate
                // without logging.
                if (this is SSLWebSocketFactory) {
                    context = ((SSLWebSocketFactory)this).getSSLContext();
                }
                if (context != null) {
                    SSLContextGlue.CertificateValidationPolicy certPolicy = context.getCertificateValidationPolicy();
                    if (certPolicy != SSLContextGlue.CertificateValidationPolicy.Reject) {
                        isValid = true;
                        if (!fLoggedAcceptPolicy) {
                            if (certPolicy == SSLContextGlue.CertificateValidationPolicy.AcceptLogError) {
                                getFeedbackChannel().error(String.Format("{0}. The connection will be accepted following {1}={2}",
                                    sslError,
                                    "agentManager.ssl.certPolicy",
                                    certPolicy.ToString()
                                ));
                            } else if (certPolicy == SSLContextGlue.CertificateValidationPolicy.AcceptLogWarning) {
                                getFeedbackChannel().warn(String.Format("{0}. The connection will be accepted following {1}={2}",
                                    sslError,
                                    "agentManager.ssl.certPolicy",
                                    certPolicy.ToString()
                                ));
                            }
                            fLoggedAcceptPolicy = true;
                        }
                    } else {
                        getFeedbackChannel().error(String.Format("{0}. The connection will be rejected. To ignore this error set {1}=AcceptLogError",
                            sslError,
                            "agentManager.ssl.certPolicy"
                        ));
                    }
                }
            }

            return isValid;
        }

        public new static String getSchema() {
            return scheme;
        }

        public virtual String getScheme() {
            return scheme;
        }

        /// <summary>
        /// Must run before connect. Proxy is null when there is no proxy configuration. Each proxy
        /// header is added only when the framework does not class it as restricted, and
        /// proxy-authorization also needs a non-empty value.
        /// </summary>
        protected virtual void configureSocket(WebSocketAdapter socket) {
            ClientWebSocketOptions options = socket.getClientOptions();
            options.Proxy = (IWebProxy)(this.config != null ? this.config.WebProxy : null);

            if (this.config != null) {
                if (!WebHeaderCollection.IsRestricted("proxy-connection")) {
                    options.SetRequestHeader("proxy-connection", "Keep-Alive");
                }
                if (!String.IsNullOrEmpty((String)this.config.ProxyAuthorization) && !WebHeaderCollection.IsRestricted("proxy-authorization")) {
                    options.SetRequestHeader("proxy-authorization", this.config.ProxyAuthorization);
                }
            }
        }

        public override SocketGlue createSocket(String host, int port) {
            WebSocketAdapter socket = null;
            Uri uri = null;
            try {
                String scheme = getScheme();
                uri = new Uri(scheme + "://" + host + ":" + port + transportPath);

                getFeedbackChannel().debug("Connecting to web socket " + uri.OriginalString);
                socket = new WebSocketAdapter(uri, getProperties(), getFeedbackChannel());

                // The adapter constructor has already added the Authorization header. The proxy
                // settings come next, and only after both does connect start the handshake.
                configureSocket(socket);

                socket.connect();
                return socket;
            } catch (System.Net.WebSockets.WebSocketException e) {
                // A WebSocketException is logged with its error code first; any other failure,
                // including a bad URI, is not logged. Either way the caller gets an IOException
                // that carries the original as its inner exception.
                getFeedbackChannel().warn(String.Format("WebSocketException in connect to {0}, WebSocketErrorCode: {1}, StackTracr: {2}",
                        uri != null ? uri.ToString() : "Null",
                        e.WebSocketErrorCode,
                        e.StackTrace));
                throw new IOException(e.Message, e);
            } catch (Exception e) {
                throw new IOException(e.Message, e);
            }
        }

        public override SocketGlue createSocket(System.Net.IPAddress addr, int port) {
            // The address is turned into text and used as the URI host.
            String host = addr.ToString();
            return createSocket(host, port);
        }

        /// <summary>
        /// The local address and port are not used; the call goes to the two-argument form.
        /// </summary>
        public override SocketGlue createSocket(String host, int port, System.Net.IPAddress localAddr, int localPort) {
            return createSocket(host, port);
        }

        public override SocketGlue createSocket(System.Net.IPAddress addr, int port, System.Net.IPAddress localAddr, int localPort) {
            return createSocket(addr, port);
        }

        /// <summary>
        /// Default port for the scheme: 80 here and 443 in the secure factory. createSocket uses
        /// the caller's port instead.
        /// </summary>
        public virtual int getPort() {
            return 80;
        }

        public override String getSocketType() {
            return "websocket";
        }
    }

    public class SSLWebSocketFactory : WebSocketFactory {
        private static String scheme = "wss";
        private SSLContextGlue fContext = null;

        public SSLWebSocketFactory(IndexedProperties props, IModuleFeedbackChannel feedback) :
            base(props, feedback) {
            // the versions of agentManager.tls.versions, where set, replace TLSv1.2
            SSLContextGlue context = getSSLContext();
            // The getSSLContext call above has already built and cached the context, so a failure
            // to build it is raised from this constructor.
            if (context.isTlsVersionsConfigured()) {
                ServicePointManager.SecurityProtocol = (SecurityProtocolType) SSLSocket.getProtocols(context);
            }
        }

        protected override void configureSocket(WebSocketAdapter socket) {
            base.configureSocket(socket);
        }

        public new static String getSchema() {
            return scheme;
        }

        public override String getScheme() {
            return scheme;
        }

        public override int getPort() {
            return 443;
        }

        /// <summary>
        /// Builds the context on first use and caches it for later calls, including those from the
        /// certificate callback. A failure is wrapped in a generic Exception and leaves the field
        /// null, so the next call tries again.
        /// </summary>
        public SSLContextGlue getSSLContext() {
            if (fContext == null) {
                try {
                    fContext = createSSLContext(null, null);
                } catch (Exception e) {
                    throw new Exception("Failed to create SSLContext", e);
                }
            }

            return fContext;
        }

        /// <summary>
        /// getSSLContext passes null for both keystore path and password.
        /// </summary>
        protected SSLContextGlue createSSLContext(String keystorePath, String keystorePassword) {
            SSLContextGlue sslContext = new SSLContextGlue();
            sslContext.setKeystorePath(keystorePath);
            sslContext.setKeystorePassword(keystorePassword);

            String enabledtls = getProperties().getProperty("agentManager.tls.versions");
            sslContext.setEnabledTlsVersions(enabledtls);

            // Falls back to the Reject policy name when agentManager.ssl.certPolicy is absent, so
            // failing certificates are refused by default. The cast requires the properties object
            // to be a PropertiesGlue.
            string certpolicy = ((PropertiesGlue)getProperties()).getProperty("agentManager.ssl.certPolicy", SSLContextGlue.CertificateValidationPolicy.Reject.ToString());
            sslContext.setUnstrustedCertValidationPolicy(certpolicy);

            return sslContext;
        }
    }
}
