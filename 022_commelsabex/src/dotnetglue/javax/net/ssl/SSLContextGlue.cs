/*
 * Holds TLS settings as plain values: keystore path and password, a delimited list of enabled TLS
 * versions, and a policy for untrusted certificates. Setters store strings unchanged, and
 * isTlsVersionEnabled parses the version list on each call.
 */
using System;

namespace com.melsabex.dotnetglue.javax.net.ssl
{
    public class SSLContextGlue
    {
        public enum CertificateValidationPolicy { Reject, AcceptLogError, AcceptLogWarning, Accept }

        private String fKeystorePath;
        private String fKeystorePassword;
        private String fEnabledTlsVersions;
        /// <summary>
        /// Stays Reject, the enum's zero value, until a policy is set.
        /// </summary>
        private CertificateValidationPolicy fValidationPolicy;

        public SSLContextGlue()
        {
        }

        public String getKeystorePath()
        {
            return fKeystorePath;
        }

        public String getKeystorePassword()
        {
            return fKeystorePassword;
        }

        public void setKeystorePath(String keystorePath)
        {
            fKeystorePath = keystorePath;
        }

        public void setKeystorePassword(String keystorePassword)
        {
            fKeystorePassword = keystorePassword;
        }

        public void setEnabledTlsVersions(String enabledTlsVersions)
        {
            fEnabledTlsVersions = enabledTlsVersions;
        }

        public void setUnstrustedCertValidationPolicy(String value)
        {
            try {
                // Parsing ignores case, so "acceptlogwarning" works. Null or unknown names throw
                // and fall back to Reject.
                fValidationPolicy = (CertificateValidationPolicy) Enum.Parse(typeof(CertificateValidationPolicy), value, true);
            } catch {
                fValidationPolicy = CertificateValidationPolicy.Reject;
            }
        }

        /// <summary>
        /// Splits on comma, semicolon, space and tab, dropping empty entries, then compares
        /// case-sensitively: "TLSv1.2; tlsv1.3" enables "TLSv1.2" but not "TLSv1.3".
        /// </summary>
        public bool isTlsVersionEnabled(String version)
        {
            // Each configured entry is matched exactly, so "TLSv1" is not reported enabled
            // when only "TLSv1.2" is listed.
            return fEnabledTlsVersions != null
                && Array.IndexOf(fEnabledTlsVersions.Split(new char[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries), version) >= 0;
        }

        /// <summary>
        /// True even for an empty string, in which case no version counts as enabled.
        /// </summary>
        public bool isTlsVersionsConfigured()
        {
            return fEnabledTlsVersions != null;
        }

        public CertificateValidationPolicy getCertificateValidationPolicy()
        {
            return fValidationPolicy;
        }
    }
}
