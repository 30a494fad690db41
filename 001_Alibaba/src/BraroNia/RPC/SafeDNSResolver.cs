using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Alibaba.pdns;

namespace BraroNia.RPC
{
    /// <summary>
    /// Resolves host names through HTTP DNS instead of the system resolver.
    /// </summary>
    public static class SafeDNSResolver
    {
        public static bool IsOSSupported()
        {
            return AlipdnsHelper.IsSupportedPDNS;
        }

        /// <summary>
        /// The host's IPv4 addresses; null or empty when it has none.
        /// </summary>
        public static async Task<IPAddress[]> Resolve(string host)
        {
            var ips = await AlipdnsHelper.getIPsV4ByHost(host);
            return ips?.Select(IPAddress.Parse).ToArray();
        }
    }
}
