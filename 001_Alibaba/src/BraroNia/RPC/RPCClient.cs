using System.Net;
using System.Net.Security;

namespace BraroNia.RPC
{
    /// <summary>
    /// Holds the transport to one server.
    /// </summary>
    public class RPCClient
    {
        public enum CertificateValidationPolicy
        {
            TrustAll,
            ValidateBraroNiaHosts,
        }

        /// <summary>
        /// The proxy for every transport created afterwards without a proxy of its own.
        /// </summary>
        public static IWebProxy GlobalProxy { get; set; }

        public RPCTransport Client { get; }

        public RPCClient(string serverUrl)
        {
            Client = new HttpRPCTransport(serverUrl, null, true, CertificateValidationPolicy.ValidateBraroNiaHosts);
        }

        /// <summary>
        /// Accepts only a certificate without SSL policy errors.
        /// </summary>
        public static RemoteCertificateValidationCallback GetStrictBraroniaCertificateValidationCallback()
        {
            return (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
        }

        public static void InstallGlobalStrictBraroniaCertificateValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = GetStrictBraroniaCertificateValidationCallback();
        }
    }
}
