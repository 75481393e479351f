/*
 * Sets process-wide ServicePointManager options for outgoing HTTPS. The certificate callback
 * accepts a server certificate only when no SSL policy errors were found. TLS 1.2 is the sole
 * protocol, and Expect: 100-continue is enabled.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TimeAndAttendance.Classes
{
    public static class TLSValidator
    {
        private static bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public static void OverrideValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = OnValidateCertificate;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.Expect100Continue = true;
        }
    }
}
