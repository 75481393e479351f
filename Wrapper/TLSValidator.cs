/*
 * Changes process-wide .NET networking settings: a certificate callback that accepts a server
 * certificate only when there are no SSL policy errors, TLS 1.2 as the only protocol, and Expect:
 * 100-continue.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Wrapper
{
    public static class TLSValidator
    {
        static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain,
                                                    SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public static void OverrideValidation()
        {
            // Replaces any callback set elsewhere in the process.
            ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;
        }
    }
}
