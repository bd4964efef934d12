/*
 * Builds secure WebSocket connections. The constructor applies the TLS versions listed in
 * agentManager.tls.versions to the process-wide ServicePointManager and registers the certificate
 * callback there. For each socket, configureSocket adds a client certificate from the SSL
 * context's keystore and installs the same callback, and the base class's createSocket then
 * connects with the wss scheme. The SSL context is built lazily on first use by getSSLContext and
 * shared by configureSocket and the callback. The callback accepts certificates that pass
 * validation and hands failing ones to the context's certificate policy.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using com.melsabex.isengard.link.http.client;

namespace com.melsabex.isengard.link.websocket {
    using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
    using SocketGlue = com.melsabex.dotnetglue.java.net.SocketGlue;
    using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
    using SSLSocketFactoryGlue = com.melsabex.dotnetglue.javax.net.ssl.SSLSocketFactoryGlue;
    using SSLContextGlue = com.melsabex.dotnetglue.javax.net.ssl.SSLContextGlue;
    using SSLParametersGlue = com.melsabex.dotnetglue.javax.net.ssl.SSLParametersGlue;
    using SSLSocketGlue = com.melsabex.dotnetglue.javax.net.ssl.SSLSocketGlue;
    using IHostnameVerifier = com.melsabex.dotnetglue.javax.net.ssl.SSLSocketGlue.IHostnameVerifier;
    using JavaSSLException = com.melsabex.dotnetglue.javax.net.ssl.SSLSocketGlue.JavaSSLException;
    using HttpsURLConnection = com.melsabex.dotnetglue.javax.net.ssl.HttpsURLConnection;
    using HttpsURLConnectionGlue = com.melsabex.dotnetglue.javax.net.ssl.HttpsURLConnection.HttpsURLConnectionGlue;
    using WrappedException = com.melsabex.dotnetglue.javax.net.ssl.SSLSocketFactoryGlue.WrappedException;
    using com.melsabex.dotnetglue.extension;
    using com.melsabex.isengard.postofficehub.link.environment;
    using com.melsabex.isengard.util;
    using System.Net.WebSockets;

    public class SSLWebSocketFactory : WebSocketFactory {
        /// <summary>
        /// Static, so the resulting SecurityProtocol is logged only once per process, however many
        /// factories are built.
        /// </summary>
        private static bool sLoggedTlsVersions = false;
        private const string scheme = "wss";
        private string fServerId;

        public SSLWebSocketFactory(IndexedProperties props, IModuleFeedbackChannel feedback) : base(props, feedback) {
            fServerId = props.getProperty("client.current.serverId");

            string protocols = props.getProperty("agentManager.tls.versions");
            // The property is a comma-separated list matched by exact string and entries are not
            // trimmed, so with "1.2, 1.3" the second entry " 1.3" matches nothing.
            string[] desired = (protocols == null) ? new string[0] : protocols.Split(',');
            List<String> l = new List<String>(desired);
            if (l.Count > 0) {
                // A "default" entry anywhere in the list leaves
                // ServicePointManager.SecurityProtocol as it is.
                if (!l.Contains("default")) {
                    // SystemDefault is zero, so OR-ing flags onto it yields just the listed
                    // versions: "1.2,1.3" gives Tls12 | Tls13, and a list with no recognised entry
                    // stays SystemDefault.
                    SecurityProtocolType protocol = SecurityProtocolType.SystemDefault;
                    if (l.Contains("SSL3")) {
                        protocol |= SecurityProtocolType.Ssl3;
                    }
                    if (l.Contains("1.0")) {
                        protocol |= SecurityProtocolType.Tls;
                    }
                    if (l.Contains("1.1")) {
                        protocol |= SecurityProtocolType.Tls11;
                    }
                    if (l.Contains("1.2")) {
                        protocol |= SecurityProtocolType.Tls12;
                    }
                    if (l.Contains("1.3")) {
                        protocol |= SecurityProtocolType.Tls13;
                    }
                    // The setter can throw for a version the runtime does not support; the warning
                    // is logged and the previous setting stays in force.
                    try {
                        ServicePointManager.SecurityProtocol = protocol;
                    } catch (Exception x) {
                        feedback.warn("Failed to set TLS versions. Using default settings. " + x.Message);
                    }
                }
            } else {
                // With no property at all, the operating system chooses the versions.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
            }
            if (!sLoggedTlsVersions) {
                feedback.info("SecurityProtocol=" + ServicePointManager.SecurityProtocol.ToString());
                sLoggedTlsVersions = true;
            }

            // Attached to the process-wide ServicePointManager as well as to each socket in
            // configureSocket, so validation done through ServicePointManager also runs this
            // instance's rules; each constructed factory adds another handler.
            ServicePointManager.ServerCertificateValidationCallback += AlwaysGoodCertificate;
        }

        /// <summary>
        /// Returns true to accept the server certificate. When there is a policy error, the
        /// certificate gets a second check: it is accepted if the host name matched and the
        /// certificate verifies against the local stores. Otherwise the SSL context's policy
        /// decides, and with no context the certificate is rejected.
        /// </summary>
        private bool AlwaysGoodCertificate(
            object sender,
            X509Certificate cert,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors
        ) {
            if (sslPolicyErrors == SslPolicyErrors.None) {
                // No problem with the certificate; indicate success.
                return true;
            }
            X509Certificate2 cert2 = new X509Certificate2(cert);
            // The && short-circuits, so any RemoteCertificateNameMismatch fails at once without
            // calling Verify, while an untrusted-chain error with a matching name can still pass
            // if Verify succeeds here.
            bool trust = (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0 && cert2.Verify();
            if (!trust) {
                // Chain statuses are logged only for the first untrusted certificate seen by this
                // factory instance.
                if (!fLoggedChainErrors) {
                    foreach (X509ChainStatus status in chain.ChainStatus) {
                        this.getFeedbackChannel().warn("SSL Chain Error: " + status.StatusInformation);
                    }
                    fLoggedChainErrors = true;
                }
                string msg = "SSL Certificate Error: " + sslPolicyErrors.ToString();
                SSLContextGlue context = this.getSSLContext();
                if (context != null) {
                    SSLContextGlue.CertificateValidationPolicy policy = context.getCertificateValidationPolicy();
                    // Any policy other than Reject accepts the certificate. AcceptLogError logs an
                    // error and AcceptWarning a warning, and only the first acceptance per
                    // instance is logged.
                    if (policy != SSLContextGlue.CertificateValidationPolicy.Reject) {
                        trust = true;
                        if (!fLoggedAcceptPolicy) {
                            if (policy == SSLContextGlue.CertificateValidationPolicy.AcceptLogError) {
                                this.getFeedbackChannel().error(
                                    String.Format("{0}. The connection will be accepted following {1}={2}",
                                        msg, "agentManager.ssl.certPolicy", policy.ToString())
                                );
                            } else if (policy == SSLContextGlue.CertificateValidationPolicy.AcceptWarning) {
                                this.getFeedbackChannel().warn(
                                    String.Format("{0}. The connection will be accepted following {1}={2}",
                                        msg, "agentManager.ssl.certPolicy", policy.ToString())
                                );
                            }
                            fLoggedAcceptPolicy = true;
                        }
                    } else {
                        // Rejections are logged on every failure, unlike acceptances.
                        this.getFeedbackChannel().error(
                            String.Format("{0}. The connection will be rejected. To ignore this error set {1}=AcceptLogError",
                                msg, "agentManager.ssl.certPolicy")
                        );
                    }
                }
            }

            return trust;
        }
        /// <summary>
        /// Adds TLS settings on top of the proxy settings from the base class; it must run before
        /// connect, because ClientWebSocket options are fixed once the handshake starts.
        /// </summary>
        protected override void configureSocket(WebSocketAdapter socket) {
            base.configureSocket(socket);
            SSLContextGlue context = this.getSSLContext();
            if (context != null) {
                ClientWebSocketOptions options = socket.getClientOptions();
                string certPassword = context.getKeystorePassword();
                string certPath = context.getKeystorePath();

                X509Certificate2Collection collection = new X509Certificate2Collection();
                // Without a keystore path the collection stays empty, so no client certificate is
                // offered.
                if (certPath != null) {
                    // Loads every certificate in the keystore file using the password; the flags
                    // put private keys in the machine key set, mark them exportable and keep them
                    // persisted.
                    collection.Import(certPath, certPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                }
                options.ClientCertificates = collection;
                // The per-socket callback applies the same acceptance rules to this connection.
                options.RemoteCertificateValidationCallback = new RemoteCertificateValidationCallback(AlwaysGoodCertificate);
            }
        }

        /// <summary>
        /// Hides the base static method, so static calls get "wss" only when made through this
        /// class name; instance code goes through getScheme instead.
        /// </summary>
        public static new string getSchema() {
            return scheme;
        }

        public override string getScheme() {
            return scheme;
        }

        /// <summary>
        /// Default port for the secure scheme, against 80 in the base class.
        /// </summary>
        public override int getPort() {
            return 443;
        }

        /// <summary>
        /// Created lazily by getSSLContext and then kept for the life of the factory.
        /// </summary>
        private SSLContextGlue fContext = null;
        private bool fLoggedAcceptPolicy = false;
        private bool fLoggedChainErrors = false;

        /// <summary>
        /// On failure nothing is cached, so the next call tries again; callers such as
        /// configureSocket and the certificate callback receive the wrapping exception.
        /// </summary>
        public SSLContextGlue getSSLContext() {
            if (fContext == null) {
                try {
                    fContext = SSLUtils.createSSLContext(this.getProperties(), this.getFeedbackChannel(), fServerId);
                } catch (Exception x) {
                    throw new Exception("Failed to create SSLContext", x);
                }
            }
            return fContext;
        }
    }
}
